/*
 * Drives one car in a Unity scene: either the local player's car, steered from input, or an
 * opponent that replays recorded multiplayer samples. The static factories load a prefab from
 * Resources, apply colour, decal and tires, then call prepareForGame, which builds the gear speed
 * table and spawns the effects and the IK-driven rider. Each Update goes to UpdatePlayer (speed,
 * gears, tilt, strafe, road edges, blinking, score, recording) or UpdateOpponent (interpolating
 * buffered position samples). Outside collider callbacks change carStatus, currentSpeed and
 * currentStrafeSpeed, and the per-frame updates read those same fields.
 */
using System.Collections;
using UnityEngine;

public class CarController : MonoBehaviour
{   
	public string  model;
	public CarType carType;

	private CarData _carData;

	/// <summary>
	/// Looked up once by model and stored in _carData; the ?? assignment keeps only a non-null
	/// result, so a failed lookup is repeated on every access.
	/// </summary>
	public CarData carData {
		get {
			return _carData ?? (_carData = ApplicationController.getCarWithModel(this.model));
		}
	}

	private CachedCarData _cachedCarData;

	/// <summary>
	/// Built once from its own model lookup, not from _carData, and then returned on later calls.
	/// </summary>
	public CachedCarData cachedCarData {
		get {
			if (this._cachedCarData != null) {
				return this._cachedCarData;
			}

			CarData carData  = ApplicationController.getCarWithModel(this.model);
			this._cachedCarData = new CachedCarData(carData);

			return this._cachedCarData;
		}
	}
	
	/// <summary>
	/// NonSerialized, so an Inspector value is not kept; prepareForGame and resetCar overwrite it
	/// from carData.
	/// </summary>
	[System.NonSerialized]
	public bool hasExtraLife = true;

	// On-Off of invulnerable state
	private float singleblinkDuration = 0.1F;
	/// <summary>
	/// Blinking lasts this many seconds; with singleblinkDuration at 0.1, renderers toggle about
	/// ten times before makeVulnerable runs.
	/// </summary>
	private float invulnerableDuration = 1f;

	// Speed of the car
	[System.NonSerialized]
	public float currentSpeed = 25f;
	/// <summary>
	/// Replaced in prepareForGame by speedAtGears[1]; it is the braking floor and the speed
	/// resetCar and realignCar restart from.
	/// </summary>
	private float baseSpeed = 25f;
	/// <summary>
	/// Engine pitch is currentRPM / maxRPM + 0.8, so 3000 RPM gives pitch 1.8 and 1500 gives 1.3.
	/// </summary>
	private float maxRPM = 3000f;

	[System.NonSerialized]
	public int currentGear = 1;

	public Shader bodyShader;
	public Shader bodyWithDecalShader;

	// Car's Color Values
	public Material bodyColorMat;
	public Material tireColorMat;

    public GameObject headlight;
    public GameObject stoplight;

	// Pivot transforms of orbit of camera and camera look pivot
	public Transform pivotOrbit;
	public Transform camPivot;
	public Transform headPivot;

	public Transform[] muzzleContainers;
	public Transform[] tires;

	// Level Transforms
	public Transform carTransform;
	public Transform bodyTransform;
	public Transform steeringTransform;
	public Transform dashboardTransform;
	public Transform shadowGameTransform;

	private RiderController riderController;

	// Z-axis rotation multiplier. Higher value = higher rotation.
	private float zRotationConstant = 4f;
	/// <summary>
	/// Used twice: it scales speed into zRotationSpeed, and it scales the negated roll angle in
	/// targetRotation.
	/// </summary>
	private readonly float zRotationFactor = 0.4f;
	[System.NonSerialized]
	public float zRotationCameraMultiplier = 1f;
	private float yRotationConstant = 3f;
	/// <summary>
	/// Readonly with no initializer, so it is zero and yRotationSpeed equals yRotationConstant at
	/// any speed.
	/// </summary>
	private readonly float yRotationFactor;
	/// <summary>
	/// Multiplied by Time.deltaTime to give the per-frame Lerp/Slerp fraction for steering wheel
	/// and body; at 60 fps that is about 0.17.
	/// </summary>
	private float yanaYatmaSmooth = 10f;

	[System.NonSerialized]
	public float speedFactor = 0.52f; // Car speed factor. Lower value = slower car.

	public float originalTireHeight;

	private bool inGame;

	// Rotation values
	private float xRotationSpeed;
	private float yRotationSpeed;
	private float zRotationSpeed;
	private float xRotationAngle;
	private float yRotationAngle;
	private float zRotationAngle;
	/// <summary>
	/// Overwritten from carData in prepareForGame; it scales the nose pitch that braking produces.
	/// </summary>
	private float xRotationFactor = 1f;

	private Quaternion targetRotation;

	/// <summary>
	/// Time.time of the last recorded sample; recordData adds at most one sample per 0.1 s.
	/// </summary>
	private float lastPositionSend = 0.0f;

	/// <summary>
	/// NORMAL is the only status in which AIColliderEnter acts; SMALL_HIT is cleared by
	/// AIColliderExit, BLINKING by makeVulnerable, and CRASHED makes both updates coast straight.
	/// </summary>
	public CarStatus carStatus = CarStatus.NORMAL;
	private float currentBlinkDuration;
	private float totalBlinkDuration;

	private Vector3 velocity;

	[System.NonSerialized]
	public float steeringAngle;
	[System.NonSerialized]
	public float halfWidth;
	[System.NonSerialized]
	public float halfLength;

	private MeshRenderer[] renderers;
	private readonly int stopsFloatID = Shader.PropertyToID("_On");

	// Actual RPM of the motor
	[System.NonSerialized]
	public float currentRPM;

	private SoundController soundController;

	// different car parts
	private Transform tireBackRightTransform;
	private Transform tireBackLeftTransform;

	// speeds of gears
	private float[] speedAtGears;

	/// <summary>
	/// totalGasDuration counts seconds of continuous gas and is zeroed by braking, releasing,
	/// crashing or a road-side hit; maxGasDuration keeps the longest such run.
	/// </summary>
	[System.NonSerialized]
	public float totalGasDuration, maxGasDuration;

	// Power to strafe left or right
	[System.NonSerialized]
	public float currentStrafeSpeed;
	
	/// <summary>
	/// Latch that makes one road-edge contact act only once; checkRoadCollission re-arms it once
	/// the car is 0.25 back inside the road.
	/// </summary>
	private bool canHitRoadSide = true;

	public Renderer stopsRenderer;

	// Layers of car for colliders
	private int layerOfAI_BACK,
				layerOfAI_FRONT,
				layerOfAI_LEFT,
				layerOfAI_RIGHT,
				layerOfEXTRA_TIME,
				layerOfEXTRA_TILECOLLIDER;
	/// <summary>
	/// True while a GearUp or GearDown coroutine runs; it stops acceleration, RPM recomputation
	/// from speed and the passive speed decay.
	/// </summary>
	private bool isChangingGear;

	/// <summary>
	/// Half the lateral travel allowed, set to roadWidth - halfWidth; a car with halfWidth 1 may
	/// reach x = ±6.
	/// </summary>
	private float availableRoadWidth;
	private float roadWidth = 7f;
	private float shadowXOffset;

	private float opponentPositionTimestamp;
	private Vector3 opponentVelocity;
	private Vector3 opponentPosition;
	private Vector3 opponentRotation;

	/// <summary>
	/// Assigned in SetOpponentShaders; SetOpacity writes the global float under this ID.
	/// </summary>
	private int opponentOpacityShaderID;

	public ExhaustController[] exhaustControllers;
	public ParticleSystem[] muzzleParticleSystems;

	/// <summary>
	/// next and previous samples bracket the multiplayer game time so UpdateOpponent can
	/// interpolate between them.
	/// </summary>
	private CarPositionData nextCarPositionData;
	private CarPositionData previousCarPositionData;

	/// <summary>
	/// Colour, decal and tire indices must be valid for the car's lists. carType is set before
	/// prepareForGame so SetRider leaves the rider visible. halfWidth and halfLength are not set
	/// here and stay zero.
	/// </summary>
	public static CarController InstantiateOpponent(string model, int colorID, int decalID, int tireID, string plate)
	{
		string carPath = "Cars/" + model;
		GameObject opponentGo = Instantiate(Resources.Load(carPath) as GameObject);
		CarController opponentController = opponentGo.GetComponent<CarController>();
		opponentController.carType = CarType.OPPONENT;

		opponentController.setColor(opponentController.carData.availableColors[colorID]);
		opponentController.setDecal(opponentController.carData.availableDecals[decalID]);
		opponentController.setTires(opponentController.carData.availableTires[tireID]);
		opponentController.prepareForGame();
		opponentController.SetOpponentShaders();

		return opponentController;
	}

	/// <summary>
	/// Half sizes are set from carData.size (x is width, y is length) before prepareForGame,
	/// because availableRoadWidth is derived from halfWidth there. carType PLAYER makes SetRider
	/// hide the rider.
	/// </summary>
	public static CarController InstantiatePlayer(string model)
	{
		string carPath = "Cars/" + model;
		GameObject playerGo = Instantiate(Resources.Load(carPath) as GameObject);
		CarController playerController = playerGo.GetComponent<CarController>();
		playerController.halfWidth = playerController.carData.size.x / 2f;
		playerController.halfLength = playerController.carData.size.y / 2f;
		playerController.carType = CarType.PLAYER;

		playerController.setColor(playerController.carData.lastSelectedColor);
		playerController.setDecal(playerController.carData.lastSelectedDecal);
		playerController.setTires(playerController.carData.lastSelectedTire);
		playerController.prepareForGame();

		return playerController;
	}

	/// <summary>
	/// A global shader value, so it reaches every material that reads this property, not only this
	/// car's.
	/// </summary>
	public void SetOpacity(float opacity)
	{
		Shader.SetGlobalFloat(this.opponentOpacityShaderID, opacity);
	}

	/// <summary>
	/// Swaps each material's shader for the one named with "Car" replaced by "Opponent", on mesh
	/// and skinned renderers alike; Renderer.materials hands back per-renderer instances, so the
	/// shared assets are not changed.
	/// </summary>
	public void SetOpponentShaders()
	{
		MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
		for (int i = 0, n = renderers.Length; i < n; i++)
		{
			for (int j = 0; j < renderers[i].materials.Length; j++)
			{
				renderers[i].materials[j].shader = Shader.Find(renderers[i].materials[j].shader.name.Replace("Car", "Opponent"));
			}
		}

		SkinnedMeshRenderer[] skinnedRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
		for (int i = 0, n = skinnedRenderers.Length; i < n; i++)
		{
			for (int j = 0; j < skinnedRenderers[i].materials.Length; j++)
			{
				skinnedRenderers[i].materials[j].shader = Shader.Find(skinnedRenderers[i].materials[j].shader.name.Replace("Car", "Opponent"));
			}
		}

		this.opponentOpacityShaderID = Shader.PropertyToID("_OpponentOpacity");
	}

	public void setDecal(CarDecal decal)
	{
		// The folder "0" selects the plain body shader; any other folder switches to the decal
		// shader and loads Decals/<folder>/decal as _DecalTex.
		if (decal.folder == "0")
		{
			bodyColorMat.shader = bodyShader;
		}
		else
		{
			bodyColorMat.shader = bodyWithDecalShader;
			bodyColorMat.SetTexture("_DecalTex", Resources.Load("Decals/" + decal.folder + "/decal") as Texture2D);
		}
	}

	public void setColor(CarColor color)
	{
		// When a LevelController exists the colour goes through its adjustedColor; otherwise the
		// raw colour is used.
		if (LevelController.instance != null)
		{
			bodyColorMat.color = LevelController.instance.adjustedColor(color.color);
		}
		else
		{
			bodyColorMat.color = color.color;
		}
	}

	public void setTires(CarTire tire)
	{
		if (LevelController.instance != null)
		{
			// Tires follow the same rule as setColor: adjusted by the level when one exists, raw
			// otherwise.
			tireColorMat.color = LevelController.instance.adjustedColor(tire.color);
		}
		else
		{
			tireColorMat.color = tire.color;
		}
	}

	private void OnDrawGizmosSelected()
	{
		// The box is 1.5 high and centred at 0.75, so it rests on the car's local ground plane
		// with the model's width and length.
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(new Vector3(0f, 0.75f, 0f),
		new Vector3(ApplicationController.getCarWithModel(model).size.x, 1.5f, ApplicationController.getCarWithModel(model).size.y));
	}

	//On enable
	private void OnEnable()
	{
	}

	//On disable
	private void OnDisable()
	{
	}

	private void prepareForGame()
	{
		// Needs halfWidth already set and SoundController.instance present; InstantiatePlayer and
		// InstantiateOpponent call it once, after choosing carType.
		inGame = true;
		layerOfAI_BACK = LayerMask.NameToLayer("AI_BACK");
		layerOfAI_FRONT = LayerMask.NameToLayer("AI_FRONT");
		layerOfAI_LEFT = LayerMask.NameToLayer("AI_LEFT");
		layerOfAI_RIGHT = LayerMask.NameToLayer("AI_RIGHT");
		layerOfEXTRA_TIME = LayerMask.NameToLayer("EXTRA_TIME");
		layerOfEXTRA_TILECOLLIDER = LayerMask.NameToLayer("Tiles");

		hasExtraLife = carData.hasExtraLife;

		if (dashboardTransform != null)
		{
			// Enables every Dashboard component on the dashboard transform, when one is assigned.
			Dashboard[] dashboards = dashboardTransform.GetComponents<Dashboard>();
			foreach (Dashboard dashboard in dashboards)
			{
				dashboard.enabled = true;
			}
		}

		xRotationFactor = carData.xRotationFactor;
		currentStrafeSpeed = carData.upgradedHandling;
		soundController = SoundController.instance;

		// For example, roadWidth 7 and halfWidth 1.2 leave 5.8 on each side of x = 0.
		availableRoadWidth = roadWidth - halfWidth;

		soundController.setCarEngineSound(carData.engineSoundID);
		SoundController.instance.startCarEngineSound();

		renderers = GetComponentsInChildren<MeshRenderer>();

		// Car's speed/gear data
		speedAtGears = new float[cachedCarData.maxEngineGear + 2];

		// The table holds maxEngineGear + 2 entries, and gear g spans speedAtGears[g] to
		// speedAtGears[g + 1]. With 4 gears and max speed 200, the step is 200 / 5 = 40, giving 0,
		// 40, 80, 120, 160, 200, so gear 1 covers 40–80 and gear 4 covers 160–200. A one-gear car
		// gets [0, 20, max].
		if (cachedCarData.maxEngineGear > 1)
		{
			for (int i = 0; i < speedAtGears.Length; i++)
			{
				speedAtGears[i] = i * (this.cachedCarData.upgradedMaxSpeed / (cachedCarData.maxEngineGear + 1));
			}
		}
		else
		{
			speedAtGears[1] = 20f;
			speedAtGears[2] = cachedCarData.upgradedMaxSpeed;
		}

		// Gear 1's lower bound becomes the base speed: 40 in the four-gear example, or 20 for a
		// single gear.
		baseSpeed = speedAtGears[1];

		// One muzzle particle system per muzzle container, parented at zero local offset and
		// rotation; playMuzzle plays them on gear changes.
		muzzleParticleSystems = new ParticleSystem[muzzleContainers.Length];
		for (int i = 0; i < muzzleContainers.Length; i++)
		{
			GameObject muzzleParticleSystemObject = Instantiate(Resources.Load("Effects/muzzle") as GameObject);
			muzzleParticleSystemObject.transform.parent = muzzleContainers[i];
			muzzleParticleSystemObject.transform.localPosition = Vector3.zero;
			muzzleParticleSystemObject.transform.localRotation = Quaternion.identity;
			muzzleParticleSystems[i] = muzzleParticleSystemObject.GetComponent<ParticleSystem>();
		}

		// Exhausts reuse the muzzle containers, one per container, for turnExhaustOn and
		// turnExhaustOff.
		this.exhaustControllers = new ExhaustController[this.muzzleContainers.Length];
		for (int i = 0; i < muzzleContainers.Length; i++)
		{
			GameObject exhaustObject = Instantiate(Resources.Load("Effects/exhaust") as GameObject);
			exhaustObject.transform.parent = this.muzzleContainers[i];
			exhaustObject.transform.localPosition = Vector3.zero;
			exhaustObject.transform.localRotation = Quaternion.identity;
			this.exhaustControllers[i] = exhaustObject.GetComponent<ExhaustController>();
		}

		// Runs last, because it attaches the rider to bodyTransform and reads carType to decide
		// whether to hide it.
		SetRider();
	}

	public void turnExhaustOn()
	{
		foreach (ExhaustController controller in this.exhaustControllers)
		{
			controller.TurnOn();
		}
	}

	public void turnExhaustOff()
	{
		foreach (ExhaustController controller in this.exhaustControllers)
		{
			controller.TurnOff();
		}
	}

	public void enterDarkZone()
	{

	}

	public void enterLightZone()
	{

	}

	public void turnStopsOn()
	{
        // The stoplight object is switched on and off directly; braking, the stop-light check in
        // UpdateOpponent and makeVulnerable drive it.
        this.stoplight.SetActive(true); 
	}

	public void turnStopsOff()
	{
        this.stoplight.SetActive(false);
    }

	public RiderController SetRider()
	{
		// Instantiates General/Rider under bodyTransform with identity local transform. It then
		// points the FinalIK BipedIK solvers at named child transforms: spineIK and lookIK under
		// carTransform, hand targets under steeringTransform, foot targets under bodyTransform.
		// The hands therefore follow the steering wheel as it turns.
		GameObject riderGo = Instantiate(Resources.Load("General/Rider")) as GameObject;
		riderGo.transform.parent = bodyTransform;
		riderGo.transform.localScale = Vector3.one;
		riderGo.transform.localPosition = Vector3.zero;
		riderGo.transform.localRotation = Quaternion.identity;

		RootMotion.FinalIK.BipedIK bipedIK = riderGo.GetComponent<RootMotion.FinalIK.BipedIK>();
		bipedIK.solvers.spine.target = carTransform.FindChild("spineIK");
		// The spine only partly follows its target (weight 0.3), while hands and feet fully match
		// position and rotation.
		bipedIK.solvers.spine.SetIKPositionWeight(0.3f);
		bipedIK.solvers.spine.tolerance = 0.5f;
		bipedIK.solvers.spine.useRotationLimits = true;
		bipedIK.solvers.rightHand.target = steeringTransform.FindChild("rightHandIK");
		bipedIK.solvers.rightHand.SetIKPositionWeight(1);
		bipedIK.solvers.rightHand.SetIKRotationWeight(1);
		bipedIK.solvers.rightHand.bendModifierWeight = 0.5f;
		bipedIK.solvers.rightHand.bendModifier = RootMotion.FinalIK.IKSolverLimb.BendModifier.Arm;
		bipedIK.solvers.leftHand.target = steeringTransform.FindChild("leftHandIK");
		bipedIK.solvers.leftHand.SetIKPositionWeight(1);
		bipedIK.solvers.leftHand.SetIKRotationWeight(1);
		bipedIK.solvers.leftHand.bendModifierWeight = 0.5f;
		bipedIK.solvers.leftHand.bendModifier = RootMotion.FinalIK.IKSolverLimb.BendModifier.Arm;
		bipedIK.solvers.lookAt.target = carTransform.FindChild("lookIK");
		bipedIK.solvers.lookAt.SetIKPositionWeight(1);
		bipedIK.solvers.lookAt.bodyWeight = 0.1f;
		bipedIK.solvers.lookAt.headWeight = 1f;
		bipedIK.solvers.lookAt.eyesWeight = 0.5f;
		bipedIK.solvers.rightFoot.target = bodyTransform.FindChild("rightFootIK");
		bipedIK.solvers.rightFoot.SetIKPositionWeight(1);
		bipedIK.solvers.rightFoot.SetIKRotationWeight(1);
		bipedIK.solvers.rightFoot.bendModifierWeight = 0.5f;
		bipedIK.solvers.rightFoot.bendModifier = RootMotion.FinalIK.IKSolverLimb.BendModifier.Target;
		bipedIK.solvers.leftFoot.target = bodyTransform.FindChild("leftFootIK");
		bipedIK.solvers.leftFoot.SetIKPositionWeight(1);
		bipedIK.solvers.leftFoot.SetIKRotationWeight(1);
		bipedIK.solvers.leftFoot.bendModifierWeight = 0.5f;
		bipedIK.solvers.leftFoot.bendModifier = RootMotion.FinalIK.IKSolverLimb.BendModifier.Target;

		riderController = riderGo.GetComponent<RiderController>();
		riderController.carController = this;
		riderController.pelvisPivot = bodyTransform.FindChild("pelvisPos");
		riderController.spinePivot = carTransform.FindChild("spineIK");
		riderController.lookatPivot = carTransform.FindChild("lookIK");

		// The player's own rider is hidden, so only opponents show one.
		if (carType == CarType.PLAYER)
		{
			riderController.HideRider(true);
		}

		return riderController;
	}

	public void AIColliderStay(CollisionType collisionType, AIController aiController)
	{
		// Called on every frame of contact. A side contact changes lateral speed through the
		// handle*SideHit methods. A front contact caps speed at the AI's speed minus 1: at 80
		// against 60 the car drops to 59.
		if (collisionType == CollisionType.RIGHT)
		{
			handleRightSideHit();
		}
		else if (collisionType == CollisionType.LEFT)
		{
			handleLeftSideHit();
		}
		else
		{
			if (collisionType == CollisionType.FRONT && GameController.gameStatus == GameStatus.INGAME &&
				this.carStatus != CarStatus.CRASHED && this.carStatus != CarStatus.BLINKING)
			{
				// Player hit another AI's back
				// Player speed is set to enemy's speed - 1, so player doesn't snap
				this.currentSpeed = Mathf.Max(0f, Mathf.Min(this.currentSpeed, aiController.speed - 1f));

				// player's position is updated to be in the back of the enemy, doens't overlap
				Vector3 playerPos = this.carTransform.position;
				// Keeps the car behind the AI: AI at z 100 with halfLength 2 and own halfLength
				// 2.5 caps this car at z 95.5.
				playerPos.z = Mathf.Min(playerPos.z, aiController.aiTransform.position.z - aiController.halfLength - halfLength);
				this.carTransform.position = playerPos;
			}
		}
	}

	public void AIColliderExit()
	{
		// Restores normal lateral speed after side contacts and ends a SMALL_HIT so later contacts
		// are handled again.
		currentStrafeSpeed = carData.upgradedHandling;
		if (this.carStatus == CarStatus.SMALL_HIT)
		{
			this.carStatus = CarStatus.NORMAL;
		}
	}

	public void ExtraTimeColliderExit()
	{
		GameController.extraTimeRoadEnded();
	}

	public void ExtraTimeColliderEnter()
	{
		GameController.extraTimeRoadStarted();
	}

	public void AIColliderEnter(CollisionType collisionType, AIController aiController)
	{
		// Acts only in NORMAL status during STARTING or INGAME. Same direction and a speed lead
		// under 35 gives a small hit: 100 against 70 leads by 30. A larger lead, such as 120
		// against 70, or an oncoming AI is a full crash. A crashed same-direction AI met with a
		// lead of 35 or more matches no branch, so nothing happens.
		float enemyCarSpeed = aiController.speed;
		float speedDifference = this.currentSpeed - enemyCarSpeed;

		bool isSameDirection = aiController.isSameDirection;

		if (this.carStatus != CarStatus.NORMAL)
		{
			return;
		}
		if (GameController.gameStatus != GameStatus.INGAME && GameController.gameStatus != GameStatus.STARTING)
		{
			return;
		}


		if (isSameDirection && (speedDifference < 35f || aiController.isCrashed))
		{
			// small one-way car collision on the right side
			if (speedDifference < 35f && collisionType == CollisionType.RIGHT)
			{
				// Only the first contact with an uncrashed AI records a non-fatal crash; the AI is
				// marked crashed and given yRotation +1 here, -1 on the left.
				if (!aiController.isCrashed)
				{
					GameController.instance.recordCrash(collisionType, aiController, false);

					CameraController.instance.shakeCamera(this.currentSpeed);
					aiController.isCrashed = true;
					aiController.yRotation = 1f;
					aiController.switchStops(true);
					soundController.playFromPool(aiController.hornType);
					soundController.playFromPool(AudioType.HIT);
				}
			}
			// small one-way car collision on the left side
			else if (speedDifference < 35f && collisionType == CollisionType.LEFT)
			{
				if (!aiController.isCrashed)
				{
					GameController.instance.recordCrash(collisionType, aiController, false);

					CameraController.instance.shakeCamera(this.currentSpeed);
					aiController.isCrashed = true;
					aiController.yRotation = -1f;
					aiController.switchStops(true);
					soundController.playFromPool(aiController.hornType);
					soundController.playFromPool(AudioType.HIT);
				}
			}
			// small one-way car crash
			else if (speedDifference < 35f && collisionType == CollisionType.FRONT)
			{
				// SMALL_HIT blocks further enter handling until AIColliderExit; the position is
				// pushed behind the AI before the speed check.
				this.carStatus = CarStatus.SMALL_HIT;

				// Player hit another AI's back
				// player's position is updated to be in the back of the enemy, doens't overlap
				Vector3 playerPos = this.carTransform.position;
				playerPos.z = Mathf.Min(playerPos.z, aiController.aiTransform.position.z - aiController.halfLength - halfLength);
				this.carTransform.position = playerPos;

				if (!aiController.isCrashed)
				{
					GameController.instance.recordCrash(collisionType, aiController, false);

					// New speed is min(current, ai - (current - ai) * 0.5), not below zero: at 80
					// behind 60 it becomes 60 - 10 = 50.
					this.currentSpeed = Mathf.Max(0f, Mathf.Min(this.currentSpeed, aiController.speed - (this.currentSpeed - aiController.speed) * 0.5f));
					CameraController.instance.shakeCamera(this.currentSpeed);
					soundController.playFromPool(aiController.hornType);
					soundController.playFromPool(AudioType.HIT);

					aiController.isCrashed = true;
					aiController.switchStops(true);

					// The AI's yRotation sign follows which side this car is on, with a 5-unit
					// dead zone; the back-hit case uses 1 unit.
					float xDifference = this.carTransform.position.x - aiController.transform.position.x;
					if (xDifference > 5f)
					{
						aiController.yRotation = 1f;
					}
					else if (xDifference < -5f)
					{
						aiController.yRotation = -1f;
					}
					else
					{
						aiController.yRotation = 0;
					}
				}
			}
			// small one-way car collision with car behind
			else if (speedDifference < 35f && collisionType == CollisionType.BACK)
			{
				this.carStatus = CarStatus.SMALL_HIT;

				if (!aiController.isCrashed)
				{
					GameController.instance.recordCrash(collisionType, aiController, false);

					CameraController.instance.shakeCamera(this.currentSpeed);
					soundController.playFromPool(aiController.hornType);
					soundController.playFromPool(AudioType.HIT);

					// player hits another car's back
					aiController.speed = Mathf.Max(0f, this.currentSpeed - 2f);
					// Just above, the AI is set to this car's speed minus 2, not below zero.
					aiController.isCrashed = true;
					aiController.switchStops(true);

					float xDifference = this.carTransform.position.x - aiController.transform.position.x;
					if (xDifference > 1f)
					{
						aiController.yRotation = 1f;
					}
					else if (xDifference < -1f)
					{
						aiController.yRotation = -1f;
					}
					else
					{
						aiController.yRotation = 0;
					}
				}
			}
		}
		// crash occurs with same direction car but with high speed
		// OR crash with opposite direction car
		else
		{
			// Recorded as a fatal crash. The broken-glass flag is true when the AI is to the left,
			// and the particle plays at the struck side or at the front.
			GameController.instance.recordCrash(collisionType, aiController, true);
			GameController.instance.playerMadeCrash(collisionType);
			CameraController.instance.shakeCamera(this.currentSpeed);

			if (aiController.aiTransform.position.x < this.carTransform.position.x)
			{
				InGameController.instance.displayBrokenGlass(true);
			}
			else
			{
				InGameController.instance.displayBrokenGlass(false);
			}

			if (collisionType == CollisionType.RIGHT)
			{
				GameController.instance.playCrashParticleAtPos(transform.position + halfWidth * Vector3.right, true);
			}
			else if (collisionType == CollisionType.LEFT)
			{
				GameController.instance.playCrashParticleAtPos(transform.position - halfWidth * Vector3.right, true);
			}
			else
			{
				GameController.instance.playCrashParticleAtPos(transform.position + halfLength * Vector3.forward, true);
			}

			soundController.playFromPool(AudioType.CRASH);

			// The car takes the AI's speed, negated for an oncoming car; UpdatePlayer's CRASHED
			// branch decays speed only while it is positive.
			if (aiController.isSameDirection)
			{
				this.currentSpeed = enemyCarSpeed;
			}
			else
			{
				this.currentSpeed = -enemyCarSpeed;
			}

			soundController.fadeOutCarEngineVolume();
			aiController.isCrashed = true;
			aiController.switchStops(true);
		}
	}

	private void handleRightSideHit()
	{
		// Steering away from the contact (negative angle here) gives lateral speed 120, steering
		// into it gives 5; speed also drops 1.3 per second while touching.
		if (InputController.steeringAngle < 0)
		{
			this.currentStrafeSpeed = 120f;
		}
		else
		{
			this.currentStrafeSpeed = 5f;
		}

		this.currentSpeed -= 1.3f * Time.deltaTime;
	}

	private void handleLeftSideHit()
	{
		// Mirror of the right side: a positive steering angle moves away from a left-side contact.
		if (InputController.steeringAngle > 0)
		{
			this.currentStrafeSpeed = 120f;
		}
		else
		{
			this.currentStrafeSpeed = 5f;
		}

		this.currentSpeed -= 1.3f * Time.deltaTime;
	}

	private IEnumerator handleFrontSideHit()
	{
		this.carStatus = CarStatus.SMALL_HIT;
		yield return new WaitForSeconds(0.5f);
		if (this.carStatus == CarStatus.SMALL_HIT)
		{
			this.carStatus = CarStatus.NORMAL;
		}
	}

	private void realignPosition()
	{
		// Puts the car on x = 0 at the camera's z minus the current camera offsetZ, so it
		// reappears in view.
		carTransform.position = new Vector3(0, 0, CameraController.instance.transform.position.z - CameraController.instance.currentCameraSettings.offsetZ);
	}

	private void resetPosition()
	{
		carTransform.position = new Vector3(0, 0, 0);
	}

	public void resetCar()
	{
		// Restores start-of-run values: full position, rotation, speed, gear, gas timers,
		// steering, lights and engine sound.
		hasExtraLife = carData.hasExtraLife;
		carTransform.position = Vector3.zero;
		currentSpeed = baseSpeed;
		currentStrafeSpeed = carData.upgradedHandling;
		currentGear = 1;
		turnStopsOff();
		totalGasDuration = 0f;
		maxGasDuration = 0f;
		steeringAngle = 0f;
		carTransform.localEulerAngles = Vector3.zero;
		resetPosition();
		soundController.startCarEngineSound();
	}

	private void stopCar()
	{
		currentSpeed = 0f;
	}

	public void realignCar()
	{
		// Sets BLINKING first, so the car is invulnerable while it is moved back and restarted in
		// gear 1 at base speed.
		makeInvulnerable();
		realignPosition();
		currentSpeed = baseSpeed;
		currentStrafeSpeed = carData.upgradedHandling;
		currentGear = 1;
		turnStopsOff();
		soundController.startCarEngineSound();
	}

	private void makeInvulnerable()
	{
		// The blink timers are not cleared here; makeVulnerable zeroes them when blinking ends.
		carStatus = CarStatus.BLINKING;
		turnStopsOff();
	}

	private void makeVulnerable()
	{
		// Re-enables every renderer except the named light objects, which blinking never toggles,
		// then shows the rider again and turns the stoplight on.
		for (int i = 0, n = renderers.Length; i < n; i++)
		{
			if (renderers[i].gameObject.name != "light_ground" &&
				renderers[i].gameObject.name != "far_lights" &&
				renderers[i].gameObject.name != "stop_left" &&
				renderers[i].gameObject.name != "stop_right" &&
				renderers[i].gameObject.name != "stop_middle")
			{
				renderers[i].enabled = true;
			}
		}
		riderController.riderObj.SetActive(true);

		turnStopsOn();
		currentBlinkDuration = 0f;
		totalBlinkDuration = 0f;
		carStatus = CarStatus.NORMAL;
	}

	private void Update()
	{
		// Both car kinds update only while the menu is in game and play is not paused.
		if (MenuController.menuState != MenuState.INGAME)
		{
			return;
		}

		if (GameController.gameStatus == GameStatus.PAUSED)
		{
			return;
		}

		if (carType == CarType.PLAYER)
		{
			UpdatePlayer();
		}
		else
		{
			UpdateOpponent();
		}
	}

	private void UpdateOpponent()
	{
		if (carStatus == CarStatus.CRASHED)
		{
			// A crashed opponent coasts forward and loses 100 speed per second, so 60 reaches 0 in
			// 0.6 s.
			carTransform.Translate(new Vector3(0, 0, currentSpeed) * Time.deltaTime * speedFactor, Space.World);
			// Car's speed is reduced gradually
			currentSpeed = Mathf.Max(currentSpeed - Time.deltaTime * 100f, 0);
			return;
		}

		if (carStatus == CarStatus.BLINKING)
		{
			// Toggles renderers and rider every singleblinkDuration, skipping named lights, until
			// invulnerableDuration has passed.
			if (currentBlinkDuration > singleblinkDuration)
			{
				for (int i = 0, n = renderers.Length; i < n; i++)
				{
					if (renderers[i].gameObject.name != "light_ground" &&
						renderers[i].gameObject.name != "far_lights" &&
						renderers[i].gameObject.name != "stop_left" &&
						renderers[i].gameObject.name != "stop_right" &&
						renderers[i].gameObject.name != "stop_middle")
					{
						renderers[i].enabled = !renderers[i].enabled;
					}
				}
				riderController.riderObj.SetActive(!riderController.riderObj.activeSelf);

				currentBlinkDuration = 0f;
			}
			currentBlinkDuration += Time.deltaTime;
			totalBlinkDuration += Time.deltaTime;

			if (totalBlinkDuration >= invulnerableDuration)
			{
				makeVulnerable();
			}
		}

		// Takes samples until next is at or past the multiplayer game time or the buffer runs out;
		// each old next is cloned into previous, so the two bracket the current time.
		while (MultiplayerConnection.GameData.MultiplayerData.HasPositionDataLeft && (this.nextCarPositionData == null || this.nextCarPositionData.Time < GameController.multiplayerGameTime))
		{
			if (this.nextCarPositionData != null)
			{
				this.previousCarPositionData = this.nextCarPositionData.Clone();
			}

			this.nextCarPositionData = MultiplayerConnection.GameData.MultiplayerData.GetNextOppponentPosition();
		}

		// At least two samples are needed; a previous sample with negative time counts as not
		// ready.
		if (this.previousCarPositionData == null || this.previousCarPositionData.Time < 0)
		{
			return;
		}

		Vector3 oldPosition = carTransform.position;
		// t = (gameTime - prev.Time) / (next.Time - prev.Time); prev 1.0, next 1.1 and gameTime
		// 1.04 give t = 0.4. Mathf.Lerp clamps t to 0–1, so the car holds the last sample when the
		// buffer is empty.
		carTransform.position = new Vector3(
			Mathf.Lerp(this.previousCarPositionData.PosX, this.nextCarPositionData.PosX, (GameController.multiplayerGameTime - this.previousCarPositionData.Time) / (this.nextCarPositionData.Time - this.previousCarPositionData.Time)),
			0f,
			Mathf.Lerp(this.previousCarPositionData.PosZ, this.nextCarPositionData.PosZ, (GameController.multiplayerGameTime - this.previousCarPositionData.Time) / (this.nextCarPositionData.Time - this.previousCarPositionData.Time))
		);

		// Speed is derived from this frame's z step, the inverse of the player's forward formula:
		// 0.26 in 1/60 s gives 15.6 / 0.52 = 30.
		currentSpeed = (carTransform.position.z - oldPosition.z) / Time.deltaTime / speedFactor;

		// Yaw is lateral speed / 1.5 and roll is lateral speed / 2, with pitch taken from the
		// sample. A zero-length frame with no lateral movement gives 0/0 = NaN, and the method
		// then stops before the rotation, lights, opacity and score.
		Quaternion newRotation = Quaternion.Euler(nextCarPositionData.RotationX, (carTransform.position.x - oldPosition.x) / Time.deltaTime / 1.5f, (carTransform.position.x - oldPosition.x) / Time.deltaTime / 2f);
		if (float.IsNaN(newRotation.x))
		{
			return;
		}

		carTransform.rotation = Quaternion.Slerp(
			transform.rotation,
			newRotation,
			Time.deltaTime * 10f
		);

		// Braking pitches the player's nose to a positive x angle, so a recorded pitch between 0
		// and 180 lights the stoplight.
		if (nextCarPositionData.RotationX > 0 && nextCarPositionData.RotationX < 180)
		{
			turnStopsOn();

		}
		else
		{
			turnStopsOff();
		}

		shadowGameTransform.eulerAngles = new Vector3(0f, carTransform.eulerAngles.y, 0f);

		// Opacity = clamp((distance - 4) / 8, 0.3, 1): 6 apart gives 0.3, 10 gives 0.75, 12 or
		// more gives 1.
		float targetOpacity = Mathf.Clamp((Vector3.Distance(carTransform.position, GameController.carController.carTransform.position) - 4f) / 8f, 0.3f, 1f);
		SetOpacity(targetOpacity);

		GameController.opponentScore = nextCarPositionData.Score;
	}

	private void UpdatePlayer()
	{
		// Once crashed, or finished in multiplayer, the car coasts straight and upright, loses 100
		// speed per second while positive, and keeps recording in multiplayer.
		if (this.carStatus == CarStatus.CRASHED ||
			(ApplicationController.gameType == GameType.MULTIPLAYER && MultiplayerConnection.GameData.SelfFinished))
		{
			totalGasDuration = 0f;
			carTransform.eulerAngles = Vector3.zero;
			carTransform.Translate(new Vector3(0, 0, currentSpeed) * Time.deltaTime * speedFactor, Space.World);

			if (currentSpeed > 0f)
			{
				// Player's speed is reduced gradually
				currentSpeed = Mathf.Max(currentSpeed - Time.deltaTime * 100f, 0);
			}

            if (ApplicationController.gameType == GameType.MULTIPLAYER)
            {
                this.recordData();
            }

            return;
		}

		if (InputController.isBrakePressed && GameController.gameStatus == GameStatus.INGAME)
		{
			totalGasDuration = 0f;
			// Brakes at upgradedBraking per second; outside SMALL_HIT the speed never goes below
			// baseSpeed, so only a small hit lets it fall toward the realign threshold.
			currentSpeed = currentSpeed - cachedCarData.upgradedBraking * Time.deltaTime;
			if (this.carStatus != CarStatus.SMALL_HIT)
			{
				currentSpeed = Mathf.Max(currentSpeed, baseSpeed);
			}

			// Above base + 1 the brake pitches the nose down through xRotationSpeed; at base it
			// levels out.
			if (currentSpeed >= baseSpeed + 1)
				this.xRotationSpeed = 1f;
			else
				this.xRotationSpeed = 0;

			turnStopsOn();
		}
		else if ((InputController.isGasPressed || GameController.isNitroDown) && GameController.gameStatus == GameStatus.INGAME)
		{
			float tempSpeed = currentSpeed;

			totalGasDuration += Time.deltaTime;
			maxGasDuration = Mathf.Max(maxGasDuration, totalGasDuration);
			// Nitro multiplies acceleration by 4.
			float nitroSpeedFactor = GameController.isNitroActive ? 4f : 1f;

			if (!isChangingGear)
			{
				turnStopsOff();

				if (this.currentGear == 1)
				{
					currentSpeed = currentSpeed + Time.deltaTime * cachedCarData.upgradedAcceleration * nitroSpeedFactor;
				}
                else if (this.currentGear > 1)
				{
					// Acceleration is divided by currentGear + currentGear / 2 in integer
					// arithmetic: gear 2 gives 3, gear 3 gives 4, gear 4 gives 6.
					currentSpeed += Time.deltaTime * (cachedCarData.upgradedAcceleration / (this.currentGear + currentGear / 2)) * nitroSpeedFactor;
				}

				if (!GameController.isNitroActive)
				{
					// Without nitro, speed stops at max when it crosses it this frame, and a speed
					// already above max (left from nitro) is held rather than raised; with nitro
					// the cap is max + 50.
					if (tempSpeed <= cachedCarData.upgradedMaxSpeed && currentSpeed > cachedCarData.upgradedMaxSpeed)
					{
						currentSpeed = cachedCarData.upgradedMaxSpeed;
					}
					else if (tempSpeed > cachedCarData.upgradedMaxSpeed)
					{
						currentSpeed = tempSpeed;
					}
				}
				else
				{
					currentSpeed = Mathf.Min(currentSpeed, cachedCarData.upgradedMaxSpeed + 50);
				}
			}
		}
		else
		{
			totalGasDuration = 0f;
			turnStopsOff();
			xRotationSpeed = 0;
		}

		// Upshifts when speed passes the current gear's top: in the 40-step table, gear 1 above
		// 80. The counter stops at maxEngineGear, but the RPM coroutine and muzzle still run.
		if (currentSpeed > speedAtGears[currentGear + 1])
		{
			if (currentGear < cachedCarData.maxEngineGear)
			{
				currentGear++;
			}

			StartCoroutine(GearUp(rpmForSpeed()));
			playMuzzle();
		}

		// Downshifts only 20 below the gear's lower bound (gear 2 below 60), so speeds near a
		// boundary do not flip gears every frame.
		if (currentSpeed < speedAtGears[currentGear] - 20f)
		{
			if (currentGear > 1)
			{
				currentGear--;
			}

			StartCoroutine(GearDown(rpmForSpeed()));
			playMuzzle();
		}

		if (!isChangingGear)
		{
			// While a shift coroutine runs it owns currentRPM; otherwise RPM follows speed
			// directly.
			currentRPM = rpmForSpeed();
		}

		if (currentSpeed > baseSpeed && !isChangingGear)
		{
			// Above base speed the car loses 2 speed per second, even with gas held.
			currentSpeed = currentSpeed - 2 * Time.deltaTime;
		}

		if (GameController.gameStatus == GameStatus.INGAME)
		{
			steeringAngle = InputController.steeringAngle;
		}

		// At speed 50, zRotationSpeed = 4 + 50 * 0.4 = 24; steering 0.5 gives zRotationAngle 12
		// and a body roll of 12 * -0.4 = -4.8 degrees.
		zRotationSpeed = zRotationConstant + currentSpeed * zRotationFactor;
		yRotationSpeed = yRotationConstant + currentSpeed * yRotationFactor;

		zRotationAngle = steeringAngle * zRotationSpeed;
		yRotationAngle = steeringAngle * yRotationSpeed;
		// Braking pitch is xRotationSpeed * xRotationFactor * 0.1, so factor 10 gives 1 degree.
		xRotationAngle = xRotationSpeed * xRotationFactor * .1f;

		targetRotation = Quaternion.Euler(xRotationAngle, yRotationAngle, zRotationAngle * - zRotationFactor);

		// Steering-wheel yaw is steeringAngle * 150 / currentSpeed: steering 0.5 at speed 50 gives
		// 1.5 degrees, so the wheel turns less at higher speed.
		steeringTransform.localRotation = Quaternion.Lerp(
			steeringTransform.localRotation,
			Quaternion.Euler(steeringTransform.localEulerAngles.x, steeringAngle * (150f / currentSpeed), steeringTransform.localEulerAngles.z),
			Time.deltaTime * yanaYatmaSmooth
		);

		carTransform.rotation = Quaternion.Slerp(
			carTransform.rotation,
			targetRotation,
			Time.deltaTime * yanaYatmaSmooth
		);

		// Lateral speed comes from the roll angle times strafe speed times 0.002: 12 * 20 * 0.002
		// = 0.48 per second. Forward speed is currentSpeed * speedFactor.
		velocity = new Vector3(
			zRotationAngle * currentStrafeSpeed * 0.002f,
			0f,
			currentSpeed * speedFactor
		);

		// Car Position
		if (GameController.gameStatus != GameStatus.STARTING || ApplicationController.gameType != GameType.MULTIPLAYER || GameController.multiplayerGameTime > 0)
		{
			// Movement is held only during a multiplayer countdown before game time passes 0.
			// Height is tan(|roll|) * halfWidth * 0.5, so the tilted body is lifted off the road:
			// 4.8 degrees with halfWidth 1 gives about 0.042.
			carTransform.position = new Vector3(
				carTransform.position.x + velocity.x * Time.deltaTime,
				(Mathf.Tan(Mathf.Abs(Mathf.DeltaAngle(carTransform.eulerAngles.z, 0)) * Mathf.Deg2Rad) * halfWidth) * 0.5f,
				carTransform.position.z + velocity.z * Time.deltaTime
			);

		}

		// The shadow copies only yaw, so it stays flat on the road.
		shadowGameTransform.eulerAngles = new Vector3(0f, carTransform.eulerAngles.y, 0f);

		this.checkRoadCollission();

		soundController.setCarEngineSoundPitch(currentRPM / maxRPM + 0.8f);

		// In two-lane endless mode, x below -0.5 counts as the opposite lane; the current streak
		// resets on leaving it while the final total keeps growing.
		if (ApplicationController.gameType == GameType.ENDLESS && ApplicationController.laneType == LaneType.TWOLANES)
		{
			if (carTransform.position.x < -0.5f)
			{
				GameController.currentOppositeLaneDuration += Time.deltaTime;
				GameController.finalWrongLaneDuration += Time.deltaTime;
			}
			else
			{
				GameController.currentOppositeLaneDuration = 0;
			}
		}

		// track boost duration
		if (currentSpeed >= 100)
		{
			GameController.finalHighspeedDuration += Time.deltaTime;
		}

		for (int i = 0; i < 2; i++)
		{
			// Rotate tires
			float tireRotationSpeed = currentSpeed * speedFactor * Time.deltaTime / 0.287f * 20;
			// Only the first two tires turn; each frame's angle is the forward distance divided by
			// 0.287, times 20.
			tires[i].Rotate(tireRotationSpeed, 0, 0);
		}

		if (MenuController.menuState != MenuState.INGAME)
		{
			return;
		}

		if (carStatus == CarStatus.BLINKING)
		{
			// Same blink toggle as opponents: every singleblinkDuration, named lights excluded,
			// ending with makeVulnerable after invulnerableDuration.
			if (currentBlinkDuration > singleblinkDuration)
			{
				for (int i = 0, n = renderers.Length; i < n; i++)
				{
					if (renderers[i].gameObject.name != "light_ground" &&
						renderers[i].gameObject.name != "far_lights" &&
						renderers[i].gameObject.name != "stop_left" &&
						renderers[i].gameObject.name != "stop_right" &&
						renderers[i].gameObject.name != "stop_middle")
					{
						renderers[i].enabled = !renderers[i].enabled;
					}
				}
				riderController.riderObj.SetActive(!riderController.riderObj.activeSelf);

				currentBlinkDuration = 0f;
			}
			currentBlinkDuration += Time.deltaTime;
			totalBlinkDuration += Time.deltaTime;

			if (totalBlinkDuration >= invulnerableDuration)
			{
				makeVulnerable();
			}
		}

		// When speed is almost reduced to zero, car is realigned in the roadside
		if (currentSpeed < 10f && GameController.gameStatus != GameStatus.STARTING &&
			carStatus != CarStatus.CRASHED && carStatus != CarStatus.BLINKING)
		{
			// Below speed 10, outside STARTING and not crashed or blinking, the car is realigned;
			// realignCar sets BLINKING, so this does not repeat next frame.
			realignCar();
		}

		if (currentSpeed > 60f)
		{
			// Adds speed³ * 1e-6 per frame, scaled by timeScale and not deltaTime: at 100 that is
			// 1 per frame.
			GameController.selfScore += currentSpeed * currentSpeed * currentSpeed * 0.000001f * Time.timeScale;
		}

		recordData();
	}

	public void recordData()
	{
        // Appends five floats per sample in this order: game time, x, z, pitch, score.
        // UpdateOpponent reads the same fields back from its samples.
        if (ApplicationController.gameType == GameType.MULTIPLAYER && GameController.isRecording &&
				lastPositionSend < Time.time - 0.1f)
		{
			lastPositionSend = Time.time;

            GameController.multiplayerDataCar.Add(GameController.multiplayerGameTime);
            GameController.multiplayerDataCar.Add(carTransform.position.x);
            GameController.multiplayerDataCar.Add(carTransform.position.z);
            GameController.multiplayerDataCar.Add(carTransform.eulerAngles.x);
            GameController.multiplayerDataCar.Add(GameController.selfScore);
        }
	}

	public Vector3 getPosition()
	{
		return carTransform.position;
	}

	public float getDistance()
	{
		// Distance is z divided by 1000.
		return carTransform.position.z / 1000;
	}

	public Rect rect
	{
		get
		{
			// The car's footprint on the x–z plane, centred on its position, for overlap tests.
			return new Rect(carTransform.position.x - halfWidth, carTransform.position.z - halfLength, halfWidth * 2, halfLength * 2);
		}
	}

	private void checkRoadCollission()
	{
		// check if car is able to hit road side collider
		if (!canHitRoadSide)
		{
			// Re-arms the road-side latch only when x is at least 0.25 inside both edges.
			if (carTransform.position.x < availableRoadWidth - 0.25f)
			{
				if (carTransform.position.x > -availableRoadWidth + 0.25f)
				{
					canHitRoadSide = true;
				}
			}
		}
			
		// check if car is colliding with road side
		if (carTransform.position.x > availableRoadWidth)
		{
			// realign the car to it's road position
			carTransform.position = new Vector3(availableRoadWidth, carTransform.position.y, carTransform.position.z);
			// Past an edge the car is clamped back and straightened; on the first contact, speed
			// under 50 gives hitRoadSide, otherwise a crash on that side.
			carTransform.rotation = Quaternion.identity;

			if (canHitRoadSide)
			{
				canHitRoadSide = false;
				if (currentSpeed < 50)
				{
					hitRoadSide();

				}
				else
				{
					crash(CollisionType.RIGHT);
				}
			}
		}
		else if (carTransform.localPosition.x < -availableRoadWidth)
		{
			carTransform.position = new Vector3(-availableRoadWidth, carTransform.position.y, carTransform.position.z);
			carTransform.rotation = Quaternion.identity;

			if (canHitRoadSide)
			{
				canHitRoadSide = false;

				if (currentSpeed < 50)
				{
					hitRoadSide();
				}
				else
				{
					crash(CollisionType.LEFT);
				}
			}
		}
	}

	private void hitRoadSide()
	{
		CameraController.instance.shakeCamera(currentSpeed);
		totalGasDuration = 0;
		// Drops 15 speed but not below base: 45 with base 40 gives 40.
		currentSpeed = Mathf.Max(baseSpeed, currentSpeed - 15f);
		soundController.playFromPool(AudioType.HIT);
	}

	private void crash(CollisionType collisionType)
	{
		// Recorded as a fatal crash with no AI. The broken-glass flag is false for the right edge
		// and true for the left. Speed drops to zero and the engine fades; carStatus is not
		// changed here.
		GameController.instance.recordCrash(collisionType, null, true);
		GameController.instance.playerMadeCrash(collisionType);
		CameraController.instance.shakeCamera(currentSpeed);

		if (collisionType == CollisionType.RIGHT)
		{
			InGameController.instance.displayBrokenGlass(false);
			GameController.instance.playCrashParticleAtPos(transform.position + halfWidth * Vector3.right, true);
		}
		else if (collisionType == CollisionType.LEFT)
		{
			InGameController.instance.displayBrokenGlass(true);
			GameController.instance.playCrashParticleAtPos(transform.position - halfWidth * Vector3.right, true);
		}
		else
		{
			GameController.instance.playCrashParticleAtPos(transform.position + halfLength * Vector3.forward, true);
		}

		soundController.playFromPool(AudioType.CRASH);
		currentSpeed = 0f;
		soundController.fadeOutCarEngineVolume();
	}

	private IEnumerator GearUp(float newRPM)
	{
		// The target is computed once, in the new gear. RPM falls by upgradedAcceleration * 170
		// per second, one step each frame, until at or below it. Overlapping shifts share
		// isChangingGear, so the first to finish clears it.
		this.isChangingGear = true;

		while (currentRPM > newRPM)
		{
			currentRPM = currentRPM - cachedCarData.upgradedAcceleration * Time.deltaTime * 170f;
			yield return new WaitForEndOfFrame();
		}

		this.isChangingGear = false;
	}

	private IEnumerator GearDown(float newRPM)
	{
		// Mirror of GearUp: RPM rises toward the lower gear's higher value at the same rate.
		this.isChangingGear = true;

		while (currentRPM < newRPM)
		{
			currentRPM = currentRPM + cachedCarData.upgradedAcceleration * Time.deltaTime * 170f;
			yield return new WaitForEndOfFrame();
		}

		this.isChangingGear = false;
	}

	private IEnumerator changeGear(float newRPM)
	{
		this.isChangingGear = true;

		while (currentRPM > newRPM)
		{
			currentRPM = currentRPM - cachedCarData.upgradedAcceleration * Time.deltaTime * 170f;
			yield return new WaitForEndOfFrame();
		}

		this.isChangingGear = false;
	}

	private void playMuzzle()
	{
		// Muzzle effects play only at a quality level above zero.
		if (DataController.instance.qualityLevel > 0)
		{
			for (int i = 0; i < muzzleParticleSystems.Length; i++)
			{
				muzzleParticleSystems[i].Play();
			}
		}
	}

	private float rpmForSpeed()
	{
		float rpm;
		// Gear 1 maps its span to 500–3000 and higher gears to 2000–3000. In the 40-step table,
		// gear 2 at speed 100 gives 1000 * (100 - 80 + 1) / 40 + 2000 = 2525. A max speed of 1 or
		// less uses the single-gear form.
		if (cachedCarData.upgradedMaxSpeed > 1)
		{
			if (currentGear == 1)
			{
				rpm = (2500) * ((currentSpeed - speedAtGears[currentGear] + 1) / (speedAtGears[currentGear + 1] - speedAtGears[currentGear])) + 500;
			}
			else if (currentGear > 1)
			{
				rpm = 1000 * ((currentSpeed - speedAtGears[currentGear] + 1) / (speedAtGears[currentGear + 1] - speedAtGears[currentGear])) + 2000;
			}
			else
				rpm = 0;
		}
		else
			rpm = 2500 * ((currentSpeed - speedAtGears[1] + 1) / speedAtGears[2]) + 500;

		return rpm;
	}
}

/*
 * Runs one pooled traffic car each frame. It moves the car along z at its speed and slows it
 * behind a slower car ahead that the traffic controller reports. It sometimes shifts the car to a
 * nearby lane with a blinker, and tests its footprint against the player car to report enter, stay
 * and exit contacts. A crashed car slows, spins, then flickers for a second before being handed
 * back for reuse. Setup must run before Update, because it caches the player car and transform
 * used everywhere else.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AIController : MonoBehaviour {
   	public Transform aiTransform;
   	[NonSerialized] public bool isSameDirection = true;
	public Transform lightProbeAnchor;

	public float halfLength;
	public float halfWidth;
	
	public bool canSwitchLane = true;

	[NonSerialized] public int currentLaneIndex;

	private float previousLanePosition;

	private Transform playerTransform;

	[NonSerialized] public TrafficController trafficController;
	private CarController carController;

	/// <summary>
	/// Each frame Update moves z by speed * deltaTime * 0.52, so speed 20 at 60 fps moves about
	/// 0.173 units per frame.
	/// </summary>
	[NonSerialized] public float speed;
	[NonSerialized] public bool isColliderEnabled = true;
	[NonSerialized] public bool didSwitchLane;

	public Transform[] tireTransforms;
	public Transform shadowTransform;

	public AIType type;

	/// <summary>
	/// After a crash, the renderers toggle each time more than this much time has built up; the car
	/// is released once the flicker totals invulnerableDuration.
	/// </summary>
	private float singleblinkDuration = 0.1f;
	private float invulnerableDuration = 1f;

	[NonSerialized] public bool willSwitchLane;
	[NonSerialized] public bool isActive;

	[NonSerialized] public bool canGiveScore = true;
	[NonSerialized] public float yRotation;

	private bool _canBlink;
	private bool _isCrashed;

	public AudioType hornType;

	private int checkFrontCarTimer;
	private AIController frontCar;
	[NonSerialized] public float currentBlinkDuration;
	[NonSerialized] public float totalBlinkDuration;

	private void OnDrawGizmosSelected() {
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(transform.position + new Vector3(0f, 0.75f, 0f), new Vector3(halfWidth * 2f, 1.5f, halfLength * 2f));
	}

	/// <summary>
	/// The light probe anchor is detached so it can be tweened between the light and dark zone
	/// positions apart from the car. Blinking needs both blinkers assigned, and tires turn only at
	/// quality level 2.
	/// </summary>
	public void Setup() {
		carController = GameController.carController;
		playerTransform = carController.transform;
		aiTransform = transform;
		
		lightProbeAnchor.parent = null;
		lightProbeAnchor.position = LevelController.instance.lightZoneTransform.position;

		renderer.sharedMaterial.shader = Shader.Find("Mobile/Diffuse");
		
		if (blinkerLeft != null && blinkerRight != null) {
			_canBlink = true;
		}

		if (DataController.instance.qualityLevel == 2) {
			shouldTiresRotate = true;
		}
	}

	/// <summary>
	/// Setting true records signalsBeginTime, so the hazard blink phase starts at zero, and in
	/// multiplayer it also stores the current offset. Setting false only clears the flag.
	/// </summary>
	public bool isCrashed {
		set {
			_isCrashed = value;

			if (value) {
				signalsBeginTime = Time.time;

				if (ApplicationController.gameType == GameType.MULTIPLAYER) {
					multiplayerCrashedOffsets.Add(multiplayerOffset);
				}
			}
		}
		get {
			return _isCrashed;
		}
	}

	/// <summary>
	/// Oncoming cars are turned 180 degrees, and their shadow is mirrored on x to match the flipped
	/// body.
	/// </summary>
	public void setSameDirection(bool isSame)
	{
		isSameDirection = isSame;

		if (isSame) {
			aiTransform.eulerAngles = new Vector3(0f, 0f, 0f);
			shadowTransform.localScale = Vector3.one;
		} else {
			aiTransform.eulerAngles = new Vector3(0f, 180f, 0f);
			shadowTransform.localScale = new Vector3(-1f, 1f, 1f);
		}
	}

	private bool isCollidingFrontCar(AIController otherCar) {
		if (aiTransform.position.z + halfLength >= otherCar.transform.position.z - otherCar.halfLength) {
			return true;
		}

		return false;
	}

	public void enterDarkZone() {
		Go.to(lightProbeAnchor, 0.15f, new GoTweenConfig().position(LevelController.instance.darkZoneTransform.position));
	}

	public void enterLightZone() {
		Go.to(lightProbeAnchor, 0.15f, new GoTweenConfig().position(LevelController.instance.lightZoneTransform.position));
	}

	/// <summary>
	/// The gap is bumper to bumper along the direction of travel. The lerp factor 10/(10+10*gap)
	/// gives 1 at gap 0, 0.5 at gap 1 and 0.1 at gap 9; a negative gap clamps to factor 1. Aiming 3
	/// below the front car's speed keeps opening the gap. Brake lights stay as they are while a
	/// slower car is 25 or more away.
	/// </summary>
	private void checkFrontCar() {
		frontCar = trafficController.getNextCar(this);

		if (frontCar != null) {
			float fspeed = frontCar.speed;

			if (fspeed < speed) { //Just check slower cars
				float distance;

				if (isSameDirection) {
					distance = frontCar.aiTransform.position.z - frontCar.halfLength - aiTransform.position.z - halfLength;
				} else {
					// Oncoming cars travel toward -z, so the car in front sits at a smaller z.
					distance = aiTransform.position.z - frontCar.halfLength - frontCar.aiTransform.position.z - halfLength;
				}

				if (distance <  25f) {
					speed = Mathf.Lerp(speed, frontCar.speed - 3f, 10f / (10f + Mathf.Max(0f, distance * 10f)));

					switchStops(true);
				}
			} else {
				switchStops(false);
			}
		}
	}

	/// <summary>
	/// Only the left light's state is checked, because both are always set together.
	/// </summary>
	public void switchStops(bool isOn) {
		if (stopsLeft.enabled != isOn) {
			stopsLeft.enabled = isOn;
			stopsRight.enabled = isOn;
		}
	}

	public void switchSignals(bool isOn) {
		if (blinkerLeft != null) {
			blinkerLeft.enabled = isOn;
			blinkerRight.enabled = isOn;
		}
	}

	/// <summary>
	/// Lanes run from 0 to 3. An edge lane moves inward, lane 2 moves to 3 in two-lane mode, and
	/// any other lane picks +1 or -1 with equal odds, so lane 1 gives 0 or 2.
	/// </summary>
	private int findLaneToSwitch() {
		if (currentLaneIndex == 0) {
			return 1;
		}

		if (currentLaneIndex == 3) {
			return 2;
		}

		if (currentLaneIndex == 2 && ApplicationController.laneType == LaneType.TWOLANES) {
			return 3;
		}

		if (UnityEngine.Random.Range(0, 2) == 1) {
			return currentLaneIndex + 1;
		} 

		return currentLaneIndex - 1;
	}

	private void handleLaneChange() {
		// distanceToPlayer comes from the end of the previous Update. didSwitchLane is set before
		// the area check, so a blocked switch is not tried again.
		if (willSwitchLane && !didSwitchLane && distanceToPlayer < 77f) {
			int toSwitch = findLaneToSwitch();

			if (toSwitch != currentLaneIndex) {
				didSwitchLane = true;
				
				// If any car is found around this car's z in the target lane, the move is
				// cancelled.
				AIController competingCar = trafficController.getAICarInArea(toSwitch, positionZ, halfLength, halfLength, -55f, 110f);

				if (competingCar == null) {
					changeLane(toSwitch);
				}
			}
		}
	}

	private float signalsBeginTime;

	private float laneChangeMovementBeginTime;
	private float laneChangeDuration = 3f;

	private float blinkerDuration = 0.3f;

	/// <summary>
	/// The coroutine reads the start time, the start x and the new lane index on every frame.
	/// </summary>
	private void changeLane(int newLaneIndex) {
		currentLaneIndex = newLaneIndex;
		laneChangeMovementBeginTime = Time.time;
		previousLanePosition = aiTransform.position.x;

		StartCoroutine(changeLaneMovement());
	}

	/// <summary>
	/// The blinker on the side of travel (left when the target x is smaller) is on for 0.3 s and
	/// off for 0.3 s. For example, at elapsed 0.7, 0.7 % 0.6 = 0.1 &lt; 0.3, so it is on. A crash
	/// ends the loop early.
	/// </summary>
	private IEnumerator changeLaneMovement() {
		while (!isCrashed && Time.time <= laneChangeMovementBeginTime + laneChangeDuration) {
			float elapsedTime = Time.time - laneChangeMovementBeginTime;
			float newX = trafficController.lanePositions[currentLaneIndex];

			if (newX < previousLanePosition) {
				if (elapsedTime % (blinkerDuration * 2f) < blinkerDuration) {
					if (blinkerLeft.enabled == false) {
						blinkerLeft.enabled = true;
					}
				} else {
					if (blinkerLeft.enabled == true) {
						blinkerLeft.enabled = false;
					}
				}
			} else {
				if (elapsedTime % (blinkerDuration * 2f) < blinkerDuration) {
					if (blinkerRight.enabled == false) {
						blinkerRight.enabled = true; 
					}
				} else {
					if (blinkerRight.enabled == true) {
						blinkerRight.enabled = false;
					}
				}
			}

			Vector3 newPosition = aiTransform.position;
			// Lerp clamps t at 1, so a late frame lands exactly on the lane position.
			newPosition.x = Mathf.Lerp(previousLanePosition, newX, (Time.time - laneChangeMovementBeginTime) / laneChangeDuration);

			aiTransform.position = newPosition;

			yield return null;
		}

		// Blinkers are turned off once the 3-second move ends or the car crashes, whichever side
		// was used.
		blinkerLeft.enabled = false;
		blinkerRight.enabled = false;
	}

	public MeshRenderer[] renderers;
	public Renderer blinkerLeft, blinkerRight;
	public Renderer stopsLeft, stopsRight;
	
	private float positionZ, distanceX;
	private float playerPositionZ, distanceToPlayer;

	private bool isPlayerFront = true;
	private bool isPlayerBehind;
	private bool isColliding;

	private bool shouldTiresRotate;

	/// <summary>
	/// A footprint on the x/z plane; the Rect's y holds world z.
	/// </summary>
	public Rect rect {
		get {
			return new Rect(aiTransform.position.x - halfWidth, aiTransform.position.z - halfLength, halfWidth * 2f, halfLength * 2f);
		}
	}

	private CollisionType lastCollision = CollisionType.NONE;

	/// <summary>
	/// On the first overlapping frame, the side is chosen by the axis with the smaller penetration.
	/// For example, top 0.5, bottom 4, left 2 and right 3 give front/back, decided by comparing
	/// centers. That side then stays fixed: Enter fires once, Stay fires each frame after, and Exit
	/// fires once when the overlap ends or the collider is disabled.
	/// </summary>
	private void checkCollisions() {
		Rect playerRect = carController.rect;
		Rect trafficRect = rect;

		if (isColliderEnabled && trafficRect.Overlaps(playerRect)) {
			if (lastCollision == CollisionType.NONE) {
				float toLeft = playerRect.max.x - trafficRect.min.x;
				float toRight = trafficRect.max.x - playerRect.min.x;
				float toTop = trafficRect.max.y - playerRect.min.y;
				float toBottom = playerRect.max.y - trafficRect.min.y;

				if (Mathf.Min(toTop, toBottom) < Mathf.Min(toRight, toLeft)) {
					if (trafficRect.center.y > playerRect.center.y) {
						lastCollision = CollisionType.FRONT;
					} else {
						lastCollision = CollisionType.BACK;
					}
				} else if (trafficRect.center.x > playerRect.center.x) {
					lastCollision = CollisionType.RIGHT;
				} else {
					lastCollision = CollisionType.LEFT;
				}

				carController.AIColliderEnter(lastCollision, this);
			} else {
				carController.AIColliderStay(lastCollision, this);
			}
		} else {
			 if (lastCollision != CollisionType.NONE) {
				lastCollision = CollisionType.NONE;

				carController.AIColliderExit();
			}
		}
	}

	private void LateUpdate() {
		// No contact is reported with the player while the car is inactive or slower than 6.
		if (!isActive || speed < 6f) {
			return;
		}

		checkCollisions();
	}

	public int multiplayerIndex;
	public float multiplayerPositionMin;
	public float multiplayerPositionMax;
	public float multiplayerSinOffset;
	public float multiplayerXOffset;

	public List<int> multiplayerCrashedOffsets = new List<int>();

	public int multiplayerOffset;

	private void Update() {
		if (!isActive) {
			return;
		}

		if (shouldTiresRotate) {
			int i;
			for (i = 0; i < tireTransforms.Length; i++) {
				float v = speed * Time.deltaTime * 20f;
				tireTransforms[i].Rotate(v, 0f, 0f);
			}
		}

		// In multiplayer this code moves the car only after it has crashed.
		if (ApplicationController.gameType != GameType.MULTIPLAYER || isCrashed) {
			Vector3 auxMovement = aiTransform.position;
			
			if (isSameDirection) {
				auxMovement.z += speed * Time.deltaTime * 0.52f;
			} else {
				auxMovement.z -= speed * Time.deltaTime * 0.52f;
			}
			
			aiTransform.position = auxMovement;
		}


		// Following, lane changes and pool release happen only outside multiplayer, and only
		// same-direction cars change lanes.
		if (ApplicationController.gameType != GameType.MULTIPLAYER) {
			checkFrontCar();

			if (isSameDirection) {
				handleLaneChange();
			}
		
			// Leaving the window 15 behind to 225 ahead of the player returns the car to the pool,
			// and closes any player contact still recorded.
			if (aiTransform.position.z < playerTransform.position.z - 15f || aiTransform.position.z > playerTransform.position.z + 225f) {
				if (lastCollision != CollisionType.NONE) {
					lastCollision = CollisionType.NONE;
					carController.AIColliderExit();
				}
				trafficController.makeReusable(this);

				return;
			}
		}

		if (isCrashed) {
			if (speed > 0f) {
				// Speed falls by 20 per second, so 30 reaches 0 in 1.5 s. Meanwhile same-direction
				// cars yaw and drift sideways in proportion to yRotation.
				speed = Mathf.Max(0f, speed - Time.deltaTime * 20f);

				if (isSameDirection) {
					aiTransform.Rotate(new Vector3(0f, yRotation * 5f * Time.deltaTime, 0f), Space.Self);
					aiTransform.position += new Vector3(yRotation * Time.deltaTime, 0f, 0f);
				}
			}

			// Flicker starts at once in multiplayer, otherwise when speed drops below 5 or the car
			// passes x = ±6.
			if (ApplicationController.gameType == GameType.MULTIPLAYER || speed < 5f || aiTransform.position.x > 6f || aiTransform.position.x < -6f) {
				if (currentBlinkDuration > singleblinkDuration) {
					int i, length = renderers.Length;
					
					for (i = 0; i < length; i++) {
						renderers[i].enabled = !renderers[i].enabled;
					}
					
					currentBlinkDuration = 0f;
				}
				
				currentBlinkDuration += Time.deltaTime;
				totalBlinkDuration += Time.deltaTime;

				// The early return below keeps running every frame after release as well.
				if (totalBlinkDuration >= invulnerableDuration) {
					if (ApplicationController.gameType != GameType.MULTIPLAYER) {
						trafficController.makeReusable(this);
					}

					if (lastCollision != CollisionType.NONE) {
						lastCollision = CollisionType.NONE;
						carController.AIColliderExit();
					}
				}

				return;
			} else {
				// Until the flicker starts, both blinkers flash in step, timed from
				// signalsBeginTime.
				if (_canBlink) {
					float elapsedTime = Time.time - signalsBeginTime;
					
					if (elapsedTime % (blinkerDuration * 2f) < blinkerDuration) {
						blinkerLeft.enabled = true;
						blinkerRight.enabled = true;
					} else {
						blinkerLeft.enabled = false;
						blinkerRight.enabled = false;
					}
				}
			}
		}

		positionZ = aiTransform.position.z;
		playerPositionZ = playerTransform.position.z;
		// The car's front end minus the player's z; below -0.5 means the whole front has fallen
		// behind the player.
		distanceToPlayer = positionZ - playerPositionZ + halfLength;

		// canGiveScore is cleared on the first qualifying pass whether or not it counts as near,
		// so each car is scored at most once.
		if (carController.currentSpeed > 100f && carController.carStatus == CarStatus.NORMAL && canGiveScore && positionZ > 0f && distanceToPlayer < -0.5f) {
			distanceX = Mathf.Abs(aiTransform.position.x - playerTransform.position.x);
			canGiveScore = false;

			// The threshold is the two half widths plus 0.8, so half widths of 1 and 1 give 2.8.
			// The sign sent is +1 when the traffic car is at the larger x.
			if (distanceX < halfWidth + carController.halfWidth + 0.8f) {
				//Near pass
				if (aiTransform.position.x > playerTransform.position.x) {
					GameController.playerMadeNearPass(1f);
				} else {
					GameController.playerMadeNearPass(-1f);
				}

				SoundController.instance.playFromPool(AudioType.NEAR_PASS);
			}
		}
	}
}

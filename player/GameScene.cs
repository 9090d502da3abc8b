// The "game" scene (racing) and the Resources prefabs it loads: themes with their road tiles, the traffic, the cars
// of the car list, the rider and the effects. Panels start closed; what GameController.carReady switches on starts off.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	static void RegisterGamePrefabs() {
		Player.RegisterScene("game", Game);
		foreach (string level in new[] { "village", "desert", "city", "winter" }) {
			Player.RegisterPrefab("Theme/" + level, () => Theme(level));
			Player.RegisterPrefab("Theme/" + level + "Low", () => Theme(level + "Low"));
		}
		Player.RegisterPrefab("General/TrafficControllerLow", Traffic);
		foreach (string model in CarModels()) Player.RegisterPrefab("Cars/" + model, () => Car(model));
		Player.RegisterPrefab("General/Rider", Rider);
		Player.RegisterPrefab("Particles/crashParticle", () => Make("crashParticle", null, typeof(ParticleSystem)));
		Player.RegisterPrefab("Effects/muzzle", () => Make("muzzle", null, typeof(ParticleSystem)));
		Player.RegisterPrefab("Effects/exhaust", () => Make("exhaust", null, typeof(ExhaustController)));
	}

	/// <summary>The models of the car list (ApplicationController's inspector data).</summary>
	static IEnumerable<string> CarModels() {
		TextAsset list = Resources.Load<TextAsset>("ApplicationController");
		return list == null ? new string[0] : JObject.Parse(list.text)["cars"].Select(car => (string)car["model"]).ToList();
	}

	static void Game() {
		// Start runs in this order: carReady reads the control mode that InputController.Start takes from the
		// settings, and the others' Start read the car that GameController.Start makes.
		Transform canvas = Make("Canvas", null).transform;
		InputController input = Part<InputController>(canvas);
		foreach (ControlModeMapping mapping in input.controlModeMappings) {
			mapping.rootGO = Make(mapping.id, input.transform);
			mapping.nitroFGGO = Make("nitroFG", mapping.rootGO.transform, typeof(Image));
		}
		input.exitButtonGO = Closed("exitButtonGO", input.transform);
		input.exitButtonConfirmationGO = Closed("exitButtonConfirmationGO", input.transform);
		GameController game = Part<GameController>(null);
		game.finishLinePrefab = Resources.Load<GameObject>("General/FinishLine");
		game.waitingOpponentGO = Closed("waitingOpponentGO", canvas);
		game.connectionLostLabel = Closed("connectionLostLabel", canvas);

		CameraController camera = Part<CameraController>(null, false);
		camera.cam = Make("Camera", camera.transform, typeof(Camera)).GetComponent<Camera>();
		camera.cam.tag = "MainCamera";
		camera.skyboxGO = Make("skybox", camera.transform, typeof(MeshRenderer));
		Part<SoundController>(null, false);

		InGameController hud = Part<InGameController>(canvas, false);
		hud.nearPassTexts = Enumerable.Range(0, 3).Select(i => Make("nearPass" + i, hud.transform, typeof(Text), typeof(Shadow)).GetComponent<Text>()).ToArray();
		hud.brokenGlassLeftGO = Closed("brokenGlassLeftGO", hud.transform, typeof(RawImage));
		hud.brokenGlassRightGO = Closed("brokenGlassRightGO", hud.transform, typeof(RawImage));
		Part<ExtraLifeUIController>(canvas, false);
		GameOverController gameOver = Part<GameOverController>(canvas, false);
		gameOver.container = Closed("container", gameOver.transform);
		Settings(canvas);
		PauseController pause = Part<PauseController>(canvas);
		pause.container = Closed("container", pause.transform);

		// The strips are its children, so they go when a mode without the clock switches it off.
		ExtraTimeController extraTime = Part<ExtraTimeController>(null, false);
		extraTime.extraTimes = Enumerable.Range(0, 3).Select(i => Make("ExtraTime" + i, extraTime.transform, typeof(ExtraTime), typeof(MeshFilter)).GetComponent<ExtraTime>()).ToList();

		FreeModeSettingsController freeMode = Part<FreeModeSettingsController>(canvas);
		freeMode.container = Closed("container", freeMode.transform);
		MultiplayerUIController multiplayer = Part<MultiplayerUIController>(canvas);
		multiplayer.multiplayerContainer = Closed("multiplayerContainer", multiplayer.transform);
		multiplayer.endingSelfNewHighScore = Closed("endingSelfNewHighScore", multiplayer.transform);
		TutorialController tutorial = Part<TutorialController>(canvas);
		tutorial.container = Closed("container", tutorial.transform);
		tutorial.controlsGO = Closed("controlsGO", tutorial.container.transform);
		tutorial.highSpeedGO = Closed("highSpeedGO", tutorial.container.transform);
		tutorial.nitroGO = Closed("nitroGO", tutorial.container.transform);

		LoadingController loading = Part<LoadingController>(canvas);
		loading.container = Closed("container", loading.transform);
		TicketStoreController tickets = Part<TicketStoreController>(canvas);
		tickets.container = Closed("container", tickets.transform);
		foreach (TicketPack pack in tickets.ticketPacks) pack.container = Make(pack.id, tickets.container.transform);
		PopupController popup = Part<PopupController>(canvas);
		popup.container = Closed("container", popup.transform).transform;
		popup.usableButtons = Enumerable.Range(0, 2).Select(i => {
			GameObject button = Closed("button" + i, popup.container, typeof(Image), typeof(Button));
			return new PopupButton { gameObject = button, buttonSprite = button.GetComponent<Image>(), buttonLabel = Make("label", button.transform, typeof(Text)).GetComponent<Text>() };
		}).ToList();
	}

	/// <summary>A theme: LevelController with its road tiles (types and repeats in LevelTile's data), each a 50 long
	/// ground mesh whose extent gives the tile length.</summary>
	static GameObject Theme(string name) {
		GameObject level = Make(name, null, typeof(LevelController));
		level.GetComponent<LevelController>().enabled = false;
		for (int type = 0; type < 2; type++) {
			GameObject tile = Make("tile" + type, level.transform, typeof(LevelTile), typeof(MeshFilter));
			Mesh ground = new Mesh { name = "ground", vertices = new[] { new Vector3(-7, 0, 0), new Vector3(7, 0, 0), new Vector3(-7, 0, 50), new Vector3(7, 0, 50) }, triangles = new[] { 0, 2, 1, 1, 2, 3 } };
			ground.RecalculateBounds();
			tile.GetComponent<MeshFilter>().sharedMesh = ground;
			LevelTile levelTile = tile.GetComponent<LevelTile>();
			levelTile.tileGround = tile.GetComponent<MeshFilter>();
			levelTile.tileType = type;
		}
		return level;
	}

	/// <summary>The traffic: TrafficController (off until the race starts it) over a pool of 30 AI cars, the most
	/// that increaseMaxAICount asks for at once.</summary>
	static GameObject Traffic() {
		GameObject traffic = Make("TrafficControllerLow", null, typeof(TrafficController));
		traffic.GetComponent<TrafficController>().enabled = false;
		for (int i = 0; i < 30; i++) {
			GameObject car = Make("ai" + i, traffic.transform, typeof(AIController), typeof(MeshRenderer));
			car.GetComponent<AIController>().aiTransform = car.transform;
		}
		return traffic;
	}

	/// <summary>A car of the list: CarController (off until a race switches it on; stats and size from the car list)
	/// with the parts its code moves and the named children the rider and GarageFlareController's users look up.</summary>
	static GameObject Car(string model) {
		GameObject root = Make(model, null, typeof(CarController), typeof(GarageFlareController));
		CarController car = root.GetComponent<CarController>();
		car.model = model;
		car.enabled = false;
		car.carTransform = root.transform;
		car.bodyTransform = Make("body", root.transform).transform;
		car.steeringTransform = Make("steering", car.bodyTransform).transform;
		car.dashboardTransform = Make("dashboard", car.steeringTransform, typeof(Dashboard)).transform;
		Dashboard speedometer = car.dashboardTransform.GetComponent<Dashboard>();
		speedometer.indicatorType = IndicatorType.Digital;
		speedometer.indicatorObj = Make("speed", car.dashboardTransform, typeof(TextMesh));
		speedometer.enabled = false;
		foreach (string name in new[] { "spineIK", "lookIK" }) Make(name, root.transform);
		foreach (string name in new[] { "rightHandIK", "leftHandIK" }) Make(name, car.steeringTransform);
		foreach (string name in new[] { "rightFootIK", "leftFootIK", "pelvisPos" }) Make(name, car.bodyTransform);
		car.tires = new[] { Make("tireFront", root.transform).transform, Make("tireBack", root.transform).transform };
		car.muzzleContainers = new[] { Make("exhaustPipe", car.bodyTransform).transform };
		return root;
	}

	static GameObject Rider() {
		GameObject root = Make("Rider", null, typeof(RiderController), typeof(RootMotion.FinalIK.BipedIK));
		RiderController rider = root.GetComponent<RiderController>();
		rider.riderObj = Make("rider", root.transform);
		rider.renderers = new[] { Make("body", rider.riderObj.transform), Make("leftArm", rider.riderObj.transform) };
		return root;
	}
}

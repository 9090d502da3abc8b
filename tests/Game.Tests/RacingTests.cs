/*
 * Checks single-player racing: mode selection and countdown, control schemes, speed and gears,
 * nitro, traffic spawning, collisions, continues, time attack, free ride settings, tutorials,
 * pausing, coin payout and records. Race starts the game with a fixed random seed and loads a race
 * of a chosen type and lane layout. Unless asked, it stops and clears traffic so tests can place
 * cars with Place at known offsets. Crash and GameOver then drive the player into the road edge to
 * end a run. Much of the state checked is static (game status, scores, nitro and time-attack
 * clocks), so each test restarts through Race or GameRun.Start before reading it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RacingTests {
	/// <summary>The menu, joystick controls and the tutorials seen, then a race of that mode past its countdown
	/// (free ride: up to its settings dialog). Spawning traffic is stopped unless asked for; the tests place cars.</summary>
	static CarController Race(GameType type, LaneType lane = LaneType.FOURLANES, bool traffic = false, bool tutorials = false) {
		GameRun.Start();
		Player.Run(2f);
		// A fixed seed makes the random parts of the race repeat from run to run.
		UnityEngine.Random.seed = 11;
		DataController data = DataController.instance;
		if (!tutorials) {
			data.controlMode = ControlMode.JOYSTICK;
			// Joystick control and both tutorial flags are set before the level loads, so no
			// tutorial pauses the race.
			data.shouldDisplayTutorialForHighSpeed = data.shouldDisplayTutorialForNitro = false;
		}
		ApplicationController.gameType = type;
		ApplicationController.laneType = lane;
		Application.LoadLevel("game");
		// Free ride and tutorial races stop after 0.1 s while their dialog holds the start. Others
		// run 2.5 s, past the countdown, which shows GO at 1.6 s.
		Player.Run(type == GameType.FREE_RIDE || tutorials ? 0.1f : 2.5f);
		if (!traffic && type != GameType.FREE_RIDE && !tutorials) {
			GameController.instance.trafficController.enabled = false;
			// Disabling traffic stops new spawns, and the reset clears cars already placed, so
			// only cars from Place are on the road.
			GameController.instance.trafficController.resetTraffic();
		}
		return GameController.carController;
	}

	/// <summary>A pooled traffic car placed relative to the player, driving at that speed.</summary>
	static AIController Place(float dx, float dz, float speed, bool sameDirection = true) {
		TrafficController traffic = GameController.instance.trafficController;
		// The first pooled car is used, so the pool must not be empty. Moving it to the active
		// list lets it count for passes and collisions.
		AIController ai = traffic.usableAI[0];
		traffic.usableAI.Remove(ai);
		traffic.activeAI.Add(ai);
		Vector3 car = GameController.carController.transform.position;
		ai.transform.position = new Vector3(car.x + dx, 0f, car.z + dz);
		ai.setSameDirection(sameDirection);
		ai.speed = speed;
		// The crash, lane-change and scoring flags are reset because a pooled car can carry state
		// from earlier use.
		ai.isCrashed = ai.willSwitchLane = false;
		ai.canGiveScore = ai.isActive = true;
		return ai;
	}

	/// <summary>Into the right road edge at 60.</summary>
	static void Crash(CarController car) {
		car.currentSpeed = 60f;
		// The car is first put back in the middle of the road so that reaching the edge counts as
		// a new contact; a scrape counts once until the car is back inside.
		car.transform.position = new Vector3(0f, 0f, car.transform.position.z);
		Player.Step();
		// x 7 is the right edge, and at speed 60, which is 50 or more, touching it is a crash
		// rather than a scrape.
		car.transform.position = new Vector3(7f, 0f, car.transform.position.z);
		Player.Step();
	}

	static void GameOver(CarController car) {
		Crash(car);
		// Declining the extra life, then waiting 1.1 s, lets the game-over step complete.
		GameRun.Command("ExtraLifeUIController.buttonCancelClicked");
		Player.Run(1.1f);
	}

	[Fact]
	public void PickingAModeLoadsTheRaceAndTheCountdownStartsIt() {
		GameRun.Start();
		Player.Run(2f);
		DataController.instance.controlMode = ControlMode.JOYSTICK;
		GameRun.Command("ModeSelectController.buttonModeClicked twoway");
		Player.Run(0.1f);
		Assert.Equal("game", Application.loadedLevelName);
		// The twoway mode maps to an endless race on two lanes and is remembered as the last
		// chosen mode.
		Assert.Equal((GameType.ENDLESS, LaneType.TWOLANES, "twoway"), (ApplicationController.gameType, ApplicationController.laneType, DataController.instance.lastSelectedGameMode));
		Assert.Equal(ApplicationController.selectedCar, GameController.carController.model);
		Assert.NotNull(LevelController.instance);
		Assert.True(GameController.instance.trafficController.enabled);
		Assert.Equal((GameStatus.STARTING, "3"), (GameController.gameStatus, InGameController.instance.timerLabel.text));
		Player.Run(1.2f);
		// The countdown shows 3 at load and 1 after 1.2 s, and goes to GO and the race by 1.6 s.
		Assert.Equal((GameStatus.STARTING, "1"), (GameController.gameStatus, InGameController.instance.timerLabel.text));
		Player.Run(0.4f);
		Assert.Equal((GameStatus.INGAME, "GO"), (GameController.gameStatus, InGameController.instance.timerLabel.text));
		Player.Run(1f);
		Assert.NotEmpty(GameController.instance.trafficController.activeAI);
	}

	[Fact]
	public void ControlSchemesSteerAndAutoHoldsTheGas() {
		Race(GameType.ENDLESS);
		InputController input = InputController.instance;
		Assert.Equal("joystick-manuel", input.currentMapping.id);
		Input.SetAxis("Horizontal", -1f);
		Player.Run(0.5f);
		Assert.True(InputController.steeringAngle < -0.9f);
		// In joystick-manual mapping, steering does not press the gas.
		Assert.False(InputController.isGasPressed);

		// A settings change reaches the race: buttons with automatic gas.
		DataController.instance.controlMode = ControlMode.BUTTONS;
		DataController.instance.accelerationMode = AccelerationMode.AUTO;
		Input.SetAxis("Horizontal", 0f);
		GameRun.Command("InputController.steerRightPressed true");
		Player.Run(1f);
		Assert.Equal("buttons-auto", input.currentMapping.id);
		// Changing the saved control settings switches the mapping during the race, and only that
		// mapping's controls are shown.
		Assert.Equal(1, input.controlModeMappings.Count(m => m.rootGO.activeSelf));
		Assert.True(InputController.isGasPressed);
		Assert.True(InputController.steeringAngle > 0.5f);
		Assert.True(GameController.carController.transform.position.x > 0.5f);

		// The wheel: a drag of 32 px on the 1280 px screen is half a lock, the wheel turned 30 degrees.
		GameRun.Command("SettingsController.controlChanged wheel");
		// The right button is released before the wheel is used, so only the drag sets the angle.
		GameRun.Command("InputController.steerRightPressed false");
		Player.Run(0.5f);
		GameRun.Command("InputController.steerPressed true");
		GameRun.Command("InputController.steerDragged {\"delta\":{\"x\":-32,\"y\":0}}");
		Player.Step();
		Assert.Equal((-0.5f, 30f), (InputController.steeringAngle, Mathf.Round(input.steeringWheelTransform.localEulerAngles.z)));
	}

	[Fact]
	public void GasShiftsUpBrakeHoldsTheBaseSpeedAndTheRoadEdgeScrapesOrCrashes() {
		CarController car = Race(GameType.ENDLESS);
		CarData data = car.carData;
		// The base speed is the car's top speed split across its gears plus one, or 20 with a
		// single gear. For example, top speed 150 and 4 gears gives 150 / 5 = 30.
		float baseSpeed = data.maxEngineGear > 1 ? data.upgradedMaxSpeed / (data.maxEngineGear + 1) : 20f;
		Input.SetAxis("Vertical", 1f);
		Player.Run(4f);
		Assert.True(car.currentGear > 1 && car.currentSpeed > 60f);
		Input.SetAxis("Vertical", -1f);
		Player.Run(5f);
		// Five seconds of braking bring the speed down to the base speed and hold it there.
		Assert.Equal(baseSpeed, car.currentSpeed, 3);
		Input.SetAxis("Vertical", 0f);

		// Below 10 the car is put back on the road, blinking for a second.
		car.currentSpeed = 5f;
		Player.Step();
		// Below 10 the car is reset to the base speed and blinks for about a second before it is
		// normal again.
		Assert.Equal((CarStatus.BLINKING, baseSpeed), (car.carStatus, car.currentSpeed));
		Player.Run(1.1f);
		Assert.Equal(CarStatus.NORMAL, car.carStatus);

		// The edge below 50 costs 15 speed, once until the car is back inside; at 50 it is a crash.
		car.currentSpeed = baseSpeed + 17f;
		car.transform.position = new Vector3(7f, 0f, car.transform.position.z);
		Player.Step();
		// At the edge the car is held at 7 minus its half width.
		Assert.Equal(7f - car.halfWidth, car.transform.position.x, 3);
		// Base + 17 less the 15 penalty is base + 2; the range allows for the frame's own slowing.
		Assert.InRange(car.currentSpeed, baseSpeed + 1.8f, baseSpeed + 2f);
		Player.Step();
		// A second step at the edge costs nothing more, since the car has not been back inside.
		Assert.InRange(car.currentSpeed, baseSpeed + 1.7f, baseSpeed + 2f);
		Crash(car);
		// A crash sets the speed to 0 and opens the extra-life dialog.
		Assert.Equal((CarStatus.CRASHED, 0f), (car.carStatus, car.currentSpeed));
		Assert.True(ExtraLifeUIController.isOpen);
	}

	[Fact]
	public void NitroQuadruplesTheGasUntilTheTankIsEmpty() {
		CarController car = Race(GameType.ENDLESS);
		float tank = car.carData.upgradedNitro, max = car.cachedCarData.upgradedMaxSpeed;
		// The nitro clock starts full, in seconds, at the car's upgraded nitro.
		Assert.Equal(tank, GameController.nitroTimeLeft);
		car.currentSpeed = max;
		GameRun.Command("InputController.nitroPointerDown");
		Assert.True(GameController.isNitroActive && car.exhaustControllers[0].fire.isPlaying);
		Player.Run(tank / 2f);
		Assert.InRange(GameController.nitroTimeLeft, tank / 2f - 0.1f, tank / 2f + 0.1f);
		// At top speed, nitro still adds speed, by up to 50 more.
		Assert.InRange(car.currentSpeed, max + 1f, max + 50f);
		// The remaining half of the tank plus 0.1 s empties it, which stops nitro and the exhaust
		// fire.
		Player.Run(tank / 2f + 0.1f);
		Assert.False(GameController.isNitroActive || car.exhaustControllers[0].fire.isPlaying);

		// A near pass adds half a second, and the button still held turns nitro back on.
		float left = GameController.nitroTimeLeft;
		GameController.playerMadeNearPass(1f);
		Assert.Equal(left + 0.5f, GameController.nitroTimeLeft, 3);
		// The button was never released, so the added half second turns nitro back on.
		Assert.True(GameController.isNitroActive);
		GameRun.Command("InputController.nitroPointerUp");
		Assert.False(GameController.isNitroActive || GameController.isNitroDown);
	}

	[Fact]
	public void TrafficSpawnsAheadAndGrowsEveryTenSeconds() {
		CarController car = Race(GameType.ENDLESS, traffic: true);
		TrafficController traffic = GameController.instance.trafficController;
		Assert.Equal(10, traffic.maxAICount);
		Player.Run(8.5f);
		// The cap starts at 10 and is 11 by 11 s after load, the 2.5 s in Race plus 8.5 s.
		Assert.Equal(11, traffic.maxAICount);
		Assert.InRange(traffic.activeAI.Count, 5, traffic.maxAICount);
		// Active and idle cars always add up to a pool of 30.
		Assert.Equal(30, traffic.activeAI.Count + traffic.usableAI.Count);
		float z = car.transform.position.z;
		// On four lanes all traffic goes the player's way and is spawned from 15 behind to 225
		// ahead.
		Assert.All(traffic.activeAI, ai => Assert.True(ai.isSameDirection && ai.transform.position.z > z - 15f && ai.transform.position.z < z + 225f));
	}

	[Fact]
	public void TwoWayTrafficComesTowardsTheCarAndItsLaneCountsAsWrong() {
		CarController car = Race(GameType.ENDLESS, LaneType.TWOLANES, traffic: true);
		Player.Run(2f);
		TrafficController traffic = GameController.instance.trafficController;
		// On two lanes, lanes 2 and up go the player's way and the rest come towards the car, at
		// speeds from 25 to 33.
		Assert.All(traffic.activeAI, ai => Assert.Equal(ai.currentLaneIndex >= 2, ai.isSameDirection));
		Assert.All(traffic.activeAI.Where(ai => !ai.isSameDirection), ai => Assert.InRange(ai.speed, 25f, 33f));
		// Negative x is the oncoming side, so a second there is counted as wrong-lane time and
		// shows the warning.
		car.transform.position = new Vector3(-1f, 0f, car.transform.position.z);
		Player.Run(1f);
		Assert.Equal(1f, GameController.currentOppositeLaneDuration, 1);
		Assert.True(InGameController.instance.notificationForWrongLaneGO.activeSelf);
		car.transform.position = new Vector3(1f, 0f, car.transform.position.z);
		Player.Step();
		Assert.Equal(0f, GameController.currentOppositeLaneDuration);
		// Moving back to the car's own side resets the current count to 0 and keeps the second in
		// the run's total.
		Assert.Equal(1f, GameController.finalWrongLaneDuration, 1);
	}

	[Fact]
	public void PassingTrafficScoresNearPassesWithARisingMultiplier() {
		CarController car = Race(GameType.ENDLESS);
		car.currentSpeed = 120f;
		Place(1.8f, 5f, 30f);
		Place(-1.8f, 25f, 30f);
		Player.Run(1f);
		// Two near passes raise the multiplier from 1 to 3, one step per pass.
		Assert.Equal((2, 3), (GameController.getFinalNearPass(), GameController.selfScoreMultiplier));
		Assert.InRange(GameController.selfScore, 300f, 400f);
		Assert.Equal("x3", InGameController.instance.scoreLeft.MultiplierText.text);
		Player.Run(4f);
		// After 4 s without a pass the multiplier drops back to 1 and its label hides.
		Assert.Equal(1, GameController.selfScoreMultiplier);
		Assert.False(InGameController.instance.scoreLeft.MultiplierText.enabled);
	}

	[Theory]
	[InlineData(110f, 1.8f, 1)]
	[InlineData(110f, 2.2f, 0)]   // wider than both half widths + 0.8
	[InlineData(95f, 1.8f, 0)]    // not above 100
	public void ANearPassNeedsSpeedAbove100AndASmallGap(float speed, float gap, int nearPasses) {
		CarController car = Race(GameType.ENDLESS);
		car.currentSpeed = speed;
		AIController ai = Place(gap, 4f, 20f);
		Player.Run(1f);
		// Every row first checks that the car really passed the other car, so a 0 comes from the
		// rules and not from a miss.
		Assert.True(ai.transform.position.z < car.transform.position.z);
		Assert.Equal(nearPasses, GameController.getFinalNearPass());
	}

	[Theory]
	[InlineData(80f, 60f, true, CollisionType.FRONT, CarStatus.SMALL_HIT, 50f)]   // drops below the car ahead by half the closing speed
	[InlineData(100f, 60f, true, CollisionType.FRONT, CarStatus.CRASHED, 60f)]   // closing at 40
	[InlineData(40f, 30f, false, CollisionType.FRONT, CarStatus.CRASHED, -30f)]  // oncoming traffic: always a crash
	[InlineData(80f, 60f, true, CollisionType.RIGHT, CarStatus.NORMAL, 80f)]     // a side touch knocks the other car aside
	public void ASmallHitBelowClosingSpeed35ElseACrash(float speed, float aiSpeed, bool sameDirection, CollisionType side, CarStatus status, float after) {
		CarController car = Race(GameType.ENDLESS);
		car.currentSpeed = speed;
		AIController ai = Place(0f, 50f, aiSpeed, sameDirection);
		// The closing speed is the car's speed minus the other car's. 80 - 60 = 20 is under 35, a
		// small hit, which leaves the car at 60 - 20 / 2 = 50. 100 - 60 = 40 is a crash. In the
		// crash rows the car ends at the other car's speed, negated when that car is oncoming. A
		// side hit leaves the speed unchanged.
		car.AIColliderEnter(side, ai);
		Assert.Equal((status, after), (car.carStatus, car.currentSpeed));
		// The other car is marked crashed in every case, even the side touch.
		Assert.True(ai.isCrashed);
	}

	[Fact]
	public void CrashIntoACarThenContinueWithOneTicketAndTheNextCrashEndsTheRun() {
		CarController car = Race(GameType.ENDLESS);
		int tickets = DataController.instance.tickets;
		car.currentSpeed = 100f;
		Place(0f, 3f, 40f);
		Player.Run(0.2f);
		Assert.Equal(CarStatus.CRASHED, car.carStatus);
		Assert.True(ExtraLifeUIController.isOpen);
		GameRun.Command("ExtraLifeUIController.buttonContinueClicked");
		// Continuing costs one ticket and leaves the car blinking with the dialog closed.
		Assert.Equal((tickets - 1, CarStatus.BLINKING, false), (DataController.instance.tickets, car.carStatus, ExtraLifeUIController.isOpen));
		Player.Run(1.5f);
		Assert.Equal(CarStatus.NORMAL, car.carStatus);

		car.currentSpeed = 100f;
		Place(0f, 3f, 40f);
		Player.Run(0.2f);
		// The run allows one continue, so the second crash skips the dialog and ends the run about
		// a second later.
		Assert.False(ExtraLifeUIController.isOpen);
		Player.Run(1f);
		Assert.Equal(GameStatus.GAMEOVER, GameController.gameStatus);
		Assert.True(GameOverController.isOpen);
	}

	[Fact]
	public void ACarCrashedIntoIsHitAnewOnceItIsBackInTraffic() {
		CarController car = Race(GameType.ENDLESS);
		car.currentSpeed = 50f;
		AIController ai = Place(0f, 3f, 8f);
		Player.Run(0.2f);
		Assert.Equal(CarStatus.CRASHED, car.carStatus);
		GameRun.Command("ExtraLifeUIController.buttonContinueClicked");
		Player.Run(1.5f);
		TrafficController traffic = GameController.instance.trafficController;
		Assert.Contains(ai, traffic.usableAI);
		traffic.usableAI.Remove(ai);
		// The crashed car is moved to the front of the pool, so the next Place reuses it and the
		// test can show it still collides.
		traffic.usableAI.Insert(0, ai);
		car.currentSpeed = 100f;
		Place(0f, 3f, 40f);
		Player.Run(0.2f);
		Assert.Equal(CarStatus.CRASHED, car.carStatus);
	}

	[Fact]
	public void AnExtraLifeRealignsAndWithoutTicketsTheTicketStoreOpens() {
		CarController car = Race(GameType.ENDLESS);
		car.hasExtraLife = true;
		Crash(car);
		// With an extra life, a crash uses it instead of opening the dialog.
		Assert.False(ExtraLifeUIController.isOpen);
		Player.Run(1.1f);
		// The extra life brings the car back to the middle of the road, at x 0, blinking.
		Assert.Equal((CarStatus.BLINKING, false, 0f), (car.carStatus, car.hasExtraLife, car.transform.position.x));
		Player.Run(1f);

		DataController.instance.tickets = 0;
		Crash(car);
		GameRun.Command("ExtraLifeUIController.buttonContinueClicked");
		Assert.True(TicketStoreController.isOpen);
		Assert.Equal(0f, Time.timeScale);
		Player.Run(5f);
		Assert.True(ExtraLifeUIController.isOpen);
		// With no tickets, continuing opens the ticket store with time stopped. Once the store is
		// gone the dialog shows again and the car is still crashed.
		Assert.Equal(CarStatus.CRASHED, car.carStatus);
	}

	[Fact]
	public void TimeAttackEndsWhenItsClockRunsOut() {
		CarController car = Race(GameType.TIME_ATTACK);
		Assert.InRange(GameController.timeAttackLeftTime, 59f, 60f);
		// The loop is capped at 150 s, beyond the 60 s clock.
		for (int i = 0; i < 150 && GameController.gameStatus != GameStatus.GAMEOVER; i++) Player.Run(1f);
		Assert.Equal((GameStatus.GAMEOVER, CarStatus.CRASHED), (GameController.gameStatus, car.carStatus));
		Assert.True(GameController.timeAttackLeftTime <= 0f && GameController.timeAttackTotalDuration >= 60f);
		Assert.True(GameOverController.isOpen);
	}

	[Fact]
	public void AnExtraTimeStripAddsSpeedOver25ASecond() {
		CarController car = Race(GameType.TIME_ATTACK);
		// The strip controller is disabled so it cannot move the strip the test places.
		ExtraTimeController.instance.enabled = false;
		ExtraTime strip = ExtraTimeController.instance.extraTimes[0];
		car.currentSpeed = 12.5f;
		strip.transform.position = car.transform.position - new Vector3(0f, 0f, 5f);
		strip.changeSize(100f);
		Player.Step();
		Assert.True(GameController.isInExtraTime && InGameController.instance.extraTimeAnimationSprite.enabled);
		float left = GameController.timeAttackLeftTime;
		Player.Run(1f);
		// At 12.5 the clock gains 12.5 / 25 = 0.5 in one second instead of losing time.
		Assert.Equal(left + 0.5f, GameController.timeAttackLeftTime, 2);

		strip.transform.position = new Vector3(0f, 0f, -2000f);
		strip.changeSize(5f);
		Player.Step();
		left = GameController.timeAttackLeftTime;
		Player.Run(1f);
		Assert.False(GameController.isInExtraTime);
		// Outside a strip the clock loses 1 per second.
		Assert.Equal(left - 1f, GameController.timeAttackLeftTime, 2);

		// A strip under the car at a restart is moved away with its footprint.
		strip.transform.position = new Vector3(0f, 0f, -5f);
		strip.changeSize(100f);
		Player.Step();
		Assert.True(GameController.isInExtraTime);
		GameRun.Command("InputController.pauseClicked", "InputController.restartClicked", "wait 0.2", "click Yes", "wait 0.1");
		// The restart moves the strip from under the car, so the car is no longer in extra time
		// and stays out of it as it drives on.
		Assert.False(GameController.isInExtraTime);
		car.currentSpeed = 12.5f;
		Player.Run(4f);
		Assert.Equal(GameStatus.INGAME, GameController.gameStatus);
		Assert.False(GameController.isInExtraTime);
	}

	[Fact]
	public void FreeRideSettingsSetTheTrafficDensityAndSpeed() {
		CarController car = Race(GameType.FREE_RIDE);
		Assert.True(FreeModeSettingsController.instance.container.activeSelf);
		// The settings dialog holds the race at STARTING with time stopped.
		Assert.Equal((0f, GameStatus.STARTING), (Time.timeScale, GameController.gameStatus));
		GameRun.Command("FreeModeSettingsController.densityChanged 0.5");
		GameRun.Command("FreeModeSettingsController.speedChanged 1");
		GameRun.Command("FreeModeSettingsController.buttonCloseClicked");
		TrafficController traffic = GameController.instance.trafficController;
		// Density 0.5 gives a cap of 7; the pause test shows that density 1 gives 14.
		Assert.Equal(7, traffic.maxAICount);
		Assert.Equal((1f, 0.5f), (DataController.instance.freeModeSpeed, DataController.instance.freeModeDensity));
		Player.Run(5f);
		Assert.Equal(GameStatus.INGAME, GameController.gameStatus);
		float max = car.cachedCarData.upgradedMaxSpeed;
		Assert.NotEmpty(traffic.activeAI);
		// With speed setting 1, traffic drives 10 to 53 below the car's top speed.
		Assert.All(traffic.activeAI, ai => Assert.InRange(ai.speed, max - 53f, max - 10f));
		Player.Run(12f);
		// Unlike endless mode, the free ride cap does not grow over time.
		Assert.Equal(7, traffic.maxAICount);
	}

	[Fact]
	public void TutorialsShowOnceEachWithTheGamePaused() {
		CarController car = Race(GameType.ENDLESS, tutorials: true);
		TutorialController tutorial = TutorialController.instance;
		Assert.True(TutorialController.isOpen && tutorial.controlsGO.activeSelf);
		// The controls tutorial stops time and holds traffic until it is closed.
		Assert.Equal((0f, GameStatus.STARTING, false), (Time.timeScale, GameController.gameStatus, GameController.instance.trafficController.enabled));
		GameRun.Command("TutorialController.buttonCloseClicked");
		Assert.True(GameController.instance.trafficController.enabled);
		Player.Run(2f);
		Assert.Equal(GameStatus.INGAME, GameController.gameStatus);

		// The next race shows the high-speed tutorial (its own saved flag), then the nitro one at the first near pass.
		Application.LoadLevel("game");
		Player.Run(2.5f);
		car = GameController.carController;
		Assert.False(TutorialController.isOpen);
		// Just above 100 speed, the high-speed tutorial opens with time stopped.
		car.currentSpeed = 101f;
		Player.Step();
		tutorial = TutorialController.instance;
		Assert.True(tutorial.highSpeedGO.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		GameRun.Command("TutorialController.closeActiveTutorial");
		Player.Run(2f);
		GameController.playerMadeNearPass(1f);
		Assert.True(tutorial.nitroGO.activeSelf && Time.timeScale == 0f);
		GameRun.Command("TutorialController.buttonCloseClicked");
		Player.Run(2f);
		Assert.Equal((1f, GameStatus.INGAME), (Time.timeScale, GameController.gameStatus));

		DataController data = DataController.instance;
		// Each tutorial clears its own saved flag, so a third race shows none of them.
		Assert.False(data.shouldDisplayTutorialForControls || data.shouldDisplayTutorialForHighSpeed || data.shouldDisplayTutorialForNitro);
		Application.LoadLevel("game");
		Player.Run(2.5f);
		GameController.carController.currentSpeed = 120f;
		GameController.playerMadeNearPass(1f);
		Player.Step();
		Assert.False(TutorialController.isOpen);
	}

	[Fact]
	public void PauseResumeRestartAndGoHome() {
		// The first race's controls tutorial shows the pause button: a restart there starts the countdown.
		GameRun.Start();
		GameRun.Command("wait 2", "ModeSelectController.buttonModeClicked twoway", "wait 1", "InputController.pauseClicked", "wait 0.3",
			"InputController.restartClicked", "wait 0.2", "click Yes", "wait 0.5");
		// A restart while the first race's controls tutorial is open goes back to the countdown at
		// normal time.
		Assert.Equal((GameStatus.STARTING, 1f), (GameController.gameStatus, Time.timeScale));
		GameRun.Command("TutorialController.closeActiveTutorial", "wait 4");
		Assert.Equal(GameStatus.INGAME, GameController.gameStatus);
		Assert.NotEmpty(GameController.instance.trafficController.activeAI);

		CarController car = Race(GameType.FREE_RIDE);
		GameRun.Command("FreeModeSettingsController.buttonCloseClicked");
		Player.Run(2.5f);
		Input.SetAxis("Vertical", 1f);
		Player.Run(2f);
		GameRun.Command("InputController.pauseClicked");
		Assert.Equal((GameStatus.PAUSED, 0f, true), (GameController.gameStatus, Time.timeScale, PauseController.isOpen));
		float z = car.transform.position.z;
		Player.Run(1f);
		// While paused, time is stopped and the car does not move.
		Assert.Equal(z, car.transform.position.z);
		GameRun.Command("InputController.resumeClicked");
		Assert.False(PauseController.isOpen);
		Player.Run(2f);
		Assert.Equal((GameStatus.INGAME, 1f), (GameController.gameStatus, Time.timeScale));
		Assert.True(car.transform.position.z > z);

		// Restart from pause in free ride opens the settings again; closing them starts the run over with their density and speed.
		GameRun.Command("InputController.pauseClicked");
		GameRun.Command("InputController.restartClicked");
		Player.Step();
		Assert.True(FreeModeSettingsController.instance.container.activeSelf);
		GameRun.Command("FreeModeSettingsController.densityChanged 1");
		GameRun.Command("FreeModeSettingsController.speedChanged 0");
		GameRun.Command("FreeModeSettingsController.buttonCloseClicked");
		TrafficController traffic = GameController.instance.trafficController;
		// The restart in free ride sets the cap from the new density and puts the car back at the
		// origin in the countdown.
		Assert.Equal((14, GameStatus.STARTING, Vector3.zero), (traffic.maxAICount, GameController.gameStatus, car.transform.position));
		Player.Run(3f);
		Assert.Equal(GameStatus.INGAME, GameController.gameStatus);
		// Speed setting 0 sets traffic from 60% of the car's top speed, in the same 10 to 53 band
		// below it.
		float max = car.cachedCarData.upgradedMaxSpeed * 0.6f;
		Assert.NotEmpty(traffic.activeAI);
		Assert.All(traffic.activeAI, ai => Assert.InRange(ai.speed, max - 53f, max - 10f));

		Player.Broadcast("OnApplicationPause", true);
		// Losing application focus pauses the race.
		Assert.Equal(GameStatus.PAUSED, GameController.gameStatus);
		GameRun.Command("InputController.homeClicked");
		Player.Run(0.5f);
		// Going home from the pause restores normal time.
		Assert.Equal(("mainmenu", 1f), (Application.loadedLevelName, Time.timeScale));
	}

	[Fact]
	public void GameOverCreditsTheCoinsAndKeepsTheRecords() {
		CarController car = Race(GameType.ENDLESS);
		Input.SetAxis("Vertical", 1f);
		Player.Run(6f);
		Input.SetAxis("Vertical", 0f);
		int coins = DataController.instance.coins;
		GameOver(car);
		Assert.Equal(GameStatus.GAMEOVER, GameController.gameStatus);
		float score = GameController.getFinalScore(), km = GameController.getFinalDistance();
		Assert.True(score > 0f && km > 0f && GameController.finalHighspeedDuration > 0f);
		// The payout adds five parts, each cut to a whole number on its own: score / 100, km *
		// 100, 20 per near pass, 10 per second at high speed and 4 per second in the wrong lane.
		// For example, score 1234, 1.5 km, 2 passes and 3.25 s gives 12 + 150 + 40 + 32 + 0 = 234.
		int total = (int)(score * 0.01f) + (int)(km * 100f) + GameController.getFinalNearPass() * 20
			+ (int)(GameController.finalHighspeedDuration * 10f) + (int)(GameController.finalWrongLaneDuration * 4f);
		Assert.Equal(total, GameController.getFinalTotalCoins());
		Assert.Equal(coins + total, DataController.instance.coins);
		// A four-lane endless run writes its score to highscoreForTwoWay and its distance to the
		// distance record.
		Assert.Equal(((int)score, km), (DataController.instance.highscoreForTwoWay, DataController.instance.highscoreForMaxDistance));
		Player.Run(1.5f);
		Assert.Equal(("+" + GameController.getFinalDistanceCoins(), "+" + total), (GameOverController.instance.distanceCoinsLabel.text, GameOverController.instance.totalCoinsLabel.text));
		Assert.True(GameOverController.instance.newHighScore.enabled);

		// The one-way (four-lane) run's best shows on the oneway button of the mode select.
		GameRun.Command("InputController.homeClicked");
		Player.Run(2f);
		GameRun.Command("MenuController.buttonPlaynowClicked false");
		Player.Run(1f);
		GameRun.Command("GarageController.buttonNextClicked");
		GameRun.Command("LevelMenuController.buttonNextClicked");
		Assert.Equal(((int)score).ToString(), ModeSelectController.instance.gameModes.First(mode => mode.id == "oneway").highScoreLabel.text);
	}

	[Theory]
	[InlineData(GameType.ENDLESS, LaneType.TWOLANES, "highscoreForOneWay")]   // two-way races keep the one-way record, as the code has it
	[InlineData(GameType.ENDLESS, LaneType.FOURLANES, "highscoreForTwoWay")]
	[InlineData(GameType.TIME_ATTACK, LaneType.FOURLANES, "highscoreForTimeAttack")]
	public void AHighScoreMustBeBeatenPerMode(GameType type, LaneType lane, string record) {
		CarController car = Race(type, lane);
		System.Reflection.PropertyInfo key = typeof(DataController).GetProperty(record);
		key.SetValue(DataController.instance, 500);
		// The stored record is a whole number, so 500.9 becomes 500 and only ties the record of
		// 500, which is not a new high score.
		GameController.selfScore = 500.9f;
		GameOver(car);
		Player.Run(1f);
		Assert.Equal(500, key.GetValue(DataController.instance));
		Assert.False(GameOverController.instance.newHighScore.enabled);

		GameRun.Command("InputController.restartClicked");
		Player.Run(2f);
		GameController.selfScore = 501f;
		GameOver(car);
		Player.Run(1f);
		Assert.Equal(501, key.GetValue(DataController.instance));
		Assert.True(GameOverController.instance.newHighScore.enabled);
		// The total of the three records is 501, so only the played mode's record changed.
		Assert.Equal(501, new[] { "highscoreForOneWay", "highscoreForTwoWay", "highscoreForTimeAttack" }.Sum(k => (int)typeof(DataController).GetProperty(k).GetValue(DataController.instance)));
	}

	[Fact]
	public void AchievementsUnlockAtTheirThresholds() {
		CarController car = Race(GameType.TIME_ATTACK);
		// Each value is set so that a single step queues five achievements, and they are checked
		// in order.
		car.maxGasDuration = 20.5f;
		GameController.maxScoreMultiplier = 10;
		GameController.selfScore = 49999f;
		GameController.timeAttackStartTime = Time.time - 80f;
		GameController.timeAttackLeftTime = 0f;
		car.transform.position = new Vector3(0f, 0f, 5000f);
		Player.Step();
		Assert.Equal(new[] { "YOUR_NITRO_JOB_ACHIEVEMENT_ID", "YOUR_BACK_TO_WHO_5K_ACHIEVEMENT_ID", "YOUR_SCORE_PRETTY_HIGH_ACHIEVEMENT_ID",
			"YOUR_WE_NEED_MORE_CHAINS_ACHIEVEMENT_ID", "YOUR_TICK_TOCK_MAN_ACHIEVEMENT_ID" }, Achievements.pendingAchievements);
	}

	[Fact]
	public void TheHudCameraRoadAndRiderFollowTheCar() {
		CarController car = Race(GameType.ENDLESS);
		Input.SetAxis("Vertical", 1f);
		Player.Run(8f);
		Input.SetAxis("Vertical", -1f);
		Player.Run(6f);
		float z = car.transform.position.z, speed = car.currentSpeed;
		LevelController level = LevelController.instance;
		LevelTile first = level.activeTiles[0], last = level.activeTiles.Last();
		// Road tiles reach at least 250 past the car and begin behind it, no further back than the
		// camera's near limit.
		Assert.True(last.transform.position.z + last.tileLength >= z + 250f);
		Assert.True(first.transform.position.z + first.tileLength >= CameraController.instance.cameraNearLimit && first.transform.position.z < z);
		Assert.Equal(z, CameraController.instance.transform.position.z, 1);
		Assert.Equal(Mathf.CeilToInt(speed).ToString(), InGameController.instance.speedAmountLabel.text);
		// The distance label is parsed with the invariant culture, so a decimal point reads the
		// same on any locale.
		Assert.Equal(car.getDistance(), float.Parse(InGameController.instance.distanceAmountLabel.text, System.Globalization.CultureInfo.InvariantCulture), 1);
		Assert.Equal(Mathf.Ceil(speed).ToString(), car.dashboardTransform.GetComponentInChildren<TextMesh>().text);
		RiderController rider = car.GetComponentInChildren<RiderController>(true);
		Assert.Equal(car.bodyTransform.Find("pelvisPos"), rider.pelvisPivot);
		// Of the rider's two renderers, only the second is shown.
		Assert.Equal(new[] { false, true }, rider.renderers.Select(r => r.activeSelf));

		// A camera change eases to the new view around the car.
		GameRun.Command("InputController.toggleCamera");
		Player.Run(0.1f);
		// 0.1 s after the camera change, the camera is within 1 of the car along z.
		Assert.InRange(CameraController.instance.transform.position.z - car.transform.position.z, -1f, 1f);
	}
}

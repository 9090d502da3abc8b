/*
 * Runs one race scene from setup to exit. Start loads the theme, the traffic, the player car and,
 * in multiplayer, the opponent and the finish line. carReady then enables the other controllers
 * and either opens free-ride settings, shows a controls tutorial, or starts the countdown; when
 * the countdown ends, screenTimerEnded sets the status to INGAME and raises gameStarted or
 * gameResumed. Each Update drains time-attack time, slow motion and nitro, expires score
 * multipliers, and in multiplayer checks the finish distance and replays the opponent's recorded
 * events in time order. Most run state is static so other controllers can read it directly, and
 * resetProperties clears it at each start or restart.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Seconds a near pass keeps the raised score multiplier alive. Update drops a multiplier back
    /// to 1 once this much time has passed since that side's last near pass, and the
    /// TimeLeftPercent methods measure against this window.
    /// </summary>
    const float nearPassMaximumDuration = 4f;
    /// <summary>
    /// Points for one near pass at multiplier 1, scaled by the current multiplier. Update also uses
    /// this same value, 100, as the speed threshold for high-speed time and for the high-speed
    /// tutorial.
    /// </summary>
    const float nearPassScore = 100f;

    public static GameStatus _gameStatus = GameStatus.INGAME;
    public static float selfScore;
    public static float opponentScore;

    public GameObject finishLinePrefab;
    public GameObject waitingOpponentGO;

    GameObject crashParticleGO;
    ParticleSystem crashParticle;

    public static bool isSlowMotionActive;
    public static bool isNitroActive;
    public static bool isNitroDown;

    public delegate void GameStatusHandler();
    public delegate void ExtraTimeStatusHandler();

    /// <summary>
    /// Static events for other controllers. Each raiser checks for null before invoking, because
    /// there may be no subscriber.
    /// </summary>
    public static event GameStatusHandler gamePaused;
    public static event GameStatusHandler gameResumed;
    public static event GameStatusHandler gameStarted;
    public static event GameStatusHandler gameEnded;
    public static event GameStatusHandler gameRestarted;

    public static event ExtraTimeStatusHandler extraTimeStarted;
    public static event ExtraTimeStatusHandler extraTimeEnded;

    public static GameStatus gameStatus
    {
        get
        {
            return _gameStatus;
        }
        set
        {
            _gameStatus = value;
        }
    }
    /// <summary>
    /// Time.time of the last near pass by each side. Together with nearPassMaximumDuration these
    /// decide when each multiplier expires.
    /// </summary>
    public static float lastSelfNearPassTime;
    public static float lastOpponentNearPassTime;
    public static float lastCrashTime = 0;
    public static bool isInExtraTime = false;
    public static float currentOppositeLaneDuration = 0;
    /// <summary>
    /// Seconds of unbroken driving at or above speed 100. Update advances it only while INGAME
    /// outside free ride, and zeroes it whenever the speed drops below 100.
    /// </summary>
    public static float currentHighSpeedDuration = 0;
    /// <summary>
    /// One-shot flags set in carReady from saved preferences. Update and playerMadeNearPass clear
    /// each flag when they show its tutorial, so each tutorial appears at most once per scene.
    /// </summary>
    public static bool willDisplayTutorialForHighSpeed = false;
    public static bool willDisplayTutorialForNitro = false;

    public static CarController carController;
    public static CarController opponentController;
    public InGameController inGameController;
    public MultiplayerUIController multiplayerUIController;
    public GameOverController gameOverController;
    public LevelController levelController;
    public TrafficController trafficController;
    public MultiPlayerTrafficController multiplayerTrafficController;
    public CameraController cameraController;
    public SoundController soundController;
    public ExtraTimeController extraTimeController;
    public ExtraLifeUIController extraLifeUIController;

    /// <summary>
    /// Slow-motion budget in game seconds. While slow motion is active it drains by scaled
    /// deltaTime, so at timeScale 0.25 the 1.5 seconds last 6 real seconds.
    /// </summary>
    public static float slowmotionTimeLeft = 1.5f;
    /// <summary>
    /// resetProperties replaces these starting values with the car's upgradedNitro.
    /// </summary>
    public static float nitroTimeLeft = 40f;

    public static float slowmotionTotalTime = 1.5f;
    public static float nitroTotalTime = 40f;

    /// <summary>
    /// Multiplier for the next near pass. It grows by one with each near pass and falls back to 1
    /// in Update once the window runs out; maxScoreMultiplier keeps the highest value reached this
    /// run.
    /// </summary>
    public static int selfScoreMultiplier = 1;
    public static int opponentScoreMultiplier = 1;
    public static int maxScoreMultiplier = 1;

    /// <summary>
    /// Snapshots taken when a multiplayer app goes to the background. On return they are used to
    /// judge how long the game was away and to restore the race clock.
    /// </summary>
    private static float timePaused = 0f;
    private static float gameTimePaused = 0f;

    private static int finalNearPassCount = 0;
    public static float finalWrongLaneDuration = 0;
    public static float finalHighspeedDuration = 0;
    /// <summary>
    /// Set by prepareFinalValues from the car's z position divided by 1000. The final values feed
    /// the game-over getters and their coin formulas.
    /// </summary>
    private static float finalDistance;
    public static float finalScore = 0;

    /// <summary>
    /// timeAttackLeftTime counts down in Update and is refilled to timeAttackDuration at each start
    /// or restart. timeAttackStartTime marks that moment, so the total time played can be worked
    /// out when the clock runs out.
    /// </summary>
    public static float timeAttackLeftTime = 60f;
    public static float timeAttackStartTime = 0f;
    public static float timeAttackTotalDuration = 0f;
    public static float timeAttackDuration = 60f;

    /// <summary>
    /// With a limit of 1, a run offers the ticket continue only once. resetProperties sets the
    /// count back to 0.
    /// </summary>
    public static int ticketContinueLimit = 1;
    public static int ticketContinueCount = 0;

	/// <summary>
	/// While true, multiplayer events are appended to multiplayerDataEvents. Start turns it on;
	/// Update turns it off for the rest of the race once a replayed opponent crash involves a
	/// traffic car near the opponent.
	/// </summary>
	public static bool isRecording = true;
	public static float multiplayerGameStartTime = 0f;
    public static float multiplayerSelfFinishTime = 0f;
    public static float multiplayerOpponentFinishTime = 0f;
    public static float multiplayerRealFinishTime = 0f;
	/// <summary>
	/// Start recreates both lists empty. homeButtonClicked serializes multiplayerDataCar at four
	/// bytes per float.
	/// </summary>
	public static List<float> multiplayerDataCar = new List<float>();
	public static List<IngameData> multiplayerDataEvents = new List<IngameData>();

    /// <summary>
    /// Race clock in scaled game seconds since multiplayerGameStartTime. Recorded events are
    /// stamped with it, and replayed opponent events fire when it reaches their time. For example,
    /// a start at Time.time 12 and a current time of 20.5 give 8.5.
    /// </summary>
    public static float multiplayerGameTime
    {
        get
        {
            return Time.time - multiplayerGameStartTime;
        }
    }

    /// <summary>
    /// Both stay -1 until free-ride settings are confirmed.
    /// </summary>
    public float freeModeDensity = -1f;
    public float freeModeSpeed = -1f;

    /// <summary>
    /// Remembers what to do once a sign-in started from this screen succeeds.
    /// authenticationSucceeded carries it out and then clears it.
    /// </summary>
    private TaskAfterSignIn taskAfterSignIn = TaskAfterSignIn.NONE;

    /// <summary>
    /// Holds the opponent event that is waiting for its time. Update fetches one when this is null
    /// and clears it after applying it, so at most one opponent event is applied per frame.
    /// </summary>
    public static IngameData nextIngameData = null;

    private static GameController _instance;

    /// <summary>
    /// Finds the scene's GameController on first use and caches it; if the scene has none, it stays
    /// null. Static methods such as playAgain and playerMadeNearPass reach scene objects through
    /// it.
    /// </summary>
    public static GameController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<GameController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Caches the singleton controllers before Start and carReady use them, and marks the menu
    /// state as in-game.
    /// </summary>
    void Awake()
    {
        inGameController = InGameController.instance;
        gameOverController = GameOverController.instance;
        cameraController = CameraController.instance;
        soundController = SoundController.instance;
        extraTimeController = ExtraTimeController.instance;
        extraLifeUIController = ExtraLifeUIController.instance;

        MenuController.menuState = MenuState.INGAME;
    }

    /// <summary>
    /// Handlers are added here and removed in OnDisable with the same method groups, so a disabled
    /// controller gets no input, tutorial or connectivity callbacks. OnDisable also sets
    /// fixedDeltaTime back to 0.02.
    /// </summary>
    void OnEnable()
    {
        Time.fixedDeltaTime = 10f;

        InputController.nitroPressed += nitroPressed;
        InputController.nitroReleased += nitroReleased;
        InputController.pausePressed += pauseButtonClicked;
        InputController.resumePressed += resumeButtonClicked;
        InputController.settingsPressed += settingsButtonClicked;
        InputController.restartPressed += restartButtonClicked;
        InputController.homePressed += homeButtonClicked;
        InputController.highScoresPressed += highScoresClicked;

        InGameController.screenTimerEnded += screenTimerEnded;

        TutorialController.tutorialEnded += tutorialEnded;
        TutorialController.slowMotionTutorialEnded += slowMotionTutorialEnded;
        TutorialController.nitroTutorialEnded += nitroTutorialEnded;
        TutorialController.highSpeedTutorialEnded += highSpeedTutorialEnded;

        GarnodorManager.authenticationSucceededEvent += authenticationSucceeded;
        GarnodorManager.connectivityChangedEvent += connectivityChanged;
    }

    void OnDisable()
    {
        Time.fixedDeltaTime = 0.02f;

        InputController.nitroPressed -= nitroPressed;
        InputController.nitroReleased -= nitroReleased;
        InputController.pausePressed -= pauseButtonClicked;
        InputController.resumePressed -= resumeButtonClicked;
        InputController.settingsPressed -= settingsButtonClicked;
        InputController.restartPressed -= restartButtonClicked;
        InputController.homePressed -= homeButtonClicked;
        InputController.highScoresPressed -= highScoresClicked;

        InGameController.screenTimerEnded -= screenTimerEnded;

        TutorialController.tutorialEnded -= tutorialEnded;
        TutorialController.slowMotionTutorialEnded -= slowMotionTutorialEnded;
        TutorialController.nitroTutorialEnded -= nitroTutorialEnded;
        TutorialController.highSpeedTutorialEnded -= highSpeedTutorialEnded;

        GarnodorManager.authenticationSucceededEvent -= authenticationSucceeded;
        GarnodorManager.connectivityChangedEvent -= connectivityChanged;
    }

    /// <summary>
    /// Outside multiplayer, leaving the app during a live race opens the pause screen unless the
    /// extra-life offer is showing. Multiplayer has no pause, so it tracks the time spent away
    /// instead.
    /// </summary>
    void OnApplicationPause(bool isClosed)
    {
        if (ApplicationController.gameType != GameType.MULTIPLAYER)
        {
            if (isClosed && gameStatus == GameStatus.INGAME && !ExtraLifeUIController.isOpen)
            {
                pauseButtonClicked();
            }
        }
        else
        {
            // A finished race needs no clock handling.
            if (ApplicationController.gameType == GameType.MULTIPLAYER && gameStatus == GameStatus.GAMEOVER)
                return;
            
            if (isClosed)
            {
                // Stores both the real time and the race clock, so the return branch can measure
                // the absence and continue the clock.
                timePaused = Time.realtimeSinceStartup;
                gameTimePaused = multiplayerGameTime;
            }
            else
            {
                // Coming back after more than 3 real seconds ends the race. A shorter gap is
                // kept off the race clock instead: the start time moves by what the game clock ran
                // meanwhile, so multiplayerGameTime continues from where it stopped.
                if (timePaused > 0 && Time.realtimeSinceStartup - timePaused > 3)
                    endMultiplayerGameWithDisconnect();
                else {
                    multiplayerGameStartTime = Time.time - gameTimePaused;
                }       
            }
        }
    }

    /// <summary>
    /// Carries out only the task queued by highScoresClicked. The task is cleared after any
    /// successful sign-in, so a later sign-in does nothing extra.
    /// </summary>
    private void authenticationSucceeded(string userId)
    {
        switch (taskAfterSignIn)
        {
            case TaskAfterSignIn.DISPLAYLEADERBOARDS:
                GarnodorTools.PGS.ShowLeaderboards();
                break;
        }
        taskAfterSignIn = TaskAfterSignIn.NONE;
    }

    /// <summary>
    /// Only multiplayer reacts. A lost connection starts the 4-second warning that ends the race,
    /// and reconnecting within that window cancels it.
    /// </summary>
    private void connectivityChanged(bool nowConnected)
    {
        if (ApplicationController.gameType != GameType.MULTIPLAYER)
            return;

        if (nowConnected)
        {
            hideConnectionLost();
        }
        else {
            displayConnectionLostAndEndGame();
        }
    }


    /// <summary>
    /// Moves the shared crash effect to the hit point and parents it to the car that crashed,
    /// keeping its world position. Stopping before playing restarts the effect from the beginning
    /// even if the last crash is still playing.
    /// </summary>
    public void playCrashParticleAtPos(Vector3 position, bool isSelf)
    {
        crashParticleGO.transform.position = position;
        crashParticle.transform.SetParent(isSelf ? carController.transform : opponentController.transform, true);
        crashParticle.Stop();
        crashParticle.Play();
    }

    /// <summary>
    /// Builds the scene before play, and the order matters. carReady at the end enables controllers
    /// that use the level, traffic and cars created here, and resetProperties reads
    /// carController.carData.
    /// </summary>
    void Start()
    {
        crashParticleGO = Instantiate(Resources.Load("Particles/crashParticle") as GameObject);
        crashParticle = crashParticleGO.GetComponent<ParticleSystem>();

        gameStatus = GameStatus.STARTING;

        // These buffers are static, so they are recreated here to start the race with no data from
        // the last one.
        isRecording = true;
        multiplayerDataCar = new List<float>();
        multiplayerDataEvents = new List<IngameData>();

        string themeName;

        // Low-quality settings load the "Low" variant of the theme, but winter always loads the
        // plain name. For example, selectedLevel "city" at quality 0 gives "Theme/cityLow".
        if (DataController.instance.qualityLevel > 0 || ApplicationController.selectedLevel.Equals("winter"))
        {
            themeName = "Theme/" + ApplicationController.selectedLevel;
        }
        else {
            themeName = "Theme/" + ApplicationController.selectedLevel + "Low";
        }

        GameObject level = Instantiate(Resources.Load(themeName) as GameObject);
        levelController = level.GetComponent<LevelController>();

        // In multiplayer, replayed crash events index into multiplayerTrafficController's
        // aiControllers; the other modes use the low traffic prefab.
        if (ApplicationController.gameType == GameType.MULTIPLAYER)
        {
            string trafficName = "General/MultiPlayerTrafficController";
            GameObject traffic = Instantiate(Resources.Load(trafficName) as GameObject);
            multiplayerTrafficController = traffic.GetComponent<MultiPlayerTrafficController>();
        }
        else {
            string trafficName = "General/TrafficControllerLow";
            GameObject traffic = Instantiate(Resources.Load(trafficName) as GameObject);
            trafficController = traffic.GetComponent<TrafficController>();
        }

        carController = CarController.InstantiatePlayer(ApplicationController.selectedCar);

        if (ApplicationController.gameType == GameType.MULTIPLAYER)
        {
            // A positive TargetDistance places the finish line on z at TargetDistance * 1000, the
            // same threshold Update checks. For example, 2 puts it at z 2000.
            if (MultiplayerConnection.SelectedRoomType.TargetDistance > 0)
            {
                GameObject finishLine = Instantiate(finishLinePrefab);
                finishLine.transform.position = new Vector3(0, 0.02f, MultiplayerConnection.SelectedRoomType.TargetDistance * 1000f);
            }

            opponentController = CarController.InstantiateOpponent(
                MultiplayerConnection.OpponentCarData.CarModel, 
                MultiplayerConnection.OpponentCarData.ColorID, 
                MultiplayerConnection.OpponentCarData.DecalID, 
                MultiplayerConnection.OpponentCarData.TireID,
                string.Empty);

            // The two cars sit in mirrored lanes at x = ±1.75, with player 1's own car on the
            // positive side. Each side's opponent therefore stands where the other side places its
            // own car.
            if (MultiplayerConnection.GameData.IsPlayer1)
            {
                carController.transform.position = new Vector3(1.75f, 0f, 0f);
                opponentController.transform.position = new Vector3(-1.75f, 0f, 0f);
            }
            else
            {
                carController.transform.position = new Vector3(-1.75f, 0f, 0f);
                opponentController.transform.position = new Vector3(1.75f, 0f, 0f);
            }
        }
        else
        {
            carController.transform.position = Vector3.zero;
        }

        // Outside time attack the extra-time object is deactivated. carReady still enables the
        // component, but it does not run on an inactive GameObject.
        if (ApplicationController.gameType != GameType.TIME_ATTACK)
        {
            ExtraTimeController.instance.gameObject.SetActive(false);
        }

        Shader.WarmupAllShaders();

        if (ApplicationController.gameType == GameType.MULTIPLAYER) {
            GarnodorTools.Analytics.LogScreen("MULTIPLAYER GAME - "+MultiplayerConnection.SelectedRoomType.Name);
        }
        else {
            GarnodorTools.Analytics.LogScreen(ApplicationController.gameType.ToString() + " - " + ApplicationController.laneType.ToString() + " - " + ApplicationController.selectedLevel);
        }

        // resetProperties reads carController, so it must run after the car is created.
        resetProperties();
        carReady();
    }

    /// <summary>
    /// Called when free-ride settings are confirmed. Density scales the traffic count to at most
    /// 14; for example, 0.5 gives 7. After a pause, which is the free-ride restart path, this
    /// restarts the run; on first entry it just starts the countdown. Both paths unfreeze time
    /// here.
    /// </summary>
    public void freeModeSettingsCompleted(float speed, float density)
    {
        Time.timeScale = 1f;

        freeModeSpeed = speed;
        freeModeDensity = density;

        trafficController.maxAICount = Mathf.RoundToInt(instance.freeModeDensity * 14);
        trafficController.enabled = true;

        if (gameStatus == GameStatus.PAUSED)
        {
            gameStatus = GameStatus.STARTING;
            playAgain();
        }
        else {
            InGameController.instance.startTimer();
        }
    }

    /// <summary>
    /// Enables the controllers once Start has built the scene, then chooses how play begins. Free
    /// ride freezes time and waits for freeModeSettingsCompleted. Gyro players who still need the
    /// controls tutorial get it with time frozen and traffic held back until tutorialEnded. Every
    /// other case starts traffic and the countdown.
    /// </summary>
    public void carReady()
    {
        if (ApplicationController.gameType == GameType.MULTIPLAYER)
        {
            opponentController.enabled = true;
            multiplayerUIController.enabled = true;
        }

        carController.enabled = true;
        inGameController.enabled = true;
        levelController.enabled = true;
        cameraController.enabled = true;
        gameOverController.enabled = true;
        soundController.enabled = true;
        extraTimeController.enabled = true;

        LoadingController.hide();

        switch (ApplicationController.gameType)
        {
            case GameType.FREE_RIDE:
                Time.timeScale = 0;
                FreeModeSettingsController.display();

                break;
            default:

                // The race clock starts here in every mode except free ride, before the countdown
                // finishes.
                multiplayerGameStartTime = Time.time;

				if (ApplicationController.gameType != GameType.MULTIPLAYER && InputController.instance.controlMode == ControlMode.GYRO
                    && DataController.instance.shouldDisplayTutorialForControls
                    )
                {
                    Time.timeScale = 0;
                    TutorialController.displayControls();
                }
                else
                {
					if (ApplicationController.gameType == GameType.MULTIPLAYER)
					{
						multiplayerTrafficController.enabled = true;

						// Multiplayer clears both tutorial flags, so the tutorials that freeze
						// time never show there.
						willDisplayTutorialForHighSpeed = false;
						willDisplayTutorialForNitro = false;
					}
					else
					{
                    	trafficController.enabled = true;

						if (DataController.instance.shouldDisplayTutorialForHighSpeed)
						{
							willDisplayTutorialForHighSpeed = true;
						}

						if (DataController.instance.shouldDisplayTutorialForNitro)
						{
							willDisplayTutorialForNitro = true;
						}
					}

                    InGameController.instance.startTimer();
                }

                break;
        }
    }

    /// <summary>
    /// Ends the controls tutorial from carReady: it unfreezes time, starts the traffic that was
    /// held back, and starts the countdown. trafficController is null in multiplayer, hence the
    /// check.
    /// </summary>
    public void tutorialEnded()
    {
        Time.timeScale = 1f;

        if (trafficController != null)
            trafficController.enabled = true;

        InGameController.instance.startTimer();
    }

    /// <summary>
    /// These tutorials leave time frozen. Starting the countdown leads to screenTimerEnded, which
    /// sets timeScale again.
    /// </summary>
    public void slowMotionTutorialEnded()
    {
        InGameController.instance.startTimer();
    }

    public void nitroTutorialEnded()
    {
        InGameController.instance.startTimer();
    }

    public void highSpeedTutorialEnded()
    {
        InGameController.instance.startTimer();
    }

    /// <summary>
    /// Runs when the countdown ends, both at first start and after a pause. Time goes back to 0.25
    /// if slow motion was on when paused. The previous status picks the event: PAUSED raises
    /// gameResumed, and anything else raises gameStarted and, in time attack, restarts the clock at
    /// the full duration.
    /// </summary>
    public void screenTimerEnded()
    {
        if (ApplicationController.gameType == GameType.MULTIPLAYER && !MultiplayerConnection.isConnected)
        {
            displayConnectionLostAndEndGame();
        }

        GameStatus previousStatus = gameStatus;
        gameStatus = GameStatus.INGAME;

        Time.timeScale = isSlowMotionActive ? 0.25f : 1f;

        if (previousStatus == GameStatus.PAUSED)
        {
            if (gameResumed != null)
            {
                gameResumed();
            }
        }
        else
        {
            if (ApplicationController.gameType == GameType.TIME_ATTACK)
            {
                timeAttackStartTime = Time.time;
                timeAttackLeftTime = timeAttackDuration;
            }

            if (gameStarted != null)
            {
                gameStarted();
            }
        }
    }

    /// <summary>
    /// Whole seconds for display. Mathf.RoundToInt rounds halves to even, so 10.5 shows 10 and 11.5
    /// shows 12.
    /// </summary>
    public static string getTimeLeft()
    {
        return Mathf.RoundToInt(timeAttackLeftTime).ToString();
    }

    /// <summary>
    /// Restarts the run without reloading the scene: it clears state, resets each sub-controller,
    /// raises gameRestarted and starts the countdown. The callers shown set STARTING first and
    /// reach this only outside multiplayer, where trafficController exists.
    /// </summary>
    public static void playAgain()
    {
        resetProperties();
        carController.resetCar();
        instance.inGameController.displayUI();
        instance.levelController.resetLevel();
        instance.cameraController.resetCamera();
        instance.extraTimeController.resetExtraTimes();
        instance.trafficController.resetTraffic();

        if (ApplicationController.gameType == GameType.TIME_ATTACK)
        {
            timeAttackLeftTime = timeAttackDuration;
            timeAttackStartTime = Time.time;
        }

        if (gameRestarted != null)
        {
            gameRestarted();
        }

        InGameController.instance.startTimer();

        // Undoes the freeze left by pause, so the countdown runs at normal speed.
        Time.timeScale = 1f;

        GarnodorTools.Analytics.LogScreen(ApplicationController.gameType.ToString() + " - " + ApplicationController.laneType.ToString() + " - " + ApplicationController.selectedLevel);
    }

    /// <summary>
    /// Clears per-run state at each start and restart, including the held gas and brake flags and
    /// the car's crashed status. Every call counts as one more game played.
    /// </summary>
    public static void resetProperties()
    {
        gameStatus = GameStatus.STARTING;
        InputController.isGasPressed = false;
        InputController.isBrakePressed = false;
        carController.carStatus = CarStatus.NORMAL;

        selfScore = 0;
        finalNearPassCount = 0;
        finalHighspeedDuration = 0;
        currentOppositeLaneDuration = 0;
        finalWrongLaneDuration = 0;

        slowmotionTimeLeft = 1.5f;
        slowmotionTotalTime = 1.5f;
        isSlowMotionActive = false;

        // The nitro budget comes from the current car's upgrade level, with the total and the
        // remaining time starting equal.
        nitroTotalTime = carController.carData.upgradedNitro;
		nitroTimeLeft = carController.carData.upgradedNitro;

        selfScoreMultiplier = 1;
        maxScoreMultiplier = 1;
        lastSelfNearPassTime = 0f;

        ticketContinueCount = 0;

        multiplayerSelfFinishTime = 0;
        multiplayerOpponentFinishTime = 0;

        InGameController.stopTimeAttackTimerAnimation();
        ApplicationController.cacheInterstitial();

        DataController.instance.gamePlayCount++;
    }

    /// <summary>
    /// Toggles slow motion: time runs at a quarter of normal speed and strafe speed is five times
    /// the car's handling. Update calls it when the budget runs out, and playerMadeCrash calls it
    /// before handling a crash.
    /// </summary>
    void slowmotionPressed()
    {
        isSlowMotionActive = !isSlowMotionActive;

        if (isSlowMotionActive)
        {
            Time.timeScale = 0.25f;
            carController.currentStrafeSpeed = carController.cachedCarData.upgradedHandling * 5;
            soundController.slowDownAudio();
        }
        else
        {
            Time.timeScale = 1f;
            carController.currentStrafeSpeed = carController.cachedCarData.upgradedHandling;
            soundController.endSlowDownAudio();
        }
    }

    /// <summary>
    /// isNitroDown records the key even when nitro cannot start. A near pass that refills nitro can
    /// then start it while the key is still held.
    /// </summary>
    void nitroPressed()
    {
        isNitroDown = true;
        if (isNitroActive || nitroTimeLeft <= 0)
            return;
        
        isNitroActive = true;

        recordNitroChanged(true);

        SoundController.instance.startNitroSound();

        carController.turnExhaustOn();
    }

    /// <summary>
    /// Releasing the key always clears isNitroDown, but only stops nitro that is active.
    /// </summary>
    void nitroReleased()
    {
        isNitroDown = false;
        if (!isNitroActive)
            return;

        isNitroActive = false;

        recordNitroChanged(false);

		SoundController.instance.stopNitroSound();

        carController.turnExhaustOff();
    }

    /// <summary>
    /// Works like nitroReleased but leaves isNitroDown set. It is used when the budget empties or
    /// the car crashes, so a held key can restart nitro after a near-pass refill.
    /// </summary>
    void endNitro()
    {
        if (!isNitroActive)
            return;
        
        isNitroActive = false;

        recordNitroChanged(false);

		SoundController.instance.stopNitroSound ();

        carController.turnExhaustOff();
    }

    /// <summary>
    /// Time.deltaTime follows timeScale, so nothing below drains while time is frozen at 0 for
    /// pause or tutorials.
    /// </summary>
    void Update()
    {
        if (ApplicationController.gameType == GameType.TIME_ATTACK && gameStatus != GameStatus.GAMEOVER && gameStatus != GameStatus.STARTING)
        {
            // Running out ends the run as a crash and shows game over. The GAMEOVER status then
            // stops this block from repeating.
            if (timeAttackLeftTime <= 0)
            {
                soundController.fadeOutCarEngineVolume();
                timeAttackTotalDuration = Time.time - timeAttackStartTime;
                prepareFinalValues();
                carController.carStatus = CarStatus.CRASHED;
                displayGameOver();
            }
            else
            {
                // On an extra-time road the clock gains in proportion to speed instead of losing;
                // at speed 100 it gains 4 seconds per second.
                if (isInExtraTime)
                {
                    timeAttackLeftTime += Time.deltaTime * carController.currentSpeed / 25f;
                }
                else
                {
                    timeAttackLeftTime -= Time.deltaTime;
                }

                // The warning animation runs below 11 seconds and stops if extra time lifts the
                // clock back above 11. The enumerator check keeps it from starting twice.
                if (timeAttackLeftTime < 11f && InGameController.timeAttackTimerAnimationEnumerator == null )
                {
                    InGameController.startTimeAttackTimerAnimation();
                }
                else if (timeAttackLeftTime > 11f && InGameController.timeAttackTimerAnimationEnumerator != null)
                {
                    InGameController.stopTimeAttackTimerAnimation();
                }
            }
        }

        // For example, after a near pass at 10.0 that raised the multiplier to 3, with no further
        // near pass, it drops back to 1 just after 14.0.
        if (selfScoreMultiplier > 1 && nearPassMaximumDuration + lastSelfNearPassTime < Time.time)
        {
            selfScoreMultiplier = 1;
        }

        if (opponentScoreMultiplier > 1 && nearPassMaximumDuration + lastOpponentNearPassTime < Time.time)
        {
            opponentScoreMultiplier = 1;
        }

        // Outside slow motion the budget refills by 0.05 per game second, taking about 30 seconds
        // from empty to 1.5. While active it drains and switches slow motion off at zero.
        if (!isSlowMotionActive)
        {
            if (slowmotionTimeLeft < slowmotionTotalTime)
            {
                slowmotionTimeLeft += Mathf.Min(slowmotionTotalTime, Time.deltaTime * 0.05f);
            }
        }
        else
        {
            slowmotionTimeLeft -= Time.deltaTime;
            if (slowmotionTimeLeft <= 0f)
            {
                slowmotionPressed();
            }
        }

		// Nitro drains only while active and switches itself off when the budget is used up.
		if (isNitroActive)
        {
            nitroTimeLeft -= Time.deltaTime;
            if (nitroTimeLeft <= 0f)
            {
				endNitro();
            }
        }

        // Shown the first time the car goes faster than 100. Time stays frozen until the
        // tutorial's end handler starts the countdown.
        if (willDisplayTutorialForHighSpeed && carController.currentSpeed > nearPassScore)
        {
            willDisplayTutorialForHighSpeed = false;

            Time.timeScale = 0;
            TutorialController.displayHighSpeed();
        }

        if (ApplicationController.gameType != GameType.FREE_RIDE && gameStatus == GameStatus.INGAME)
        {
            if (carController.currentSpeed >= nearPassScore)
            {
                currentHighSpeedDuration += Time.deltaTime;
            }
            else
            {
                currentHighSpeedDuration = 0f;
            }
        }

		if (ApplicationController.gameType == GameType.MULTIPLAYER)
		{
            // Setting GAMEOVER after finishing keeps the finish steps below from running twice.
            if (gameStatus == GameStatus.INGAME || gameStatus == GameStatus.STARTING)
			{
                if (carController.getPosition().z > MultiplayerConnection.SelectedRoomType.TargetDistance * 1000f)
				{
					// Player finished

					recordTargetFinished();
                    
                    MultiplayerConnection.GameData.SelfFinished = true;

					inGameController.hideUI();
                    cameraController.displayFlagAnimation();
            
					multiplayerRealFinishTime = Time.realtimeSinceStartup;

					// The flag is true when the opponent has not yet passed the finish, which
					// means the player arrived first.
					multiplayerUIController.DisplayEndingAnimation(opponentController.getPosition().z <= MultiplayerConnection.SelectedRoomType.TargetDistance * 1000f);

					soundController.fadeOutCarEngineVolume();

					gameStatus = GameStatus.GAMEOVER;

					// If the opponent has already finished, the rematch offer is scheduled now;
					// otherwise the FINISH event handler schedules it.
					if (multiplayerOpponentFinishTime > 0)
					{
                        StartCoroutine(ShouldOpponentAskRematch());
					}
				}
			}

			// Opponent events come from the stored match data and are pulled one at a time.
			if (MultiplayerConnection.GameData.MultiplayerData.HasIngameDataLeft && nextIngameData == null)
			{
				nextIngameData = MultiplayerConnection.GameData.MultiplayerData.GetNextIngameData();
			}

			// An event waits until the local race clock reaches its recorded time, so the
			// opponent's actions replay at the same race moment.
			if (nextIngameData != null && nextIngameData.Time <= multiplayerGameTime)
			{
				if (nextIngameData.DataType == IngameData.CRASH)
				{
					IngameDataCrash data = (IngameDataCrash)nextIngameData;

					if (data.CarCrashed)
					{
						// A crash with no traffic car (AIIndex below 0) always replays on the
						// opponent. A crash against a traffic car that has already crashed here
						// does not.
						if (data.AIIndex < 0 || !multiplayerTrafficController.aiControllers[data.AIIndex].isCrashed)
						{
                            opponentController.carStatus = CarStatus.CRASHED;
						    opponentController.Invoke("makeInvulnerable", 1f);

                            // The effect is placed half a width to the right or left of the
                            // opponent, or half a length ahead of it for other collision types.
                            if (data.CollisionType == CollisionType.RIGHT)
							{
                                playCrashParticleAtPos(opponentController.transform.position + opponentController.halfWidth * Vector3.right, false);
                            }
							else if (data.CollisionType == CollisionType.LEFT)
							{
                                playCrashParticleAtPos(opponentController.transform.position - opponentController.halfWidth * Vector3.right, false);
                            }
							else 
							{
                                playCrashParticleAtPos(opponentController.transform.position + opponentController.halfLength * Vector3.forward, false);
                            }
						}
					}

					if (data.AIIndex >= 0) {
						// The traffic car reacts only if it is within 10 units of the opponent on
						// z. A rear hit first gives it the opponent's speed, and then it is
						// stopped with its collider off.
						if (Mathf.Abs(multiplayerTrafficController.aiControllers[data.AIIndex].aiTransform.position.z - opponentController.transform.position.z) < 10f)
						{
							isRecording = false;

							if (data.CollisionType == CollisionType.BACK)
							{
								multiplayerTrafficController.aiControllers[data.AIIndex].speed = opponentController.currentSpeed;
							}

							multiplayerTrafficController.aiControllers[data.AIIndex].isCrashed = true;
							multiplayerTrafficController.aiControllers[data.AIIndex].isColliderEnabled = false;
							multiplayerTrafficController.aiControllers[data.AIIndex].switchStops (true);
						}
					}

					nextIngameData = null;
				}
				else if (nextIngameData.DataType == IngameData.MULTIPLIER)
				{
					IngameDataMultiplierChanged data = (IngameDataMultiplierChanged)nextIngameData;

					opponentScoreMultiplier = data.Multiplier;
					lastOpponentNearPassTime = Time.time;

					nextIngameData = null;
				}
				else if (nextIngameData.DataType == IngameData.FINISH)
				{
					// The opponent's finish is stamped with the local race clock. If the player is
					// no longer INGAME, the result panel is updated and the rematch offer is
					// scheduled.
					multiplayerOpponentFinishTime = multiplayerGameTime;

					if (gameStatus != GameStatus.INGAME)
					{
						multiplayerUIController.UpdateOpponentFinishTime();
						StartCoroutine(ShouldOpponentAskRematch());
					}

					nextIngameData = null;
				}
				else if (nextIngameData.DataType == IngameData.NITRO)
				{
					IngameDataNitroChanged data = (IngameDataNitroChanged)nextIngameData;

					if (data.isOn)
					{
                        opponentController.turnExhaustOn();
					}
					else
					{
                        opponentController.turnExhaustOff();
					}

					nextIngameData = null;
				}
			}	
		}
    }

    /// <summary>
    /// Fraction of the multiplier window left, or 1 when no multiplier is active. For example, a
    /// last near pass at 10 and Time.time 11 give (4 + 10 − 11) / 4 = 0.75.
    /// </summary>
    public static float getSelfScoreMultiplierTimeLeftPercent()
    {
        if (selfScoreMultiplier == 1)
            return 1f;

        return (nearPassMaximumDuration + lastSelfNearPassTime - Time.time) / nearPassMaximumDuration;
    }

    public static float getOpponentScoreMultiplierTimeLeftPercent()
    {
        if (opponentScoreMultiplier == 1)
            return 1f;

        return (nearPassMaximumDuration + lastOpponentNearPassTime - Time.time) / nearPassMaximumDuration;
    }

    /// <summary>
    /// Each recorder appends only in multiplayer while isRecording is true, stamping the event with
    /// the race clock. The traffic index is -1 when no traffic car is involved.
    /// </summary>
    public void recordCrash(CollisionType collisionType, AIController aiController, bool carCrashed)
    {
        if (ApplicationController.gameType == GameType.MULTIPLAYER && isRecording)
        {
            int multiplayerTrafficIndex = -1;
            if (aiController != null)
            {
                multiplayerTrafficIndex = aiController.multiplayerIndex;
            }

            multiplayerDataEvents.Add(new IngameDataCrash(multiplayerGameTime, multiplayerTrafficIndex, collisionType, carCrashed));
        }
    }

    public void recordMultiplierChange()
    {
        if (ApplicationController.gameType == GameType.MULTIPLAYER && isRecording)
        {
            multiplayerDataEvents.Add(new IngameDataMultiplierChanged(multiplayerGameTime, selfScoreMultiplier));
        }
    }

    public void recordTargetFinished()
    {
        // The player's finish time is stored in every mode; the rematch checks compare it with the
        // opponent's finish time.
        multiplayerSelfFinishTime = multiplayerGameTime;

        if (ApplicationController.gameType == GameType.MULTIPLAYER && isRecording)
        {
            multiplayerDataEvents.Add(new IngameDataFinished(multiplayerGameTime));
        }
    }

    public void recordNitroChanged(bool isOn)
    {
        if (ApplicationController.gameType == GameType.MULTIPLAYER && isRecording)
        {
            multiplayerDataEvents.Add(new IngameDataNitroChanged(multiplayerGameTime, isOn));
        }
    }

    /// <summary>
    /// Uses up one of the run's continues and one ticket, then puts the car back on the road.
    /// </summary>
    public void playerContinuesWithTicket()
    {
        ticketContinueCount++;
        DataController.instance.tickets--;

        carController.realignCar();
    }

    /// <summary>
    /// Takes the final values now and shows the game-over screen 1 second later.
    /// </summary>
    public void playerDoesntContinueWithTicket()
    {
        prepareFinalValues();
        Invoke("displayGameOver", 1f);
    }

    /// <summary>
    /// Slow motion and nitro are switched off first, so time scale and nitro sound are back to
    /// normal. An extra life is used first; free ride and multiplayer always realign after 1
    /// second. Otherwise a ticket offer appears while continues remain, and when none remain the
    /// run ends.
    /// </summary>
    public void playerMadeCrash(CollisionType collisionType)
    {
        if (isSlowMotionActive)
        {
            slowmotionPressed();
        }

        endNitro();

        lastCrashTime = Time.time;
        carController.carStatus = CarStatus.CRASHED;

        if (carController.hasExtraLife || ApplicationController.gameType == GameType.FREE_RIDE || ApplicationController.gameType == GameType.MULTIPLAYER)
        {
            carController.hasExtraLife = false;
            carController.Invoke("realignCar", 1f);
        }
        else if (ticketContinueCount < ticketContinueLimit)
        {
            extraLifeUIController.display();
        }
        else
        {
            playerDoesntContinueWithTicket();
        }
    }

    /// <summary>
    /// Takes the final values, freezes time and shows the pause screen. The PAUSED status is what
    /// lets screenTimerEnded treat the next countdown as a resume.
    /// </summary>
    public void pauseButtonClicked()
    {
        prepareFinalValues();
        Time.timeScale = 0f;
        gameStatus = GameStatus.PAUSED;
        PauseController.instance.display();

        if (gamePaused != null)
        {
            gamePaused();
        }
    }

    /// <summary>
    /// Resuming goes through the countdown, and time stays at 0 until screenTimerEnded sets it.
    /// </summary>
    public void resumeButtonClicked()
    {
        InGameController.instance.startTimer();
        PauseController.instance.hide();
    }

    void settingsButtonClicked()
    {
        SettingsController.display();
    }

    /// <summary>
    /// Static, so a second call while the warning is running returns early. It is cleared when the
    /// warning finishes or is cancelled.
    /// </summary>
    static IEnumerator connectionLostEnumerator = null;

    [Header("CONNECTION LOST")]
    public GameObject connectionLostLabel;

    void displayConnectionLostAndEndGame()
    {
        if (connectionLostEnumerator != null)
            return;

        connectionLostEnumerator = displayConnectionLostAndEndGameEnumerator();
        StartCoroutine(connectionLostEnumerator);
    }

    void hideConnectionLost()
    {
        if (connectionLostEnumerator == null)
            return;

        StopCoroutine(connectionLostEnumerator);
        connectionLostLabel.SetActive(false);
        connectionLostEnumerator = null;
    }

    IEnumerator displayConnectionLostAndEndGameEnumerator()
    {
        connectionLostLabel.SetActive(true);
        yield return new WaitForSeconds(4f);
        connectionLostLabel.SetActive(false);
        connectionLostEnumerator = null;
        endMultiplayerGameWithDisconnect();
    }

    /// <summary>
    /// Ends the race at once, freezes time and offers a single button that goes home.
    /// </summary>
    void endMultiplayerGameWithDisconnect()
    {
        gameStatus = GameStatus.GAMEOVER;
        Time.timeScale = 0;

        PopupController.display(I2.Loc.ScriptLocalization.connectionlost, I2.Loc.ScriptLocalization.youaredisconnected);
        PopupController.addButton(I2.Loc.ScriptLocalization.ok, homeButtonClicked, PopupButtonColor.YELLOW);
    }

    /// <summary>
    /// Holds the local rematch request. ShouldOpponentAskRematch stays silent while it is set, and
    /// rematchCancelButtonClicked stops it.
    /// </summary>
    static IEnumerator rematchEnumerator = null;

    void requestMultiplayerRematch()
    {
        // Without coins for the bet, the player is offered the store instead.
        if (DataController.instance.coins < MultiplayerConnection.SelectedRoomType.Bet)
        {
            PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.notenoughcoinsforroom);
            PopupController.addButton(I2.Loc.ScriptLocalization.no, null, PopupButtonColor.GRAY);
            PopupController.addButton(I2.Loc.ScriptLocalization.yes, delegate
                {
                    ApplicationController.shouldForwardToStore = true;
                    LoadingController.display();
                    Application.LoadLevel("mainmenu");
                }, PopupButtonColor.YELLOW);
            return;
        }

		// The request is only sent within 10 real seconds of the player's own finish. For example,
		// a finish at 100 asked at 108 gives 98 < 100 and is sent, while asking at 111 gives 101
		// and shows a rejection right away. Coins are charged only after the opponent accepts.
		if (Time.realtimeSinceStartup - 10f < multiplayerRealFinishTime)
		{
            waitingOpponentGO.SetActive(true);

            rematchEnumerator = MultiplayerConnection.Instance.RematchOpponent(delegate(bool isSuccess, GameData GameData)
			{
				waitingOpponentGO.SetActive (false);

				if (isSuccess)
				{
					DataController.instance.removeCoins(MultiplayerConnection.SelectedRoomType.Bet, DataController.CoinTransactionType.MULTIPLAYERBET);
					LoadingController.display();
					Application.LoadLevel("game");
				}
				else
				{
					PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.opponentrejected);
					PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
				}
			});

            StartCoroutine(rematchEnumerator);
        }
        else
        {
            PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.opponentrejected);
            PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        }
    }

    static IEnumerator opponentRematchEnumerator = null;

    /// <summary>
    /// After a random 2–4 second wait, shows a rematch offer from the opponent. It appears only if
    /// no local request is pending, both cars have finished within rematchMaxDiff of each other,
    /// and a roll of 0–100 falls under rematchPercent; with 30, that is about a 30% chance.
    /// Accepting repeats the coin check.
    /// </summary>
    IEnumerator ShouldOpponentAskRematch()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));

        if (rematchEnumerator != null)
            yield break;
        
        if (multiplayerOpponentFinishTime > 0f && Math.Abs(multiplayerOpponentFinishTime - multiplayerSelfFinishTime) < ApplicationController.instance.syncedData.rematchMaxDiff)
            if (UnityEngine.Random.Range(0f, 100f) < ApplicationController.instance.syncedData.rematchPercent)
            {
                PopupController.display(I2.Loc.ScriptLocalization.rematch, I2.Loc.ScriptLocalization.rematchoffer.Replace("%1", MultiplayerConnection.GameData.Opponent.Name));
                PopupController.addButton(I2.Loc.ScriptLocalization.no, null, PopupButtonColor.GRAY);
                PopupController.addButton(I2.Loc.ScriptLocalization.yes, delegate
                {
                    if (DataController.instance.coins < MultiplayerConnection.SelectedRoomType.Bet)
                    {
                        PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.notenoughcoinsforroom);
                        PopupController.addButton(I2.Loc.ScriptLocalization.no, null, PopupButtonColor.GRAY);
                        PopupController.addButton(I2.Loc.ScriptLocalization.yes, delegate
                        {
                            ApplicationController.shouldForwardToStore = true;
                            LoadingController.display();
                            Application.LoadLevel("mainmenu");
                        }, PopupButtonColor.YELLOW);
                        return;
                    }

                    LoadingController.display();

                    opponentRematchEnumerator = MultiplayerConnection.Instance.RematchOpponent(delegate(bool isSuccess, GameData GameData)
                    {
                        if (isSuccess)
                        {
                            DataController.instance.removeCoins(MultiplayerConnection.SelectedRoomType.Bet, DataController.CoinTransactionType.MULTIPLAYERBET);
                            Application.LoadLevel("game");
                        }
                        else
                        {
                            LoadingController.hide();

                            PopupController.display(I2.Loc.ScriptLocalization.error, I2.Loc.ScriptLocalization.unknownerror);
                            PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);

                        }
                    });

                    StartCoroutine(opponentRematchEnumerator);

                }, PopupButtonColor.YELLOW);
            }
    }

    /// <summary>
    /// Hides the waiting panel, clears the request flag, and stops and clears the request
    /// coroutine, so offers from the opponent can show again.
    /// </summary>
    public void rematchCancelButtonClicked()
    {
        waitingOpponentGO.SetActive(false);
        MultiplayerConnection.IsRematchRequested = false;

        if (rematchEnumerator != null)
        {
            StopCoroutine(rematchEnumerator);
            rematchEnumerator = null;
        }
    }

    /// <summary>
    /// In multiplayer, restart means a rematch, and only after the opponent has finished.
    /// Elsewhere, from pause, free ride reopens settings, which then restart the run, and other
    /// modes ask for confirmation. From game over the run restarts directly.
    /// </summary>
    void restartButtonClicked()
    {
        if (ApplicationController.gameType == GameType.MULTIPLAYER)
        {
            if (multiplayerOpponentFinishTime > 0)
            {
                requestMultiplayerRematch();
            }
            else
            {
                PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.pleasewaitopponent);
                PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
            }
            return;
        }

        if (gameStatus == GameStatus.PAUSED)
        {
            if (ApplicationController.gameType == GameType.FREE_RIDE)
            {
                PauseController.instance.hide();
                FreeModeSettingsController.display();
            }
            else
            {
                PopupController.display(I2.Loc.ScriptLocalization.pleaseconfirm, I2.Loc.ScriptLocalization.areyousuretorestart);
                PopupController.addButton(I2.Loc.ScriptLocalization.cancel, null, PopupButtonColor.GRAY);
                PopupController.addButton(I2.Loc.ScriptLocalization.yes, delegate {
                    PauseController.instance.hide();
                    gameStatus = GameStatus.STARTING;
                    playAgain();
                }, PopupButtonColor.YELLOW);
            }
        }
        else
        {
            gameOverController.hideGameOverScreen();
            gameStatus = GameStatus.STARTING;
            playAgain();
        }
    }

    /// <summary>
    /// Puts time back to normal speed, since pause or disconnect may have frozen it. A multiplayer
    /// race left before GAMEOVER is saved with its car floats at four bytes each and its events
    /// serialized back to back.
    /// </summary>
    void homeButtonClicked()
    {
        ApplicationController.hideBanner();

        Time.timeScale = 1f;
        LoadingController.display();

        if (ApplicationController.gameType == GameType.MULTIPLAYER)
        {
            if (gameStatus != GameStatus.GAMEOVER)
            {
                MultiplayerConnection.Instance.SaveGame(multiplayerDataCar.SelectMany(f => BitConverter.GetBytes(f)).ToArray(), multiplayerDataEvents.SelectMany(e => e.Serialize()).ToArray(), false, false);
            }

            ApplicationController.shouldForwardToRooms = true;
        }

        GarnodorTools.Tools.disableConnectionMonitor();

        Application.LoadLevel("mainmenu");
    }

    /// <summary>
    /// When the player is not signed in, the leaderboard is queued for authenticationSucceeded to
    /// show.
    /// </summary>
    void highScoresClicked()
    {
        if (GarnodorTools.PGS.IsSignedIn)
        {
            GarnodorTools.PGS.ShowLeaderboards();
        }
        else
        {
            taskAfterSignIn = TaskAfterSignIn.DISPLAYLEADERBOARDS;
            GarnodorTools.PGS.SignIn();
        }
    }

    /// <summary>
    /// For example, a car at z 3200 gives a final distance of 3.2.
    /// </summary>
    void prepareFinalValues()
    {
        finalDistance = carController.transform.position.z / 1000f;
        finalScore = selfScore;
    }

    void displayGameOver()
    {
        // GAMEOVER is set before subscribers run, which also stops the time-attack clock in
        // Update.
        gameStatus = GameStatus.GAMEOVER;

        if (gameEnded != null)
        {
            gameEnded();
        }

        InGameController.stopTimeAttackTimerAnimation();
        inGameController.hideUI();
        gameOverController.displayGameOverScreen();
    }

    /// <summary>
    /// Outside free ride, a near pass awards 100 × the multiplier and then raises it, so a chain
    /// scores 100, 200, 300. In every mode it adds 0.5 seconds of nitro up to the total, restarts
    /// nitro if the key is still held, and counts toward the final near passes.
    /// </summary>
    public static void playerMadeNearPass(float direction)
    {
        lastSelfNearPassTime = Time.time;

        if (ApplicationController.gameType != GameType.FREE_RIDE)
        {
            InGameController.instance.playNearMissAnimation(direction, Mathf.RoundToInt(nearPassScore * selfScoreMultiplier));
            selfScore += nearPassScore * selfScoreMultiplier;
            selfScoreMultiplier++;
            instance.recordMultiplierChange();
            maxScoreMultiplier = Mathf.Max(maxScoreMultiplier, selfScoreMultiplier);
        }

        nitroTimeLeft = Mathf.Min(nitroTimeLeft + 0.5f, nitroTotalTime);

        if (willDisplayTutorialForNitro)
        {
            willDisplayTutorialForNitro = false;

            Time.timeScale = 0;
            TutorialController.displayNitro();
        }

        if (isNitroDown && !isNitroActive)
        {
            instance.nitroPressed();
        }

        finalNearPassCount++;
    }

    public static float getFinalScore()
    {
        return finalScore;
    }

    public static float getFinalDistance()
    {
        return finalDistance;
    }

    public static int getFinalNearPass()
    {
        return finalNearPassCount;
    }

    public static string getFinalHighSpeed()
    {
        return finalHighspeedDuration.ToString("0.0");
    }

    public static string getFinalWrongLane()
    {
        return finalWrongLaneDuration.ToString("0.0");
    }

    /// <summary>
    /// Each coin value is truncated to a whole number. For example, a score of 2500 gives 25, 3.2
    /// distance gives 320, 7 near passes give 140, 12.5 high-speed seconds give 125, and 5.0
    /// wrong-lane seconds give 20.
    /// </summary>
    public static int getFinalScoreCoins()
    {
        return (int)(finalScore * .01f);
    }

    public static int getFinalDistanceCoins()
    {
        return (int)(finalDistance * 100f);
    }

    public static int getFinalNearPassCoins()
    {
        return (int)(finalNearPassCount * 20f);
    }

    public static int getFinalHighSpeedCoins()
    {
        return (int)(finalHighspeedDuration * 10f);
    }

    public static int getFinalWrongLaneCoins()
    {
        return (int)(finalWrongLaneDuration * 4f);
    }

    /// <summary>
    /// With the example values above, the total is 25 + 320 + 140 + 125 + 20 = 630.
    /// </summary>
    public static int getFinalTotalCoins()
    {
        return getFinalScoreCoins() + getFinalDistanceCoins() + getFinalNearPassCoins() + getFinalHighSpeedCoins() + getFinalWrongLaneCoins();
    }

    /// <summary>
    /// These flags decide whether Update's time-attack clock gains or loses time.
    /// </summary>
    public static void extraTimeRoadEnded()
    {
        isInExtraTime = false;

        if (extraTimeEnded != null)
        {
            extraTimeEnded();
        }
    }

    public static void extraTimeRoadStarted()
    {
        isInExtraTime = true;

        if (extraTimeStarted != null)
        {
            extraTimeStarted();
        }
    }
}

/*
 * Runs the main menu of a Unity scene: the static menuState records which screen is active, and
 * the display and hide methods either toggle this object's own UI or hand off to the controller
 * for that screen. Start queues startup popups (promotion, review request, daily bonus, one
 * feature highlight, mail invite) in startupActions. Each showing of the play-now screen runs the
 * next queued action, and popup buttons call executeNextStartupAction to move on to the one after.
 * Free-offer icons are chosen from the store's offers in a fixed priority and refreshed whenever
 * offers change. The logo slide and fade coroutines share playNowAnimationEnumerator, which also
 * blocks play and garage-back clicks while it is non-null.
 */
using UnityEngine;
using System.Collections;
using GarnodorTools;
using UnityEngine.UI;
using I2.Loc;
using System.Collections.Generic;

public class MenuController : MonoBehaviour {

  /**********************************
  * PUBLIC PROPERTIES
  **********************************/

  public GarageCameraController garageCameraController;
  /// <summary>
  /// Main menu panel; it is hidden while the garage UI is shown and shown again on the play-now
  /// screen.
  /// </summary>
  public GameObject containerGO;

  public Camera menuCamera;

  //Menu items
  public GameObject freeCarIconGO;
  public GameObject dailyBonusIconGO;
  public GameObject starterPackIconGO;

  public GameObject logoGO;
  public CanvasGroup logoGroup;
  public RectTransform logoRect;

  public GameObject freeTicketGO;

  public GameObject questsIconGO;

  public GameObject gameOfferIconGO;
  public RawImage gameOfferImageGO;
  public Text gameOfferCoinsLabel;

  public GameObject rateIconGO;
  public GameObject rateIconCoinsGO;
  public Text rateIconCoinsLabel;

  public GameObject plusOneIconGO;
  public GameObject plusOneIconCoinsGO;
  public Text plusOneIconCoinsLabel;

  public GameObject likeIconGO;
  public GameObject likeIconCoinsGO;
  public Text likeIconCoinsLabel;

  public ParticleSystem ticketParticles;

  public GameObject freeCoinsForMultiplayerGO;
  public Text freeCoinsForMultiplayerLabel;

  /**********************************
  * PRIVATE PROPERTIES
  **********************************/
  private IEnumerator playNowAnimationEnumerator;

  public GarageController garageController;

  /// <summary>
  /// Static, so the value survives a scene reload; Awake resets it to the play-now screen, and
  /// Update reads it to decide what the back key does.
  /// </summary>
  public static MenuState menuState = MenuState.PLAYNOWSCREEN;

  /// <summary>
  /// Set by a button before it starts a sign-in. It is consumed once by authenticationSucceeded and
  /// then reset to NONE, so later sign-ins trigger nothing.
  /// </summary>
  private TaskAfterSignIn taskAfterSignIn = TaskAfterSignIn.NONE;

  private static MenuController _instance;

  /// <summary>
  /// Static, so once the review popup has been shown it is not queued again for the rest of the
  /// process, even if the menu scene is loaded again.
  /// </summary>
  private static bool didAskForReview = false;

  /// <summary>
  /// Used as a first-in first-out queue: the first element is invoked and then removed. The order
  /// of Add calls in Start is the order in which the popups appear.
  /// </summary>
  private List<StartupActions> startupActions = new List<StartupActions>();

  public delegate void StartupActions ();

  /**********************************
  * PUBLIC PROPERTIES
  **********************************/
  public static MenuController instance
  {
    get
    {
      // Lazy lookup that is cached after the first hit. If no MenuController exists in the scene
      // it returns null, and the static helpers that use it would then fail.
      if ( _instance == null ) {
        _instance = FindObjectOfType(typeof(MenuController)) as MenuController;
      }
      return _instance;
    }
  }

  /**********************************
  * PUBLIC METHODS
  **********************************/

  public void hideActiveScreen()
  {
    // The play-now screen is hidden by toggling this object's own fields; every other state is
    // hidden by the controller that owns that screen.
    switch (menuState) {
    case MenuState.PLAYNOWSCREEN:
      containerGO.SetActive(false);
      logoGO.SetActive(false);
      dailyBonusIconGO.SetActive(false);
      starterPackIconGO.SetActive(false);
      break;
    case MenuState.CARSELECT:
      garageController.hide();
      break;
    case MenuState.LEVELSELECT:
      LevelMenuController.instance.hide();
      break;
    case MenuState.MODESELECT:
      ModeSelectController.instance.hide();
      break;
    case MenuState.ROOMSELECT:
      MultiPlayerRoomsController.Hide();
      break;
    case MenuState.MATCHING:
      MultiPlayerMatchingController.hide();
      break;
    }
  }

  public void displayMultiplayerOffer()
  {
    // All four conditions must hold. For example, with multiplayerEnabled set, the offer not yet
    // claimed, a car limit of 3, 3 purchased cars and a reward of 1500, the badge shows "+1,500"
    // in a culture that groups with commas, since N0 adds group separators and no decimals.
    if ( ApplicationController.instance.syncedData.multiplayerEnabled && !DataController.instance.offerMultiplayerCompleted && DataController.instance.getPurchasedCarCount() >= ApplicationController.instance.syncedData.multiplayerCarLimit && ApplicationController.instance.syncedData.freeCoinsForMultiplayer > 0) {
      freeCoinsForMultiplayerGO.SetActive(true);
      freeCoinsForMultiplayerLabel.text = "+" + ApplicationController.instance.syncedData.freeCoinsForMultiplayer.ToString("N0");
    } else {
      freeCoinsForMultiplayerGO.SetActive(false);
    }
  }

  public void displayActiveScreen()
  {
    // Every time the play-now screen is shown, including on return from the garage, it also runs
    // the next queued startup action.
    switch (menuState) {
    case MenuState.PLAYNOWSCREEN:
      displayNextOfferIcon();
      containerGO.SetActive(true);
      logoGO.SetActive(true);
      displayMultiplayerOffer();
      dailyBonusIconGO.SetActive(true);
      displayStarterPackIcon();
      showMainMenuUI();
      executeNextStartupAction();
      displayFreeTicketBadge();
      break;
    case MenuState.CARSELECT:
      garageController.display();
      break;
    case MenuState.LEVELSELECT:
      LevelMenuController.instance.display();
      break;
    case MenuState.MODESELECT:
      ModeSelectController.instance.display();
      break;
    case MenuState.ROOMSELECT:
      MultiPlayerRoomsController.instance.Display();
      break;
    case MenuState.MATCHING:
      MultiPlayerMatchingController.instance.Display();
      break;
    }
  }

  public void displayStarterPackIcon()
  {
    if ( ApplicationController.instance.syncedData.starterPack == null ) {
      starterPackIconGO.SetActive(false);
    } else {
      // Whole seconds since the Unix epoch, in UTC, truncated to int.
      int currentTime = (int)(System.DateTime.UtcNow.Subtract (new System.DateTime (1970, 1, 1))).TotalSeconds;
      int startTime = DataController.instance.installTimeStamp;
      // Remaining time equals install time plus duration minus now. For example, install 1000,
      // duration 86400 and now 50000 give 37400, which is positive, so the icon is shown; once now
      // passes 87400 the icon is hidden.
      if ( startTime + ApplicationController.instance.syncedData.starterPack.duration - currentTime > 0 ) {
        starterPackIconGO.SetActive(true);
      } else {
        starterPackIconGO.SetActive(false);
      }
    }
  }

  public static void playTicketParticles (int count)
  {
    // Static wrapper so other code can start the emission on the scene's single menu instance.
    instance.StartCoroutine(instance.playTicketParticlesCoroutine(count));
  }

  public IEnumerator playTicketParticlesCoroutine (int count) {

    // Emits one particle every 0.3 s, so a count of 5 takes about 1.5 s; a count of zero or less
    // emits nothing.
    for (int i=0; i < count; i++) {
      ticketParticles.Emit(1);
      yield return new WaitForSeconds(0.3f);
    }
  }

  public Image dailyBonusIcon;
  public Image starterPackIcon;
  public Image questsIcon;
  public Image freeCarIcon;

    /**********************************
  * GARNODOR PUBLIC EVENT LISTENERS
  **********************************/

  void OnEnable()
  {
    // Subscribing here and unsubscribing in OnDisable means these static events only reach the
    // menu while it is enabled.
    DataController.ticketsChanged += displayFreeTicketBadge;
    StoreController.offersChanged += offersChanged;
    GarnodorManager.authenticationSucceededEvent += authenticationSucceeded;
  }

  void OnDisable()
  {
    DataController.ticketsChanged -= displayFreeTicketBadge;
    StoreController.offersChanged -= offersChanged;
    GarnodorManager.authenticationSucceededEvent -= authenticationSucceeded;
  }

  void offersChanged ()
  {
    displayNextOfferIcon();
  }

  void authenticationSucceeded (string userId)
  {
    // Completes whatever the user asked for before sign-in was needed. MULTIPLAYER repeats the
    // play click in multiplayer mode.
    switch (taskAfterSignIn) {
    case TaskAfterSignIn.DISPLAYACHIEVEMENTS:
      PGS.ShowAchievements();
      break;
    case TaskAfterSignIn.DISPLAYLEADERBOARDS:
      PGS.ShowLeaderboards();
      break;
    case TaskAfterSignIn.DISPLAYQUEST:
      PGS.ShowQuestList();
      break;
    case TaskAfterSignIn.MULTIPLAYER:
      buttonPlaynowClicked(true);
      break;
    }

    taskAfterSignIn = TaskAfterSignIn.NONE;
  }

  /*****************************
  * UNITY EVENTS
  *****************************/

  void Awake ()
  {
    // Needed because menuState is static and could otherwise still hold a screen from a previous
    // scene visit.
    menuState = MenuState.PLAYNOWSCREEN;
  }

  void Start ()
  {
    MenuSoundController.startMenuMusic();

    // There are three entry paths: forward to the store, forward to the rooms (only while the
    // multiplayer connection is up), or the normal menu with startup popups.
    if ( ApplicationController.shouldForwardToStore ) {
      menuState = MenuState.PLAYNOWSCREEN;
      StoreController.instance.display();
    } else if ( ApplicationController.shouldForwardToRooms && MultiplayerConnection.isConnected) {
      // forwardToRooms sets the state to ROOMSELECT, so the displayActiveScreen call that follows
      // shows the rooms screen rather than the play-now screen.
      forwardToRooms();
      displayActiveScreen();
    } else {
      menuState = MenuState.PLAYNOWSCREEN;
      // The queue fills in the order promotion, review, daily bonus, highlight, mail. The
      // displayActiveScreen call at the end then starts the first of them.
      if (PromotionController.hasPromotion) {
        startupActions.Add(PromotionController.display);
      }
      checkIfReviewShouldBeAsked();
      checkIfDailyBonusShouldBeDisplayed();
      // Feature highlights are skipped on the first launch.
      if ( DataController.instance.launchCount > 1 ) {
        checkHighlights();
      }
      displayMailPopup();
      displayActiveScreen();
    }

    // Both flags are cleared on every path, so each forward applies to one menu start only.
    ApplicationController.shouldForwardToRooms = false;
    ApplicationController.shouldForwardToStore = false;

    Analytics.LogScreen("Main Menu");

    // Not queued: the new-version popup opens directly instead of waiting its turn among the
    // startup actions.
    checkNewVersion();
  }

  void displayMailPopup ()
  {
    FreeOffer mailOffer = StoreController.instance.getOfferWithType(FreeOfferType.MAIL);

    // The mail popup is queued only if a mail offer exists, it is still available,
    // emailBatchInterval seconds have passed since it was last shown, and the user has an id and a
    // non-empty password.
    if ( mailOffer != null && DataController.instance.offerMailAvailable ) {
      if ( DataController.instance.batchEmailLastDisplay < Utilities.currentTimestamp - ApplicationController.instance.syncedData.emailBatchInterval ) {
        if ( DataController.instance.user_id != 0 && DataController.instance.pass != string.Empty ) {
          startupActions.Add(delegate {
            // The timestamp is recorded when the popup actually appears, not when it is queued.
            DataController.instance.batchEmailLastDisplay = Utilities.currentTimestamp;

            PopupController.display(ScriptLocalization.earncoins, string.Format(ScriptLocalization.earncoinswithinvite, mailOffer.offerData.coins.ToString("N0")));
            // "No" moves the startup queue on. The "yes" handler hands off to the batch email
            // sender and does not advance the queue itself.
            PopupController.addButton (ScriptLocalization.no, executeNextStartupAction, PopupButtonColor.GRAY);
            PopupController.addButton (ScriptLocalization.yes, delegate {
              Analytics.LogEvent ("INVITE", "Clicked", "Email from Popup");

              BatchEmailSender.sendEmailBatch (this);
            }, PopupButtonColor.YELLOW);
          });
        }
      }
    }
  }

  void checkNewVersion ()
  {
    SyncedData syncedData = ApplicationController.instance.syncedData;
    // Reminds at most once per hour (3600 s) while the synced data reports a new version; the time
    // is saved before the popup opens.
    if ( syncedData.newVersion && DataController.instance.lastVersionRemindTime < Utilities.currentTimestamp - 3600 ) {
      DataController.instance.lastVersionRemindTime = Utilities.currentTimestamp;
      PopupController.display(ScriptLocalization.newversiontitle, ScriptLocalization.newversiondescription);
      PopupController.addButton (ScriptLocalization.cancel, null, PopupButtonColor.GRAY);
      PopupController.addButton (ScriptLocalization.ok, delegate {
        Application.OpenURL(Constants.marketURL);
      }, PopupButtonColor.YELLOW);
    }
  }

  public static void executeNextStartupAction ()
  {
    // Static so that popup buttons and other controllers can advance the queue without holding a
    // reference to the menu.
    instance.StartCoroutine(instance.executeNextStartupActionIEnumerator());
  }

  IEnumerator executeNextStartupActionIEnumerator ()
  {
    // The queued action runs three frames after the call instead of inside the caller.
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();

    if (instance.startupActions.Count > 0) {
      // The action is removed after it is invoked. If it calls executeNextStartupAction at once,
      // that new coroutine waits frames before it checks the list, so the removal has already
      // happened. An empty list does nothing.
      instance.startupActions [0].Invoke();
      instance.startupActions.RemoveAt(0);
    }
  }

  public bool checkIfDailyBonusShouldBeDisplayed()
  {
    // The return value tells whether the bonus was queued; Start ignores it.
    if (DailyBonusController.canClaimBonus) {
      startupActions.Add(DailyBonusController.display);
      return true;
    }

    return false;
  }

  public bool checkIfReviewShouldBeAsked ()
  {
    int currentLaunchCount = DataController.instance.launchCount;

    // Launch counts at which the prompt may appear. For example, launch 7 queues it and launch 8
    // does not, and after the user taps yes it never appears again.
    List<int> displayPoints = new List<int> (new int[] {3, 7, 10, 15, 20, 30, 40, 50});
    if ( !didAskForReview && displayPoints.IndexOf(currentLaunchCount) >= 0 && !DataController.instance.offerRateCompleted ) {
      startupActions.Add(askForReview);
      return true;
    }

    return false;
  }

  void askForReview () {
    // Set when the popup is shown, not when it is queued, so it is not queued again during this
    // run.
    didAskForReview = true;
    PopupController.display(ScriptLocalization.askforreviewtitle, ScriptLocalization.askforreview);
    PopupController.addButton (ScriptLocalization.no, delegate {
      executeNextStartupAction();
    }, PopupButtonColor.GRAY);
    PopupController.addButton (ScriptLocalization.yes, delegate {
      // Marking the rate offer completed also makes displayNextOfferIcon skip the rate icon from
      // then on.
      DataController.instance.offerRateCompleted = true;
      executeNextStartupAction();
      Application.OpenURL(Constants.marketURL);
    }, PopupButtonColor.YELLOW);
  }

  void checkHighlights ()
  {
    // At most one highlight is queued per launch, and the first matching branch wins. The
    // intervals are 1209600 s (14 days) for the daily bonus, which also needs at least one ticket,
    // 864000 s (10 days) for quests, and 2592000 s (30 days) for the pass code, which also needs
    // fewer than 3 codes.
    if ( DataController.instance.tickets > 0 && DataController.instance.featureUsageDailyBonus < (Utilities.currentTimestamp - 1209600) ) {
      startupActions.Add(delegate {
        // Each highlight saves its own timestamp when it is shown, which restarts its interval.
        DataController.instance.featureUsageDailyBonus = Utilities.currentTimestamp;
        HighlightController.show(dailyBonusIcon, 50, ScriptLocalization.bonus_game, ScriptLocalization.featureDailyBonusDescription);
      });
    } else if ( DataController.instance.featureUsageQuests < (Utilities.currentTimestamp - 864000)) {
      startupActions.Add(delegate {
        DataController.instance.featureUsageQuests = Utilities.currentTimestamp;
        HighlightController.show(questsIcon, 50, ScriptLocalization.featureQuestsTitle, ScriptLocalization.featureQuestsDescription);
      });
    } else if ( DataController.instance.codes < 3 && DataController.instance.featureUsagePasscode < (Utilities.currentTimestamp - 2592000) ) {
      startupActions.Add(delegate {
        DataController.instance.featureUsagePasscode = Utilities.currentTimestamp;
        HighlightController.show(freeCarIcon, 50, ScriptLocalization.freecar, ScriptLocalization.featurePassCodeDescription);
      });
    }
  }

  void displayFreeTicketBadge ()
  {
    // Also used as the ticketsChanged handler, so the badge follows the ticket count while the
    // menu is enabled.
    if (DataController.instance.tickets > 0) {
      freeTicketGO.SetActive(true);
    } else {
      freeTicketGO.SetActive(false);
    }
  }

  public void displayNextOfferIcon ()
  {
    // All offer icons are cleared first, then at most one is shown, in the priority game offer,
    // then rate (until completed), then Facebook like (until completed).
    likeIconGO.SetActive(false);
    plusOneIconGO.SetActive(false);
    rateIconGO.SetActive(false);
    gameOfferIconGO.SetActive(false);

    FreeOffer rateOffer = StoreController.instance.getOfferWithType(FreeOfferType.RATE);
    FreeOffer plusOneOffer = StoreController.instance.getOfferWithType(FreeOfferType.PLUSONE);
    FreeOffer likeOffer = StoreController.instance.getOfferWithType(FreeOfferType.FBLIKE);
    FreeOffer gameOffer = StoreController.instance.getOfferWithType(FreeOfferType.APP);

    if ( gameOffer != null ) {
      // The icon texture arrives later through a callback, so the RawImage is checked again before
      // it is assigned.
      Utilities.loadImageWithCache(gameOffer.offerData.appIcon, this, delegate (Texture2D iconTexture) {
        if (iconTexture != null && gameOfferImageGO != null) {
          gameOfferImageGO.texture = iconTexture;
        }
      });

      gameOfferCoinsLabel.text = gameOffer.offerData.coins.ToString("N0");

      gameOfferIconGO.SetActive(true);
    } else if ( !DataController.instance.offerRateCompleted ) {

      // The rate icon is shown even when there is no rate offer; only its coin badge is hidden.
      if ( rateOffer != null ) {
        rateIconCoinsGO.SetActive(true);
        rateIconCoinsLabel.text = rateOffer.offerData.coins.ToString("N0");
      } else {
        rateIconCoinsGO.SetActive(false);
      }

      rateIconGO.SetActive(true);
    } else if ( !DataController.instance.offerFacebookCompleted ) {

      if ( likeOffer != null ) {
        likeIconCoinsGO.SetActive(true);
        likeIconCoinsLabel.text = likeOffer.offerData.coins.ToString("N0");
      } else {
        likeIconCoinsGO.SetActive(false);
      }

      likeIconGO.SetActive(true);
    }
  }

  void Update ()
  {
    // Escape (the Android back button in Unity) closes the first open overlay in this fixed order.
    // If nothing is open, it steps back according to menuState; on the play-now screen it opens
    // the exit dialog.
    if (Input.GetKeyDown (KeyCode.Escape)) {
      if (PopupController.isOpen) {
        PopupController.hide ();
      } else if (PromotionController.isOpen) {
        PromotionController.instance.hide ();
      } else if (TicketStoreController.isOpen) {
        TicketStoreController.instance.hide ();
      } else if (ExitController.isOpen) {
        ExitController.instance.hide ();
      } else if (SettingsController.isOpen) {
        SettingsController.instance.hide ();
      } else if (InviteController.isOpen) {
        InviteController.instance.hide ();
      } else if (StarterPackController.isOpen) {
        StarterPackController.instance.hide ();
      } else if (DailyBonusController.isOpen) {
        DailyBonusController.instance.hide ();
      } else if (StoreController.isOpen) {
        StoreController.instance.hide (false);
      } else if (HighlightController.isOpen) {
        HighlightController.instance.hide ();
      } else if (MiniGameController.isOpen) {
        MiniGameController.instance.buttonBackClicked ();
      } else if (MenuController.menuState == MenuState.ROOMSELECT) {
        MultiPlayerRoomsController.instance.ButtonBackClicked ();
      } else if (MenuController.menuState == MenuState.MATCHING) {
        MultiPlayerMatchingController.instance.ButtonBackClicked ();
      } else if (MenuController.menuState == MenuState.CARSELECT) {
        if (ShareController.isOpen) {
          ShareController.instance.buttonPictureCloseClicked ();
        } else {
          buttonGarageBackClicked ();
        }
      } else if (MenuController.menuState == MenuState.PLAYNOWSCREEN) {
        ExitController.display ();
      } else if (MenuController.menuState == MenuState.LEVELSELECT) {
        LevelMenuController.instance.buttonBackClicked ();
      } else if (MenuController.menuState == MenuState.MODESELECT) {
        ModeSelectController.instance.buttonBackClicked ();
      }
    }
  }

  /*****************************
  * BUTTON CLICK EVENTS
  *****************************/
  public void buttonSettingsClicked ()
  {
    MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

    SettingsController.display();
  }

  public void buttonFreeCarClicked ()
  {
    MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

    InviteController.display();
  }

  public void buttonDailyBonusClicked ()
  {
    MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

    DailyBonusController.display();
  }

  public void buttonStarterPackClicked ()
  {
    MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

    StarterPackController.display();
  }

  public void buttonPlaynowClicked (bool isMultiPlayer)
  {
    // Ignored while a logo animation is running, so two animations cannot overlap.
    if (playNowAnimationEnumerator != null) {
      return;
    }

    if (isMultiPlayer) {
      // Multiplayer needs the feature enabled, a connection, and at least multiplayerCarLimit
      // purchased cars. Each failed check shows a popup and returns. For example, with a limit of
      // 3 and 2 cars, "%1" in the message becomes "3".
      if (!ApplicationController.instance.syncedData.multiplayerEnabled) {
        PopupController.display(ScriptLocalization.warning, ScriptLocalization.multiplayermaintenance);
        PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        return;
      } else if ( !Tools.isConnected ) {
        PopupController.display(ScriptLocalization.error, ScriptLocalization.checkconnection);
        PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        return;
      } else if (ApplicationController.instance.syncedData.multiplayerCarLimit > DataController.instance.getPurchasedCarCount()) {
        PopupController.display(ScriptLocalization.warning, ScriptLocalization.multiplayercarlimit.Replace("%1", ApplicationController.instance.syncedData.multiplayerCarLimit.ToString()));
        PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        return;
      } else if (!DataController.instance.offerMultiplayerCompleted) {
        // The free multiplayer coins are granted only on the first successful multiplayer entry.
        DataController.instance.addCoins(ApplicationController.instance.syncedData.freeCoinsForMultiplayer, DataController.CoinTransactionType.FREEOFFER);
      }
      DataController.instance.offerMultiplayerCompleted = true;
      // Hides the offer badge now that the offer is completed.
      displayMultiplayerOffer();
    }

    ApplicationController.gameType = isMultiPlayer ? GameType.MULTIPLAYER : GameType.ENDLESS;

    MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

    garageCameraController.setCameraType(CameraType.GARAGE);

    showGarageUI();

    // A quality level of 0 skips the animation and hides the logo at once.
    if ( DataController.instance.qualityLevel > 0 ) {
      playNowAnimationEnumerator = playNowAnimation();
      StartCoroutine (playNowAnimationEnumerator);
    } else {
      logoGO.SetActive(false);
    }

    dailyBonusIconGO.SetActive(false);
    starterPackIconGO.SetActive(false);

    Analytics.LogEvent("Button", "Clicked", isMultiPlayer ? "Multiplayer" : "Singleplayer");
  }

  public void forwardToRooms ()
  {
    garageCameraController.setCameraType(CameraType.GARAGE);

    containerGO.SetActive(false);

    if ( DataController.instance.qualityLevel > 0 ) {
      // Puts the logo in the pose where playNowAnimation ends (x 200, alpha 0), which is where
      // garageBackAnimation starts from.
      logoRect.anchoredPosition = new Vector2(200f, 80f);
      logoGroup.alpha = 0f;
    }

    logoGO.SetActive(false);

    dailyBonusIconGO.SetActive(false);
    starterPackIconGO.SetActive(false);

    menuState = MenuState.ROOMSELECT;
  }

  IEnumerator playNowAnimation ()
  {
    // Over 0.3 s the logo moves from x 0 to x 200 and fades from alpha 1 to 0 along a SmoothStep
    // curve. At half time, t = 0.5, which gives x = 100 and alpha 0.5.
    float startTime = Time.time;
    float duration = 0.3f;
    float endTime = startTime + duration;

    float startX = 0f;
    float endX = 200f;
    float startAlpha = 1f;
    float endAlpha = 0f;

    while (Time.time < endTime) {
      logoRect.anchoredPosition = new Vector2(Mathf.SmoothStep(startX, endX, (Time.time - startTime) / duration), 80f);
      logoGroup.alpha = Mathf.SmoothStep(startAlpha, endAlpha, (Time.time - startTime) / duration);

      yield return new WaitForEndOfFrame();
    }

    logoGO.SetActive(false);

    // Clearing the field allows play and garage-back clicks again.
    playNowAnimationEnumerator = null;
  }

  public void displaySelectedCarModelInGarage (string model)
  {
    // Shows the chosen model and then enters the garage in single-player mode.
    GarageController.instance.displayCarModel(model);
    buttonPlaynowClicked(false);
  }

  public void buttonGarageBackClicked ()
  {
    // Does nothing while the garage keyboard is open.
    if (GarageController.keyboard == null) {
      if (playNowAnimationEnumerator != null) {
        return;
      }

      garageController.buttonCancelClicked ();

      MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

      garageCameraController.setCameraType(CameraType.PLAYNOW);

      menuState = MenuState.PLAYNOWSCREEN;

      // Besides showing the play-now screen, this runs the next queued startup action.
      displayActiveScreen();

      if ( DataController.instance.qualityLevel > 0 ) {
        playNowAnimationEnumerator = garageBackAnimation();
        StartCoroutine (playNowAnimationEnumerator);
      }
    }
  }

  IEnumerator garageBackAnimation ()
  {
    // Waits 0.25 s, then reverses playNowAnimation: x goes from 200 to 0 and alpha from 0 to 1
    // over 0.3 s.
    yield return new WaitForSeconds(0.25f);

    float startTime = Time.time;
    float duration = 0.3f;
    float endTime = startTime + duration;

    float startX = 200f;
    float endX = 0f;
    float startAlpha = 0f;
    float endAlpha = 1f;

    while (Time.time < endTime) {
      logoRect.anchoredPosition = new Vector2(Mathf.SmoothStep(startX, endX, (Time.time - startTime) / duration), 80f);
      logoGroup.alpha = Mathf.SmoothStep(startAlpha, endAlpha, (Time.time - startTime) / duration);

      yield return new WaitForEndOfFrame();
    }

    playNowAnimationEnumerator = null;
  }

  public void buttonHighScoresClicked ()
  {
    MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

    // If the user is not signed in, the request is stored and completed in
    // authenticationSucceeded.
    if (PGS.IsSignedIn) {
      PGS.ShowLeaderboards();
    } else {
      taskAfterSignIn = TaskAfterSignIn.DISPLAYLEADERBOARDS;
      PGS.SignIn();
    }
  }

  public void buttonAchievementsClicked ()
  {
    MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

    if (PGS.IsSignedIn) {
      PGS.ShowAchievements();
    } else {
      taskAfterSignIn = TaskAfterSignIn.DISPLAYACHIEVEMENTS;
      PGS.SignIn();
    }
  }

  public void buttonQuestsClicked ()
  {
    MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

    // Marks quests as used, which holds off the quests highlight for another 10 days.
    DataController.instance.featureUsageQuests = Utilities.currentTimestamp;

    if (PGS.IsSignedIn) {
      PGS.ShowQuestList();
    } else {
      taskAfterSignIn = TaskAfterSignIn.DISPLAYQUEST;
      PGS.SignIn();
    }
  }

  public void buttonBonusGameClicked ()
  {
    MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

    // The current screen is hidden first because the mini game replaces it.
    hideActiveScreen();

    MiniGameController.instance.display();
  }

  public void buttonRateUsClicked ()
  {
    FreeOffer rateOffer = StoreController.instance.getOfferWithType(FreeOfferType.RATE);
    // When a rate offer exists, the store handles it; otherwise the market page opens and the rate
    // offer is marked completed with no coin reward.
    if ( rateOffer != null ) {
      StoreController.instance.buttonOfferClicked(rateOffer);
    } else {
      Application.OpenURL (Constants.marketURL);

      DataController.instance.offerRateCompleted = true;
    }
  }

  public void buttonGameOfferClicked ()
  {
    FreeOffer gameOffer = StoreController.instance.getOfferWithType(FreeOfferType.APP);
    if ( gameOffer != null ) {
      StoreController.instance.buttonOfferClicked(gameOffer);

      // Refreshes the icons right after the claim so the next offer in priority can show.
      displayNextOfferIcon();
    }
  }

  public void buttonPlusOneClicked ()
  {
    FreeOffer plusOneOffer = StoreController.instance.getOfferWithType(FreeOfferType.PLUSONE);
    if ( plusOneOffer != null ) {
      StoreController.instance.buttonOfferClicked(plusOneOffer);
    } else {
      // Shows the loading overlay; the store's coroutine hides it again.
      LoadingController.display();
      StartCoroutine(StoreController.instance.hideLoadingController());
      Sharing.PlusOne(Constants.googlePlusURL);
      displayNextOfferIcon();
    }
  }

  public void buttonLikeClicked ()
  {
    FreeOffer likeOffer = StoreController.instance.getOfferWithType(FreeOfferType.FBLIKE);
    if ( likeOffer != null ) {
      StoreController.instance.buttonOfferClicked(likeOffer);
    } else {
      // Marked completed before the page opens, so the like icon is not chosen again.
      DataController.instance.offerFacebookCompleted = true;
      StoreController.instance.displayFacebookPage();
    }
  }

  /*****************************
  * PRIVATE METHODS
  *****************************/

  void showGarageUI()
  {
    // Garage and main menu are mutually exclusive; showMainMenuUI reverses this and also enables
    // sign-in in the shared menus.
    containerGO.SetActive(false);

    garageController.display();
  }

  void showMainMenuUI()
  {
    containerGO.SetActive(true);

    garageController.hide();

    SharedMenusController.instance.signInActive = true;
  }
}

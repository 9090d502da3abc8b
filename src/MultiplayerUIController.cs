/*
 * Drives the multiplayer race HUD and the end-of-race screen. Start runs once, and only in
 * multiplayer games, to choose distance or score mode from the room's target distance and to fill
 * avatars, car pictures and names; otherwise the component disables itself so Update never runs.
 * Each frame Update moves the two avatar cursors over the cars, moves the progress markers and
 * refreshes distance or score with the leader's panel on top. At the finish,
 * DisplayEndingAnimation runs a coroutine that credits a win, fills the ending screen, saves the
 * race and animates the coin transfer. Race state is read from static GameController,
 * MultiplayerConnection, DataController and ApplicationController members.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;


public class MultiplayerUIController : MonoBehaviour
{
    /// <summary>
    /// Seconds after the level loads at which the own-car cursor is hidden for good; compared with
    /// Time.timeSinceLevelLoad in UpdateAvatars.
    /// </summary>
    public const float selfCursorRemoveTime = 3f;
    /// <summary>
    /// Cleared once the self cursor is hidden, after which its position is no longer updated.
    /// </summary>
    public bool selfCursorVisible = true;
    public GameObject multiplayerContainer;
    public RectTransform selfCursorRect;
    public RectTransform selfCursorPicRect;
    public RawImage selfCursorPicImage;
    public RectTransform selfMainContainer;

    public RawImage selfImage;
    public Text selfName;
    public GameObject selfDistanceContainer;
    public GameObject selfScoreContainer;
    public Image selfMultiplierBG;
    public Image selfMultiplierFG;
    public Text selfMultiplierText;
    public Text selfDistance;
    public Text selfScore;

    /// <summary>
    /// Mirrors whether the self multiplier widgets are shown, so ToggleMultiplier is only called
    /// when that state has to change.
    /// </summary>
    public bool selfScoreMultiplierIsActive;

    public RectTransform opponentCursorRect;
    public RectTransform opponentCursorPicRect;
    public RawImage opponentCursorPicImage;
    public RectTransform opponentMainContainer;

    public RawImage oppponentImage;
    public Text opponentName;
    public GameObject opponentDistanceContainer;
    public GameObject opponentScoreContainer;
    public Image opponentMultiplierBG;
    public Image opponentMultiplierFG;
    public Text opponentMultiplierText;
    public Text opponentDistance;
    public Text opponentScore;

    /// <summary>
    /// Same as selfScoreMultiplierIsActive, for the opponent's widgets.
    /// </summary>
    public bool opponentScoreMultiplierIsActive;

    public RectTransform progressSelf;
    public RawImage progressSelfCar;
    public RectTransform progressOpponent;
    public RawImage progressOpponentCar;

    public RectTransform notificationsContainer;

    /// <summary>
    /// Cached in Start and read by UpdateAvatars every frame for the camera's pitch, height and Z.
    /// </summary>
    Transform cameraTransform;

    public Animator multiplayerEndAnimator;
    public RawImage endingUserPicture;
    public Text endingUserName;
    public Text endingCoinCount;
    public Text endingSafeCoin;
    public Text endingSelfName;
    public Text endingSelfCountry;
    public Text endingSelfWins;
    public RawImage endingSelfImage;
    public RawImage endingSelfCarPicture;
    public GameObject endingSelfWin;
    public Text endingSelfTime;
	public GameObject endingSelfWinBorder;
	public GameObject endingSelfFlag;
    public GameObject endingSelfNewHighScore;
	public ParticleSystem endingSelfParticle;
    public CarStatBars endingSelfStats;

    public Text endingOpponentName;
    public Text endingOpponentCountry;
    public Text endingOpponentWins;
    public RawImage endingOpponentImage;
    public RawImage endingOpponentCarPicture;
    public GameObject endingOpponentWin;
    public Text endingOpponentTime;
	public GameObject endingOpponentWinBorder;
	public GameObject endingOpponentFlag;
	public ParticleSystem endingOpponentParticle;
    public CarStatBars endingOpponentStats;
    


    void Start()
    {
        // Outside multiplayer the HUD stays hidden, and disabling the component stops Update,
        // which reads opponent and room data every frame.
        if (ApplicationController.gameType != GameType.MULTIPLAYER)
        {
            enabled = false;
            return;
        }
        multiplayerContainer.SetActive(true);
        cameraTransform = Camera.main.transform;

        SetGameType();
        SetAvatarImages();
        SetProgressCars();
        SetPlayerNames();

        // Fixed position for the notifications container while the multiplayer HUD is shown.
        notificationsContainer.anchoredPosition = new Vector2(0, -296);
    }

    /// <summary>
    /// Entry point at the end of a race: logs a win or loss event tagged with the room name, then
    /// runs the ending sequence as a coroutine on this component.
    /// </summary>
    public void DisplayEndingAnimation(bool didWin)
    {
        GarnodorTools.Analytics.LogEvent("Multiplayer", didWin ? "Win" : "Lose", "Room: " + MultiplayerConnection.SelectedRoomType.Name);
        StartCoroutine(EndingAnimationEnumerator(didWin));

    }

    /// <summary>
    /// Runs in stages about a second apart: credit a win and fill the screen, play the end
    /// animation, save the race, play crowd sound, then a particle blast on the winner's side and a
    /// 2.5 second count of the bet leaving the pot. The pot amount equals the room's bet.
    /// </summary>
    public IEnumerator EndingAnimationEnumerator(bool didWin)
    {
        // coins
        int totalCoins = MultiplayerConnection.SelectedRoomType.Bet;
        // Both balances are taken before any coins are added, so the count runs from the old
        // balance to old plus bet; e.g. 1,000 coins and a bet of 500 counts from 1,000 to 1,500.
        int oldSelfCoins = DataController.instance.coins;
        int totalSelfCoins = DataController.instance.coins + totalCoins;
        if (didWin)
        {
            // Coins and the win count change before UpdateEndingScreenContents, so the screen
            // shows the new win total; a loss leaves both untouched.
            DataController.instance.addCoins(totalCoins, DataController.CoinTransactionType.MULTIPLAYERWIN);
            DataController.instance.wins++;
        }

        // update the winner name, score and avatar
        UpdateEndingScreenContents(didWin);

        // animaiton camera side pan
        multiplayerEndAnimator.Play("multiplayerEndAnimation");
        yield return new WaitForSeconds(1.0f);

        // save game on server
        if (GameController.isRecording)
        {
            // The car samples are block-copied into a byte array sized at four bytes per element,
            // in list order.
            byte[] carPositions = new byte[GameController.multiplayerDataCar.ToArray().Length * 4];
            Buffer.BlockCopy(GameController.multiplayerDataCar.ToArray(), 0, carPositions, 0, carPositions.Length);

            // Each event serializes to exactly IngameData.LENGTH bytes and lands at offset i ×
            // LENGTH; e.g. with a length of 8 the third event fills bytes 16 to 23.
            byte[] ingameData = new byte[GameController.multiplayerDataEvents.ToArray().Length * IngameData.LENGTH];
            for (int i = 0; i < GameController.multiplayerDataEvents.Count; i++)
            {
                Buffer.BlockCopy(GameController.multiplayerDataEvents[i].Serialize(), 0, ingameData, i * IngameData.LENGTH, IngameData.LENGTH);
            }

            // The recording flag is cleared once the data has been handed to SaveGame.
            MultiplayerConnection.Instance.SaveGame(carPositions, ingameData, didWin, true);
            GameController.isRecording = false;
        }
        else
        {
            // Without a recording the result is still saved, with no position or event data.
            MultiplayerConnection.Instance.SaveGame(null, null, didWin, true);
        }

        // coin counting
        MenuSoundController.instance.playFromPool(didWin ? AudioType.AUDIENCE_WIN : AudioType.AUDIENCE_LOSE);
        yield return new WaitForSeconds(1.0f);

        //particle blast
        if (didWin)
        {
            endingSelfParticle.Play();
        }
        else
        {
            endingOpponentParticle.Play();
        }
        MenuSoundController.instance.playFromPool(AudioType.COIN_COUNTING_LONG);

        // The count runs for 2.5 seconds of Time.time, updating once per frame.
        float start = Time.time;
        float duration = 2.5f;
        float end = start + duration;
        while (Time.time < end)
        {
            // The pot counts down from the bet to zero by elapsed fraction; e.g. a bet of 500 at
            // 1.25 seconds shows 250. Only a winner's balance counts up alongside it.
            endingSafeCoin.text = (Mathf.Lerp(totalCoins, 0, (Time.time - start) / duration)).ToString("N0");
            if (didWin)
            {
                endingCoinCount.text = (Mathf.Lerp(oldSelfCoins, totalSelfCoins, (Time.time - start) / duration)).ToString("N0");
            }
            yield return new WaitForEndOfFrame();
        }
        // The last frame of the loop usually stops short of a fraction of 1, so the exact final
        // values are written afterwards.
        endingSafeCoin.text = "0";
        if (didWin)
            endingCoinCount.text = totalSelfCoins.ToString("N0");


        // ad system
        if (DataController.instance.shouldDisplayInterstitialsForMulti)
        {
            // The interstitial comes only after the count finishes, and only when the data
            // controller asks for one in multiplayer.
            ApplicationController.displayInterstitial();
        }
    }

    /// <summary>
    /// Sets the flag that sends the player on to the store, shows the loading screen and loads the
    /// main menu scene.
    /// </summary>
    public void buttonAddCoinsClicked()
    {
        ApplicationController.shouldForwardToStore = true;
        LoadingController.display();
        Application.LoadLevel("mainmenu");
    }

    public void UpdateOpponentFinishTime()
    {
        // The finish time is in seconds and shown as minutes:seconds:hundredths; e.g. 75.437
        // seconds becomes 01:15:43.
        var ts = TimeSpan.FromMilliseconds(GameController.multiplayerOpponentFinishTime * 1000);
        endingOpponentTime.text = string.Format("{0:00}:{1:00}:{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
    }
    /// <summary>
    /// Fills the static parts of the ending screen once, before the animation starts. Pictures are
    /// only replaced when a texture exists; otherwise whatever the image already holds stays.
    /// </summary>
    void UpdateEndingScreenContents(bool didWin)
    {
        if (ApplicationController.playerImageTexture != null)
        {
            endingUserPicture.texture = ApplicationController.playerImageTexture;
            endingSelfImage.texture = ApplicationController.playerImageTexture;
        }
        if (MultiplayerConnection.GameData.Opponent.PictureTexture != null)
        {
            endingOpponentImage.texture = MultiplayerConnection.GameData.Opponent.PictureTexture;
        }

        endingSafeCoin.text = MultiplayerConnection.SelectedRoomType.Bet.ToString("N0");
        endingUserName.text = DataController.instance.username;
        endingCoinCount.text = DataController.instance.coins.ToString("N0");
        endingSelfName.text = DataController.instance.username;
        endingOpponentName.text = MultiplayerConnection.GameData.Opponent.Name;
        endingSelfWins.text = DataController.instance.wins.ToString();
        endingOpponentWins.text = MultiplayerConnection.GameData.Opponent.Wins.ToString("N0");
        

        // new high score
        if (DataController.instance.setHighScoreForDistance(MultiplayerConnection.SelectedRoomType.TargetDistance, GameController.multiplayerSelfFinishTime))
        {
            // The badge appears only when setHighScoreForDistance, given the room's target
            // distance and the own finish time, returns true.
            endingSelfNewHighScore.SetActive(true);
        }

        // Same minutes:seconds:hundredths format as UpdateOpponentFinishTime.
        var ts = TimeSpan.FromMilliseconds(GameController.multiplayerSelfFinishTime * 1000);
        endingSelfTime.text = string.Format("{0:00}:{1:00}:{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
        var ts2 = TimeSpan.FromMilliseconds(GameController.multiplayerOpponentFinishTime * 1000);
        endingOpponentTime.text = string.Format("{0:00}:{1:00}:{2:00}", ts2.Minutes, ts2.Seconds, ts2.Milliseconds / 10);

        endingSelfCountry.text = ApplicationController.instance.syncedData.countryName;
        endingOpponentCountry.text = MultiplayerConnection.GameData.Opponent.Country;
        endingSelfCarPicture.texture = MultiplayerConnection.SelfCarPicture;
        endingOpponentCarPicture.texture = MultiplayerConnection.OpponentCarPicture;
        // Win marker, border and flag go to the winner's side only; didWin true shows self's and
        // hides the opponent's.
        endingSelfWin.SetActive(didWin);
        endingSelfWinBorder.SetActive(didWin);
        endingSelfFlag.SetActive(didWin);
        endingOpponentWin.SetActive(!didWin);
        endingOpponentWinBorder.SetActive(!didWin);
		endingOpponentFlag.SetActive (!didWin);

        // car stat bars
        CarData selfCarView = ApplicationController.getCarWithModel(MultiplayerConnection.CarData.CarModel);
        // Each FG bar is the catalog car's stat divided by the game-wide top value, giving a fill
        // from 0 to 1; e.g. a max speed of 200 against a top of 400 fills half.
        endingSelfStats.maxSpeedFG.fillAmount = selfCarView.maxSpeed / Constants.topMaxSpeed;
        endingSelfStats.accelerationFG.fillAmount = selfCarView.acceleration / Constants.topAcceleration;
        endingSelfStats.handlingFG.fillAmount = selfCarView.handling / Constants.topHandling;
        endingSelfStats.brakingFG.fillAmount = selfCarView.braking / Constants.topBraking;
        endingSelfStats.nitroFG.fillAmount = selfCarView.nitro / Constants.topNitro;

        // UG bars take the same stat from the connection's car data, over the same top values.
        endingSelfStats.maxSpeedUG.fillAmount = MultiplayerConnection.CarData.MaxSpeed / Constants.topMaxSpeed;
        endingSelfStats.accelerationUG.fillAmount = MultiplayerConnection.CarData.Acceleration / Constants.topAcceleration;
        endingSelfStats.handlingUG.fillAmount = MultiplayerConnection.CarData.Handling / Constants.topHandling;
        endingSelfStats.brakingUG.fillAmount = MultiplayerConnection.CarData.Braking / Constants.topBraking;
        endingSelfStats.nitroUG.fillAmount = MultiplayerConnection.CarData.Nitro / Constants.topNitro;

        // The opponent's bars are built the same way from the opponent's car model and car data.
        CarData opponentCarView = ApplicationController.getCarWithModel(MultiplayerConnection.OpponentCarData.CarModel);
        endingOpponentStats.maxSpeedFG.fillAmount = opponentCarView.maxSpeed / Constants.topMaxSpeed;
        endingOpponentStats.accelerationFG.fillAmount = opponentCarView.acceleration / Constants.topAcceleration;
        endingOpponentStats.handlingFG.fillAmount = opponentCarView.handling / Constants.topHandling;
        endingOpponentStats.brakingFG.fillAmount = opponentCarView.braking / Constants.topBraking;
        endingOpponentStats.nitroFG.fillAmount = opponentCarView.nitro / Constants.topNitro;

        endingOpponentStats.maxSpeedUG.fillAmount = MultiplayerConnection.OpponentCarData.MaxSpeed / Constants.topMaxSpeed;
        endingOpponentStats.accelerationUG.fillAmount = MultiplayerConnection.OpponentCarData.Acceleration / Constants.topAcceleration;
        endingOpponentStats.handlingUG.fillAmount = MultiplayerConnection.OpponentCarData.Handling / Constants.topHandling;
        endingOpponentStats.brakingUG.fillAmount = MultiplayerConnection.OpponentCarData.Braking / Constants.topBraking;
        endingOpponentStats.nitroUG.fillAmount = MultiplayerConnection.OpponentCarData.Nitro / Constants.topNitro;
    }

    /// <summary>
    /// Names for the in-race panels.
    /// </summary>
    void SetPlayerNames()
    {
        selfName.text = DataController.instance.username;
        opponentName.text = MultiplayerConnection.GameData.Opponent.Name;
    }

    void SetGameType()
    {
        // A positive target distance means a distance race: only distance readouts are shown and
        // the multiplier widgets are hidden. Otherwise it is a score race, and the multipliers are
        // left to UpdateMultipliers.
        if (MultiplayerConnection.SelectedRoomType.TargetDistance > 0)
        {
            selfScoreContainer.SetActive(false);
            opponentScoreContainer.SetActive(false);
            selfDistanceContainer.SetActive(true);
            opponentDistanceContainer.SetActive(true);
            selfMultiplierBG.gameObject.SetActive(false);
            opponentMultiplierBG.gameObject.SetActive(false);

        }
        else
        {
            selfScoreContainer.SetActive(true);
            opponentScoreContainer.SetActive(true);
            selfDistanceContainer.SetActive(false);
            opponentDistanceContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Order each frame: cursors, then progress markers, then scores.
    /// </summary>
    void Update()
    {
        UpdateAvatars();
        UpdateProgress();
        UpdateScores();
    }

    void UpdateScores()
    {
        if (MultiplayerConnection.SelectedRoomType.TargetDistance > 0)
        {
            float selfDist = GameController.carController.getDistance();
            float opponentDist = GameController.opponentController.getDistance();
            // The shown distance stops at the target, with two decimals; e.g. 5.237 on a target of
            // 5 shows 5.00.
            selfDistance.text = string.Format("{0:0.00}", Mathf.Min(selfDist, MultiplayerConnection.SelectedRoomType.TargetDistance));
            opponentDistance.text = string.Format("{0:0.00}", Mathf.Min(opponentDist, MultiplayerConnection.SelectedRoomType.TargetDistance));

            // The leading panel sits at -15 and the trailing one at -79; on a tie self stays on
            // top.
            if (opponentDist > selfDist)
            {
                selfMainContainer.anchoredPosition = new Vector2(0, -79f);
                opponentMainContainer.anchoredPosition = new Vector2(0, -15f);
            }
            else
            {
                selfMainContainer.anchoredPosition = new Vector2(0, -15f);
                opponentMainContainer.anchoredPosition = new Vector2(0, -79f);
            }
        }
        else
        {
            // In score mode scores are shown as whole numbers, the leader is moved up the same
            // way, and the multiplier widgets are refreshed.
            float selfScore = GameController.selfScore;
            float opponentScore = GameController.opponentScore;
            this.selfScore.text = string.Format("{0:0}", selfScore);
            this.opponentScore.text = string.Format("{0:0}", opponentScore);
            if (opponentScore > selfScore)
            {
                selfMainContainer.anchoredPosition = new Vector2(0, -79f);
                opponentMainContainer.anchoredPosition = new Vector2(0, -15f);
            }
            else
            {
                selfMainContainer.anchoredPosition = new Vector2(0, -15f);
                opponentMainContainer.anchoredPosition = new Vector2(0, -79f);
            }

            UpdateMultipliers();
        }

    }

    void UpdateMultipliers()
    {
        // The widgets turn on above 1 and off below 2; e.g. a multiplier of 2 shows them and
        // falling back to 1 hides them. While shown, the fill is the fraction of time left and the
        // label reads like x2.
        if (selfScoreMultiplierIsActive == false &&
            GameController.selfScoreMultiplier > 1)
        {
            ToggleMultiplier(true, true);
        }
        else if (selfScoreMultiplierIsActive == true &&
                  GameController.selfScoreMultiplier < 2)
        {
            ToggleMultiplier(true, false);
        }
        if (selfScoreMultiplierIsActive)
        {
            selfMultiplierFG.fillAmount = GameController.getSelfScoreMultiplierTimeLeftPercent();
            selfMultiplierText.text = "x" + GameController.selfScoreMultiplier;
        }

        // Same rules for the opponent's multiplier.
        if (opponentScoreMultiplierIsActive == false &&
            GameController.opponentScoreMultiplier > 1)
        {
            ToggleMultiplier(false, true);
        }
        else if (opponentScoreMultiplierIsActive == true &&
                  GameController.opponentScoreMultiplier < 2)
        {
            ToggleMultiplier(false, false);
        }
        if (opponentScoreMultiplierIsActive)
        {
            opponentMultiplierFG.fillAmount = GameController.getOpponentScoreMultiplierTimeLeftPercent();
            opponentMultiplierText.text = "x" + GameController.opponentScoreMultiplier;
        }
    }

    /// <summary>
    /// Sets the flag and enables or disables the three widget graphics together, for self or
    /// opponent, keeping flag and visuals in step.
    /// </summary>
    void ToggleMultiplier(bool self, bool isActive)
    {
        if (self)
        {
            selfScoreMultiplierIsActive = isActive;
            selfMultiplierFG.enabled = isActive;
            selfMultiplierBG.enabled = isActive;
            selfMultiplierText.enabled = isActive;
        }
        else
        {
            opponentScoreMultiplierIsActive = isActive;
            opponentMultiplierFG.enabled = isActive;
            opponentMultiplierBG.enabled = isActive;
            opponentMultiplierText.enabled = isActive;
        }
    }

    /// <summary>
    /// Avatar textures are copied only if loaded, to both the cursor picture and the panel image.
    /// </summary>
    void SetAvatarImages()
    {
        if (ApplicationController.playerImageTexture != null)
        {
            selfCursorPicImage.texture = ApplicationController.playerImageTexture;
            selfImage.texture = ApplicationController.playerImageTexture;
        }
        if (MultiplayerConnection.GameData.Opponent.PictureTexture != null)
        {
            opponentCursorPicImage.texture = MultiplayerConnection.GameData.Opponent.PictureTexture;
            oppponentImage.texture = MultiplayerConnection.GameData.Opponent.PictureTexture;
        }
    }
    /// <summary>
    /// Top-view car pictures for the progress markers.
    /// </summary>
    void SetProgressCars()
    {
        progressSelfCar.texture = MultiplayerConnection.SelfCarTopPicture;
        progressOpponentCar.texture = MultiplayerConnection.OpponentCarTopPicture;
    }
    /// <summary>
    /// Progress is distance over target distance, or score over target points in score mode; e.g. 3
    /// km of a 6 km target puts the marker halfway up.
    /// </summary>
    void UpdateProgress()
    {
        float selfProgress = 0;
        float opponentProgress = 0;
        if (MultiplayerConnection.SelectedRoomType.TargetDistance > 0)
        {
            selfProgress = GameController.carController.getDistance() / MultiplayerConnection.SelectedRoomType.TargetDistance;
            opponentProgress = GameController.opponentController.getDistance() / MultiplayerConnection.SelectedRoomType.TargetDistance;
        }
        else
        {
            selfProgress = GameController.selfScore / MultiplayerConnection.SelectedRoomType.TargetPoint;
            opponentProgress = GameController.opponentScore / MultiplayerConnection.SelectedRoomType.TargetPoint;
        }

        // Both anchors are set to one point, so each marker sits at that height in its track, self
        // at 25% of the width and opponent at 75%.
        progressSelf.anchorMax = progressSelf.anchorMin = new Vector2(0.25f, selfProgress);
        progressOpponent.anchorMax = progressOpponent.anchorMin = new Vector2(0.75f, opponentProgress);
    }

    /// <summary>
    /// Works out the Z range of the plane y = 1 that the camera sees; the formula treats the camera
    /// as facing +Z and pitched down. Near Z is where the lower edge of the view meets that plane:
    /// with a 30° pitch, a 60° field of view and the camera 10 units above the plane, that edge is
    /// 60° down and near Z is tan 30° × 10 ≈ 5.77 ahead of the camera.
    /// </summary>
    void UpdateAvatars()
    {
        // check if camera near and far Z is visible
        float cameraNearZ = Mathf.Tan((90f - cameraTransform.eulerAngles.x - Camera.main.fieldOfView / 2f) * Mathf.Deg2Rad) * (cameraTransform.position.y - 1) + cameraTransform.position.z;
        // The upper edge only meets that plane if it points downward, when the pitch exceeds half
        // the field of view; otherwise far Z stays infinite. In the example above the upper edge
        // is level, so far Z is infinite.
        float cameraFarZ = float.PositiveInfinity;
        if (cameraTransform.eulerAngles.x - Camera.main.fieldOfView / 2f > 0)
        {
            cameraFarZ = Mathf.Tan((90f - cameraTransform.eulerAngles.x + Camera.main.fieldOfView / 2f) * Mathf.Deg2Rad) * (cameraTransform.position.y - 1) + cameraTransform.position.z;
        }

        // self cursor
        if (selfCursorVisible)
        {
            // After three seconds the self cursor is hidden and the cleared flag stops further
            // updates.
            if (Time.timeSinceLevelLoad > selfCursorRemoveTime)
            {
                selfCursorVisible = false;
                selfCursorRect.gameObject.SetActive(false);
            }
            UpdateAvatar(selfCursorRect, selfCursorPicRect, GameController.carController.getPosition(), cameraNearZ, cameraFarZ);
        }

        // opponent
        UpdateAvatar(opponentCursorRect, opponentCursorPicRect, GameController.opponentController.getPosition(), cameraNearZ, cameraFarZ);
    }

    /// <summary>
    /// Places one cursor over a car. A car before the near Z or past the far Z is pulled onto that
    /// edge and the cursor turned to point at it; a car off the left or right side is pointed at
    /// the same way, with X clamped so the cursor stays on screen.
    /// </summary>
    void UpdateAvatar(RectTransform cursorRect, RectTransform cursorPicRect, Vector3 position, float cameraNearZ, float cameraFarZ)
    {
        bool shouldRotate = false,
        shouldRotate180 = false,
        zMod = false;

        //if out of bounds
        if (position.z < cameraNearZ)
        {
            // Below the bottom edge; zMod marks it for the extra lift at the end.
            shouldRotate = true;
            position.z = cameraNearZ;
            zMod = true;
        }
        if (position.z > cameraFarZ)
        {
            // Past the far edge the cursor is simply turned 180°.
            shouldRotate180 = true;
            shouldRotate = true;
            position.z = cameraFarZ;
        }

        // get screen neutral position
        Vector3 screenPos = Camera.main.WorldToViewportPoint(position + new Vector3(0, 1, 0));

        // if out of bounds
        if (screenPos.x < 0 || screenPos.x > 1)
        {
            // The viewport point is taken one unit above the car, 0 to 1 across the screen when
            // visible; its Z is the distance from the camera.
            shouldRotate = true;
        }

        //if out of bounds
        if (shouldRotate)
        {
            // Zeroing the picture's world rotation keeps the avatar upright whichever way the
            // cursor turns.
            if (shouldRotate180)
            {
                cursorRect.localEulerAngles = new Vector3(0, 0, 180);
                cursorPicRect.eulerAngles = Vector3.zero;
            }
            else
            {
                // Angle from screen centre, measured from straight up; e.g. a car straight below
                // at (0.5, 0) gives 180°, so the cursor ends at 0° as when on screen, while one to
                // the right at (1.5, 0.5) gives 90° and a rotation of 90°.
                float rotationX = Mathf.Atan2(screenPos.x - 0.5f, screenPos.y - 0.5f);
                cursorRect.localEulerAngles = new Vector3(0, 0, -rotationX * Mathf.Rad2Deg + 180);
                cursorPicRect.eulerAngles = Vector3.zero;
            }
        }
        else
        {
            cursorRect.localEulerAngles = Vector3.zero;
            cursorPicRect.eulerAngles = Vector3.zero;
        }

        // regular set
        screenPos.x = Mathf.Clamp(screenPos.x, 0f, 1f);
        // Only X is clamped; the anchors take the viewport point, so the cursor follows the car
        // vertically.
        cursorRect.anchorMax = cursorRect.anchorMin = screenPos;
        // Scale shrinks with distance as 30 / depth, clamped to 0.6–1; e.g. depth 40 gives 0.75
        // and depth 100 gives 0.6.
        cursorRect.localScale = Mathf.Clamp(30f / screenPos.z, 0.6f, 1f) * Vector3.one;

        // entered z mod magic maths
        if (zMod)
        {
            // For near-edge cursors turned more than 45° from 0, the cursor is lifted by
            // sin(excess) × 45; e.g. a 90° turn gives 45° of excess and a lift of about 32.
            float angleZ = Mathf.Max(Mathf.Abs(Mathf.DeltaAngle(cursorRect.localEulerAngles.z, 0f)) - 45f, 0f);
            cursorRect.anchoredPosition = new Vector2(0, Mathf.Sin(angleZ * Mathf.Deg2Rad) * 45f);
        }
    }
}

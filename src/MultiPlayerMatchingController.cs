/*
 * Drives the opponent-matching screen. Display fills the player's own panel and the room name. The
 * random-opponent button switches to a searching view and asks MultiplayerConnection for a match.
 * When the connection raises GameReady, UpdateOpponent fills the opponent panel and starts
 * LoadUserImage. That coroutine may download the opponent's picture, then starts
 * GameReadyAnimations, which counts the bet up on screen and loads the "game" scene. GameNotFound
 * and the cancel button return to the opponent-type choice. Cancelling also stops the picture
 * coroutine, which means the scene load that follows it never starts.
 */
using System;
using UnityEngine;
using System.Collections;
using I2.Loc;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MultiPlayerMatchingController : MonoBehaviour
{
    /// <summary>
    /// Cache for the instance property. It is filled on first access.
    /// </summary>
    private static MultiPlayerMatchingController _instance;

    public GameObject Container;
    public Animator ContainerAnimator;

    public CarStatBars SelfStats;
    public Text SelfName;
    public Text SelfCountry;
    public Text SelfWins;
    public RawImage SelfImage;
    public RawImage SelfCarImage;

    public CarStatBars OpponenentStats;
    public Text OpponenentName;
    public Text OpponenentCountry;
    public Text OpponenentWins;
    public RawImage OpponenentImage;
    public RawImage OpponenentCarImage;

    public ParticleSystem SelfParticleSystem;
    public ParticleSystem OpponentParticleSystem;

    public GameObject SearchingGO;
    public GameObject OpponentTypeGO;
    public GameObject OpponentGO;

    public Text RoomText;
    public Text SafeCoinText;

    /// <summary>
    /// Finds the scene object lazily and caches it. It returns null while no such component exists
    /// in the scene.
    /// </summary>
    public static MultiPlayerMatchingController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MultiPlayerMatchingController>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable means the handlers only run while this
    /// component is enabled, and disabling it leaves no stale handlers on the static events.
    /// </summary>
    void OnEnable()
    {
        MultiplayerConnection.GameReady += OnGameReady;
        MultiplayerConnection.GameNotFound += OnGameNotFound;
    }

    void OnDisable()
    {
        MultiplayerConnection.GameReady -= OnGameReady;
        MultiplayerConnection.GameNotFound -= OnGameNotFound;
    }

    /// <summary>
    /// The running LoadUserImage coroutine, kept so ButtonCancelSearchClicked can stop it. The
    /// coroutine sets it back to null when it reaches its end, so a non-null value means the
    /// opponent picture step has not yet finished.
    /// </summary>
    private IEnumerator loadUserImageEnumerator;

    /// <summary>
    /// The store view is hidden before the opponent panel is filled from
    /// MultiplayerConnection.GameData.
    /// </summary>
    void OnGameReady(GameData gameData)
    {
        StoreController.instance.hide(true);

        UpdateOpponent();
    }

    /// <summary>
    /// Puts the screen back into the opponent-type choice before showing the error popup, so the
    /// player can search again.
    /// </summary>
    void OnGameNotFound()
    {
        OpponentTypeGO.SetActive(true);
        SearchingGO.SetActive(false);

        PopupController.display(ScriptLocalization.error, ScriptLocalization.multiplayer_servererror);
        PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
    }

    /// <summary>
    /// Reveals the opponent, plays the "gameready" animation, counts the bet up over 2.5 seconds,
    /// then stops menu music and loads the game scene.
    /// </summary>
    IEnumerator GameReadyAnimations()
    {
        OpponentGO.SetActive(true);
        ContainerAnimator.Play("gameready");
        yield return new WaitForSeconds(0.2f);

        MenuSoundController.instance.playFromPool(AudioType.COIN_COUNTING_LONG);
        float start = Time.time;
        float duration = 2.5f;
        float end = start + duration;
        // Example: with a Bet of 1000, at 1.25 s into the 2.5 s window the lerp factor is 0.5 and
        // the text shows "500". The "N0" format adds the culture's group separators and no
        // decimals.
        int totalCoins = MultiplayerConnection.SelectedRoomType.Bet;
        while (Time.time < end)
        {
            SafeCoinText.text = Mathf.Lerp(0, totalCoins, (Time.time - start) / duration).ToString("N0");
            yield return new WaitForEndOfFrame();
        }

        // The loop stops on time rather than on value, so the last frame can show less than the
        // bet. This line sets the exact total.
        SafeCoinText.text = totalCoins.ToString("N0");


        MenuSoundController.stopMenuMusic();
        yield return new WaitForSeconds(.5f);

        // Runs 0.5 s after the menu music stops, to change to the race scene.
        Application.LoadLevel("game");
    }

    #region UI
    public void ButtonBackClicked()
    {
        // Once the opponent panel is showing, the match is already going ahead, so back is
        // ignored.
        if (OpponentGO.activeSelf)
        {
            return;
        }

        // Calls the cancel handler first so the search request and any picture coroutine are
        // stopped before going back to the rooms screen.
        ButtonCancelSearchClicked();
        hide();
        MultiPlayerRoomsController.instance.Display();
    }

    public void ButtonRandomOpponentClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

        OpponentTypeGO.SetActive(false);
        SearchingGO.SetActive(true);

        MultiplayerConnection.Instance.FindRandomOpponent();

        GarnodorTools.Analytics.LogEvent("Multiplayer", "Find Random", "Room: " + MultiplayerConnection.SelectedRoomType.Name);
    }

    public void ButtonFindFriendClicked()
    {
        GarnodorTools.Analytics.LogEvent("Multiplayer", "Find Friend", "Opponent");

        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

        PopupController.display(ScriptLocalization.verysoon, ScriptLocalization.multiplayerfriendsoon);
        PopupController.addButton(ScriptLocalization.cancel, null, PopupButtonColor.GRAY);
        // The OK action sends an email invite when the synced setting allows it. Otherwise it
        // opens a Twitter share with the same invite text.
        PopupController.addButton(ScriptLocalization.ok, () =>
        {
            GarnodorTools.Analytics.LogEvent("Multiplayer", "Clicked", "Email");
            if (ApplicationController.instance.syncedData.mailInviteEnabled)
            {
                GarnodorTools.Sharing.EmailInvite(ScriptLocalization.invitesubject, ScriptLocalization.invitetext + " http://invite.example");
            }
            else
            {
                GarnodorTools.Sharing.TwitterShare(ScriptLocalization.invitetext, "http://invite.example");
            }
        }, PopupButtonColor.YELLOW);
    }

    public void ButtonCancelSearchClicked()
    {
        OpponentTypeGO.SetActive(true);
        SearchingGO.SetActive(false);

        MultiplayerConnection.Instance.CancelFindRandomOpponent();

        // Stopping this coroutine also keeps GameReadyAnimations from starting, since
        // LoadUserImage only starts it at its end.
        if (loadUserImageEnumerator != null)
        {
            StopCoroutine(loadUserImageEnumerator);
        }
    }
    #endregion

    /// <summary>
    /// Sets the menu state, fills the player panel and the room name, then shows the container.
    /// </summary>
    public void Display()
    {
        MenuController.menuState = MenuState.MATCHING;

        UpdateSelf();

        UpdateBottom();

        Container.SetActive(true);

        SharedMenusController.instance.signInActive = true;
        GarageCameraController.displayFlag();
        GarnodorTools.Analytics.LogScreen("Multiplayer Opponent Selection");
    }

    void UpdateBottom()
    {
        RoomText.text = MultiplayerConnection.SelectedRoomType.Name;
    }

    void UpdateSelf()
    {
        SelfName.text = DataController.instance.username;

        if (ApplicationController.playerImageTexture != null)
        {
            SelfImage.texture = ApplicationController.playerImageTexture;
        }

        SelfCountry.text = ApplicationController.instance.syncedData.countryName;
        SelfWins.text = DataController.instance.wins.ToString();

        // Renders the player's current car and stores both images as static state on
        // MultiplayerConnection, in addition to showing the front view here.
        RenderCamTextureSet cars = MultiPlayerRenderCamera.instance.getCarTexture(MultiplayerConnection.CarData);
        MultiplayerConnection.SelfCarPicture = cars.orthoTexture;
        MultiplayerConnection.SelfCarTopPicture = cars.topTexture;

        SelfCarImage.texture = MultiplayerConnection.SelfCarPicture;

        CarData baseData = ApplicationController.getCarWithModel(MultiplayerConnection.CarData.CarModel);

        // The FG bars show the stock values of the car model, and the UG bars below show the
        // upgraded values from MultiplayerConnection.CarData. Each value is divided by the
        // matching top constant. Example: stock max speed 150 and upgraded 180, with a top of 300,
        // give fills of 0.5 and 0.6.
        SelfStats.maxSpeedFG.fillAmount = baseData.maxSpeed / Constants.topMaxSpeed;
        SelfStats.accelerationFG.fillAmount = baseData.acceleration / Constants.topAcceleration;
        SelfStats.handlingFG.fillAmount = baseData.handling / Constants.topHandling;
        SelfStats.brakingFG.fillAmount = baseData.braking / Constants.topBraking;
        SelfStats.nitroFG.fillAmount = baseData.nitro / Constants.topNitro;

        SelfStats.maxSpeedUG.fillAmount = MultiplayerConnection.CarData.MaxSpeed / Constants.topMaxSpeed;
        SelfStats.accelerationUG.fillAmount = MultiplayerConnection.CarData.Acceleration / Constants.topAcceleration;
        SelfStats.handlingUG.fillAmount = MultiplayerConnection.CarData.Handling / Constants.topHandling;
        SelfStats.brakingUG.fillAmount = MultiplayerConnection.CarData.Braking / Constants.topBraking;
        SelfStats.nitroUG.fillAmount = MultiplayerConnection.CarData.Nitro / Constants.topNitro;
    }

    /// <summary>
    /// Same layout as UpdateSelf, but filled from GameData.Opponent and OpponentCarData.
    /// </summary>
    void UpdateOpponent()
    {
        OpponenentName.text = MultiplayerConnection.GameData.Opponent.Name;

        OpponenentCountry.text = MultiplayerConnection.GameData.Opponent.Country;

        OpponenentWins.text = MultiplayerConnection.GameData.Opponent.Wins.ToString();

        RenderCamTextureSet cars = MultiPlayerRenderCamera.instance.getCarTexture(MultiplayerConnection.OpponentCarData);
        MultiplayerConnection.OpponentCarPicture = cars.orthoTexture;
        MultiplayerConnection.OpponentCarTopPicture = cars.topTexture;

        OpponenentCarImage.texture = MultiplayerConnection.OpponentCarPicture;

        CarData baseData = ApplicationController.getCarWithModel(MultiplayerConnection.OpponentCarData.CarModel);

        OpponenentStats.maxSpeedFG.fillAmount = baseData.maxSpeed / Constants.topMaxSpeed;
        OpponenentStats.accelerationFG.fillAmount = baseData.acceleration / Constants.topAcceleration;
        OpponenentStats.handlingFG.fillAmount = baseData.handling / Constants.topHandling;
        OpponenentStats.brakingFG.fillAmount = baseData.braking / Constants.topBraking;
        OpponenentStats.nitroFG.fillAmount = baseData.nitro / Constants.topNitro;

        OpponenentStats.maxSpeedUG.fillAmount = MultiplayerConnection.OpponentCarData.MaxSpeed / Constants.topMaxSpeed;
        OpponenentStats.accelerationUG.fillAmount = MultiplayerConnection.OpponentCarData.Acceleration / Constants.topAcceleration;
        OpponenentStats.handlingUG.fillAmount = MultiplayerConnection.OpponentCarData.Handling / Constants.topHandling;
        OpponenentStats.brakingUG.fillAmount = MultiplayerConnection.OpponentCarData.Braking / Constants.topBraking;
        OpponenentStats.nitroUG.fillAmount = MultiplayerConnection.OpponentCarData.Nitro / Constants.topNitro;

        // The enumerator is kept before it is started, so a cancel can stop this exact coroutine.
        loadUserImageEnumerator = LoadUserImage(OpponenentImage, MultiplayerConnection.GameData.Opponent);
        StartCoroutine(loadUserImageEnumerator);
    }

    /// <summary>
    /// The URL check reads GameData.Opponent while the download uses userData. The only call here
    /// passes that same opponent object.
    /// </summary>
    IEnumerator LoadUserImage(RawImage image, GameUserData userData)
    {
        if (!MultiplayerConnection.GameData.Opponent.PictureURL.Equals(string.Empty))
        {
            WWW www = new WWW(userData.PictureURL);
            yield return www;
            // On a failed download the image keeps its current texture, and the flow still goes on
            // to the animations.
            if (www.error == null)
            {
                // The texture is also stored on the user data, so later code can reuse it without
                // downloading again.
                image.texture = userData.PictureTexture = www.textureNonReadable;
            }
        }

        // Reached whether or not a picture was loaded. This is the single point where the match
        // start begins.
        StartCoroutine(GameReadyAnimations());
        SearchingGO.SetActive(false);
        loadUserImageEnumerator = null;
    }

    /// <summary>
    /// Static, but goes through instance, so it needs the controller to be present in the scene.
    /// </summary>
    public static void hide()
    {
        instance.Container.SetActive(false);
        GarageCameraController.hideFlag();
    }
}

/// <summary>
/// One pair of bar images per stat. FG holds the stock value and UG holds the upgraded value, as
/// filled by UpdateSelf and UpdateOpponent.
/// </summary>
[Serializable]
public class CarStatBars
{
    public Image maxSpeedFG;
    public Image maxSpeedUG;
    public Image accelerationFG;
    public Image accelerationUG;
    public Image handlingFG;
    public Image handlingUG;
    public Image brakingFG;
    public Image brakingUG;
    public Image nitroFG;
    public Image nitroUG;
}

/*
 * Drives the in-race heads-up display: speed, distance or time left, score, multiplier, high-speed
 * and wrong-lane notices, near-miss popups, the start countdown and the broken-glass overlay.
 * Start calls setScoreUI to pick which score panel is live, then turns on the widgets the game
 * mode needs. Update reads car and GameController state and writes it into labels, once every 0.2
 * seconds on low quality or else every frame. The other effects run as coroutines started by
 * static or public calls from game code, and extraTimeStarted and extraTimeEnded are wired to
 * GameController events only while the component is enabled.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

using Debug = UnityEngine.Debug;
using I2.Loc;
using System.Reflection;

public class InGameController : MonoBehaviour
{
    /// <summary>
    /// Taken from GameController in Start; Update and calculateNearPassPosition read its speed,
    /// status, distance and position, so neither may run before Start.
    /// </summary>
    private CarController carController;

    public GameObject container;

    public GameObject brokenGlassLeftGO;
    public GameObject brokenGlassRightGO;

    public Image distanceBGSprite;
    public Text distanceAmountLabel;
    public Text distanceUnitLabel;

    public Text timeLeftAmountLabel;
    public Image timeLeftBGSprite;
    public Mask timeLeftBGMask;
    private bool isTimeIncreasing;
    public Image extraTimeAnimationSprite;

    public Text speedAmountLabel;

    /// <summary>
    /// The score panel in use, scoreRight, scoreLeft or null, chosen by setScoreUI; every later
    /// score and multiplier write is guarded by a null check on it.
    /// </summary>
    private ScoreUI scoreUI;
    public ScoreUI scoreLeft;
    public ScoreUI scoreRight;

    public Text timerLabel;

    bool scoreMultiplierIsActive;
    public Image gasPedalSprite;
    public Image brakePedalSprite;

    public GameObject notificationForHighSpeedGO;
    public Text notificationForHighSpeedText;

    public GameObject notificationForWrongLaneGO;
    public Text notificationForWrongLaneText;

    public RectTransform nearPassContainer;
    /// <summary>
    /// Used as a ring of reusable popups; currentNearPassIndex picks the next one and wraps back to
    /// the first after the last.
    /// </summary>
    public Text[] nearPassTexts;
    /// <summary>
    /// Start positions indexed by lane number, read only by the laneIndex overload of
    /// playNearMissAnimation.
    /// </summary>
    public Vector2[] nearPassPositions;
    /// <summary>
    /// Static, so the ring position is shared by every instance and outlives a scene reload.
    /// </summary>
    private static int currentNearPassIndex = 0;
    public Color nearPassColor = new Color32(117, 206, 130, 255);

    /// <summary>
    /// Holds 300 slots, filled in Start so slot i holds the text of i.
    /// </summary>
    private string[] speedTextCaches = new string[300];

    /// <summary>
    /// Set in Start when the quality level is below 2; Update then skips frames until nextUIUpdate
    /// is reached.
    /// </summary>
    private bool isUIUpdatesLimited = false;

    /// <summary>
    /// Static deadline, in Time.time seconds, before which a limited Update returns early; each
    /// full Update sets it 0.2 seconds ahead.
    /// </summary>
    private static float nextUIUpdate = 0;

    /// <summary>
    /// The running timer coroutine, or null when none runs; start and stop use it as the flag that
    /// prevents a second copy.
    /// </summary>
    public static IEnumerator timeAttackTimerAnimationEnumerator;

    public static event screenTimerEndedHandler screenTimerEnded; //starting "loop" for example (finishing "3.."" entry)  
    public static event screenTimerBeganHandler screenTimerBegan; //starting "3.." entry

    private static InGameController _instance;

    /// <summary>
    /// Lazily finds the scene's InGameController on first use and caches it; a destroyed instance
    /// compares equal to null, so the next access searches again.
    /// </summary>
    public static InGameController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<InGameController>();
            }
            return _instance;
        }
    }

    private void Start()
    {
        // Must run before the mode checks below, because the multiplayer branch tests whether
        // scoreRight was chosen.
        setScoreUI();

        isUIUpdatesLimited = DataController.instance.qualityLevel < 2;
        // Builds the speed text cache, so slot 42 holds "42"; the range covers speeds 0 to 299.
        for (int i = 0; i < 300; i++)
        {
            speedTextCaches[i] = i.ToString();
        }

        carController = GameController.carController;

        if (ApplicationController.gameType == GameType.TIME_ATTACK)
        {
            distanceBGSprite.enabled = false;
            distanceAmountLabel.enabled = false;
            distanceUnitLabel.enabled = false;

            timeLeftAmountLabel.enabled = true;
            timeLeftBGSprite.enabled = true;
        }
        else if (ApplicationController.gameType == GameType.FREE_RIDE)
        {
            distanceBGSprite.enabled = true;
            distanceAmountLabel.enabled = true;
            distanceUnitLabel.enabled = true;

            timeLeftAmountLabel.enabled = false;
            timeLeftBGSprite.enabled = false;
        }
        else if (ApplicationController.gameType == GameType.MULTIPLAYER && scoreUI == scoreRight)
        {
            distanceBGSprite.enabled = false;
            distanceAmountLabel.enabled = false;
            distanceUnitLabel.enabled = false;

            timeLeftAmountLabel.enabled = false;
            timeLeftBGSprite.enabled = false;
        }
        else
        {
            distanceBGSprite.enabled = true;
            distanceAmountLabel.enabled = true;
            distanceUnitLabel.enabled = true;

            timeLeftAmountLabel.enabled = false;
            timeLeftBGSprite.enabled = false;
        }
    }

    /// <summary>
    /// Starts the repeating clock pulse only if it is not already running, so calling this every
    /// frame is harmless.
    /// </summary>
    public static void startTimeAttackTimerAnimation()
    {
        if (timeAttackTimerAnimationEnumerator == null)
        {
            timeAttackTimerAnimationEnumerator = instance.timeAttackTimerAnimation();
            instance.StartCoroutine(timeAttackTimerAnimationEnumerator);
        }
    }

    public static void stopTimeAttackTimerAnimation()
    {
        if (timeAttackTimerAnimationEnumerator != null)
        {
            instance.StopCoroutine(timeAttackTimerAnimationEnumerator);
            timeAttackTimerAnimationEnumerator = null;
        }
        
        // Resets the tint even when no coroutine ran, because stopping mid-fade would leave the
        // background partly red.
        instance.timeLeftBGSprite.color = Color.white;
    }

    /// <summary>
    /// Loops until stopped, taking one second per cycle: a tick, a half-second fade from white to
    /// red, a second tick when under 4 seconds remain, then a half-second fade back to white.
    /// Time.time is scaled, so the fades follow the game clock.
    /// </summary>
    public IEnumerator timeAttackTimerAnimation()
    {
        while (true)
        {
            SoundController.instance.playFromPool(AudioType.UI_CLOCK);
            float startTime = Time.time;
            float duration = 0.5f;
            float endTime = startTime + duration;
            while (Time.time < endTime)
            {
                // The fraction grows from 0 to 1 over the half second; at 0.25 seconds in the
                // colour is halfway between white and red.
                timeLeftBGSprite.color = Color.Lerp(Color.white, Color.red, (Time.time - startTime) / duration);
                yield return new WaitForEndOfFrame();
            }

            if (GameController.timeAttackLeftTime < 4)
            {
                SoundController.instance.playFromPool(AudioType.UI_CLOCK);
            }

            startTime = Time.time;
            duration = 0.5f;
            endTime = startTime + duration;
            while (Time.time < endTime)
            {
                timeLeftBGSprite.color = Color.Lerp(Color.red, Color.white, (Time.time - startTime) / duration);
                yield return new WaitForEndOfFrame();
            }
        }
    }

    public static string GarbageFreeString(StringBuilder sb)
    {
        // Reads the StringBuilder's non-public instance field named _str by reflection and casts
        // it to string, bypassing ToString.
        var info = sb.GetType().GetField("_str", BindingFlags.NonPublic | BindingFlags.Instance);
        return (String)info.GetValue(sb);
    }

    /// <summary>
    /// Picks the live panel by mode: multiplayer with a target distance above 0 uses the right
    /// panel, multiplayer without one and free ride use none, and every other mode uses the left.
    /// It only disables the unused panels, so with a null result both panels are switched off.
    /// </summary>
    public void setScoreUI()
    {
        scoreUI = null;
        if (ApplicationController.gameType == GameType.MULTIPLAYER)
        {
            if (MultiplayerConnection.SelectedRoomType.TargetDistance > 0)
            {
                scoreUI = scoreRight;
            }
        }
        else if (ApplicationController.gameType != GameType.FREE_RIDE)
        {
            scoreUI = scoreLeft;
        }

        if (scoreUI != scoreLeft)
        {
            scoreLeft.MultiplierText.enabled = false;
            scoreLeft.MultiplierBG.enabled = false;
            scoreLeft.MultiplierFG.enabled = false;

            scoreLeft.Text.enabled = false;
            scoreLeft.BG.enabled = false;
        }
        if (scoreUI != scoreRight)
        {
            scoreRight.MultiplierText.enabled = false;
            scoreRight.MultiplierBG.enabled = false;
            scoreRight.MultiplierFG.enabled = false;

            scoreRight.Text.enabled = false;
            scoreRight.BG.enabled = false;
        }
    }

    /// <summary>
    /// Both this and showMultiplier record the state even when no panel exists, so Update's show
    /// and hide checks stay in step.
    /// </summary>
    public void hideMultiplier()
    {
        scoreMultiplierIsActive = false;
        if (scoreUI != null)
        {
            scoreUI.MultiplierFG.enabled = false;
            scoreUI.MultiplierBG.enabled = false;
            scoreUI.MultiplierText.enabled = false;
        }
    }

    public void showMultiplier()
    {
        scoreMultiplierIsActive = true;
        if (scoreUI != null)
        {
            scoreUI.MultiplierFG.enabled = true;
            scoreUI.MultiplierBG.enabled = true;
            scoreUI.MultiplierText.enabled = true;
        }
    }

    public void hideUI()
    {
        container.SetActive(false);
    }

    public void displayUI()
    {
        container.SetActive(true);
    }

    /// <summary>
    /// Subscribing here and removing in OnDisable keeps GameController from calling handlers on a
    /// disabled or destroyed HUD.
    /// </summary>
    void OnEnable()
    {
        GameController.extraTimeStarted += extraTimeStarted;
        GameController.extraTimeEnded += extraTimeEnded;
    }

    void OnDisable()
    {
        GameController.extraTimeStarted -= extraTimeStarted;
        GameController.extraTimeEnded -= extraTimeEnded;
    }

    /// <summary>
    /// Lane-based overload: the popup starts at the preset position for laneIndex, which must be a
    /// valid index into nearPassPositions.
    /// </summary>
    public void playNearMissAnimation(int laneIndex, int score)
    {
        Text nearPassText = nearPassTexts[currentNearPassIndex];
        // Advances the ring, e.g. with 4 texts index 3 becomes 0.
        currentNearPassIndex = (currentNearPassIndex + 1) % nearPassTexts.Length;

        nearPassText.text = string.Format("+{0}", score);
        nearPassText.color = nearPassColor;
        nearPassText.enabled = true;

        Vector2 startPos = nearPassPositions[laneIndex];

        StartCoroutine(playNearMissAnimationEnumerator(nearPassText, startPos));
    }

    /// <summary>
    /// Direction-based overload: the start point is computed from the car's screen position and the
    /// camera mode, with direction as the sideways sign.
    /// </summary>
    public void playNearMissAnimation(float direction, int score)
    {
        Text nearPassText = nearPassTexts[currentNearPassIndex];
        currentNearPassIndex = (currentNearPassIndex + 1) % nearPassTexts.Length;

        nearPassText.text = string.Format("+{0}", score);
        nearPassText.color = nearPassColor;
        nearPassText.enabled = true;

        Vector2 startPos = calculateNearPassPosition(direction);

        StartCoroutine(playNearMissAnimationEnumerator(nearPassText, startPos));
    }

    /// <summary>
    /// Returns an anchored position in the popup container. In slow motion it sits at the car's
    /// viewport x plus 0.05 per unit of direction, scaled by container width, at height 120. For a
    /// car at viewport x 0.5, direction 1 and width 800 that is (440, 120). Camera modes other than
    /// top, hood and back give Vector2.zero.
    /// </summary>
    private Vector2 calculateNearPassPosition(float direction)
    {
        if (GameController.isSlowMotionActive)
        {
            return new Vector2((Camera.main.WorldToViewportPoint(carController.transform.position).x + 0.05f * direction) * nearPassContainer.rect.width, 120f);
        }
        else
        {
            if (CameraController.instance.currentCameraSettings.mode == CameraMode.TOP)
            {
                Vector3 viewportPosition = Camera.main.WorldToViewportPoint(carController.transform.position);
                return new Vector2((viewportPosition.x + 0.1f * direction) * nearPassContainer.rect.width, 220f);
            }
            else if (CameraController.instance.currentCameraSettings.mode == CameraMode.HOOD)
            {
                // Hood view ignores the car's position and uses the screen centre offset by 0.3
                // per unit of direction.
                return new Vector2((0.5f + 0.3f * direction) * nearPassContainer.rect.width, 220f);
            }
            else if (CameraController.instance.currentCameraSettings.mode == CameraMode.BACK)
            {
                return new Vector2((0.5f + 0.1f * direction) * nearPassContainer.rect.width, 220f);
            }
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Lasts 0.6 seconds: the text rises 60 units the whole time, but the fade fraction is negative
    /// for the first 0.3 seconds and Color32.Lerp clamps it. The text therefore stays opaque, then
    /// fades out with its shadow over the last 0.3 seconds. At 0.45 seconds it has risen 45 units
    /// and is half faded.
    /// </summary>
    public IEnumerator playNearMissAnimationEnumerator(Text nearPassText, Vector2 startPos)
    {
        float startTime = Time.time;
        float duration = 0.6f;
        float endTime = Time.time + duration;

        Color startColor = nearPassColor;
        Color shadowStartColor = Color.black;
        Color shadowEndColor = Color.black;
        Color endColor = nearPassColor;
        endColor.a = 0;
        shadowEndColor.a = 0;

        Vector2 endPos = startPos + new Vector2(0, 60);

        RectTransform rectTransform = nearPassText.rectTransform;
        // Assumes each popup text carries a Shadow component; its colour fades along with the
        // text.
        Shadow shadow = nearPassText.GetComponent<Shadow>();

        while (Time.time < endTime)
        {
            nearPassText.color = Color32.Lerp(startColor, endColor, (Time.time - startTime - 0.3f) / 0.3f);
            shadow.effectColor = Color32.Lerp(shadowStartColor, shadowEndColor, (Time.time - startTime - 0.3f) / 0.3f);
            rectTransform.anchoredPosition = Vector2.Lerp(startPos, endPos, (Time.time - startTime) / duration);
            yield return new WaitForEndOfFrame();
        }
        // Hides the text at the end so the ring slot stays blank until playNearMissAnimation
        // reuses it.
        nearPassText.enabled = false;
    }

    /// <summary>
    /// Turns off the mask and the scrolling sprite that extraTimeStarted turned on, and stops
    /// Update from moving the sprite.
    /// </summary>
    private void extraTimeEnded()
    {
        isTimeIncreasing = false;
        timeLeftBGMask.enabled = false;
        extraTimeAnimationSprite.enabled = false;
    }

    private void extraTimeStarted()
    {
        isTimeIncreasing = true;
        timeLeftBGMask.enabled = true;
        extraTimeAnimationSprite.enabled = true;
    }

    public void startTimer()
    {
        StartCoroutine(startScreenTimer());
    }

    /// <summary>
    /// Uses realtimeSinceStartup, so the countdown runs at the same speed whatever the time scale.
    /// Each yield of false waits one frame. "3" is shown for 0.4 seconds in all, because the wait
    /// after its fade reuses the fade's start time. "2" and "1" take 0.5 seconds each, so GO
    /// appears 1.4 seconds after the start, and the label hides 0.5 seconds later.
    /// </summary>
    private IEnumerator startScreenTimer()
    {
        if (screenTimerBegan != null) screenTimerBegan();

        // The fade keeps the green and lowers only alpha to 0, while the scale shrinks to 0.7 over
        // the same 0.1 seconds.
        Color startColor = new Color32(66, 139, 55, 255);
        Color finalColor = new Color32(66, 139, 55, 0);
        Vector3 startScale = Vector3.one;
        Vector3 finalScale = Vector3.one * 0.7f;
        float duration1 = 0.2f;
        float duration2 = 0.1f;
        float begin = Time.realtimeSinceStartup;

        timerLabel.enabled = true;
        timerLabel.text = "3";
        timerLabel.color = new Color32(66, 139, 55, 255);
        timerLabel.rectTransform.localScale = startScale;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration2)
        {
            timerLabel.color = Color.Lerp(startColor, finalColor, (Time.realtimeSinceStartup - begin) / duration2);
            timerLabel.rectTransform.localScale = Vector3.Lerp(startScale, finalScale, (Time.realtimeSinceStartup - begin) / duration2);
            yield return false;
        }
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }
        timerLabel.text = "2";
        timerLabel.color = startColor;
        timerLabel.rectTransform.localScale = startScale;

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration2)
        {
            timerLabel.color = Color.Lerp(startColor, finalColor, (Time.realtimeSinceStartup - begin) / duration2);
            timerLabel.rectTransform.localScale = Vector3.Lerp(startScale, finalScale, (Time.realtimeSinceStartup - begin) / duration2);
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }
        timerLabel.text = "1";
        timerLabel.color = startColor;
        timerLabel.rectTransform.localScale = startScale;

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration2)
        {
            timerLabel.color = Color.Lerp(startColor, finalColor, (Time.realtimeSinceStartup - begin) / duration2);
            timerLabel.rectTransform.localScale = Vector3.Lerp(startScale, finalScale, (Time.realtimeSinceStartup - begin) / duration2);
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }
        timerLabel.text = "GO";
        timerLabel.color = startColor;
        timerLabel.rectTransform.localScale = startScale;

        // Fires as GO appears, before GO fades, so listeners start play while the label is still
        // visible.
        if(screenTimerEnded != null) screenTimerEnded();

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration2)
        {
            timerLabel.color = Color.Lerp(startColor, finalColor, (Time.realtimeSinceStartup - begin) / duration2);
            timerLabel.rectTransform.localScale = Vector3.Lerp(startScale, finalScale, (Time.realtimeSinceStartup - begin) / duration2);
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }

        timerLabel.enabled = false;
    }

    public void displayBrokenGlass(bool isLeft)
    {
        GameObject go;
        if (isLeft)
        {
            go = brokenGlassLeftGO;
        }
        else
        {
            go = brokenGlassRightGO;
        }
        // The crack shows only in hood view and above the lowest quality level; otherwise the call
        // has no effect.
        if (CameraController.instance.currentCameraSettings.mode == CameraMode.HOOD && DataController.instance.qualityLevel > 0)
        {
            StartCoroutine(displayBrokenGlassCoroutine(go));
        }
    }

    /// <summary>
    /// Sets the shader's _Alpha to 1, shows the crack for 1 second, fades _Alpha linearly to 0 over
    /// 2 seconds, then hides the object. One second into the fade _Alpha is 0.5.
    /// </summary>
    private IEnumerator displayBrokenGlassCoroutine(GameObject glassGO)
    {
        int alphaID = Shader.PropertyToID("_Alpha");
        Material brokenGlassMaterial = glassGO.GetComponent<RawImage>().material;
        brokenGlassMaterial.SetFloat(alphaID, 1);

        glassGO.SetActive(true);
        yield return new WaitForSeconds(1);

        float start = Time.time;
        float end = start + 2;
        while (Time.time < end)
        {
            brokenGlassMaterial.SetFloat(alphaID, 1 - (Time.time - start) / 2);
            yield return false;
        }
        glassGO.SetActive(false);
    }

    void Update()
    {
        // With limited updates, frames before the deadline return at once; without the limit,
        // every frame passes and the deadline is still written but never checked.
        if (isUIUpdatesLimited && nextUIUpdate > Time.time)
        {
            return;
        }

        nextUIUpdate = Time.time + 0.2f;

        if (carController.carStatus != CarStatus.CRASHED)
        {
            // Rounds speed up, so 87.2 shows as 88; a crashed car always shows 0.
            speedAmountLabel.text = Mathf.CeilToInt(carController.currentSpeed).ToString();
        }
        else
        {
            speedAmountLabel.text = "0";
        }

        if (ApplicationController.gameType == GameType.TIME_ATTACK)
        {
            // Shows the live time left while playing or paused; in any other status the label
            // holds the full attack duration, rounded.
            if (GameController.gameStatus == GameStatus.INGAME || GameController.gameStatus == GameStatus.PAUSED)
            {
                timeLeftAmountLabel.text = GameController.getTimeLeft();

                if (isTimeIncreasing)
                {
                    // Scrolls the extra-time sprite up by 100 units per second of frame time and
                    // wraps at 128, so y 127 plus 2 becomes 1.
                    extraTimeAnimationSprite.rectTransform.anchoredPosition = new Vector2(0, (extraTimeAnimationSprite.rectTransform.anchoredPosition.y + Time.deltaTime * 100) % 128f);
                }
            }
            else
            {
                timeLeftAmountLabel.text = Mathf.RoundToInt(GameController.timeAttackDuration).ToString();
            }
        }
        else
        {
            // Two decimals, e.g. a distance of 3.14159 shows as 3.14.
            distanceAmountLabel.text = string.Format("{0:0.00}", carController.getDistance());
        }

        if (ApplicationController.gameType != GameType.FREE_RIDE)
        {
            if (scoreUI != null)
            {
                scoreUI.Text.text = Mathf.FloorToInt(GameController.selfScore).ToString();
            }

            // SetActive is called only when the wanted state differs, and the text shows one
            // decimal, such as 2.5 seconds.
            if (GameController.currentHighSpeedDuration > 0)
            {
                if (!notificationForHighSpeedGO.activeSelf)
                {
                    notificationForHighSpeedGO.SetActive(true);
                }
                notificationForHighSpeedText.text = ScriptLocalization.highspeed + "  " + GameController.currentHighSpeedDuration.ToString("0.0") + " " + ScriptLocalization.seconds;
            }
            else if (notificationForHighSpeedGO.activeSelf)
            {
                notificationForHighSpeedGO.SetActive(false);
            }

            // The wrong-lane notice is used only in two-lane modes outside multiplayer; elsewhere
            // its object is never touched here.
            if (ApplicationController.gameType != GameType.MULTIPLAYER && ApplicationController.laneType == LaneType.TWOLANES)
            {
                if (GameController.currentOppositeLaneDuration > 0)
                {
                    if (!notificationForWrongLaneGO.activeSelf)
                    {
                        notificationForWrongLaneGO.SetActive(true);
                    }
                    notificationForWrongLaneText.text = ScriptLocalization.wronglane + "  " + GameController.currentOppositeLaneDuration.ToString("0.0") + " " + ScriptLocalization.seconds;
                }
                else if (notificationForWrongLaneGO.activeSelf)
                {
                    notificationForWrongLaneGO.SetActive(false);
                }
            }
        }
        

        // Shown once the multiplier exceeds 1 and hidden once it falls below 2; the state flag
        // keeps these toggles from running on every frame.
        if (!scoreMultiplierIsActive && GameController.selfScoreMultiplier > 1)
        {
            showMultiplier();
        }
        else if (scoreMultiplierIsActive && GameController.selfScoreMultiplier < 2)
        {
            hideMultiplier();
        }

        if (scoreMultiplierIsActive && scoreUI != null)
        {
            // The foreground fill tracks the share of multiplier time left, and the text reads
            // like "x3".
            scoreUI.MultiplierFG.fillAmount = GameController.getSelfScoreMultiplierTimeLeftPercent();
            scoreUI.MultiplierText.text = "x" + GameController.selfScoreMultiplier;
        }
    }

    /// <summary>
    /// A faded notification hands itself back here: what Prepare turned on is turned off.
    /// </summary>
    public void disableNotification(NotificationWidget notification)
    {
        notification.notificationLabel.enabled = false;
        notification.notificationBG.enabled = false;
    }

    public delegate void screenTimerBeganHandler();
    public delegate void screenTimerEndedHandler();
}

/// <summary>
/// Serializable so each panel's widgets are assigned in the inspector as fields of
/// InGameController. setScoreUI, showMultiplier and hideMultiplier toggle these graphics as a
/// group, and Update writes the score and multiplier into them.
/// </summary>
[Serializable]
public class ScoreUI
{
    public Image BG;
    public Text Text;

    public Image MultiplierBG;
    public Image MultiplierFG;
    public Text MultiplierText;
}

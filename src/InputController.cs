/*
 * Turns keyboard, tilt, touch-button and on-screen-wheel input into shared static steering and
 * pedal values that other code reads, and drives the in-game controls for whichever control scheme
 * is active. Start and the DataController settings events pick the ControlModeMapping whose
 * control and acceleration modes match the saved settings, show its root object and keep it in
 * currentMapping, which the pedal, nitro and timer handlers and Update all go through. Each frame
 * Update converts the active scheme's input into steeringAngle, isGasPressed and isBrakePressed,
 * then refreshes the nitro gauge. UI buttons raise static events such as pausePressed for other
 * controllers to act on.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class ControlModeMapping
{
    public string id;
    public ControlMode controlMode;
    public GameObject rootGO;
    public AccelerationMode accelerationMode;

    public UnityEngine.UI.Image gasSprite;
    public UnityEngine.UI.Image brakeSprite;

    // slow motion
    public GameObject slowMotionBGGO;
    public GameObject slowMotionFGGO;
    [System.NonSerialized] public UnityEngine.UI.Image slowMotionFGImage;
    public GameObject slowMotionClickArea;

    // nitro
    public GameObject nitroBGGO;
    public GameObject nitroFGGO;
    /// <summary>
    /// Not serialized: enableSelectedControlGameObject fills it from nitroFGGO at runtime, and
    /// Update writes the gauge fill and color through it, so the mapping that becomes
    /// currentMapping needs nitroFGGO assigned.
    /// </summary>
    [System.NonSerialized] public UnityEngine.UI.Image nitroFGImage;
    public GameObject nitroClickArea;
}

public class InputController : MonoBehaviour {

    public Transform carContainerTransform;
    public Transform carBodyTransform;

    public ControlMode controlMode;
    public AccelerationMode accelerationMode;

    public ControlModeMapping[] controlModeMappings;
    public ControlModeMapping currentMapping;

    public GameObject steeringWheelCameraGO;
    public Transform steeringWheelTransform;

    /// <summary>
    /// Shared steering value that stays within -1..1, because every write either clamps it or moves
    /// it toward a target already in that range; negative means left.
    /// </summary>
    public static float steeringAngle;
    /// <summary>
    /// Target that BUTTONS mode ramps toward the held direction; steeringAngle then eases toward
    /// it, which smooths steering twice.
    /// </summary>
    public static float steeringTemp;
    public static bool isGasPressed;
    public static bool isBrakePressed;
    /// <summary>
    /// Set by the UI pointer handlers below and read only in Update.
    /// </summary>
    static bool isSteerPressed;
    static bool isSteerLeftPressed;
    static bool isSteerRightPressed;

    public GameObject pauseButtonGO;
    /// <summary>
    /// Colors for a full, half and empty nitro gauge, blended in Update; all three default to the
    /// same value, so the gauge changes color only if they differ in the inspector.
    /// </summary>
    public UnityEngine.Color slowMotionFullColor = new Color32(72, 157, 36, 255);
    public UnityEngine.Color slowMotionHalfColor = new Color32(72, 157, 36, 255);
    public UnityEngine.Color slowMotionEmptyColor = new Color32(72, 157, 36, 255);

    public GameObject exitButtonGO;
    public GameObject exitButtonConfirmationGO;

    // sensitivity
    float sensitivity = 0.5f;

    /// <summary>
    /// Looked up with FindObjectOfType on first access and cached; it stays null if no
    /// InputController is in the scene.
    /// </summary>
    static InputController _instance;
    public static InputController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<InputController>();
            }
            return _instance;
        }
    }
    /// <summary>
    /// Reads the saved settings, so DataController.instance must be available here; in multiplayer
    /// the exit button takes the pause button's place.
    /// </summary>
    void Start() {
        controlMode = DataController.instance.controlMode;
        accelerationMode = DataController.instance.accelerationMode;
        enableSelectedControlGameObject();

        sensitivity = DataController.instance.sensitivity;

        // enable the exit button only if in multiplayer mode
        if (ApplicationController.gameType == GameType.MULTIPLAYER) {
            pauseButtonGO.SetActive(false);
            exitButtonGO.SetActive(true);
        }
    }
    /// <summary>
    /// Each subscription here has a matching unsubscribe in OnDisable, so the static events stop
    /// calling this object once it is disabled or destroyed.
    /// </summary>
    void OnEnable() {
        DataController.controlChanged += controlOrAccelerationChanged;
        DataController.accelerationChanged += controlOrAccelerationChanged;
        DataController.sensitivityChanged += sensitivityChanged;
        TutorialController.tutorialVisibilityChanged += tutorialVisibilityChanged;

        // slow motion and wheels.
        InGameController.screenTimerBegan += screenTimerBegan;
        InGameController.screenTimerEnded += screenTimerEnded;

        GameController.gamePaused += hideOrShowWheelCamera;
        GameController.gameResumed += hideOrShowWheelCamera;
        GameController.gameStarted += hideOrShowWheelCamera;
        GameController.gameEnded += hideOrShowWheelCamera;
    }
    void OnDisable() {
        DataController.controlChanged -= controlOrAccelerationChanged;
        DataController.accelerationChanged -= controlOrAccelerationChanged;
        DataController.sensitivityChanged -= sensitivityChanged;
        TutorialController.tutorialVisibilityChanged -= tutorialVisibilityChanged;

        // slow motion and wheels.
        InGameController.screenTimerBegan -= screenTimerBegan;
        InGameController.screenTimerEnded -= screenTimerEnded;

        GameController.gamePaused -= hideOrShowWheelCamera;
        GameController.gameResumed -= hideOrShowWheelCamera;
        GameController.gameStarted -= hideOrShowWheelCamera;
        GameController.gameEnded -= hideOrShowWheelCamera;
    }
    /// <summary>
    /// Hooked to game pause, resume, start and end; in each case it only deactivates the wheel
    /// camera.
    /// </summary>
    void hideOrShowWheelCamera() {
        steeringWheelCameraGO.SetActive(false);
    }
    /// <summary>
    /// Cycles TOP to HOOD to BACK and back to TOP; any other camera mode also goes to TOP.
    /// </summary>
    public void toggleCamera() {
        if (DataController.instance.cameraMode == CameraMode.TOP) {
            DataController.instance.cameraMode = CameraMode.HOOD;
        } else if (DataController.instance.cameraMode == CameraMode.HOOD) {
            DataController.instance.cameraMode = CameraMode.BACK;
        } else {
            DataController.instance.cameraMode = CameraMode.TOP;
        }
    }
    /// <summary>
    /// Both settings events share this handler because the chosen layout depends on both modes.
    /// </summary>
    void controlOrAccelerationChanged() {
        controlMode = DataController.instance.controlMode;
        accelerationMode = DataController.instance.accelerationMode;
        enableSelectedControlGameObject();
    }

    void sensitivityChanged(float newSensitivity) {
        sensitivity = newSensitivity;
    }

    /// <summary>
    /// Pedals are released first so a press held on the old layout does not carry over. If no
    /// mapping matches both modes, every root is hidden and currentMapping keeps its old value; if
    /// several match, the last one wins.
    /// </summary>
    void enableSelectedControlGameObject() {
        isGasPressed = false;
        isBrakePressed = false ;
        foreach (ControlModeMapping controlMapping in controlModeMappings) {

            // The nitro image is cached for every mapping, not only the selected one.
            if (controlMapping.nitroFGGO != null) {
                controlMapping.nitroFGImage = controlMapping.nitroFGGO.GetComponent<UnityEngine.UI.Image>();
            }

            if (controlMode == controlMapping.controlMode && accelerationMode == controlMapping.accelerationMode) {
                currentMapping = controlMapping;
                controlMapping.rootGO.SetActive(true);
            }
            else {
                controlMapping.rootGO.SetActive(false);
            }
        }
        steeringWheelCameraGO.SetActive(false);
    }

    /// <summary>
    /// Pressed pedals dim to 40% alpha. gasSprite is used without a null check, so any layout that
    /// sends gas presses here needs it assigned.
    /// </summary>
    public void gasPressed() {
        isGasPressed = true;
        currentMapping.gasSprite.color = new Color(1f, 1f, 1f, 0.4f);
    }
    public void gasReleased() {
        isGasPressed = false;
        currentMapping.gasSprite.color = new Color(1f, 1f, 1f, 1f);
    }
    /// <summary>
    /// brakeSprite may be left empty in layouts that have no brake button.
    /// </summary>
    public void brakePressed() {
        isBrakePressed = true;
        if (currentMapping.brakeSprite != null) {
            currentMapping.brakeSprite.color = new Color(1f, 1f, 1f, 0.4f);
        }
    }
    public void brakeReleased() {
        isBrakePressed = false;
        if (currentMapping.brakeSprite != null) {
            currentMapping.brakeSprite.color = new Color(1f, 1f, 1f, 1f);
        }
    }

    // for steering wheel
    public void steerPressed(bool isPressed) {
        // While this is true, Update stops returning the wheel to center.
        isSteerPressed = isPressed;
    }

    public void steerLeftPressed(bool isPressed) {
        isSteerLeftPressed = isPressed;
    }
    public void steerRightPressed(bool isPressed) {
        isSteerRightPressed = isPressed;
    }
    /// <summary>
    /// Turns horizontal drag into steering: the drag's fraction of the screen width is multiplied
    /// by 20, so a drag of 1/20 of the width goes from center to full lock. For example, on a
    /// 1000-pixel-wide screen a 25-pixel drag adds 0.5. pData must be a PointerEventData, or the
    /// cast throws.
    /// </summary>
    public void steerDragged(UnityEngine.EventSystems.BaseEventData pData) {
        steeringAngle = Mathf.Clamp(steeringAngle + (((UnityEngine.EventSystems.PointerEventData)pData).delta.x / Screen.width) * 20f, -1f, 1f);
    }
    /// <summary>
    /// Static events raised by the button handlers below; each raise checks for null first, so
    /// having no subscriber is fine.
    /// </summary>
    public delegate void nitroPressedHandler();
    public static event nitroPressedHandler nitroPressed;
    public delegate void nitroReleasedHandler();
    public static event nitroReleasedHandler nitroReleased;

    public delegate void pausePressedHandler();
    public static event pausePressedHandler pausePressed;
    public delegate void resumePressedHandler();
    public static event resumePressedHandler resumePressed;
    public delegate void settingsPressedHandler();
    public static event settingsPressedHandler settingsPressed;
    public delegate void restartPressedHandler();
    public static event restartPressedHandler restartPressed;
    public delegate void homePressedHandler();
    public static event homePressedHandler homePressed;
    public delegate void highScoresPressedHandler();
    public static event highScoresPressedHandler highScoresPressed;


    /// <summary>
    /// While the screen timer runs, the nitro gauge and its click area are hidden, and in single
    /// player so is the pause button; screenTimerEnded shows them again.
    /// </summary>
    void screenTimerBegan() {
        // hide pause button if in single player mode
        if (ApplicationController.gameType != GameType.MULTIPLAYER) {
            pauseButtonGO.SetActive(false);
        }

        currentMapping.nitroBGGO.SetActive(false);
        currentMapping.nitroFGGO.SetActive(false);
        currentMapping.nitroClickArea.SetActive(false);
    }
    void screenTimerEnded() {
        // show pause button if in single player mode
        if (ApplicationController.gameType != GameType.MULTIPLAYER) {
            pauseButtonGO.SetActive(true);
        }
        currentMapping.nitroBGGO.SetActive(true);
        currentMapping.nitroFGGO.SetActive(true);
        currentMapping.nitroClickArea.SetActive(true);
    }

    /// <summary>
    /// Hides the multiplayer exit confirmation three seconds after it is shown.
    /// </summary>
    System.Collections.IEnumerator disableexitButtonConfirmationGO() {
        yield return new WaitForSeconds(3f);
        exitButtonConfirmationGO.SetActive(false);
    }
    /// <summary>
    /// In multiplayer, the first click shows a confirmation and a second click while it is still
    /// visible goes home. In single player the click is ignored when the pause button is already
    /// hidden or the car has crashed; otherwise it hides the button and raises pausePressed.
    /// </summary>
    public void pauseClicked() {

        // exit the game in multiplayer
        if (ApplicationController.gameType == GameType.MULTIPLAYER) {
            if (exitButtonConfirmationGO.activeInHierarchy) {
                homeClicked();
            } else {
                exitButtonConfirmationGO.SetActive(true);
                StartCoroutine(disableexitButtonConfirmationGO());
            }
        }
        else {
            if (!pauseButtonGO.activeSelf) {
                return;
            }

            // game is over, so not exiting anymore
            if (GameController.carController.carStatus == CarStatus.CRASHED) {
                return;
            }

            MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
            pauseButtonGO.SetActive(false);
            
            if (pausePressed != null) {
                pausePressed();
            }
        }
    }
    /// <summary>
    /// Plays the click sound and then raises homePressed; the resume, settings, high-score and
    /// restart handlers below follow the same pattern.
    /// </summary>
    public void homeClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        if (homePressed != null) {
            homePressed();
        }
    }
    public void resumeClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        if (resumePressed != null) {
            resumePressed();
        }
    }
    public void settingsClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        if (settingsPressed != null) {
            settingsPressed();
        }
    }
    public void highScoresClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        if (highScoresPressed != null) {
            highScoresPressed();
        }
    }
    public void restartClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        if (restartPressed != null) {
            restartPressed();
        }
    }
    /// <summary>
    /// The nitro press and release handlers raise their events without any click sound.
    /// </summary>
    public void nitroPointerDown() {
        if (nitroPressed != null) {
            nitroPressed();
        }
    }
    public void nitroPointerUp() {
        if (nitroReleased != null) {
            nitroReleased();
        }
    }

    /// <summary>
    /// Only the CONTROLS step shows the pause button; SLOWMOTION and every other step hide it.
    /// </summary>
    void tutorialVisibilityChanged(TutorialStep step) {
        if (step == TutorialStep.CONTROLS) {
            pauseButtonGO.SetActive(true);
        }
        else if (step == TutorialStep.SLOWMOTION) {
            // hide pause button
            pauseButtonGO.SetActive(false);
        }
        else {
            // hide pause button
            pauseButtonGO.SetActive(false);
        }
    }
    /// <summary>
    /// Escape handles whichever screen is open, in this order: it closes the tutorial, goes home
    /// from the game-over screen, or resumes from the pause screen; with none of these open it acts
    /// as the pause button.
    /// </summary>
    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (TutorialController.isOpen) {
                TutorialController.closeActiveTutorial();
            }
            else if (GameOverController.isOpen) {
                homeClicked();
            }
            else if (PauseController.isOpen) {
                resumeClicked();
            }
            else {
                pauseClicked();
            }
        }

        switch (controlMode) {
            // Axis input: steering eases toward the Horizontal axis with a factor of 2 ×
            // sensitivity × deltaTime. Gas is on in AUTO mode or when Vertical is positive, and
            // brake is on when Vertical is negative, so in AUTO both can be true at once.
            case ControlMode.JOYSTICK:
                // respond to key events
                steeringAngle = Mathf.Lerp(steeringAngle, Input.GetAxis("Horizontal"), 2 * sensitivity * Time.deltaTime);

                // for debugging car
                if ((accelerationMode == AccelerationMode.AUTO) || (Input.GetAxis("Vertical") > 0.0f)) {
                    isGasPressed = true;
                }   
                else {
                    isGasPressed = false;
                }

                if (Input.GetAxis("Vertical") < 0.0f) {
                    isBrakePressed = true;
                }
                else {
                    isBrakePressed = false;
                }
                break;

            case ControlMode.GYRO:

                // Tilt: x acceleration is scaled by half the sensitivity and clamped. For example,
                // at sensitivity 0.5 a reading of 0.8 gives 0.2, which the angle then approaches
                // with a factor of 1.5 × deltaTime. Gas is only ever set here in AUTO mode and
                // never cleared, so in manual mode it comes from the gas button.
                float localSteeringAngle = Mathf.Clamp(Input.acceleration.x * sensitivity * 0.5f, -1, 1);
                steeringAngle = Mathf.Lerp(steeringAngle, localSteeringAngle, sensitivity * Time.deltaTime * 3f);
                if (accelerationMode == AccelerationMode.AUTO) {
                    isGasPressed = true;
                }

                break;

            case ControlMode.BUTTONS:
                // A held button moves the target toward full lock at sensitivity units per second,
                // and letting go returns it to center five times faster; at sensitivity 0.5,
                // reaching full lock takes 2 s and re-centering takes 0.4 s. Left wins if both are
                // held.
                if (isSteerLeftPressed) {
                    steeringTemp = Mathf.MoveTowards(steeringTemp, -1, sensitivity * Time.deltaTime);
                }
                else if (isSteerRightPressed) {
                    steeringTemp = Mathf.MoveTowards(steeringTemp, 1, sensitivity * Time.deltaTime);
                }
                else {
                    steeringTemp = Mathf.MoveTowards(steeringTemp, 0, 5f * sensitivity * Time.deltaTime);
                }
                steeringAngle = Mathf.Lerp(steeringAngle, steeringTemp, sensitivity * Time.deltaTime);
                
                if (accelerationMode == AccelerationMode.AUTO) {
                    isGasPressed = true;
                }
                break;

            case ControlMode.STEERING_WHEEL:
                // A released wheel returns to center at 5 units per second; while it is held, only
                // steerDragged changes steeringAngle.
                if (!isSteerPressed) {
                    steeringAngle = Mathf.MoveTowards(steeringAngle, 0, 5f * Time.deltaTime);
                }
                // Full lock of ±1 rotates the wheel graphic 60 degrees about z, with the sign
                // opposite to steeringAngle.
                steeringWheelTransform.localEulerAngles = new Vector3(0, 0, -60f * steeringAngle);
                if (accelerationMode == AccelerationMode.AUTO) {
                    isGasPressed = true;
                }
                break;
        }

        // nitro
        currentMapping.nitroFGImage.fillAmount = (0.778f) * GameController.nitroTimeLeft / 8f;
        // The gauge counts 8 seconds of nitro as full and never fills more than 0.778 of the
        // image. Color blends from empty to half over the lower half of that range and from half
        // to full over the upper half; for example, 6 s left gives a ratio of 0.75, so the second
        // branch lerps with t = 12/8 − 1 = 0.5.
        if (GameController.nitroTimeLeft / 8f < 0.5f) {
            currentMapping.nitroFGImage.color = Color.Lerp(slowMotionEmptyColor, slowMotionHalfColor,(GameController.nitroTimeLeft / 8f) * 2);
        }
        else {
            currentMapping.nitroFGImage.color = Color.Lerp(slowMotionHalfColor, slowMotionFullColor, ((GameController.nitroTimeLeft * 2) / 8f) - 1);
        }
    }
}

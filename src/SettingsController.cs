/*
 * Runs the settings panel. Awake builds pairs of lookup tables between the option strings shown in
 * the SelectBoxes and the stored values (enums, quality indices, language names), then loads the
 * widgets from DataController. Each change handler maps the chosen string back and writes it into
 * DataController, and for quality and language also applies it at once. display reloads the
 * widgets one frame later, and updateButtons decides which account buttons appear on Start, on
 * every profileChanged event and on each display.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using GarnodorTools;

public class SettingsController : MonoBehaviour {
    public GameObject container;
    public GameObject resetButton;
    public GameObject signOutButton;

    public Checkbox sfxToggle;
    public Checkbox musicToggle;

    public SelectBox controlList;
    public SelectBox cameraList;
    public SelectBox accelerationList;
    public SelectBox qualityList;
    public SelectBox languageList;
    public Slider sensitivitySlider;

    private static SettingsController _instance;

    /// <summary>
    /// Each forward table has a reverse table filled from it in Awake; forward values must be
    /// unique or the reverse Add throws.
    /// </summary>
    public Dictionary<string, string> stringToLanguageCodes = new Dictionary<string, string>();
    public Dictionary<string, int> stringToQuality = new Dictionary<string, int>();
    public Dictionary<string, ControlMode> stringToControlModes = new Dictionary<string, ControlMode>();
    public Dictionary<ControlMode, string> controlModesToString = new Dictionary<ControlMode, string>();
    public Dictionary<string, AccelerationMode> stringToAccelerationModes = new Dictionary<string, AccelerationMode>();
    public Dictionary<AccelerationMode, string> accelerationModesToString = new Dictionary<AccelerationMode, string>();
    public Dictionary<string, CameraMode> stringToCameraModes = new Dictionary<string, CameraMode>();
    public Dictionary<CameraMode, string> cameraModesToString = new Dictionary<CameraMode, string>();
    public Dictionary<string, string> languageCodesToString = new Dictionary<string, string>();
    public Dictionary<int, string> qualityToString = new Dictionary<int, string>();

    public static SettingsController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<SettingsController>();
            }
            return _instance;
        }
    }

    public static bool isOpen {
        get { return instance.container.activeSelf; }
    }

    void Start() {
        updateButtons();
    }

    void OnEnable() {
        // Subscribed only while enabled, so the buttons follow login changes only while the panel
        // object is active.
        ApplicationController.profileChanged += updateButtons;
    }

    void OnDisable() {
        ApplicationController.profileChanged -= updateButtons;
    }

    private void updateButtons() {
        // In game, both reset and sign out are hidden; elsewhere reset is always shown and sign
        // out only when logged in.
        if (MenuController.menuState == MenuState.INGAME) {
            resetButton.SetActive(false);
            signOutButton.SetActive(false);
        }
        else {
            if (ApplicationController.isLoggedIn) {
                resetButton.SetActive(true);
                signOutButton.SetActive(true);
            } else {
                resetButton.SetActive(true);
                signOutButton.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Repeats Awake's widget loading so values changed since then are shown. A stored value
    /// missing from the tables, such as a quality level of 3, makes the indexer throw.
    /// </summary>
    public System.Collections.IEnumerator displayDelayed() {
        yield return new WaitForEndOfFrame();

        updateButtons();

        container.SetActive(true);
        sfxToggle.isChecked = DataController.instance.sfxVolume > 0;
        musicToggle.isChecked = DataController.instance.musicVolume > 0;
        sensitivitySlider.value = DataController.instance.sensitivity;

        controlList.setValue(controlModesToString[DataController.instance.controlMode]);
        cameraList.setValue(cameraModesToString[DataController.instance.cameraMode]);
        accelerationList.setValue(accelerationModesToString[DataController.instance.accelerationMode]);
        languageList.setValue(languageCodesToString[I2.Loc.LocalizationManager.CurrentLanguage]);
        qualityList.setValue(qualityToString[DataController.instance.qualityLevel]);
    }

    public static void display() {
        instance.StartCoroutine(instance.displayDelayed());
    }

    public void buttonCloseClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();
    }

    public void hide() {
        container.SetActive(false);
    }

    public void sfxChanged(bool isChecked) {
        // Volume is kept as on or off: checked stores 1 and unchecked stores 0.
        DataController.instance.sfxVolume = isChecked ? 1 : 0;
    }

    public void musicChanged(bool isChecked) {
        DataController.instance.musicVolume = isChecked ? 1 : 0;
    }

    public void sensitivityChanged(float newSensitivity) {
        DataController.instance.sensitivity = newSensitivity;
    }

    public void languageChanged(string newLanguage) {
        // Language names map to themselves, so the selected name is passed straight to the
        // localization manager.
        I2.Loc.LocalizationManager.CurrentLanguage = stringToLanguageCodes[newLanguage];
    }

    public void qualityChanged(string newQuality) {
        // Stored and applied together, for example "medium" sets level 1.
        DataController.instance.qualityLevel = stringToQuality[newQuality];
        QualitySettings.SetQualityLevel(stringToQuality[newQuality]);
    }

    public void controlChanged(string newControl) {
        DataController.instance.controlMode = stringToControlModes[newControl];
    }

    public void cameraChanged(string newCamera) {
        DataController.instance.cameraMode = stringToCameraModes[newCamera];
    }

    public void accelerationChanged(string newAcceleration) {
        DataController.instance.accelerationMode = stringToAccelerationModes[newAcceleration];
    }

    public void buttonSignoutClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

        ApplicationController.instance.userSignedOut();
        // Signs out of the application first and then out of PGS.
        PGS.SignOut();

        hide();
    }

    public void buttonResetGameClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

        PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.everythingwillbedeleted);
        PopupController.addButton(I2.Loc.ScriptLocalization.cancel, null, PopupButtonColor.GRAY);
        // Cancel has no action; reset wipes all saved data and reloads the current scene so every
        // controller starts again from defaults.
        PopupController.addButton(I2.Loc.ScriptLocalization.reset, () => {
            DataController.instance.clearAll();
            Application.LoadLevel(Application.loadedLevel);
        }, PopupButtonColor.YELLOW);
    }

    /// <summary>
    /// Awake runs before Start and before any display, so the tables exist before the first lookup.
    /// </summary>
    void Awake() {
        stringToControlModes.Add("gyro", ControlMode.GYRO);
        stringToControlModes.Add("buttons", ControlMode.BUTTONS);
        stringToControlModes.Add("wheel", ControlMode.STEERING_WHEEL);
        stringToControlModes.Add("joystick", ControlMode.JOYSTICK);

        stringToAccelerationModes.Add("manuel", AccelerationMode.MANUEL);
        stringToAccelerationModes.Add("auto", AccelerationMode.AUTO);

        stringToCameraModes.Add("top", CameraMode.TOP);
        stringToCameraModes.Add("hood", CameraMode.HOOD);
        stringToCameraModes.Add("back", CameraMode.BACK);

        var languages = I2.Loc.LocalizationManager.GetAllLanguages();

        foreach (var language in languages) {
            stringToLanguageCodes.Add(language, language);
        }

        // Sorting only changes the order of the options; the table above was filled before it,
        // with the same names.
        languages.Sort();

        languageList.options = languages;

        stringToQuality.Add("low", 0);
        stringToQuality.Add("medium", 1);
        stringToQuality.Add("high", 2);

        // Builds the reverse tables used to turn a stored value back into the option string to
        // select.
        foreach (var controlMode in stringToControlModes) {
            controlModesToString.Add(controlMode.Value, controlMode.Key);
        }

        foreach (var accelaration in stringToAccelerationModes) {
            accelerationModesToString.Add(accelaration.Value, accelaration.Key);
        }

        foreach (var camera in stringToCameraModes) {
            cameraModesToString.Add(camera.Value, camera.Key);
        }

        foreach (var language in stringToLanguageCodes) {
            languageCodesToString.Add(language.Value, language.Key);
        }

        foreach (var quality in stringToQuality) {
            qualityToString.Add(quality.Value, quality.Key);
        }

        // Same widget loading as displayDelayed, done once at startup.
        sfxToggle.isChecked = DataController.instance.sfxVolume > 0;
        musicToggle.isChecked = DataController.instance.musicVolume > 0;
        sensitivitySlider.value = DataController.instance.sensitivity;

        controlList.setValue(controlModesToString[DataController.instance.controlMode]);
        cameraList.setValue(cameraModesToString[DataController.instance.cameraMode]);
        accelerationList.setValue(accelerationModesToString[DataController.instance.accelerationMode]);
        languageList.setValue(languageCodesToString[I2.Loc.LocalizationManager.CurrentLanguage]);
        qualityList.setValue(qualityToString[DataController.instance.qualityLevel]);
    }

}

/*
 * Drives a follow camera that rides as a child of the car's camPivot transform, reparenting,
 * easing and shaking it in LateUpdate. Static events from other controllers start the intro Z
 * animation, stop it on restart, or pick new CameraSettings through changeCamera. changeCamera
 * must run after Start has cached containerTransform and carController, because it reparents the
 * container under the pivot. The intro offset, the shake offset and the blend window
 * (animationStart/animationEnd) are shared fields written by coroutines or changeCamera and read
 * by LateUpdate. When the car crashes, the container is detached and coasts forward on its last
 * measured speed until it stops.
 */
using System.Collections;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Length in seconds of the blend window that changeCamera opens; LateUpdate divides elapsed
    /// time by it to get its lerp factor.
    /// </summary>
    private const float animationDuration = 0.5f;
    public AnimationCurve starterAnimationCurve;

    public Camera cam;
    [System.NonSerialized]
    public CameraSettings currentCameraSettings;
    /// <summary>
    /// changeCamera scans these by mode. If several entries share a mode the last one wins, and if
    /// none matches, currentCameraSettings keeps its previous value.
    /// </summary>
    public CameraSettings[] cameraSettings;
    private Transform containerTransform;

    public GameObject skyboxGO;
    /// <summary>
    /// Local offset added to the container position outside blend windows; both LateUpdate's jitter
    /// and shakeCameraAnim write it.
    /// </summary>
    private Vector3 shakePosition = Vector3.zero;
    /// <summary>
    /// Extra Z distance added to the crashed-camera target; animateCarZ eases it from 10 to 0, and
    /// resetCamera sets it to -5.
    /// </summary>
    private float animationZOffset;
    private bool wasSlowMotion;

    /// <summary>
    /// Zero means no blend is in progress, and LateUpdate tests this exact value to choose between
    /// blending and snapping.
    /// </summary>
    private float animationStart;
    private float animationEnd;

    /// <summary>
    /// Forward speed in units per second, taken from the frame-to-frame change in Z and reused to
    /// coast the camera after a crash.
    /// </summary>
    private float cameraSpeed;
    private CarController carController;
    private Vector3 oldCarPosition;
    private Vector3 carPosition;
    private Vector3 startingPosition;

    private Vector3 targetPosition;
    private Vector3 targetRotation;
    public float cameraFarLimit;
    public float cameraNearLimit;

    public float slowMotionzOffset = -16.2f;
    public float cameraHeight = 9.6f;
    public float slowMotionCameraHeight = 180f;
    public float cameraAngle = 28f;
    public float slowMotionCameraAngle = 72f;

    private bool cameraAnimated = false;

    public Animator flagAnimator;

    public GameObject snowPrefab;

    IEnumerator cameraEnumerator;

    private static CameraController _instance;
    /// <summary>
    /// Found on first access and then cached; it stays null if the scene has no CameraController.
    /// </summary>
    public static CameraController instance
    {
        get
        {
            if (CameraController._instance == null)
                CameraController._instance = GameObject.FindObjectOfType<CameraController>();
            return _instance;
        }
    }

    private void OnEnable()
    {
        // Paired with the removals in OnDisable, so a disabled camera receives no static events.
        InGameController.screenTimerBegan += screenTimerBegan;
        GameController.gameRestarted += this.gameRestarted;
        DataController.cameraChanged += this.cameraSettingsChanged;
    }

    private void OnDisable()
    {
        InGameController.screenTimerBegan -= screenTimerBegan;
        GameController.gameRestarted -= this.gameRestarted;
        DataController.cameraChanged -= this.cameraSettingsChanged;
    }

    public void displayFlagAnimation()
    {
        flagAnimator.Play("flagAnimation");
    }

    /// <summary>
    /// Lets the intro animation run again on the next screen timer and stops one in progress;
    /// animationZOffset keeps whatever value it had reached.
    /// </summary>
    private void gameRestarted()
    {
        cameraAnimated = false;
        if(cameraEnumerator != null)
        {
            StopCoroutine(cameraEnumerator);
            cameraEnumerator = null;
        }
    }

    private void cameraSettingsChanged()
    {
        changeCamera(true);
    }

    /// <summary>
    /// Slow motion overrides the user's chosen mode. With animate set, the field of view is left
    /// for LateUpdate to blend; otherwise it is applied at once.
    /// </summary>
    private void changeCamera(bool animate)
    {
        containerTransform.parent = carController.camPivot;
        containerTransform.localPosition = Vector3.zero;
        containerTransform.localRotation = Quaternion.identity;

        CameraMode mode = GameController.isSlowMotionActive ? CameraMode.SLOWMOTION : DataController.instance.cameraMode;
        foreach (CameraSettings setting in cameraSettings)
        {
            if (setting.mode == mode)
                currentCameraSettings = setting;
        }

        // Fog needs both the setting and a quality level above zero, but the skybox is enabled
        // whenever the setting asks for fog, whatever the quality.
        RenderSettings.fog = currentCameraSettings.fog && DataController.instance.qualityLevel > 0;
        if (currentCameraSettings.fog)
        {
            skyboxGO.SetActive(true);
            skyboxGO.GetComponent<MeshRenderer>().material.mainTexture = LevelController.instance.skyboxTexture;
        }

        if (animate)
        {
            // LateUpdate blends toward the new settings until animationEnd passes, then clears
            // both fields.
            animationStart = Time.time;
            animationEnd = animationStart + animationDuration;
        }
        else
        {
            cam.fieldOfView = currentCameraSettings.fov;
        }

        carController.zRotationCameraMultiplier = currentCameraSettings.carRotationMultiplier;
    }

    private void screenTimerBegan()
    {
        // Runs once per game until gameRestarted clears cameraAnimated; multiplayer games skip it.
        if (!cameraAnimated && ApplicationController.gameType != GameType.MULTIPLAYER)
        {
            cameraEnumerator = animateCarZ();
            StartCoroutine(cameraEnumerator);
            cameraAnimated = true;
        }
    }

    /// <summary>
    /// Over 3 seconds the elapsed fraction goes through the curve and lerps the offset from 10 to
    /// 0. With a linear curve, 1.5 s in gives 5. Clearing the enumerator at the end stops
    /// gameRestarted from stopping a finished routine.
    /// </summary>
    IEnumerator animateCarZ()
    {
        float begin = Time.time;
        while (Time.time < begin + 3.0f)
        {
            float zOffsetEaser = starterAnimationCurve.Evaluate((Time.time - begin) / 3.0f);
            animationZOffset = Mathf.Lerp(10f, 0, zOffsetEaser);
            yield return null;
        }
        animationZOffset = 0;
        cameraEnumerator = null;
    }

    /// <summary>
    /// Both values scale with speed over 160. At speed 80, intensity is 0.5 and duration clamps to
    /// 0.4; at speed 16, both drop to their floors of 0.1 and 0.2.
    /// </summary>
    public void shakeCamera(float carSpeed)
    {
        float intensity = Mathf.Clamp(carSpeed / 160, 0.1f, 1);
        float duration = Mathf.Clamp(carSpeed / 160, 0.2f, 0.4f);

        StartCoroutine(shakeCameraAnim(intensity, duration));
    }

    /// <summary>
    /// Every 0.04 s this picks a random XY target within ±0.1 times intensity and moves
    /// shakePosition between the previous position and that target. It zeroes the offset when the
    /// duration ends.
    /// </summary>
    public IEnumerator shakeCameraAnim(float intensity, float duration)
    {
        float endTime = Time.time + duration;
        while (Time.time < endTime)
        {
            Vector3 startPos = shakePosition;
            Vector3 endPos = new Vector3(Random.Range(-0.1f, 0.1f) * intensity, Random.Range(-0.1f, 0.1f) * intensity, 0.0f);
            float innerEndTime = Time.time + 0.04f;
            while (Time.time < innerEndTime)
            {
                shakePosition = Vector3.Lerp(startPos, endPos, (innerEndTime - Time.time) / 0.04f);
                yield return new WaitForEndOfFrame();
            }
        }
        shakePosition = Vector3.zero;
    }

    // Use this for initialization
    void Start()
    {
        carController = GameController.carController;
        // Detached so LateUpdate can place it in world space each frame, apart from the camera
        // rig.
        skyboxGO.transform.parent = null;
        skyboxGO.transform.localEulerAngles = new Vector3(0, 180, 0);
        cam.eventMask = 0;

        // Captured before changeCamera reparents the container, so resetCamera can restore this
        // world position.
        containerTransform = transform;
		startingPosition = containerTransform.position;

        changeCamera(false);

        // Snow is parented to the camera so it follows the rig; it is skipped at the lowest
        // quality level.
        if (ApplicationController.selectedLevel == "winter" && QualitySettings.currentLevel > QualityLevel.Fastest)
        {
            GameObject snow = Object.Instantiate(snowPrefab);
            snow.transform.parent = transform;
            snow.transform.localPosition = Vector3.zero;
        }
    }

    public void resetCamera()
    {
        containerTransform.position = startingPosition;
        animationZOffset = -5;
    }

    void LateUpdate()
    {
        // Updated before the status check, so these stay current even when the rig is not moved.
        cameraFarLimit = containerTransform.position.z + 100;
        cameraNearLimit = containerTransform.position.z - 7;

        // Outside gameplay, or once this player has finished a multiplayer race, the rig stays
        // where it is.
        if ((GameController.gameStatus != GameStatus.INGAME && GameController.gameStatus != GameStatus.STARTING) || (ApplicationController.gameType == GameType.MULTIPLAYER && MultiplayerConnection.GameData.SelfFinished))
            return;
        if (carController.carStatus != CarStatus.CRASHED)
        {
            // A crash detaches the container, and this reattaches it once the car is no longer
            // crashed.
            if (containerTransform.parent == null)
            {
                containerTransform.parent = carController.camPivot;
                containerTransform.localPosition = Vector3.zero;
                containerTransform.localRotation = Quaternion.identity;
                targetPosition = Vector3.zero;
            }

            carPosition = carController.getPosition();
            // For example, a Z change of 0.5 over a deltaTime of 0.02 gives a cameraSpeed of 25.
            cameraSpeed = (carPosition.z - oldCarPosition.z) / Time.deltaTime;
            oldCarPosition = carController.getPosition();
        }
        else
        {
            if (containerTransform.parent != null)
                containerTransform.parent = null;

            // Coasts at the last speed and sheds 50 units per second each second, so from 25 it
            // stops after 0.5 s.
            carPosition += cameraSpeed * Time.deltaTime * Vector3.forward;
            cameraSpeed = Mathf.Max(cameraSpeed - Time.deltaTime * 50.0f, 0);
            targetPosition.y = carController.camPivot.position.y;
            targetPosition.x = carPosition.x;
            targetPosition.z = carPosition.z + currentCameraSettings.offsetZ + animationZOffset;
        }

        float steeringAngle = Mathf.Lerp(targetRotation.z, GameController.carController.steeringAngle * 6f, Time.deltaTime * 5);
        targetRotation = new Vector3(0, 0, GameController.carController.steeringAngle * 10);

        // The jitter range grows with speed. At speed 100 the multiplier is 0.025, so each axis
        // draws within ±0.025.
        float shakeMul = GameController.carController.currentSpeed * 0.00015f + 0.01f;
        shakePosition = Vector3.Lerp(shakePosition, new Vector3(Random.Range(-shakeMul, shakeMul), Random.Range(-shakeMul, shakeMul), Random.Range(-shakeMul, shakeMul)), Time.deltaTime * 3.0f);

        // During a blend the factor rises from 0 to 1 over animationDuration and is applied to the
        // current values each frame, with no shake added.
        if (animationStart != 0.0f)
        {
            containerTransform.localPosition = Vector3.Lerp(containerTransform.localPosition, this.targetPosition, (Time.time - animationStart) / animationDuration);
            containerTransform.localEulerAngles = Vector3.Lerp(containerTransform.localEulerAngles, targetRotation, (Time.time - animationStart) / animationDuration);
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, currentCameraSettings.fov, (Time.time - animationStart) / animationDuration);
        }
        else
        {
            containerTransform.localPosition = targetPosition + shakePosition;
            containerTransform.localEulerAngles = targetRotation;
        }

        skyboxGO.transform.position = new Vector3(0, -30, containerTransform.position.z + 260);

        // This is also true when no blend ever started, so it hides a fogless skybox on every such
        // frame.
        if (animationEnd < Time.time)
        {
            animationStart = 0;
            animationEnd = 0;
            if (!currentCameraSettings.fog)
                skyboxGO.SetActive(false);
        }
    }
}

/// <summary>
/// Per-mode tuning set in the Inspector. changeCamera reads mode, fog, fov and
/// carRotationMultiplier, and offsetZ feeds the crashed-camera target.
/// </summary>
[System.Serializable]
public class CameraSettings
{
    public string name;
    public CameraMode mode;
    public float height;
    public float offsetZ;
    public float angle;
    public bool fixedX;
    public bool carDependentPosition;
    public bool fixedAngle;
    public float fov;
    public bool fog;
    public float carRotationMultiplier = 1;
}

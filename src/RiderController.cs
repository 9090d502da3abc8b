/*
 * Seats a rider model on a car and leans its spine each frame from the car's speed and steering.
 * Start places the rider pelvis on the car's pelvis pivot. In edit mode the steering comes from
 * the car body's tilt, the speed is fixed and the pelvis is placed again every frame.
 */
using UnityEngine;

public class RiderController : MonoBehaviour {
    public bool editMode = false;

    [Header("From Rider")]
    public Transform riderPelvis;
    public GameObject riderObj;
    public GameObject[] renderers;

    [Header("From Car Prefab")]
    public CarController carController;
    public Transform pelvisPivot;
    public Transform spinePivot;
    public Transform lookatPivot;

    private Vector3 spinePos;

    private float dirFactor = 0.0f;

    private Vector3 spineBasePos;

    private Animator animator;

    void Start() {
        spinePos = spinePivot.localPosition;
        // The rest position that every frame's spine offset is computed from.
        spineBasePos = spinePos;

        riderPelvis.position = pelvisPivot.position;
        riderPelvis.rotation = pelvisPivot.rotation;
    }

    void Update() {

        float speedFactor = 1;

        float foldFactor = carController.carData.riderFoldFactor;

        // Speed is scaled against 150 and clamped, so 75 gives 0.5 and 300 gives 1.
        float speedRatio = Mathf.Clamp(carController.currentSpeed / 150, 0, 1);

        if (editMode) {
            float steeringAngle = carController.bodyTransform.localEulerAngles.z;

            // Maps the 0 to 360 euler range so that a tilt of 10 degrees either way gives 10, for
            // example 350 becomes 10.
            if (steeringAngle > 90)
                steeringAngle = 360 - steeringAngle;

            speedRatio = Mathf.Clamp(100f / 150, 0, 1);

            dirFactor = Mathf.Lerp(dirFactor, steeringAngle / 10, Time.deltaTime * 5);
        }
        else {
            dirFactor = Mathf.Lerp(dirFactor, carController.steeringAngle, Time.deltaTime * 10);
        }

        if (!editMode) {
            // Moves the spine up to one unit along the pivot's forward axis at full speed.
            spinePos = spineBasePos + spinePivot.forward * speedFactor * speedRatio;
            // Replaces x with the sideways lean, for example dirFactor 20 with foldFactor 2 gives
            // -0.4.
            spinePos.x = -dirFactor * foldFactor * 0.01f;
            spinePivot.localPosition = Vector3.Lerp(spinePivot.localPosition, spinePos, Time.deltaTime * 10);
        }

        if (editMode) {
            riderPelvis.position = pelvisPivot.position;
            riderPelvis.rotation = pelvisPivot.rotation;
        }
    }

    public void HideRider(bool hide = true) {
        foreach (GameObject obj in renderers) {
            // Objects whose names contain "Arm" are never toggled.
            if (!obj.name.Contains("Arm"))
                obj.SetActive(!hide);
        }
    }
}

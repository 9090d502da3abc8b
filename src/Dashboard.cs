/*
 * Drives one gauge on a car from its CarController each frame. Start finds the controller by
 * walking up the parents and caches the piece the chosen indicator type needs. Update reads speed,
 * RPM, gear or distance and turns it into a needle rotation, a text value or a bar width, clamping
 * to maxValue for the needle and bar.
 */
using UnityEngine;

public class Dashboard : MonoBehaviour
{
    public DashboardType dashboardType;
    public IndicatorType indicatorType;
    public GameObject indicatorObj;
    /// <summary>
    /// For Bar indicators, minAngle and maxAngle also serve as the x-scale range.
    /// </summary>
    [Header("For Analog Indicator")]
    public float minAngle;
    public float maxAngle = 180f;
    public float maxValue = 100f;
    private Transform analog;
    private TextMesh digital;
    private Transform bar;
    private CarController carController;

    void Start()
    {
        Transform parent = transform;
        // Walks upward from this object, so a CarController must sit on it or on an ancestor.
        while (parent.GetComponent<CarController>() == null)
        {
            parent = parent.parent;
        }
        carController = parent.GetComponent<CarController>();

        // Only the component for the chosen indicator type is cached; the others stay null and are
        // not touched.
        if (indicatorType == IndicatorType.Analog)
        {
            analog = indicatorObj.transform;
        }
        else if (indicatorType == IndicatorType.Digital)
        {
            digital = indicatorObj.GetComponent<TextMesh>();
        }
        else if (indicatorType == IndicatorType.Bar)
        {
            bar = indicatorObj.transform;
        }
    }

    void Update()
    {
        if (indicatorType == IndicatorType.Analog)
        {
            Quaternion desiredRot = Quaternion.identity;
            // Gear and Distance leave this at 0, so an analog needle for them rests at minAngle.
            float desiredAngle = 0f;

            if (dashboardType == DashboardType.Speed)
            {
                desiredAngle = carController.currentSpeed;
            }
            else if (dashboardType == DashboardType.Rpm)
            {
                desiredAngle = carController.currentRPM;
            }

            desiredAngle = Mathf.Clamp(desiredAngle, 0f, maxValue);

            // Maps the value linearly onto z while keeping x and y: minAngle 0, maxAngle 180,
            // maxValue 100 and speed 50 give 90 degrees.
            desiredRot = Quaternion.Euler(analog.localEulerAngles.x,
                                          analog.localEulerAngles.y
                                            , minAngle + (desiredAngle / maxValue) * (maxAngle - minAngle));

            analog.localRotation = desiredRot;
        }
        else if (indicatorType == IndicatorType.Digital)
        {
            if (dashboardType == DashboardType.Speed)
            {
                // Rounds up, so a speed of 0.2 shows 1.
                digital.text = Mathf.Ceil(carController.currentSpeed).ToString();
            }
            else if (dashboardType == DashboardType.Rpm)
            {
                digital.text = Mathf.Ceil(carController.currentRPM).ToString();
            }
            else if (dashboardType == DashboardType.Gear)
            {
                digital.text = carController.currentGear.ToString();
            }
            else if (dashboardType == DashboardType.Distance)
            {
                // Two decimals, so 1.234 shows 1.23.
                digital.text = string.Format("{0:0.00}", carController.getDistance());
            }
        }
        else if (indicatorType == IndicatorType.Bar)
        {
            float val = 0f;

            if (dashboardType == DashboardType.Speed)
            {
                val = carController.currentSpeed;
            }
            else if (dashboardType == DashboardType.Rpm)
            {
                val = carController.currentRPM;
            }
            else if (dashboardType == DashboardType.Gear)
            {
                val = carController.currentGear;
            }
            else if (dashboardType == DashboardType.Distance)
            {
                val = carController.getDistance();
            }

            val = Mathf.Clamp(val, 0f, maxValue);

            // Scales only x: minAngle 0, maxAngle 1, maxValue 100 and a value of 25 give an x
            // scale of 0.25.
            bar.localScale = new Vector3(Mathf.Lerp(minAngle, maxAngle, val / maxValue), bar.localScale.y, bar.localScale.z);
        }
    }
}

/*
 * Fills and shows the pause panel with this run's statistics, and hides it again; display and hide
 * also show and hide the banner ad. The static isOpen flag tracks the panel for other code and is
 * cleared on hide or when this component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseController : MonoBehaviour
{
    public GameObject container;

    public GameObject wrongLaneRowGO;
    // left panel values (this run)
    public Text scorePointsLabel;
    public Text distancePointsLabel;
    public Text nearpassPointsLabel;
    public Text highspeedPointsLabel;
    public Text wronglanePointsLabel;

    private static PauseController _instance;
    public static bool isOpen = false;

    /// <summary>
    /// Falls back to a scene search when Start has not run yet, then keeps the result.
    /// </summary>
    public static PauseController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PauseController>();
            }
            return _instance;
        }
    }

    void Start()
    {
        _instance = this;
    }

    void OnDisable()
    {
        isOpen = false;
    }


    public void display()
    {
        isOpen = true;

        // this run
        if (ApplicationController.laneType == LaneType.FOURLANES)
        {
            wrongLaneRowGO.SetActive(false);
        }
        else
        {
            wrongLaneRowGO.SetActive(true);
        }
        scorePointsLabel.text = GameController.getFinalScore().ToString("N0");
        distancePointsLabel.text = GameController.getFinalDistance().ToString("0.0") + " KM";
        nearpassPointsLabel.text = GameController.getFinalNearPass().ToString("0");
        // High speed and wrong lane are counted in seconds and shown with a localized unit.
        highspeedPointsLabel.text = GameController.getFinalHighSpeed() + " " + I2.Loc.ScriptLocalization.seconds;
        wronglanePointsLabel.text = GameController.getFinalWrongLane() + " " + I2.Loc.ScriptLocalization.seconds;

        container.SetActive(true);
        gameObject.SetActive(true);
        ApplicationController.displayBanner();
    }

    public void hide()
    {
        isOpen = false;
        container.SetActive(false);
        ApplicationController.hideBanner();
    }
}

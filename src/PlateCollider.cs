using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class PlateCollider : MonoBehaviour
{
    private float clickStartedTime;
    public delegate void plateClickedDelegate();

    public static event plateClickedDelegate plateClicked;

    void OnMouseDown()
    {
        // Timing starts only in car selection with a listener, and only there does a release count.
        if (MenuController.menuState == MenuState.CARSELECT && plateClicked != null)
        {
            clickStartedTime = Time.time;
        }
    }


    void OnMouseUp()
    {
        // Only a press released within 0.3 s counts as a click.
        if (MenuController.menuState == MenuState.CARSELECT && plateClicked != null && Time.time - clickStartedTime < 0.3f)
        {
            plateClicked();
        }
    }
}

/*
 * Shows one in-game notification and fades it out. Prepare sets the text and type, shows the
 * widget at full white and sets when the fade starts; Update then fades the widget's alpha over
 * half a second, hands the widget back to InGameController and disables itself until prepared
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationWidget : MonoBehaviour
{
    public NotificationType notificationType;
    public Text notificationLabel;
    public Image notificationBG;
    public Image widget;

    float dissappearTime;
    bool isDissapearing;
    float dissappearDuration = 0.5f;
    float activeDuration = 2f;

    Color transparentColor = new Color(1, 1, 1, 0);


    public void Prepare(NotificationType newType, string text)
    {
        notificationType = newType;
        notificationLabel.text = text;
        notificationLabel.enabled = true;
        notificationBG.enabled = true;
        // Opposite-direction notices start fading at once; others stay two seconds first, e.g.
        // prepared at 10 s they fade from 12 to 12.5 s.
        if (newType == NotificationType.OPPOSITE_DIRECTION)
        {
            dissappearTime = Time.time;
        }
        else
        {
            dissappearTime = Time.time + activeDuration;
        }
        isDissapearing = false;

        enabled = true;

        widget.color = Color.white;
    }

    void Start()
    {

    }

    void Update()
    {
        if (dissappearTime < Time.time)
        {
            isDissapearing = true;
            widget.color = Color.Lerp(Color.white, transparentColor, (Time.time - dissappearTime) / dissappearDuration);
        }
        // Once fully faded, the widget is returned and stops updating.
        if (isDissapearing && Time.time > dissappearTime + dissappearDuration)
        {
            InGameController.instance.disableNotification(this);
            isDissapearing = false;
            this.enabled = false;

        }
    }
}

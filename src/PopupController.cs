/*
 * Shows one modal popup at a time, with a title, a message and buttons drawn from a fixed pool.
 * Buttons move from usableButtons to activeButtons when added and back when the popup hides,
 * losing their click listeners. display hides any open popup first, which returns all buttons, so
 * buttons must be added after calling display; the panel itself appears at the end of that frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using I2.Loc;
using UnityEngine.Events;

public class PopupController : MonoBehaviour
{
    public Text titleLabel;
    public Sprite yellowSprite;
    public Sprite graySprite;
    public Text messageLabel;
    public List<PopupButton> usableButtons;
    public List<PopupButton> activeButtons;
    public Transform container;




    private static PopupController _instance;
    public static PopupController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PopupController>();
            }
            return _instance;
        }
    }

    public static bool isOpen
    {
        get
        {
            // False during the one-frame delay after display.
            return instance.container.gameObject.activeSelf;
        }
    }

    public static void hide()
    {
        instance.container.gameObject.SetActive(false);
        foreach (PopupButton b in instance.activeButtons)
        {
            b.buttonSprite.GetComponent<Button>().onClick.RemoveAllListeners();
            b.gameObject.SetActive(false);
            instance.usableButtons.Add(b);
        }
        instance.activeButtons.Clear();
    }

    public void buttonCloseClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();
    }






    public static void addButton(string text, UnityAction buttonDelegate = null, PopupButtonColor color = PopupButtonColor.YELLOW)
    {
        // Takes the first pooled button; the pool must not be empty, or the index throws.
        PopupButton button = instance.usableButtons[0];
        instance.usableButtons.Remove(button);
        instance.activeButtons.Add(button);

        button.buttonLabel.text = text;
        button.gameObject.SetActive(true);

        // Later buttons appear after earlier ones.
        button.gameObject.transform.SetAsLastSibling();

        button.buttonSprite.GetComponent<Button>().onClick.AddListener(() =>
        {
            MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
            // The popup hides before the delegate runs, so a delegate may open another popup.
            hide();
            if (buttonDelegate != null)
            {
                buttonDelegate();
            }
        });
        button.buttonSprite.sprite = color == PopupButtonColor.YELLOW ? instance.yellowSprite : instance.graySprite;
    }

    public IEnumerator displayDelayed(string title, string message)
    {
        yield return new WaitForEndOfFrame();

        instance.container.gameObject.SetActive(true);

        instance.titleLabel.text = title;
        instance.messageLabel.text = message;

        MenuSoundController.instance.playFromPool(AudioType.UI_POPUP);
    }

    public static void display(string title, string message)
    {
        hide(); // hide as protection if opened twice

        instance.StartCoroutine(instance.displayDelayed(title, message));
    }
}

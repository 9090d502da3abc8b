using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Points out a feature: a frame over the target image, padded on every side, with a title and a
/// description. The menu queues highlights as start-up actions, so hiding one moves the queue on.
/// </summary>
public class HighlightController : MonoBehaviour {
	public GameObject container;
	public RectTransform frame;
	public Text titleLabel;
	public Text descriptionLabel;

	private static HighlightController _instance;

	public static HighlightController instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<HighlightController>();
			}
			return _instance;
		}
	}

	public static bool isOpen {
		get { return instance.container.activeSelf; }
	}

	public static void show (Image target, float padding, string title, string description) {
		RectTransform targetTransform = target.rectTransform;

		instance.frame.position = targetTransform.position;
		instance.frame.sizeDelta = new Vector2(targetTransform.rect.width + 2f * padding, targetTransform.rect.height + 2f * padding);

		instance.titleLabel.text = title;
		instance.descriptionLabel.text = description;

		instance.container.SetActive(true);
	}

	public void buttonCloseClicked () {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		hide();
	}

	public void hide () {
		container.SetActive(false);
		MenuController.executeNextStartupAction();
	}
}

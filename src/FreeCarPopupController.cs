/*
 * Shows a popup announcing a free car, with the car's rendered image and a localized message that
 * includes the duration. Display waits until the end of the current frame, then shows the
 * container, fills it and plays the popup sound.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FreeCarPopupController : MonoBehaviour {

	public Text messageLabel;
	public RawImage carTexture;
	public GameObject container;

	private static FreeCarPopupController _instance;
	public static FreeCarPopupController instance {
		get{
			if(_instance == null){
				_instance = FindObjectOfType<FreeCarPopupController>();
			}
			return _instance;
		}
	}

	
	public static void hide(){
		instance.container.SetActive(false);
	}
	
	public void buttonCloseClicked(){
		hide();
	}

	public IEnumerator displayDelayed(string carModel, int duration){
		yield return new WaitForEndOfFrame();
		instance.container.SetActive(true);
		// Replaces the "%1" placeholder in the localized text with the duration number.
		instance.messageLabel.text = I2.Loc.ScriptLocalization.freecardescription.Replace("%1", duration.ToString());
		instance.carTexture.texture = MultiPlayerRenderCamera.instance.getCarTexture(carModel);
		MenuSoundController.instance.playFromPool(AudioType.UI_POPUP);
	}

	public static void display(string carModel, int duration){
		instance.StartCoroutine(instance.displayDelayed(carModel, duration));
	}
}

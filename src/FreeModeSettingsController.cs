/*
 * Lets the player set free mode traffic density and speed with two sliders. Slider changes are
 * held only in local fields; closing the dialog saves them to the data controller and passes them
 * to the game controller.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FreeModeSettingsController : MonoBehaviour {

	public GameObject container;
	public Slider densitySlider;
	public Slider speedSlider;

	float speed;
	float density;

	private static FreeModeSettingsController _instance;
	public static FreeModeSettingsController instance {
		get{
			if(_instance == null){
				_instance = FindObjectOfType<FreeModeSettingsController>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Seeds both the fields and the sliders from the saved values, so closing without touching a
	/// slider saves them unchanged.
	/// </summary>
	private void Awake(){
		density = DataController.instance.freeModeDensity;
		speed = DataController.instance.freeModeSpeed;
		densitySlider.normalizedValue = DataController.instance.freeModeDensity;
		speedSlider.normalizedValue = DataController.instance.freeModeSpeed;
	}

	public IEnumerator displayDelayed(){
		yield return new WaitForEndOfFrame();
		instance.container.SetActive(true);
	}

	public static void display(){
		instance.StartCoroutine(instance.displayDelayed());
	}

	public void buttonCloseClicked(){
		hide();
	}

	public void hide(){
		DataController.instance.freeModeSpeed = speed;
		DataController.instance.freeModeDensity = density;
		container.SetActive(false);

		GameController.instance.freeModeSettingsCompleted(speed, density);
	}

	public void densityChanged(float newValue){
		density = newValue;

	}

	public void speedChanged(float newValue){
		speed = newValue;
	}

}

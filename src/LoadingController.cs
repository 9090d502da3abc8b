/*
 * Shows or hides a loading overlay through static calls that reach the scene's instance, found
 * lazily and cached on first use.
 */
using UnityEngine;

public class LoadingController : MonoBehaviour {
	
	public GameObject container;
	
	private static LoadingController _instance;
	public static LoadingController instance { get {if(_instance == null){_instance = FindObjectOfType<LoadingController>();}return _instance;}}
	
	public static void hide () {
		instance.container.SetActive(false);
	}

	public static void display () {
		instance.container.SetActive(true);
	}
}

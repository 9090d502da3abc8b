/*
 * Waits one second after the scene starts, then loads the mainmenu scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoaderController : MonoBehaviour {
	// Use this for initialization
	IEnumerator Start () {
		yield return new WaitForSeconds(1f);
		Application.LoadLevel("mainmenu");
	}
}

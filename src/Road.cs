/*
 * Empty MonoBehaviour: its Start and Update callbacks do nothing.
 */
using UnityEngine;

public class Road : MonoBehaviour {

	void Start () {
		
	}
	
	
	void Update () {
		
	}
}

/*
 * Moves the wheel to 30% across the camera viewport, using its local z as the depth and keeping
 * its world y and z.
 */
using UnityEngine;

public class SteeringWheel : MonoBehaviour {

	public Transform wheelTransform;
	
	void Start () {
		Vector3 wheelPosition = camera.ViewportToWorldPoint (new Vector3 (0.3f, 0, wheelTransform.localPosition.z)); 
		wheelTransform.position = new Vector3 (wheelPosition.x, wheelTransform.position.y, wheelTransform.position.z);			
	}
}

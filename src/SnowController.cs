using UnityEngine;

public class SnowController : MonoBehaviour {
    void Start() {
	
    }
	
    // Update is called once per frame
    void Update() {
        // Each frame this clears the rotation and pins the world height to 0, leaving only x and z
        // to follow the parent.
        transform.eulerAngles = Vector3.zero;

        Vector3 pos = transform.position;

        pos.y = 0;

        transform.position = pos;
    }
}

using UnityEngine;
using System.Collections.Generic;

public class ExtraTimeController : MonoBehaviour {

	float nextExtraTimeStartingZ = 100f;
	
	public List<ExtraTime> extraTimes;

	public float[] lanePositions;
	
	private static ExtraTimeController _instance;
	public static ExtraTimeController instance {
		get{
			if(_instance == null){
				_instance = FindObjectOfType<ExtraTimeController>();
			}
			return _instance;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// Places the next strip once the camera's far limit comes within 10 units of where it
		// should start.
		if(CameraController.instance.cameraFarLimit+ 10f > nextExtraTimeStartingZ){
			float length = Random.Range(5f,100f);		
			putExtraTimeAtZ(nextExtraTimeStartingZ, length);
			// Leaves a random gap of 100 to 500 units after each strip.
			nextExtraTimeStartingZ += length + Random.Range(100f, 500f);
		}	
	}
	
	public void resetExtraTimes(){
		nextExtraTimeStartingZ = 100f;
		foreach (ExtraTime extraTime in extraTimes) {
			// Moves every strip far behind the start so none overlaps the car after a reset; its
			// footprint moves with it.
			extraTime.transform.position = new Vector3(0,0,-2000f);
			extraTime.changeSize(extraTime.length);
		}
	}	
	
	void putExtraTimeAtZ(float startingZ, float length){
		// The list works as a ring: the oldest strip is reused and moved to the back, so the pool
		// size caps how many are on the road at once.
		ExtraTime extraTime = extraTimes[0];
		if(! extraTime.enabled){
			extraTime.enabled = true;
		}
		extraTimes.RemoveAt(0);
		extraTimes.Add(extraTime);
		// Picks one of the first four lane positions; lanePositions needs at least four entries.
		extraTime.transform.position = new Vector3(lanePositions[Random.Range(0, 4)], 0.02f,startingZ);
		extraTime.changeSize(length);
		
	}

}

/*
 * Places one flare per configured stop point and, while switched on, keeps each flare turned
 * toward the main camera. prepare must run before toggle or Update, because it creates each
 * instance and fills the entry's flare and renderer fields, which both later methods read. toggle
 * only touches renderers when the state actually changes.
 */
using UnityEngine;

public class GameFlareController : MonoBehaviour{
	public GameStopFlare[] flares;
	public GameObject flarePrefab;
	
	private bool _isOn = false;

	public void prepare(){
		for(int i = 0; i < flares.Length; i++){
			GameObject flareInstance = Instantiate(flarePrefab);
			flares[i].flare = flareInstance.transform;
			flares[i].renderer = flareInstance.GetComponent<MeshRenderer>();
			
			flareInstance.transform.parent = flares[i].container;
			flares[i].renderer.enabled = false;
		}
	}

	public void toggle(bool isOn){
		if(_isOn != isOn){
			_isOn = isOn;

			foreach(GameStopFlare flare in flares){
				flare.renderer.enabled = isOn;
			}
		}
	}

	private void Update () {
		if(_isOn){
			foreach(GameStopFlare flare in flares){
				// Each flare sits 0.45 units from its container along the line toward the camera
				// and copies the camera's rotation with the z roll negated.
				flare.flare.position = flare.container.position + (Camera.main.transform.position - flare.container.position).normalized * 0.45f; 
				flare.flare.eulerAngles = new Vector3(Camera.main.transform.eulerAngles.x, Camera.main.transform.eulerAngles.y, -Camera.main.transform.eulerAngles.z);          
			}
		}
	}
}

[System.Serializable]
public class GameStopFlare{
	public Transform container;
	public Transform flare;
	public MeshRenderer renderer;
}

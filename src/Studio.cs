/*
 * Capture scene for car images. It shows one car prefab from Resources at the carPos object, gives
 * it its first color, its first tires and decal folder "0", and hides its shadow. The right arrow
 * cycles to the next car. Space renders the main camera at twice screen size into an offscreen
 * texture and writes a PNG named after the car to the working directory.
 */
using UnityEngine;
using System.IO;

public class Studio : MonoBehaviour {
	
	public string[] cars;
	public int current;
	
	GameObject carGO;
	
	bool takeScreen;
	
	// Use this for initialization
	void Start () {
	
		show();
		
	}
	
	void show(){
		
		// Only one car is shown at a time; the previous instance is destroyed before the next
		// loads.
		if(carGO!=null) Destroy(carGO);
		
		carGO = Instantiate(Resources.Load<GameObject>("Cars/"+cars[current]));
		
		CarController controller = carGO.GetComponent<CarController>();
		
		CarDecal decal = new CarDecal();
		
		decal.folder = "0";
		
		
		controller.setColor(controller.carData.availableColors[0]);
		controller.setDecal(decal);
		controller.setTires(controller.carData.availableTires[0]);
		
		controller.shadowGameTransform.gameObject.SetActive(false);
		
		carGO.transform.parent = GameObject.Find("carPos").transform;
		carGO.transform.localPosition = Vector3.zero;
		carGO.transform.localEulerAngles = Vector3.zero;
	}
	
	// Update is called once per frame
	void LateUpdate () { 
		
		if(Input.GetKeyUp(KeyCode.Space)){ 
			takeScreenShot();
		}
		
		if(Input.GetKeyUp(KeyCode.RightArrow)){
			current++;
			// Wraps after the last car, e.g. with 3 cars the index goes 0, 1, 2, 0.
			if(current>=cars.Length) current = 0;
			show();
		}
	}
	
	void takeScreenShot(){
		
		RenderTexture tempRT = new RenderTexture(Screen.width*2, Screen.height*2, 32, RenderTextureFormat.ARGB32);
		tempRT.antiAliasing = 8;
		// Rendering into the temporary texture makes the capture twice the window size; ReadPixels
		// then reads from whichever render texture is active.
		Camera.main.targetTexture = tempRT;
		Camera.main.Render();
		RenderTexture.active = tempRT;
		Texture2D screenShot = new Texture2D(Screen.width*2, Screen.height*2, TextureFormat.ARGB32, false);
		screenShot.ReadPixels(new Rect(0, 0, Screen.width*2, Screen.height*2), 0, 0, false);
		screenShot.Apply();
		RenderTexture.active = null;
		// Restores both so the camera draws to the screen again.
		Camera.main.targetTexture = null;
		Destroy(tempRT);
		byte[] bytes = screenShot.EncodeToPNG();
		Destroy(screenShot);
		File.WriteAllBytes(cars[current]+".png", bytes);
	}
	
	void OnPostRender(){
		if(takeScreen){
			takeScreen = false;
			takeScreenShot();
		}
	}
}

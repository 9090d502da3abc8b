/*
 * Resizes a strip mesh to a given length and keeps a flat rectangle footprint on the x–z plane. It
 * reports to the car controller when the car's rectangle starts or stops overlapping that
 * footprint.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ExtraTime : MonoBehaviour {

	[Range(0, 100)]
	public float length = 10f;

	List<int> nearEndVertices= new List<int>(new int[] {2,3,10,11});
	List<int> farEndVertices = new List<int>(new int[] {6,7});
	List<int> yEndUVS = new List<int>(new int[] {2,3});


	float halfWidth = 1.59f;

	public CarController carController;
	public Rect rect;
	bool wasColliding;

	void Start(){
		carController = GameController.carController;
		gameObject.GetComponent<MeshFilter>().mesh.MarkDynamic();
	}

	public void changeSize(float newLength){
		length = newLength;
		Mesh mesh = gameObject.GetComponent<MeshFilter>().mesh;
		Vector3[] vertices  = mesh.vertices;
		Vector2[] uvs  = mesh.uv;
		for(int i = 0; i < vertices.Length; i++){
			if(nearEndVertices.IndexOf(i)>=0){
				vertices[i].z = length;
			}
			if(farEndVertices.IndexOf(i)>=0){
				vertices[i].z = length + 0.4f;
			}
			if(yEndUVS.IndexOf(i)>=0){
				// The v coordinate grows with length so the texture repeats every 4 units; a
				// length of 10 puts the near vertices at z 10, the far ones at 10.4, and v at 2.5.
				uvs[i].y = 0.25f*length;
			}
		}
		
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.RecalculateBounds();
		
		

		rect = new Rect( transform.position.x - halfWidth, transform.position.z, halfWidth*2f, length);

	}


	// Update is called once per frame
	void Update () {
		if(rect.Overlaps(carController.rect)){
			// Only transitions are reported, so enter and exit each fire once per overlap rather
			// than every frame.
			if(!wasColliding){
				wasColliding = true;
				carController.ExtraTimeColliderEnter();
			}
		}else{
			if(wasColliding){
				wasColliding = false;
				carController.ExtraTimeColliderExit();
			}
		}
	}
}

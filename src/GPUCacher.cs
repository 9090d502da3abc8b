/*
 * Queues game objects and renders each one with a dedicated camera pointed at it, one object per
 * frame, until the queue is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GPUCacher : MonoBehaviour {

	public RenderTexture _renderTexture;
	public Camera _camera;
	
	private List<GameObject> _gameObjectQueue = new List<GameObject>();
	/// <summary>
	/// Set while the routine runs so Update never starts a second one; objects queued in the
	/// meantime are picked up by the running loop.
	/// </summary>
	private bool _isRoutineActive = false;
	
	private static GPUCacher _instance;
	public static GPUCacher instance {
		get{
			if(_instance == null){
				_instance = FindObjectOfType<GPUCacher>();
			}
			return _instance;
		}
	}
	
	public static void cache(GameObject go){
		instance._gameObjectQueue.Add(go);
	}
	
	IEnumerator cacheRoutine(){
		_isRoutineActive = true;
		while(_gameObjectQueue.Count>0){
			GameObject go = _gameObjectQueue[0];
			_gameObjectQueue.RemoveAt(0);
			// Places the camera 50 up and 50 along z from the object, with a random x offset
			// between 0 and 100.
			_camera.transform.position = go.transform.position + new Vector3(Random.Range(0f,100f), 50, 50);
			_camera.transform.LookAt(go.transform);
			_camera.Render();
			

			yield return new WaitForEndOfFrame();
		}
		_isRoutineActive = false;
	}
	
	void Update(){
		if(!_isRoutineActive && _gameObjectQueue.Count >0)
			StartCoroutine(cacheRoutine());
		
	}
	
}

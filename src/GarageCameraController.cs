/*
 * Orbits the garage camera around a target transform at a set distance. A one-finger drag adds yaw
 * and pitch velocity, and a two-finger pinch sets the zoom. GarageController events switch views:
 * expanding the bottom menu selects PICKER, collapsing it selects GARAGE, and a car change
 * recentres the target only while in GARAGE view. Each view coroutine clears canMove during its
 * 0.5 second blend and then records cameraType. GARAGE, PICKER and TIRE end with canMove true, but
 * PLAYNOW does not. LateUpdate applies input only while canMove is true, but it always damps
 * velocity and places the camera from rotation, distance and the target's position.
 */
using UnityEngine;
using System.Collections;

public class GarageCameraController : MonoBehaviour{
	public Transform target;
	public Vector3 cursorVelocity;
	public Vector3 cursorSpeed;
	
	private Transform _transform;
	public float targetDistance;
	public float distance;
	public float minDistance;
	public float maxDistance;
	private float targetHeight = 0.5f;
	public float _pinchDist;
	public Vector2 dampening;
	public float zoomSpeed = 10;
	public bool canMove;
	public bool displayPlate;
	public bool displayTire;
	
	private Vector3 defaultPosition;
	private CameraType cameraType;
	
	private static GarageCameraController _instance;
	public static GarageCameraController instance{
		get{
			if(_instance == null){
				_instance = GameObject.FindObjectOfType(typeof(GarageCameraController)) as GarageCameraController;
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// The handlers are subscribed to GarageController's static events only while this component is
	/// enabled. They are removed in OnDisable so the events stop calling into a disabled or
	/// destroyed camera.
	/// </summary>
	private void OnEnable(){
		GarageController.bottomMenuExpanded += bottomMenuExpanded;
		GarageController.carChanged += carChanged;
	}
	
	private void OnDisable(){
		GarageController.bottomMenuExpanded -= bottomMenuExpanded;
		GarageController.carChanged -= carChanged;
	}
	
	private void carChanged(string carModel){
		if(cameraType == CameraType.GARAGE){
			StartCoroutine(cameraAnimationForCarChange());
		}
	}
	
	public static void displayFlag(){
		// The camera then renders only the FLAG layer. hideFlag restores the Garage and Default
		// layers.
		instance.camera.cullingMask = 1 << LayerMask.NameToLayer("FLAG");
	}
	
	public static void hideFlag(){
		// The shift binds tighter than the bitwise OR, so the mask holds both layer bits.
		instance.camera.cullingMask = 1 << LayerMask.NameToLayer("Garage") | 1 << LayerMask.NameToLayer("Default");
	}
							
	private void bottomMenuExpanded(bool isExpanded){	
		if(isExpanded){
			setCameraType(CameraType.PICKER);
		}else{
			setCameraType(CameraType.GARAGE);
		}
	}
	
	private void Start(){
		_transform = transform;
		defaultPosition = target.localPosition;
	}
	
	public void setCameraType(CameraType newType){
		// Leftover drag velocity is cleared so the orbit does not keep spinning into the new view.
		cursorVelocity = Vector3.zero;
		
		switch(newType){
	    case CameraType.GARAGE:
	        StartCoroutine(cameraAnimationForGarage());
	        break;
	    case CameraType.PLAYNOW:
	        StartCoroutine(cameraAnimationForPlayNow());
	        break;
		case CameraType.PICKER:
			StartCoroutine(cameraAnimationForPicker());
			break;
		case CameraType.TIRE:
			StartCoroutine(cameraAnimationForTire());
			break;
		}
	}
	
	/// <summary>
	/// Only the target is recentred, to the garage height, over 0.5 seconds. Rotation, distance and
	/// canMove are left as they are.
	/// </summary>
	private IEnumerator cameraAnimationForCarChange(){
		Vector3 startPosition = target.localPosition;
		Vector3 endPosition = new Vector3(0f, targetHeight, 0f);
		float start = Time.time;
		while(Time.time < start + 0.5f){
        	target.localPosition = Vector3.Lerp(startPosition, endPosition, (Time.time-start)/0.5f);
			yield return new WaitForEndOfFrame();
        }
	}

	private IEnumerator cameraAnimationForGarage(){
		canMove = false;
		float startDistance =  distance;
		float endDistance = 3f;
		
        Quaternion targetRotation = Quaternion.Euler(new Vector3(12f, 220f, 0f));
        Quaternion startRotation = _transform.rotation;

		Vector3 startPosition = target.localPosition;
		Vector3 endPosition = new Vector3(0f, targetHeight, 0f);
         
		float start = Time.time;
		while(Time.time < start + 0.5f){
			// Rotation and distance are reset only when coming back from PLAYNOW or PLATE. For
			// example, leaving PLAYNOW at distance 0 pulls the camera back to 3 units at the fixed
			// 12/220 degree angle. Coming from PICKER or TIRE keeps the user's orbit and only
			// moves the target.
			if(cameraType == CameraType.PLAYNOW || cameraType == CameraType.PLATE){
				targetDistance = endDistance;
				_transform.rotation = Quaternion.Lerp(startRotation, targetRotation, (Time.time-start)/0.5f);
				distance = Mathf.Lerp(startDistance, endDistance, (Time.time-start)/0.5f);
			}
			target.localPosition = Vector3.Lerp(startPosition, endPosition, (Time.time-start)/0.5f);

			yield return new WaitForEndOfFrame();
        }
		
		cameraType = CameraType.GARAGE;
		canMove = true;
	}

	private IEnumerator cameraAnimationForPlayNow(){
	    canMove = false;
        float startDistance =  distance;
        // Both the current and the target distance go to 0, so the camera ends on the pivot. The
        // target returns to the local position recorded in Start.
        float endDistance = targetDistance = 0f;
        
        Quaternion targetRotation = target.localRotation;
        Quaternion startRotation = _transform.rotation;
        
        Vector3 startPosition = target.localPosition;
        Vector3 endPosition = defaultPosition;
         
		float start = Time.time;
		while(Time.time < start + 0.5f){
           	_transform.rotation = Quaternion.Lerp(startRotation, targetRotation, (Time.time-start)/0.5f);
			target.localPosition = Vector3.Lerp(startPosition, endPosition, (Time.time-start)/0.5f);
			distance = Mathf.Lerp(startDistance, endDistance, (Time.time-start)/0.5f);
			yield return new WaitForEndOfFrame();
        }
		
		cameraType = CameraType.PLAYNOW;
	}
	
	private IEnumerator cameraAnimationForTire(){
	    canMove = false;
        
        Quaternion targetRotation = Quaternion.Euler(new Vector3(3f, 180f, 0f));
        Quaternion startRotation = _transform.rotation;
        
		float start = Time.time;
		while(Time.time < start + 0.5f){
           	_transform.rotation = Quaternion.Lerp(startRotation, targetRotation, (Time.time-start)/0.5f);
         	yield return new WaitForEndOfFrame();
        }
		canMove = true;
		cameraType = CameraType.TIRE;
	}
	
	private IEnumerator cameraAnimationForPicker(){
		canMove = false;
        
        Vector3 startPosition = target.localPosition;
        // The picker view lowers the pivot to 0.4, slightly below the 0.5 garage height.
        Vector3 endPosition = new Vector3(0f, 0.4f, 0f);
         
		float start = Time.time;
		while(Time.time < start + 0.5f){
			target.localPosition = Vector3.Lerp(startPosition, endPosition, (Time.time-start)/0.5f);
			yield return new WaitForEndOfFrame();
        }

		canMove = true;
		cameraType = CameraType.PICKER;
	}
	
	private void LateUpdate(){
       if(canMove){
			// While the car scroller is being dragged, new touches are ignored, but existing
			// velocity still moves the camera below.
			if(!GarageController.isScrollerDragging){
				if(Input.touchCount == 1){
                    // Horizontal drag adds yaw velocity. Vertical drag is subtracted, so dragging
                    // up lowers the pitch velocity.
                    cursorVelocity.x += Input.GetTouch(0).deltaPosition.x * cursorSpeed.x * 0.2f;
                    cursorVelocity.y -= Input.GetTouch(0).deltaPosition.y * cursorSpeed.y * 0.2f;
                }
				
				if(Input.touchCount == 2){
					// A _pinchDist of 0 means no pinch is in progress, so the first two-finger
					// frame only records the finger spacing. After that, closing the fingers
					// increases targetDistance and zooms out. For example, with the spacing going
					// from 300 to 250 pixels and cursorSpeed.z of 1, targetDistance grows by 50 *
					// 0.01 = 0.5.
					if(_pinchDist == 0){
						_pinchDist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
					} else {
						targetDistance += (_pinchDist - Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position)) * 0.01f * cursorSpeed.z;
						_pinchDist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
					}
					if(targetDistance < minDistance){
						targetDistance = minDistance;
					} else if(targetDistance > maxDistance){
						targetDistance = maxDistance;
					}
				} else {
					// Resetting the spacing whenever two fingers are not down makes the next pinch
					// start fresh instead of jumping.
					_pinchDist = 0;
				}
			}

            _transform.Rotate(new Vector3(0, cursorVelocity.x * Time.deltaTime, 0), Space.World);
            // The pitch step is applied only if the resulting x angle stays strictly between 0 and
            // 60 degrees. Otherwise that frame's pitch is dropped entirely rather than clamped.
            if(_transform.eulerAngles.x + cursorVelocity.y * Time.deltaTime < 60f){   
                if(_transform.eulerAngles.x + cursorVelocity.y * Time.deltaTime > 0f){
                    _transform.Rotate(new Vector3(cursorVelocity.y * Time.deltaTime, 0, 0), Space.Self);
                }
            }

            // cursorVelocity.z acts as a one-frame zoom offset: it is added here and zeroed at the
            // end of LateUpdate.
            targetDistance = Mathf.Clamp(targetDistance + cursorVelocity.z, minDistance, maxDistance);
            // The distance eases toward its target by a Time.deltaTime * zoomSpeed fraction of the
            // gap each frame. With zoomSpeed 10 at 60 fps, that is about one sixth of the gap.
            distance = Mathf.Lerp(distance, targetDistance, Time.deltaTime * zoomSpeed);
        }
        
        cursorVelocity.x = Mathf.Lerp(cursorVelocity.x, 0, Time.deltaTime * dampening.x);
        cursorVelocity.y = Mathf.Lerp(cursorVelocity.y, 0, Time.deltaTime * dampening.y);
        
        // With d = |dot(forward, right)| between 0 and 1, theta runs from 0 when viewing along z
        // to 0.6 when viewing along x, and d = 0.5 gives 0.3. It adds extra pull-back for side
        // views.
        float theta = -0.3f * (Mathf.Cos(Mathf.PI * Mathf.Abs(Vector3.Dot(camera.transform.forward, Vector3.right))) - 1);
		
        // The camera is placed distance + theta behind the target along its own forward axis.
        _transform.position = _transform.rotation * new Vector3(0, 0, -distance - theta) + target.position;
		cursorVelocity.z = 0;
	}
}

/*
 * Spawns and recycles AI traffic cars from a fixed pool made of this object's children. Start
 * registers each child in usableAI and, outside free ride, starts a coroutine that raises
 * maxAICount over time. resetTraffic sets the speed range from the player car's upgraded max speed
 * and returns every active car to the pool. While in game, Update places at most one car per frame
 * ahead of the player, moving it from usableAI to activeAI; makeReusable moves it back. The lookup
 * methods scan activeAI by lane for the nearest car ahead or any car overlapping a span.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrafficController : MonoBehaviour {

	public List<AIController> activeAI;
	public List<AIController> usableAI;
	
	/// <summary>
	/// Cap on active cars; resetTraffic sets it to 10 outside free ride, and the coroutine then
	/// grows it.
	/// </summary>
	public int maxAICount = 8;
	
	public float[] lanePositions;
	public float AISpawnInterval = 0.1f;
	
	/// <summary>
	/// New cars appear 145 to 160 units ahead of the player in z.
	/// </summary>
	private float minSpawnDistance = 145f;
	private float maxSpawnDistance = 160f;
	private float nextAISpawnTime;
	
	private static TrafficController _instance;
	public static TrafficController instance{
		get{ 
			if(_instance==null) _instance = FindObjectOfType<TrafficController>();
			return _instance;
		}
	}
	
	
	private CarController carController;
	
	private float minSpeed;
	private float maxSpeed;
	
	// Use this for initialization
	void Start () {
		
		if(ApplicationController.gameType != GameType.FREE_RIDE){
			StartCoroutine("increaseMaxAICount")	;
		}
		
		for (int i = 0; i < transform.childCount; i++) {
			
			AIController newCar = transform.GetChild(i).GetComponent<AIController>();
			usableAI.Add(newCar);
			// Each pooled car gets a back-reference to this controller before Setup runs.
			newCar.trafficController = this;
			
			newCar.Setup();
		}
		
		resetTraffic();
		
		
	}
	
	public void resetTraffic(){
		
		carController = GameController.carController;
		
		if(ApplicationController.gameType == GameType.FREE_RIDE){
			// Free ride scales speed by freeModeSpeed, e.g. upgradedMaxSpeed 200 with
			// freeModeSpeed 1 gives 150 to 190, and with 0 gives 70 to 110.
			minSpeed = carController.cachedCarData.upgradedMaxSpeed * (GameController.instance.freeModeSpeed*0.4f + 0.6f) - 50f;
			maxSpeed = carController.cachedCarData.upgradedMaxSpeed * (GameController.instance.freeModeSpeed*0.4f + 0.6f) - 10f;
		}else{
			// Otherwise a fifth of max speed plus 10 to 50, e.g. 200 gives 50 to 90.
			minSpeed = 10f + carController.cachedCarData.upgradedMaxSpeed/5f;
			maxSpeed = 50f + carController.cachedCarData.upgradedMaxSpeed/5f;
		}
		
		// Iterates backward because makeReusable removes entries from activeAI.
		for (int i = activeAI.Count-1; i >= 0; i--) {
			
			makeReusable(activeAI[i]);
			
		}
		
		// Lets a spawn happen on the next in-game frame.
		nextAISpawnTime = 0;
		
		if(ApplicationController.gameType != GameType.FREE_RIDE){
			maxAICount = 10;
		}
		
	}
	
	IEnumerator increaseMaxAICount(){
		while(true){
			yield return new WaitForSeconds(10);
			maxAICount++;
			// Grows by one every 10 seconds; past 30 it drops to 15 and climbs again, e.g. from 10
			// it reaches 31 after 210 s and becomes 15.
			if(maxAICount>30) maxAICount = 15;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// No spawning outside the in-game state.
		if(GameController.gameStatus != GameStatus.INGAME) return;
		
		// AISpawnInterval applies only after a successful placement, so a rejected spot is retried
		// on the next frame.
		if(activeAI.Count < maxAICount && Time.time>nextAISpawnTime){
			
			// Integer Random.Range excludes the upper bound, so lanes 0 to 3 are picked and
			// lanePositions needs at least four entries.
			int carLaneIndex = Random.Range(0,4);
			int carIndex = Random.Range(0,usableAI.Count);
			
			float distance = Random.Range(minSpawnDistance,maxSpawnDistance);
			
			if(isPositionSuitable(carLaneIndex,carController.transform.position.z+distance,usableAI[carIndex])){
				
				placeCar(usableAI[carIndex],carLaneIndex,Random.Range(minSpeed,maxSpeed),distance);
				nextAISpawnTime = Time.time + AISpawnInterval;
			}
			
		}
		
	}
	
	void placeCar(AIController ai,int laneIndex,float speed,float distance){
		
		usableAI.Remove(ai);
		activeAI.Add(ai);
		
		ai.currentLaneIndex = laneIndex;
		
		
		float laneX = lanePositions[laneIndex];
		
		// Shifts the car 0.4 to 0.65 left or right of the lane center with equal odds.
		if(Random.Range(0f,1f)>0.5f){
			laneX += Random.Range(0.4f,0.65f);
		}else{
			laneX -= Random.Range(0.4f,0.65f);
		}
		
		
		ai.transform.position = new Vector3(laneX,0,carController.transform.position.z+distance);
		
		// In the two-lane layout, lanes 0 and 1 get opposite-direction cars that never switch
		// lanes, with speed clamped to 25..33.
		if(ApplicationController.laneType == LaneType.TWOLANES && laneIndex<2){
			ai.willSwitchLane = false;
			ai.setSameDirection(false);
			ai.speed = Mathf.Clamp(speed,25,33);
		}else{
			
			ai.speed = speed;
			ai.setSameDirection(true);
			
			// Same-direction cars that are able to switch lanes get a one-in-three chance to do
			// so.
			if(ai.canSwitchLane && Random.Range(0,3)==0){
				ai.willSwitchLane = true;
			}else{
				ai.willSwitchLane = false;
			}
		}
		
		// Clears the crash, blink, score and visibility state left from the car's previous use
		// before it goes active.
		resetAI(ai);
		
		ai.isActive = true;
	}
	
	void resetAI(AIController ai){
		ai.didSwitchLane = false;
		ai.isCrashed = false;
		ai.yRotation = 0;
		
		ai.currentBlinkDuration = 0;
		ai.totalBlinkDuration = 0;
		
		ai.canGiveScore = true;
		
		for (int i = 0, count = ai.renderers.Length; i < count; i++) {
			ai.renderers[i].enabled = true;
		}
		ai.switchStops(false);
		ai.switchSignals(false);
	}
	
	/// <summary>
	/// Returns the nearest active car in thisCar's lane ahead along its direction: larger z for
	/// same-direction cars, smaller z otherwise. Gaps of 10000 or more are ignored, thisCar itself
	/// is excluded by the strict comparisons, and null means none was found.
	/// </summary>
	public AIController getNextCar(AIController thisCar){
		
		int laneNumber = thisCar.currentLaneIndex;
		float dist = thisCar.aiTransform.position.z;
		
		float closestDist = 10000;
		AIController closestCar = null;
		float dist2 = 0;
		
		for(int i=0;i<activeAI.Count;i++){
			if(activeAI[i].currentLaneIndex == laneNumber){
				dist2 = activeAI[i].aiTransform.position.z;
				if(thisCar.isSameDirection){
					if(dist2>dist && dist2-dist<closestDist){
						closestDist = dist2-dist;
						closestCar = activeAI[i];
					}
				}else{
					if(dist2<dist && dist-dist2<closestDist){
						closestDist = dist-dist2;
						closestCar = activeAI[i];
					}
				}
			}
		}
		
		return closestCar;
	}
	
	public AIController getAICarInArea(int laneIndex,float firstCarZ,float frontLength,float halfLength,float begin,float end){
		
		// The span runs from areaRear to areaFront: end extends past rearZ, a non-negative begin
		// offsets from rearZ and a negative one from frontZ. E.g. firstCarZ 100, frontLength 2,
		// halfLength 2, begin -5, end 20 gives 93 to 122.
		float rearZ = firstCarZ + frontLength;
		float frontZ = firstCarZ - halfLength;
		
		float areaFront = rearZ + end;
		float areaRear = begin>=0 ? rearZ+begin : frontZ + begin;
		
		float smallDist = -1;
		
		int carIndex = 0;
		
		float aiPosZ = 0;
		float aiFrontZ = 0;
		float aiRearZ = 0;
		
		for(int i=0;i<activeAI.Count;i++){
			if(activeAI[i].currentLaneIndex == laneIndex){
				aiPosZ = activeAI[i].transform.position.z;
				
				aiFrontZ = aiPosZ + activeAI[i].halfLength;
				aiRearZ = aiPosZ - activeAI[i].halfLength;
				
				// AI car in area ( AI RearZ between Player Rear&Front or AI FrontZ between Player Rear&Front )
				if(areaRear <= aiFrontZ && areaFront >= aiRearZ ){
					
					// Among overlapping cars, the one with the smallest aiRearZ is returned; -1
					// marks that none has been found yet.
					if(smallDist == -1 || aiRearZ < smallDist){
						smallDist = aiRearZ;
						carIndex = i;						
					}
				}
			}
		}
		
		if(smallDist != -1){
			return activeAI[carIndex];
		}
		
		return null;
	}
	
	bool isPositionSuitable(int laneIndex,float positionZ, AIController ai){
	float rearZ;
	float frontZ;
	if(laneIndex<2 && ApplicationController.laneType ==LaneType.TWOLANES){
			rearZ = positionZ + ai.halfLength;
			frontZ = positionZ - ai.halfLength;
		}else{
			rearZ = positionZ + ai.halfLength;
			frontZ = positionZ - ai.halfLength;
		}
		
		for(int i=0;i<activeAI.Count;i++){
			if(activeAI[i].currentLaneIndex == laneIndex){
				
				float thisRearZ;
				float thisFrontZ;
				float thisZ = activeAI[i].transform.position.z;
				
				if(laneIndex<2 && ApplicationController.laneType ==LaneType.TWOLANES){
					thisRearZ = thisZ + activeAI[i].halfLength;
					thisFrontZ = thisZ - activeAI[i].halfLength;
				}else{
					thisRearZ = thisZ + activeAI[i].halfLength;
					thisFrontZ = thisZ - activeAI[i].halfLength;
				}
				// Rejects the spot if its span comes within 15 units of any car in the lane, e.g.
				// a car at z 300 with halfLength 2 blocks centers from 281 to 319 for a new car
				// with halfLength 2.
				if(frontZ<=thisRearZ+15 && rearZ>= thisFrontZ-15){
					return false;
				}
				
			}
		}
		return true;
	}
	
	public virtual void makeReusable(AIController ai){
		
		// Moves the car to z -200 while it waits in the pool.
		ai.transform.position = new Vector3(0,0,-200);
		
		ai.isActive = false;
		activeAI.Remove(ai);
		usableAI.Add(ai);
	}
}

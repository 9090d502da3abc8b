/*
 * Shows the end-of-run results screen, banks the run's coins, records highscores and leaderboard
 * and event submissions, and animates the coin tally. displayGameOverScreen drives the sequence.
 * prepareValues first fills the point labels, clears the coin labels and caches the coin counts. A
 * 1.3 second window is then set, which Update reads to count the coin labels up. The final score
 * is compared against the stored highscore for the current mode, and highScoreAnimation starts
 * when it is beaten. unlockAchievements queues every reached threshold and then unlocks them with
 * a single call.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;

public class GameOverController : MonoBehaviour{
	public GameObject container;
	public GameObject[] pointGameObjects;
	public GameObject wrongLaneRowGO;
	public Text[] coinLabels;
	public Text scorePointsLabel;
	public Text distancePointsLabel;
	public Text nearpassPointsLabel;
	public Text highspeedPointsLabel;
	public Text wronglanePointsLabel;
	public Text scoreCoinsLabel;
	public Text distanceCoinsLabel;
	public Text nearpassCoinsLabel;
	public Text highspeedCoinsLabel;
	public Text wronglaneCoinsLabel;
	public Text totalCoinsLabel;
	public Text newHighScore;

	
	private static GameOverController _instance;
	/// <summary>
	/// Looked up lazily with FindObjectOfType on first access, and Start overwrites it with this
	/// component. If no controller exists in the scene, it stays null and isOpen throws a
	/// NullReferenceException.
	/// </summary>
	public static GameOverController instance{
		get{
			if(_instance == null){
				_instance = GameObject.FindObjectOfType(typeof(GameOverController)) as GameOverController;
			}
			return _instance;
		}
	}
	
	private int scoreCoins;
	private int distanceCoins;
	private int nearpassCoins;
	private int highspeedCoins;
	private int wronglaneCoins;
	private int totalCoins;
	private float coinAnimationStartTime;
	private float coinAnimationEndTime;
	
	void Start(){
		_instance = this;
	}
	
	public static bool isOpen{
		get{
			return instance.container.activeSelf;
		}
	}
	
	public void displayGameOverScreen(){
		// The wrong-lane row is hidden only in four-lane mode. Every other lane type shows it.
		wrongLaneRowGO.SetActive(ApplicationController.laneType != LaneType.FOURLANES);

		// The GameObject must be active before the coroutine at the end is started. Update, which
		// runs the coin tally, also only runs while it is active.
		gameObject.SetActive(true);
		
		// prepareValues runs before the window times are set, so the first Update frame inside the
		// window already sees this run's cached coin counts.
		prepareValues();
		coinAnimationStartTime = Time.time;
		coinAnimationEndTime = Time.time + 1.3f;
		
		container.SetActive(true);
		DataController.instance.highscoreForMaxDistance = GameController.getFinalDistance();
		// Each call adds totalCoins again, so this method is meant to run once per finished run.
		DataController.instance.addCoins(totalCoins, DataController.CoinTransactionType.SINGLEPLAYER);	
		
		if(GarnodorTools.PGS.IsSignedIn){
			GarnodorTools.PGS.IncrementEvent("YOUR_COIN_COLLECTOR_EVENT_ID", totalCoins);
			GarnodorTools.PGS.IncrementEvent("YOUR_NEAR_PASSER_EVENT_ID", GameController.getFinalNearPass());
			// Distance and high-speed duration are rounded to the nearest whole number, because
			// the event increments take integers.
			GarnodorTools.PGS.IncrementEvent("YOUR_DISTANCE_TRAVELED_EVENT_ID", Mathf.RoundToInt(GameController.getFinalDistance()));
			GarnodorTools.PGS.IncrementEvent("YOUR_KING_OF_VELOCITY_EVENT_ID", Mathf.RoundToInt(GameController.finalHighspeedDuration));
		}
		
		SoundController.instance.playFromPool(AudioType.COIN_COUNTING);
		newHighScore.enabled = false;

		bool isNewHighScore = false;

		// ENDLESS on two lanes compares against the one-way highscore, and ENDLESS on any other
		// lane type uses the two-way highscore. TIME_ATTACK has its own value, and other modes
		// record no score highscore. The comparison is strict, so a stored 5000 and a final 5000
		// does not count as new.
		if(ApplicationController.gameType == GameType.ENDLESS){
			if(ApplicationController.laneType == LaneType.TWOLANES){
				if(GarnodorTools.PGS.IsSignedIn){
					GarnodorTools.PGS.SubmitScore("YOUR_HIGHWAY_RACE_LEADERBOARD_ID", (long)GameController.getFinalScore(), string.Empty);
				}

				if(DataController.instance.highscoreForOneWay < (int)GameController.getFinalScore()){
	    			DataController.instance.highscoreForOneWay = (int)GameController.getFinalScore();
					isNewHighScore = true;
	    		}
			}else{
				if(GarnodorTools.PGS.IsSignedIn){
					GarnodorTools.PGS.SubmitScore("YOUR_HIGHWAY_RACE_MULTI_LANE_LEADERBOARD_ID", (long)GameController.getFinalScore(), string.Empty);
				}

				if(DataController.instance.highscoreForTwoWay < (int)GameController.getFinalScore()){
	    			DataController.instance.highscoreForTwoWay = (int)GameController.getFinalScore();
					isNewHighScore = true;
	    		}
			}
		}else if(ApplicationController.gameType == GameType.TIME_ATTACK){
			if(GarnodorTools.PGS.IsSignedIn){
				GarnodorTools.PGS.SubmitScore("YOUR_HIGHWAY_RACE_TIME_ATTACK_LEADERBOARD_ID", (long)GameController.getFinalScore(), string.Empty);
			}

			if(DataController.instance.highscoreForTimeAttack < (int)GameController.getFinalScore()){
    			DataController.instance.highscoreForTimeAttack = (int)GameController.getFinalScore();
				isNewHighScore = true;
    		}
		}
		if(GarnodorTools.PGS.IsSignedIn){
			// The distance is scaled by 100 and cast to long, which truncates, so 12.345 km is
			// submitted as 1234.
			GarnodorTools.PGS.SubmitScore("YOUR_BEST_DISTANCE_TRAVELED_LEADERBOARD_ID", (long)(GameController.getFinalDistance() * 100), string.Empty);
		}
		
		if(DataController.instance.shouldDisplayInterstitials){
			ApplicationController.displayInterstitial();
		}
		
		ApplicationController.displayBanner();
		
		unlockAchievements();
		
		GarnodorTools.Analytics.LogScreen("Game Over");

		// The highscore animation starts last, after the interstitial, banner and achievements
		// calls.
		if(isNewHighScore){
			StartCoroutine(highScoreAnimation());
		}
	}

	/// <summary>
	/// After a 0.5 second delay and a sound, the label tweens over 0.15 seconds from 4x scale, a 10
	/// degree tilt and transparent gold to normal size, upright and opaque.
	/// </summary>
	private IEnumerator highScoreAnimation(){
		yield return new WaitForSeconds(0.5f);
		SoundController.instance.playFromPool(AudioType.UI_HIGHSCORE);

		float start = Time.time;
		float duration = 0.15f;
		float end = start + duration;
		
		Vector3 startScale = Vector3.one * 4;
		Vector3 endScale = Vector3.one;

		Color startColor = new Color(1f, 0.77f, 0f, 0f);
		Color endColor = new Color(1f, 0.77f, 0f, 1f);

		Quaternion startRotation = Quaternion.Euler(0, 0, 10f);
		Quaternion endRotation = Quaternion.Euler(0, 0, 0);
		
		newHighScore.enabled = true;
		
		// The loop exits before the fraction reaches 1, so the assignments after it snap every
		// property to its exact end value.
		while(Time.time < end){	
			newHighScore.rectTransform.localScale = Vector3.Lerp(startScale, endScale, (Time.time - start) / duration);
			newHighScore.rectTransform.localRotation = Quaternion.Lerp(startRotation, endRotation, (Time.time - start) / duration);
			newHighScore.color = Color.Lerp(startColor, endColor, (Time.time - start) / duration);
			yield return new WaitForEndOfFrame();
		}
		
		newHighScore.color = endColor;
		newHighScore.rectTransform.localScale = endScale;
		newHighScore.rectTransform.localRotation = endRotation;
	}

	/// <summary>
	/// FREE_RIDE runs earn none of these. The tiers are checked independently, so a value past the
	/// gold threshold also queues bronze and silver. Queued IDs are only acted on by the
	/// unlockPendingAchievements call at the end.
	/// </summary>
	private void unlockAchievements(){
		if(ApplicationController.gameType == GameType.FREE_RIDE){
			return;
		}

		// The no-brake tiers need strictly more than the threshold, while every other group below
		// accepts equality.
		if(GameController.carController.maxGasDuration > Constants.achievementNoBrakeBronzeDuration){
			Achievements.prepareAchievementForUnlock("YOUR_NITRO_JOB_ACHIEVEMENT_ID");
		}
		
		if(GameController.carController.maxGasDuration > Constants.achievementNoBrakeSilverDuration){
			Achievements.prepareAchievementForUnlock("YOUR_NO_JOB_TOO_BIG_ACHIEVEMENT_ID");
		}
		
		if(GameController.carController.maxGasDuration > Constants.achievementNoBrakeGoldDuration){
			Achievements.prepareAchievementForUnlock("YOUR_WE_NEED_MORE_NITRO_ACHIEVEMENT_ID");
		}
		
		// The final distance is in kilometres and is multiplied by 1000 to compare against metre
		// thresholds, so 5.2 km counts as 5200 m.
		if(GameController.getFinalDistance() * 1000 >= Constants.achievementAroundTheWorldBronzeMetres){
			Achievements.prepareAchievementForUnlock("YOUR_BACK_TO_WHO_5K_ACHIEVEMENT_ID");
		}
		
		if(GameController.getFinalDistance() * 1000 >= Constants.achievementAroundTheWorldSilverMetres){
			Achievements.prepareAchievementForUnlock("YOUR_ROAD_WARRIOR_15K_ACHIEVEMENT_ID");
		}
		
		if(GameController.getFinalDistance() * 1000 >= Constants.achievementAroundTheWorldGoldMetres){
			Achievements.prepareAchievementForUnlock("YOUR_DISTANCE_MAKER_20K_ACHIEVEMENT_ID");
		}
		
		if(GameController.getFinalScore() >= Constants.achievementTheChampionBronzeScore){
			Achievements.prepareAchievementForUnlock("YOUR_SCORE_PRETTY_HIGH_ACHIEVEMENT_ID");
		}
		
		if(GameController.getFinalScore() >= Constants.achievementTheChampionSilverScore){
			Achievements.prepareAchievementForUnlock("YOUR_SCORES_HIGHER_THAN_NATIONAL_DEBT_ACHIEVEMENT_ID");
		}
		
		if(GameController.getFinalScore() >= Constants.achievementTheChampionGoldScore){
			Achievements.prepareAchievementForUnlock("YOUR_TOTAL_SCORE_100000_ACHIEVEMENT_ID");
		}
		
		if(GameController.maxScoreMultiplier >= Constants.achievementOnFireBronzeCount){
			Achievements.prepareAchievementForUnlock("YOUR_WE_NEED_MORE_CHAINS_ACHIEVEMENT_ID");
		}
		
		if(GameController.maxScoreMultiplier >= Constants.achievementOnFireSilverCount){
			Achievements.prepareAchievementForUnlock("YOUR_CHAIN_MASTER_30X_COMBO_ACHIEVEMENT_ID");
		}
		
		if(GameController.maxScoreMultiplier >= Constants.achievementOnFireGoldCount){
			Achievements.prepareAchievementForUnlock("YOUR_CHAINS_50X_ACHIEVEMENT_ID");
		}
		
		// Time-attack duration tiers are checked only in TIME_ATTACK mode.
		if(ApplicationController.gameType == GameType.TIME_ATTACK){
			if(GameController.timeAttackTotalDuration >= Constants.achievementCoffeeBreakBronzeDuration){
				Achievements.prepareAchievementForUnlock("YOUR_TICK_TOCK_MAN_ACHIEVEMENT_ID");
			}
			
			if(GameController.timeAttackTotalDuration >= Constants.achievementCoffeeBreakSilverDuration){
				Achievements.prepareAchievementForUnlock("YOUR_120_SECOND_CHALLENGE_ACHIEVEMENT_ID");
			}
			
			if(GameController.timeAttackTotalDuration >= Constants.achievementCoffeeBreakGoldDuration){
				Achievements.prepareAchievementForUnlock("YOUR_150_SECOND_CHALLENGE_ACHIEVEMENT_ID");
			}
		}
			
		if(GameController.getFinalNearPass() >= Constants.achievementUndeathBronzeCount){
			Achievements.prepareAchievementForUnlock("YOUR_NEAR_PASS_NERD_ACHIEVEMENT_ID");
		}
		
		if(GameController.getFinalNearPass() >= Constants.achievementUndeathSilverCount){
			Achievements.prepareAchievementForUnlock("YOUR_HALFWAY_THERE_ACHIEVEMENT_ID");
		}
		
		if(GameController.getFinalNearPass() >= Constants.achievementUndeathGoldCount){
			Achievements.prepareAchievementForUnlock("YOUR_THE_LAST_STRETCH_ACHIEVEMENT_ID");
		}

		Achievements.unlockPendingAchievements();
	}
	
	/// <summary>
	/// Only the container is hidden. The GameObject stays active, so Update keeps running, but its
	/// window has already passed.
	/// </summary>
	public void hideGameOverScreen(){
		container.SetActive(false);
		ApplicationController.hideBanner();
	}
	
	private void Update(){
		// The first frame past the 1.3 second window still runs, so every label ends on its full
		// value.
		if(Time.time > coinAnimationStartTime && Time.time - Time.deltaTime < coinAnimationEndTime){
			// Each row ramps over 0.5 seconds, and each starts 0.2 seconds after the row above it.
			// Mathf.Lerp clamps its fraction, so rows that have not started show +0 and finished
			// rows show their full value. At 0.5 seconds, the distance row is at (0.5-0.2)/0.5 =
			// 60 percent, while the wrong-lane row still reads +0. The last row ends at 0.8+0.5 =
			// 1.3 seconds, which matches the total row's single 1.3 second ramp.
			scoreCoinsLabel.text 		= '+' + Mathf.Lerp(0, scoreCoins, 		(Time.time - coinAnimationStartTime) 		 / 0.5f).ToString("0");
			distanceCoinsLabel.text 	= '+' + Mathf.Lerp(0, distanceCoins, 	(Time.time - coinAnimationStartTime - 0.2f)  / 0.5f).ToString("0");
			nearpassCoinsLabel.text		= '+' + Mathf.Lerp(0, nearpassCoins, 	(Time.time - coinAnimationStartTime - 0.4f)	 / 0.5f).ToString("0");
			highspeedCoinsLabel.text 	= '+' + Mathf.Lerp(0, highspeedCoins, 	(Time.time - coinAnimationStartTime - 0.6f)  / 0.5f).ToString("0");
			wronglaneCoinsLabel.text 	= '+' + Mathf.Lerp(0, wronglaneCoins, 	(Time.time - coinAnimationStartTime - 0.8f)  / 0.5f).ToString("0");
			totalCoinsLabel.text 		= '+' + Mathf.Lerp(0, totalCoins, 		(Time.time - coinAnimationStartTime) 		 / 1.3f).ToString("0");
		}
	}
	
	/// <summary>
	/// The point labels are shown at once. The coin labels start empty and are filled in by
	/// Update's tally.
	/// </summary>
	private void prepareValues(){
		scorePointsLabel.text	= GameController.getFinalScore().ToString("N0");
		distancePointsLabel.text = string.Format("{0} KM", GameController.getFinalDistance().ToString("0.0"));
		nearpassPointsLabel.text = GameController.getFinalNearPass().ToString("0");
		// The seconds suffix comes from the I2 localization terms, so it follows the active
		// language.
		highspeedPointsLabel.text = GameController.getFinalHighSpeed() + " " + ScriptLocalization.seconds;
		wronglanePointsLabel.text = GameController.getFinalWrongLane() + " " + ScriptLocalization.seconds;
		scoreCoinsLabel.text	= string.Empty;
		distanceCoinsLabel.text = string.Empty;
		nearpassCoinsLabel.text = string.Empty;
		highspeedCoinsLabel.text = string.Empty;
		wronglaneCoinsLabel.text = string.Empty;
		totalCoinsLabel.text	= string.Empty;
		scoreCoins = GameController.getFinalScoreCoins();
		distanceCoins = GameController.getFinalDistanceCoins();
		nearpassCoins = GameController.getFinalNearPassCoins();
		highspeedCoins = GameController.getFinalHighSpeedCoins();
		wronglaneCoins = GameController.getFinalWrongLaneCoins();
		totalCoins = GameController.getFinalTotalCoins();
	}
}

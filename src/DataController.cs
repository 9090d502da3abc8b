/*
 * Keeps the game's persistent player state (currency, tickets, settings, progress, per-car
 * customisation, offer flags and ad bookkeeping) in ObscuredPrefs, mostly one key per property.
 * Several values are cached in private fields that start at a sentinel (-1, -1.0f or null), are
 * loaded from prefs on first read and are written through on every set. Coin, ticket, volume,
 * sensitivity, quality and input-mode changes are announced through static events, so listeners
 * need no reference to the instance. Coin changes and mail offers are also appended to small JSON
 * logs stored as strings. clearAll wipes every pref while carrying a chosen set of values across
 * the wipe.
 */
using UnityEngine;
using GarnodorTools;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// MonoBehaviour that holds no per-frame logic; it is found in the scene through the static
/// instance property and every member reads or writes ObscuredPrefs directly or through a lazily
/// filled cache.
/// </summary>
public class DataController : MonoBehaviour {
	/// <summary>
	/// Filled on first access to instance and kept afterwards.
	/// </summary>
	private static DataController _instance = null;
	private string _pushToken = null;
	private bool ? _shouldDisplayTutorialForControls;
	private bool ? _shouldDisplayTutorialForHighSpeed;
	/// <summary>
	/// -1 marks "not loaded yet" for this and the other cached ObscuredInt fields; a negative value
	/// actually stored in prefs is therefore re-read on every access.
	/// </summary>
	private ObscuredInt _coins = (ObscuredInt) (-1);
	private ObscuredInt _tickets = (ObscuredInt) (-1);
	private int _launchCount = -1;
	private int _gamePlayCount = -1;
	private ObscuredInt _pushID1 = (ObscuredInt) (-1);
	private ObscuredInt _pushID2 = (ObscuredInt) (-1);
	private ObscuredInt _pushID3 = (ObscuredInt) (-1);
	private ObscuredInt _pushID4 = (ObscuredInt) (-1);
	private ObscuredInt _pushID5 = (ObscuredInt) (-1);
	private ObscuredInt _installTimeStamp = (ObscuredInt) (-1);
	private ObscuredInt _lastInterstitialDisplayTime = (ObscuredInt) (-1);
	/// <summary>
	/// -1, -1.0f and null on the plain cached fields below play the same "not loaded yet" role.
	/// </summary>
	private int _qualityLevel = -1;
	private float _sfxVolume = -1.0f;
	private float _sensitivity = -1.0f;
	private float _musicVolume = -1.0f;
	public delegate void coinChangedDelegate();
	public static event coinChangedDelegate coinsChanged;
	public delegate void ticketsChangedDelegate();
	public static event ticketsChangedDelegate ticketsChanged;
	public delegate void sfxVolumeChangedDelegate(float newVolume);
	public static event sfxVolumeChangedDelegate sfxVolumeChanged;
	public delegate void musicVolumeChangedDelegate(float newVolume);
	public static event musicVolumeChangedDelegate musicVolumeChanged;
	public delegate void sensitivityChangedDelegate(float newSensitivity);
	public static event sensitivityChangedDelegate sensitivityChanged;
	public delegate void controlChangedDelegate();
	public static event controlChangedDelegate controlChanged;
	public delegate void accelerationChangedDelegate();
	public static event accelerationChangedDelegate accelerationChanged;
	public delegate void cameraChangedDelegate();
	public static event cameraChangedDelegate cameraChanged;
	public delegate void qualityChangedDelegate(int newQuality);
	public static event qualityChangedDelegate qualityChanged;
	/// <summary>
	/// Looks the controller up with FindObjectOfType only while the cache is null, so each access
	/// re-searches until one exists in the scene; if none exists the result is null.
	/// </summary>
	public static DataController instance {
		get {
			if(_instance == null) _instance = GameObject.FindObjectOfType<DataController>();
			return _instance;
		}
	}
	
	/// <summary>
	/// Loads the balance from the "coins" key on first read, using a fixed default when the key is
	/// missing, and serves the cached value afterwards.
	/// </summary>
	public int coins {
		get {
			if((int) _coins < 0) _coins = ObscuredPrefs.GetInt("coins",867725562);
			return _coins;
		}
	}

	/// <summary>
	/// Reads the balance through coins so the cache is loaded, stores the new sum, notifies
	/// coinsChanged listeners and then appends a log entry; returns the new balance.
	/// </summary>
	public int addCoins(int coin, CoinTransactionType coinType) {
		_coins = coins + coin;
		ObscuredPrefs.SetInt("coins",_coins);
		if(coinsChanged != null) coinsChanged();
		storeCoinTransaction(coin,coinType);
		return _coins;
	}
	
	/// <summary>
	/// Same path as addCoins, but the log entry records the amount as negative, e.g. removing 50
	/// logs -50.
	/// </summary>
	public int removeCoins(int coin, CoinTransactionType coinType) {
		_coins = coins - coin;
		ObscuredPrefs.SetInt("coins",_coins);
		if(coinsChanged != null) coinsChanged();
		storeCoinTransaction(-coin, coinType);
		return _coins;
	}

	public int batchEmailLastDisplay {
		get {
			return ObscuredPrefs.GetInt("batchEmailLastDisplay",0);
		}
		
		set {
			ObscuredPrefs.SetInt("batchEmailLastDisplay",value);
		}
	}

	/// <summary>
	/// Counts stored mail records newer than 24 hours (86,400 seconds) by UTC time; a missing key
	/// is initialised to an empty JSON list and unreadable JSON is replaced by one, so the result
	/// is 0 in both cases.
	/// </summary>
	public int batchEmailCountForToday {
		get {
			string jsonText = ObscuredPrefs.GetString("batchemails",String.Empty);
			List<StoredBatchEmail> data = new List<StoredBatchEmail>();
			if(jsonText.Equals(String.Empty)) {
				ObscuredPrefs.SetString("batchemails",JsonConvert.SerializeObject(new List<StoredBatchEmail>()));
			} else {
				try {
					data = JsonConvert.DeserializeObject<List<StoredBatchEmail>>(jsonText);
				} catch {
					ObscuredPrefs.SetString("batchemails",JsonConvert.SerializeObject(new List<StoredBatchEmail>()));
					data = new List<StoredBatchEmail>();
				}
			}
			int count = 0;
			foreach(StoredBatchEmail record in data) {
				// A record from 23 hours ago counts (82,800 < 86,400); one from 25 hours ago does
				// not.
				if((DateTime.UtcNow - record.date).TotalSeconds < 24 * 3600) {
					count++;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// Appends a record stamped with the current UTC time to the "batchemails" JSON list, using the
	/// same empty-or-corrupt recovery as batchEmailCountForToday.
	/// </summary>
	public void storeBatchEmail() {
		string jsonText = ObscuredPrefs.GetString("batchemails",String.Empty);
		List<StoredBatchEmail> data = new List<StoredBatchEmail>();
		if(jsonText.Equals(String.Empty)) {
			ObscuredPrefs.SetString("batchemails",JsonConvert.SerializeObject(new List<StoredBatchEmail>()));
		} else {
			try {
				data = JsonConvert.DeserializeObject<List<StoredBatchEmail>>(jsonText);
			} catch {
				ObscuredPrefs.SetString("batchemails",JsonConvert.SerializeObject(new List<StoredBatchEmail>()));
				data = new List<StoredBatchEmail>();
			}
		}
		// Trimming happens before the add, so the list holds at most 11 records after saving;
		// oldest records sit at index 0 and are dropped first.
		while(data.Count > 10) {
			data.RemoveAt(0);
		}
		StoredBatchEmail be = new StoredBatchEmail();
		be.date = DateTime.UtcNow;
		data.Add(be);
		ObscuredPrefs.SetString("batchemails",JsonConvert.SerializeObject(data));
	}
	
	public string latestCointransactions {
		get {
			return ObscuredPrefs.GetString("cointransactions",String.Empty);
		}
	}

	/// <summary>
	/// JSON shape of one entry in the "batchemails" list; only the time is kept.
	/// </summary>
	public class StoredBatchEmail {
		public DateTime date;
	}

	/// <summary>
	/// JSON shape of one entry in the "cointransactions" log written by storeCoinTransaction.
	/// </summary>
	public class StoredTransaction {
		public CoinTransactionType transactionType;
		public DateTime date;
		public int coins;
	}

	/// <summary>
	/// Explicit integer values keep the meaning of already-serialized transaction types stable if
	/// members are reordered.
	/// </summary>
	public enum CoinTransactionType : int {
		UPGRADE = 0,
		CARPURCHASE = 1,
		PUSH = 2,
		DAILYBONUS = 3,
		ADPURCHASE =4,
		QUEST = 5,
		MULTIPLAYERBET = 6,
		SINGLEPLAYER = 7,
		GARAGEITEM = 8,
		CARUPGRADE = 9,
		LEVELPURCHASE = 10,
		MINIGAME = 11,
		MULTIPLAYERWIN = 12,
		PROMOTION = 13,
		STARTERPACK = 14,
		FREEOFFER = 15,
		PURCHASE = 16
	}

	/// <summary>
	/// Called only from addCoins and removeCoins; loads the "cointransactions" JSON list, resets it
	/// to empty when missing or unreadable, appends the new entry and saves.
	/// </summary>
	private void storeCoinTransaction(int coin, CoinTransactionType coinType) {
		string jsonText = ObscuredPrefs.GetString("cointransactions",String.Empty);
		List<StoredTransaction> data = new List<StoredTransaction>();
		if(jsonText.Equals(String.Empty)) {
			ObscuredPrefs.SetString("cointransactions",JsonConvert.SerializeObject(new List<StoredTransaction>()));
		} else {
			try {
				data = JsonConvert.DeserializeObject<List<StoredTransaction>>(jsonText);
			} catch {
				ObscuredPrefs.SetString("cointransactions",JsonConvert.SerializeObject(new List<StoredTransaction>()));
				data = new List<StoredTransaction>();
			}
		}
		StoredTransaction lt = new StoredTransaction();
		lt.coins = coin;
		lt.date = DateTime.UtcNow;
		lt.transactionType = coinType;
		data.Add(lt);
		// Trimming after the add caps the log at exactly 30 entries, dropping the oldest first;
		// latestCointransactions returns this JSON as stored.
		while(data.Count > 30) {
			data.RemoveAt(0);
		}
		ObscuredPrefs.SetString("cointransactions",JsonConvert.SerializeObject(data));
	}

	/// <summary>
	/// Cached like coins: loaded from "ticketCount" with the same fixed default when missing.
	/// </summary>
	public int tickets {
		get {
			if((int)_tickets<0) _tickets = ObscuredPrefs.GetInt("ticketCount",867725562);
			return (int) _tickets;
		}
		// Writes and notifies ticketsChanged on every assignment, even when the value is
		// unchanged.
		set {
			_tickets=value;
			ObscuredPrefs.SetInt("ticketCount",_tickets);
			if(ticketsChanged != null) ticketsChanged();
		}
	}
	
	public int codes {
		get {
			return ObscuredPrefs.GetInt("codeCount", 0);
		}
		set {
			ObscuredPrefs.SetInt("codeCount", value);
		}
	}
	
	public int wins {
		get {
			return ObscuredPrefs.GetInt("wins", 0);
		}
		// Each assignment prepares every achievement whose threshold the new value meets (3, 10,
		// 30), then asks Achievements to unlock what is pending and counts one win event,
		// regardless of how much the value changed.
		set {
			ObscuredPrefs.SetInt("wins", value);
			if(value >= 3) Achievements.prepareAchievementForUnlock("<ACHIEVEMENT_ID_RACE_3>");
			if(value >= 10) Achievements.prepareAchievementForUnlock("<ACHIEVEMENT_ID_RACE_10>");
			if(value >= 30) Achievements.prepareAchievementForUnlock("<ACHIEVEMENT_ID_RACE_30>");
			Achievements.unlockPendingAchievements();
			PGS.IncrementEvent("<EVENT_ID_WIN_RACE>", 1);
		}
	}
	
	public int user_id {
		get {
			return ObscuredPrefs.GetInt("user_id", 0);
		}
		set {
			ObscuredPrefs.SetInt("user_id", value);
		}
	}
	
	public string pass {
		get {
			return ObscuredPrefs.GetString("pass", string.Empty);
		}
		set {
			ObscuredPrefs.SetString("pass", value);
		}
	}

	public string advertising_id {
		get {
			return Analytics.AdvertisingID;
		}
	}
	
	/// <summary>
	/// Defaults to true when the key has never been written.
	/// </summary>
	public bool adFree {
		get {
			return ObscuredPrefs.GetBool("adFree", true);
		}
		set {
			ObscuredPrefs.SetBool("adFree", value);
		}
	}
	
	public bool campaignAudiR8Completed {
		get {
			return ObscuredPrefs.GetBool("campaignAudiR8Completed", false);
		}
		set {
			ObscuredPrefs.SetBool("campaignAudiR8Completed", value);
		}
	}
	
	public int playerImageSyncTime {
		get {
			return ObscuredPrefs.GetInt("playerImageSize", 0);
		}
		set {
			ObscuredPrefs.SetInt("playerImageSize", value);
		}
	}
	
	/// <summary>
	/// The first read with no stored name generates one and saves it, so later reads return the
	/// same name.
	/// </summary>
	public string username {
		get {
			string name = ObscuredPrefs.GetString("name", null);
			if(name == null) {
				// Random.Range with int arguments excludes the upper bound, giving five-digit
				// suffixes 10000 to 99999.
				name = "Player" + UnityEngine.Random.Range(10000,100000);
				ObscuredPrefs.SetString("name", name);
			}
			return name;
		}
		set {
			ObscuredPrefs.SetString("name", value);
		}
	}
	
	/// <summary>
	/// Falls back to Tools.referrer when nothing is stored; an empty fallback is not saved, so the
	/// lookup is repeated on later reads until a non-empty value arrives.
	/// </summary>
	public string referrer {
		get {
			string referrerID = ObscuredPrefs.GetString("referrer", string.Empty);
			if(referrerID.Equals(string.Empty)) {
				referrerID = Tools.referrer;
				if(!referrerID.Equals(string.Empty)) ObscuredPrefs.SetString("referrer",referrerID);
			}
			return referrerID;
		}
		set {
			ObscuredPrefs.SetString("referrer", value);
		}
	}
	
	/// <summary>
	/// Cached counter; the setter writes through to prefs immediately, so an increment like
	/// launchCount++ persists at once.
	/// </summary>
	public int launchCount {
		get {
			if(_launchCount < 0) _launchCount = ObscuredPrefs.GetInt("launchCount", 0);
			return _launchCount;
		}
		set {
			_launchCount = value;
			ObscuredPrefs.SetInt("launchCount", _launchCount);
		}
	}

	public int gamePlayCount {
		get {
			if(_gamePlayCount < 0) _gamePlayCount = ObscuredPrefs.GetInt("gamePlayCount", 0);
			return _gamePlayCount;
		}
		set {
			_gamePlayCount = value;
			ObscuredPrefs.SetInt("gamePlayCount", _gamePlayCount);
		}
	}

	public bool rejectedSignIn {
		get {
			return ObscuredPrefs.GetBool("rejectedSignIn", false);
		}
		set {
			ObscuredPrefs.SetBool("rejectedSignIn", value);
		}
	}

	public bool wasSignedIn {
		get {
			return ObscuredPrefs.GetBool("wasSignedIn", false);
		}
		set {
			ObscuredPrefs.SetBool("wasSignedIn", value);
		}
	}

	public int featureUsageDailyBonus {
		get {
			return ObscuredPrefs.GetInt("featureUsageDailyBonus", 0);
		}
		set {
			ObscuredPrefs.SetInt("featureUsageDailyBonus", value);
		}
	}
	
	public int featureUsageQuests {
		get {
			return ObscuredPrefs.GetInt("featureUsageQuests", 0);
		}
		set {
			ObscuredPrefs.SetInt("featureUsageQuests", value);
		}
	}
	
	public int featureUsagePasscode {
		get {
			return ObscuredPrefs.GetInt("featureUsagePasscode", 0);
		}
		set {
			ObscuredPrefs.SetInt("featureUsagePasscode", value);
		}
	}
	
	public int featureUsageShareCar {
		get {
			return ObscuredPrefs.GetInt("featureUsageShareCar", 0);
		}
		set {
			ObscuredPrefs.SetInt("featureUsageShareCar", value);
		}
	}
	
	/// <summary>
	/// An empty string counts as loaded; only null triggers the prefs read.
	/// </summary>
	public string pushToken {
		get {
			if(_pushToken == null) _pushToken = ObscuredPrefs.GetString("pushToken", string.Empty);
			return _pushToken;
		}
		set {
			_pushToken = value;
			ObscuredPrefs.SetString("pushToken", _pushToken);
		}
	}
	
	/// <summary>
	/// pushID1 to pushID5 share one pattern: cached, defaulting to 0, written through on set;
	/// clearAll carries all five across its wipe.
	/// </summary>
	public int pushID1 {
		get {
			if((int)_pushID1 < 0) _pushID1 = ObscuredPrefs.GetInt("pushID1", 0);
			return _pushID1;
		}
		set {
			_pushID1 = value;
			ObscuredPrefs.SetInt("pushID1", _pushID1);
		}
	}
	
	public int pushID2 {
		get {
			if((int)_pushID2 < 0) _pushID2 = ObscuredPrefs.GetInt("pushID2", 0);
			return _pushID2;
		}
		set {
			_pushID2 = value;
			ObscuredPrefs.SetInt("pushID2", _pushID2);
		}
	}
	
	public int pushID3 {
		get {
			if((int)_pushID3 < 0) _pushID3 = ObscuredPrefs.GetInt("pushID3", 0);
			return _pushID3;
		}
		set {
			_pushID3 = value;
			ObscuredPrefs.SetInt("pushID3", _pushID3);
		}
	}
	
	public int pushID4 {
		get {
			if((int)_pushID4 < 0) _pushID4 = ObscuredPrefs.GetInt("pushID4", 0);
			return _pushID4;
		}
		set {
			_pushID4 = value;
			ObscuredPrefs.SetInt("pushID4", _pushID4);
		}
	}
	
	public int pushID5 {
		get {
			if((int)_pushID5 < 0) _pushID5 = ObscuredPrefs.GetInt("pushID5", 0);
			return _pushID5;
		}
		set {
			_pushID5 = value;
			ObscuredPrefs.SetInt("pushID5", _pushID5);
		}
	}

	/// <summary>
	/// Install time in Unix seconds; the first read with no stored key records the current time and
	/// saves it, so it is fixed from that moment.
	/// </summary>
	public int installTimeStamp {
		get {
			if((int)_installTimeStamp < 0) {
				// Seconds since 1970-01-01 UTC truncated to int.
				int utcTime = (int)(DateTime.UtcNow - new System.DateTime(1970,1,1)).TotalSeconds;
				_installTimeStamp = ObscuredPrefs.GetInt("installTimeStamp", utcTime);
				ObscuredPrefs.SetInt("installTimeStamp", _installTimeStamp);
			}
			return _installTimeStamp;
		}
		set {
			_installTimeStamp = value;
			ObscuredPrefs.SetInt("installTimeStamp", _installTimeStamp);
		}
	}
	
	public int adImpressions {
		get {
			return ObscuredPrefs.GetInt("interstitialImpressions", 0);
		}
		set {
			ObscuredPrefs.SetInt("interstitialImpressions", value);
		}
	}
	
	public int adClicks {
		get {
			return ObscuredPrefs.GetInt("interstitialClicks", 0);
		}
		set {
			ObscuredPrefs.SetInt("interstitialClicks", value);
		}
	}

	/// <summary>
	/// Pipe-separated list built by addPurchasedSKU; empty when nothing was bought.
	/// </summary>
	public string purchasedSKUS {
		get {
			return ObscuredPrefs.GetString("purchasedSKUS", string.Empty);
		}
	}

	public int lastFreeStoreVisitTime {
		get {
			return ObscuredPrefs.GetInt("lastFreeStoreVisitTime", 0);
		}
		set {
			ObscuredPrefs.SetInt("lastFreeStoreVisitTime", value);
		}
	}

	public int lastVersionRemindTime {
		get {
			return ObscuredPrefs.GetInt("lastVersionRemindTime", 0);
		}
		set {
			ObscuredPrefs.SetInt("lastVersionRemindTime", value);
		}
	}
	
	/// <summary>
	/// Appends with a "|" separator, except for the first SKU, e.g. "a" then "a|b"; duplicates are
	/// not filtered.
	/// </summary>
	public void addPurchasedSKU(string sku) {
		string skus = ObscuredPrefs.GetString("purchasedSKUS", string.Empty);
		if(skus.Equals(string.Empty)) {
			ObscuredPrefs.SetString("purchasedSKUS", sku);
		} else {
			ObscuredPrefs.SetString("purchasedSKUS", skus + "|" + sku);
		}
	}
	
	public int lastInterstitialDisplayTime {
		get {
			if((int)_lastInterstitialDisplayTime < 0) {
				_lastInterstitialDisplayTime = ObscuredPrefs.GetInt("lastInterstitialDisplayTime", 0);
			}
			return _lastInterstitialDisplayTime;
		}
		set {
			_lastInterstitialDisplayTime = value;
			ObscuredPrefs.SetInt("lastInterstitialDisplayTime", _lastInterstitialDisplayTime);
		}
	}

	/// <summary>
	/// True when the last display is older than the synced minimum interval, or stamped in the
	/// future (device clock moved back); e.g. with interval 120, now 1000 and last display 850, 850
	/// &lt; 880 gives true.
	/// </summary>
	public bool shouldDisplayInterstitials {
		get {
			if(lastInterstitialDisplayTime > Utilities.currentTimestamp || lastInterstitialDisplayTime < Utilities.currentTimestamp - ApplicationController.instance.syncedData.interstitialsMinInterval) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Same rule as shouldDisplayInterstitials, using the multiplayer interval from the synced
	/// data.
	/// </summary>
	public bool shouldDisplayInterstitialsForMulti {
		get {
			if(lastInterstitialDisplayTime > Utilities.currentTimestamp || lastInterstitialDisplayTime < Utilities.currentTimestamp - ApplicationController.instance.syncedData.interstitialsMinIntervalMulti) {
				return true;
			}
			return false;
		}
	}

	public int lastClaimedDailyBonusDayNumber {
		get {
			return ObscuredPrefs.GetInt("lastClaimedDailyBonusDayNumber",0);
		}
		set {
			ObscuredPrefs.SetInt("lastClaimedDailyBonusDayNumber", value);
		}
	}
	
	/// <summary>
	/// Stored as a short date string; the first read with nothing stored sets it to one day after
	/// UnbiasedTime's current time and saves it, and every read parses the string back with
	/// DateTime.Parse.
	/// </summary>
	public DateTime nextBonusDate {
		get {
			string dateString = ObscuredPrefs.GetString("nextBonusDate","-");
			if(dateString.Equals("-")) {
				dateString = UnbiasedTime.Instance.Now().AddDays(1).ToShortDateString();
				ObscuredPrefs.SetString("nextBonusDate",dateString);
			}
			return DateTime.Parse(dateString);
		}
		set {
			ObscuredPrefs.SetString("nextBonusDate", value.ToShortDateString());
		}
	}

	public float freeModeDensity {
		get {
			return ObscuredPrefs.GetFloat("freeModeDensity", 0.5f);
		}
		set {
			ObscuredPrefs.SetFloat("freeModeDensity", value);
		}
	}
	
	public float freeModeSpeed {
		get {
			return ObscuredPrefs.GetFloat("freeModeSpeed", 0.5f);
		}
		set {
			ObscuredPrefs.SetFloat("freeModeSpeed", value);
		}
	}

	/// <summary>
	/// Bumps the impression counter and stamps the time in Utilities.currentTimestamp units, which
	/// the interstitial checks above compare against.
	/// </summary>
	public void recordInterstitialDisplay() {
		adImpressions++;
		lastInterstitialDisplayTime = Utilities.currentTimestamp;
	}
	
	/// <summary>
	/// Nullable cache: null means not loaded; the flag defaults to true, so the tutorial shows
	/// until explicitly turned off.
	/// </summary>
	public bool shouldDisplayTutorialForControls {
		get {
			if(_shouldDisplayTutorialForControls == null) _shouldDisplayTutorialForControls = ObscuredPrefs.GetBool("tutorialControls", true);
			return _shouldDisplayTutorialForControls == true;
		}
		set {
			// Prefs are written only when the value differs from the cache, which is why clearAll
			// resets this cache before restoring it.
			if(_shouldDisplayTutorialForControls != value) {
				_shouldDisplayTutorialForControls = value;
				ObscuredPrefs.SetBool("tutorialControls", value);
			}
		}
	}
	
	public bool shouldDisplayTutorialForHighSpeed {
		get {
			if(_shouldDisplayTutorialForHighSpeed == null) _shouldDisplayTutorialForHighSpeed = ObscuredPrefs.GetBool("tutorialHighSpeed", true);
			return _shouldDisplayTutorialForHighSpeed == true;
		}
		set {
			if(_shouldDisplayTutorialForHighSpeed != value) {
				_shouldDisplayTutorialForHighSpeed = value;
				ObscuredPrefs.SetBool("tutorialHighSpeed", value);
			}
		}
	}
	
	
	public bool shouldDisplayTutorialForSlowMotion {
		get {
			return ObscuredPrefs.GetBool("tutorialSlowMotion", true);
		}
		set {
			ObscuredPrefs.SetBool("tutorialSlowMotion", value);
		}
	}
	
	public bool shouldDisplayTutorialForNitro {
		get {
			return ObscuredPrefs.GetBool("tutorialNitro", true);
		}
		set {
			ObscuredPrefs.SetBool("tutorialNitro", value);
		}
	}
	
	public int highscoreForOneWay {
		get {
			return ObscuredPrefs.GetInt("highscoreForOneWay", 0);
		}
		set {
			// Setters keep the maximum of the new and stored value, so a lower score never
			// overwrites a higher one; the same holds for the other three highscores.
			ObscuredPrefs.SetInt("highscoreForOneWay", Mathf.Max(value,highscoreForOneWay));
		}
	}
	
	public int highscoreForTwoWay {
		get {
			return ObscuredPrefs.GetInt("highscoreForTwoWay", 0);
		}
		set {
			ObscuredPrefs.SetInt("highscoreForTwoWay", Mathf.Max(value,highscoreForTwoWay));
		}
	}
	
	public int highscoreForTimeAttack {
		get {
			return ObscuredPrefs.GetInt("highscoreForTimeAttack", 0);
		}
		set {
			ObscuredPrefs.SetInt("highscoreForTimeAttack", Mathf.Max(value,highscoreForTimeAttack));
		}
	}
	
	public float highscoreForMaxDistance {
		get {
			return ObscuredPrefs.GetFloat("highscoreForMaxDistance", 0);
		}
		set {
			ObscuredPrefs.SetFloat("highscoreForMaxDistance", Mathf.Max(value,highscoreForMaxDistance));
		}
	}

	/// <summary>
	/// Per-distance best times stored under "highScoreMultiplayer" plus the km number; 0 means no
	/// time recorded.
	/// </summary>
	public float getHighScoreForDistance(int km) {
		return ObscuredPrefs.GetFloat("highScoreMultiplayer"+km, 0);
	}
	
	public bool setHighScoreForDistance(int km, float time) {
		float s = getHighScoreForDistance(km);
		// Lower time is better: a stored 0 or any faster time is saved and returns true, e.g.
		// stored 95.2 and new 93.0 saves and returns true.
		if(s == 0 || time < s) {
			ObscuredPrefs.SetFloat("highScoreMultiplayer"+km, time);
			return true;
		}
		return false;
	}
	
	public bool isOfferAppStarted(string package) {
		return ObscuredPrefs.GetBool("offerAppStarted"+package, false);
	}
	
	public void setOfferAppStarted(string package, bool started) {
		ObscuredPrefs.SetBool("offerAppStarted"+package, started);
	}
	
	public string offerAppCompleted {
		get {
			return ObscuredPrefs.GetString("offerApp", string.Empty);
		}
		set {
			ObscuredPrefs.SetString("offerApp", value);
		}
	}
	
	/// <summary>
	/// Checks whether the package string occurs anywhere in the colon-joined offerAppCompleted
	/// text.
	/// </summary>
	public bool isOfferAppCompleted(string package) {
		return !(offerAppCompleted.IndexOf(package, StringComparison.Ordinal) == -1);
	}
	
	/// <summary>
	/// Appends ":" plus the package, so the stored text begins with a colon after the first call.
	/// </summary>
	public void setOfferAppCompleted(string package) {
		offerAppCompleted = offerAppCompleted + ":" + package;
	}
	
	public bool offerFacebookCompleted {
		get {
			return ObscuredPrefs.GetBool("offerFBComplete", false);
		}
		set {
			ObscuredPrefs.SetBool("offerFBComplete", value);
		}
	}
	
	public bool offerTwitterCompleted {
		get {
			return ObscuredPrefs.GetBool("offerTwitterComplete", false);
		}
		set {
			ObscuredPrefs.SetBool("offerTwitterComplete", value);
		}
	}
	
	public bool offerSigninCompleted {
		get {
			return ObscuredPrefs.GetBool("offerGoogleComplete", false);
		}
		set {
			ObscuredPrefs.SetBool("offerGoogleComplete", value);
		}
	}
	
	public bool offerRateCompleted {
		get {
			return ObscuredPrefs.GetBool("offerRateComplete", false);
		}
		set {
			ObscuredPrefs.SetBool("offerRateComplete", value);
		}
	}
	
	/// <summary>
	/// Available while fewer than 5 mail records fall within the last 24 hours.
	/// </summary>
	public bool offerMailAvailable {
		get {
			return batchEmailCountForToday < 5;
		}
	}

	public bool offerPlusOneCompleted {
		get {
			return ObscuredPrefs.GetBool("offerPlusOneComplete", false);
		}
		set {
			ObscuredPrefs.SetBool("offerPlusOneComplete", value);
		}
	}

	public bool offerMultiplayerCompleted {
		get {
			return ObscuredPrefs.GetBool("offerMultiplayerCompleted", false);
		}
		set {
			ObscuredPrefs.SetBool("offerMultiplayerCompleted", value);
		}
	}
	
	public string lastSelectedCarModel {
		get {
			return ObscuredPrefs.GetString("lastSelectedCarModel", "honda_pcx_125");
		}
		set {
			ObscuredPrefs.SetString("lastSelectedCarModel", value);
		}
	}
	
	/// <summary>
	/// A car counts as owned if it is the built-in default model, has a purchase flag, or still has
	/// free hours left; the last check may delete an expired free-period key as a side effect.
	/// </summary>
	public bool isCarPurchased(string carModel) {
		return carModel.Equals("honda_pcx_125") || ObscuredPrefs.GetBool("carPurchased_"+carModel, false) || hoursLeftForFreeCar(carModel) > 0;
	}
	
	/// <summary>
	/// Counts over ApplicationController's car list using each car's isPurchased, not this class's
	/// keys directly.
	/// </summary>
	public int getPurchasedCarCount() {
		int count = 0;
		for(int i=0;i<ApplicationController.instance.cars.Count;i++) {
			if(ApplicationController.instance.cars[i].isPurchased)
				count++;
		}
		return count;
	}
	
	public int miniGameSpinCount {
		get {
			return ObscuredPrefs.GetInt("miniGameSpinCount",0);
		}
		set {
			ObscuredPrefs.SetInt("miniGameSpinCount",value);
		}
	}
	
	public bool guaranteedCarWon {
		get {
			return ObscuredPrefs.GetBool("guaranteedCarWon", false);
		}
		set {
			ObscuredPrefs.SetBool("guaranteedCarWon", value);
		}
	}
	
	/// <summary>
	/// The purchase flag is always saved; the buy event and car-count achievements (3, 5, 8) are
	/// only processed while signed in.
	/// </summary>
	public void setCarPurchased(string carModel, bool isPurchased) {
		ObscuredPrefs.SetBool("carPurchased_"+carModel, isPurchased);
		if(isPurchased && PGS.IsSignedIn) {
			PGS.IncrementEvent("<EVENT_ID_BUY_CAR>", 1);
			if(getPurchasedCarCount() >= 3 ) Achievements.prepareAchievementForUnlock("<ACHIEVEMENT_ID_CAR_3>");
			if(getPurchasedCarCount() >= 5 ) Achievements.prepareAchievementForUnlock("<ACHIEVEMENT_ID_CAR_5>");
			if(getPurchasedCarCount() >= 8 ) Achievements.prepareAchievementForUnlock("<ACHIEVEMENT_ID_CAR_8>");
			Achievements.unlockPendingAchievements();
		}
	}
	
	public int getLastSelectedColorForCar(string carModel) {
		return ObscuredPrefs.GetInt("carLastSelectedColor_"+carModel, 0);
	}
	
	public void setLastSelectedColorForCar(string carModel, int index) {
		ObscuredPrefs.SetInt("carLastSelectedColor_"+carModel, index);
	}
	
	public int getLastSelectedDecalForCar(string carModel) {
		return ObscuredPrefs.GetInt("carLastSelectedDecal_"+carModel, 0);
	}
	
	public void setLastSelectedDecalForCar(string carModel, int index) {
		ObscuredPrefs.SetInt("carLastSelectedDecal_"+carModel, index);
	}
	
	public int getLastSelectedTiresForCar(string carModel) {
		return ObscuredPrefs.GetInt("carLastSelectedTires_"+carModel, 0);
	}
	
	public void setLastSelectedTiresForCar(string carModel, int index) {
		ObscuredPrefs.SetInt("carLastSelectedTires_"+carModel, index);
	}
	
	/// <summary>
	/// "_EMPTY_" stands for "never set": the first read stores and returns a fixed default plate.
	/// </summary>
	public string getPlateForCar(string carModel) {
		string value = ObscuredPrefs.GetString("carPlate_"+carModel, "_EMPTY_");
		if(value.Equals("_EMPTY_")) {
			setPlateForCar(carModel , "GARNODOR");
			return "GARNODOR";
		}
		return value;
	}
	
	public void setPlateForCar(string carModel, string newPlate) {
		ObscuredPrefs.SetString("carPlate_"+carModel, newPlate);
	}
	
	public void setCarFreeUntil(string carModel, int untilTimeStamp) {
		ObscuredPrefs.SetInt("carFree_"+carModel, untilTimeStamp);
	}
	
	/// <summary>
	/// Returns whole hours left of a free period, rounded up; 0 if none was set or it has expired,
	/// and an expired key is deleted.
	/// </summary>
	public int hoursLeftForFreeCar(string carModel) {
		int until = ObscuredPrefs.GetInt("carFree_"+carModel, 0);
		int currentTimestamp = (int)(DateTime.UtcNow - new System.DateTime(1970,1,1)).TotalSeconds;
		if(until == 0) return 0;
		if(until < currentTimestamp) {
			ObscuredPrefs.DeleteKey("carFree_"+carModel);
			return 0;
		}
		// E.g. 3,601 seconds left gives 1.0003 hours, rounded up to 2.
		return Mathf.CeilToInt((until-currentTimestamp)/3600.0f);
	}
	
	public int getMaxSpeedUpgradeLevelForCar(string carModel) {
		return ObscuredPrefs.GetInt("carMaxSpeed_"+carModel, 0);
	}
	
	public int getBrakingUpgradeLevelForCar(string carModel) {
		return ObscuredPrefs.GetInt("carBrakingSpeed_"+carModel, 0);
	}
	
	public int getHandlingUpgradeLevelForCar(string carModel) {
		return ObscuredPrefs.GetInt("carStrafeSpeed_"+carModel, 0);
	}
	
	public int getAccelerationUpgradeLevelForCar(string carModel) {
		return ObscuredPrefs.GetInt("carAcceleration_"+carModel, 0);
	}
	
	public int getNitroUpgradeLevelForCar(string carModel) {
		return ObscuredPrefs.GetInt("carNitro_"+carModel, 0);
	}
	
	public void increaseMaxSpeedUpgradeLevel(string carModel) {
		ObscuredPrefs.SetInt("carMaxSpeed_"+carModel, getMaxSpeedUpgradeLevelForCar(carModel)+1);
	}
	
	public void increaseBrakingSpeedUpgradeLevel(string carModel) {
		ObscuredPrefs.SetInt("carBrakingSpeed_"+carModel, getBrakingUpgradeLevelForCar(carModel)+1);
	}
	
	public void increaseStrafeSpeedUpgradeLevel(string carModel) {
		ObscuredPrefs.SetInt("carStrafeSpeed_"+carModel, getHandlingUpgradeLevelForCar(carModel)+1);
	}
	
	public void increaseAccelerationUpgradeLevel(string carModel) {
		ObscuredPrefs.SetInt("carAcceleration_"+carModel, getAccelerationUpgradeLevelForCar(carModel)+1);
	}
	
	public void increaseNitroUpgradeLevel(string carModel) {
		ObscuredPrefs.SetInt("carNitro_"+carModel, getNitroUpgradeLevelForCar(carModel)+1);
	}
	
	/// <summary>
	/// Reads the list of owned item indices for this car and item type.
	/// </summary>
	public bool isGarageItemPurchased(string carModel, GarageItem item) {
		List<int> itemList = ObscuredPrefs.GetList<List<int>>("carItems_"+carModel+"_"+item.type);
		// Adding 0 makes index 0 always count as purchased, even for an empty list.
		itemList.Add(0);
		if(itemList.IndexOf(item.index) >= 0) return true;
		return false;
	}
	
	public void setGarageItemPurchased(string carModel, GarageItem item) {
		ObscuredPrefs.AddListItem("carItems_"+carModel+"_"+item.type, item.index);
	}
	
	public string lastSelectedLevel {
		get {
			return ObscuredPrefs.GetString("lastSelectedLevel", string.Empty);
		}
		set {
			ObscuredPrefs.SetString("lastSelectedLevel", value);
		}
	}
	
	public string lastSelectedGameMode {
		get {
			return ObscuredPrefs.GetString("lastSelectedGameMode", string.Empty);
		}
		set {
			ObscuredPrefs.SetString("lastSelectedGameMode", value);
		}
	}
	
	/// <summary>
	/// "village" is always unlocked; other levels need their stored flag.
	/// </summary>
	public bool isLevelUnlocked(string levelID) {
		if(levelID == "village") return true;
		return ObscuredPrefs.GetBool("levelUnlocked_"+levelID);
	}
	
	public void unlockLevel(string levelID) {
		ObscuredPrefs.SetBool("levelUnlocked_"+levelID, true);
	}
	
	/// <summary>
	/// The first read with no stored value uses Utilities.calculateDeviceQualityLevel; the setter
	/// writes and notifies only when the level changes.
	/// </summary>
	public int qualityLevel {
		get {
			if(_qualityLevel < 0) _qualityLevel = ObscuredPrefs.GetInt("qualityLevel",Utilities.calculateDeviceQualityLevel());
			return _qualityLevel;
		}
		set {
			if(_qualityLevel != value) {
				_qualityLevel = value;
				ObscuredPrefs.SetInt("qualityLevel", _qualityLevel);
				if(qualityChanged != null) qualityChanged(_qualityLevel);
			}
		}
	}
	
	public bool isPromotionPromoted(string id) {
		return ObscuredPrefs.GetBool("isPromotionPromoted"+id, false);
	}
	
	public void setPromotionPromoted(string id, bool isPromoted) {
		ObscuredPrefs.SetBool("isPromotionPromoted"+id, isPromoted);
	}

	public string getPriceOf(string sku) {
		return ObscuredPrefs.GetString("skuPrice"+sku, null);
	}
	
	public void setPriceOf(string sku, string price) {
		ObscuredPrefs.SetString("skuPrice"+sku, price);
	}
	
	/// <summary>
	/// Enum stored as its int; the setter writes and fires controlChanged on every assignment, as
	/// do accelerationMode and cameraMode.
	/// </summary>
	public ControlMode controlMode {
		get {
			return (ControlMode)ObscuredPrefs.GetInt("controlMode", (int)Utilities.defaultControlMode);
		}
		set {
			ObscuredPrefs.SetInt("controlMode", (int)value);
			if(controlChanged != null) controlChanged();
		}
	}
	
	public AccelerationMode accelerationMode {
		get {
			return (AccelerationMode)ObscuredPrefs.GetInt("accelerationMode", (int)AccelerationMode.DIGITAL);
		}
		set {
			ObscuredPrefs.SetInt("accelerationMode", (int)value);
			if(accelerationChanged != null) accelerationChanged();
		}
	}
	
	public CameraMode cameraMode {
		get {
			return (CameraMode)ObscuredPrefs.GetInt("cameraMode", (int)CameraMode.HOOD);
		}
		set {
			ObscuredPrefs.SetInt("cameraMode", (int)value);
			if(cameraChanged != null) cameraChanged();
		}
	}
	
	/// <summary>
	/// -1.0f marks "not loaded"; the default volume is 1.0. The setter writes and notifies only
	/// when the value changes; sensitivity and musicVolume follow the same pattern.
	/// </summary>
	public float sfxVolume {
		get {
			if(_sfxVolume == -1.0f) _sfxVolume = ObscuredPrefs.GetFloat("sfx", 1.0f);
			return _sfxVolume;
		}
		set {
			if(_sfxVolume != value) {
				_sfxVolume = value;
				ObscuredPrefs.SetFloat("sfx", value);
				if(sfxVolumeChanged != null) sfxVolumeChanged(value);
			}
		}
	}
	
	public float sensitivity {
		get {
			if(_sensitivity == -1.0f) _sensitivity = ObscuredPrefs.GetFloat("sensitivity", 6.0f);
			return _sensitivity;
		}
		set {
			if(_sensitivity != value) {
				_sensitivity = value;
				ObscuredPrefs.SetFloat("sensitivity", value);
				if(sensitivityChanged != null) sensitivityChanged(value);
			}
		}
	}
	
	public float musicVolume {
		get {
			if(_musicVolume == -1.0f) _musicVolume = ObscuredPrefs.GetFloat("music", 1.0f);
			return _musicVolume;
		}
		set {
			if(_musicVolume != value) {
				_musicVolume = value;
				ObscuredPrefs.SetFloat("music", value);
				if(musicVolumeChanged != null) musicVolumeChanged(value);
			}
		}
	}
	
	/// <summary>
	/// Deletes all prefs but keeps bonus timing, install time, offer and tutorial flags, push IDs
	/// and account credentials; everything is read into locals before the wipe and written back
	/// afterwards.
	/// </summary>
	public void clearAll() {
		// Reading through the getters fills any caches still at their sentinel, so the saved
		// values are the real ones, not the markers.
		DateTime date = nextBonusDate;
		int claimedDay = lastClaimedDailyBonusDayNumber;
		int tstamp = installTimeStamp;
		bool plusOned = offerPlusOneCompleted;
		bool googleD = offerSigninCompleted;
		bool fbD = offerFacebookCompleted;
		bool twitterD = offerTwitterCompleted;
		bool rateD = offerRateCompleted;
		bool tutorialControls = shouldDisplayTutorialForControls;
		bool tutorialHighSpeed = shouldDisplayTutorialForHighSpeed;
		bool tutorialNitro = shouldDisplayTutorialForNitro;
		bool tutorialSlowMotion = shouldDisplayTutorialForSlowMotion;
		int _pID1 = pushID1;
		int _pID2 = pushID2;
		int _pID3 = pushID3;
		int _pID4 = pushID4;
		int _pID5 = pushID5;
		string appOffers = offerAppCompleted;
		int u_I = user_id;
		string pass_ = pass;
		// The cached values go with the prefs they came from.
		_coins = _tickets = _lastInterstitialDisplayTime = (ObscuredInt) (-1);
		_launchCount = _gamePlayCount = _qualityLevel = -1;
		_sfxVolume = _sensitivity = _musicVolume = -1.0f;
		_pushToken = null;
		_shouldDisplayTutorialForControls = _shouldDisplayTutorialForHighSpeed = null;
		// After this, unrestored keys fall back to their getter defaults, e.g. coins and tickets
		// return to their fixed defaults on the next read.
		ObscuredPrefs.DeleteAll();
		// Restoring through the setters writes each value back to prefs and refreshes the caches
		// just reset above.
		nextBonusDate = date;
		installTimeStamp = tstamp;
		lastClaimedDailyBonusDayNumber = claimedDay;
		offerRateCompleted = rateD;
		offerFacebookCompleted = fbD;
		offerTwitterCompleted = twitterD;
		offerSigninCompleted = googleD;
		offerPlusOneCompleted = plusOned;
		offerAppCompleted = appOffers;
		shouldDisplayTutorialForControls = tutorialControls;
		shouldDisplayTutorialForHighSpeed = tutorialHighSpeed;
		shouldDisplayTutorialForSlowMotion = tutorialSlowMotion;
		shouldDisplayTutorialForNitro = tutorialNitro;
		pushID1 = _pID1;
		pushID2 = _pID2;
		pushID3 = _pID3;
		pushID4 = _pID4;
		pushID5 = _pID5;
		user_id = u_I;
		pass = pass_;
	}
}

using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using UnityEngine;
using System.Collections;
using System.Reflection;

[Serializable()]
public class SyncedData {
	
	public List<ExitApp> exitApps;
	public List<MultiPlayerGameType> gameTypes;
	public List<Promotion> promotions;
	public StarterPackData  starterPack;
	public List<FreeOfferData> freeOffers;
	public List<string> skus;
	
	public int interstitialsMinInterval;
	public int interstitialsMinIntervalMulti;
	
	public string campaignAudiR8Link;
	public int campaignAudiR8Count;
	
	public bool videosEnabled;
	public bool multiplayerEnabled;
	public bool mailInviteEnabled;
	public bool newVersion;
	public int multiplayerCarLimit;
	public float admobCPC;
	public float rematchMaxDiff;
	public float rematchPercent;
	public int freeCoinsForMultiplayer;
	
	public int emailBatchInterval;
	
	public string countryCode;
	public string countryName;
	
	public int versionCode;
	
	
	private bool isReady;
	private bool isSyncing;
	
	public delegate void offersChangedHandler();
	public static event offersChangedHandler offersChanged;
	
	public delegate void exitAppsChangedHandler();
	public static event exitAppsChangedHandler exitAppsChanged;
	
	public delegate void campaignsChangedHandler();
	public static event campaignsChangedHandler campaignsChanged;
	
	public delegate void videoSettingsChangedHandler();
	public static event videoSettingsChangedHandler videoSettingsChanged;
	
	public delegate void settingsReadyHandler();
	public static event settingsReadyHandler settingsReady;
	
	public delegate void skusChangedHandler();
	public static event skusChangedHandler skusChanged;
	
	public delegate void userIDChangedHandler();
	public static event userIDChangedHandler userIDChanged;
	
	public void Init(){
		
		string jsonString = ObscuredPrefs.GetString("settings");
		
		if(jsonString!=string.Empty){
			try {
			
				SyncedData loadedData = JsonConvert.DeserializeObject<SyncedData>(jsonString);
			
				if(loadedData.versionCode >= versionCode){
					SetValuesWithObject(loadedData);
				}else{
					ObscuredPrefs.DeleteKey("settings");
				}
		
			}catch{
				Debug.Log("Settings deserilization error");
			}
		}
		
		isReady = true;
		
		SyncWithWeb(SyncType.ALL);
		
	}
	
	void SetValuesWithObject(SyncedData data){
	
		System.Type itemType = this.GetType();
		FieldInfo[] itemFields = itemType.GetFields();
		
		// determine events invoke
		bool skusChgd = false;
		bool freeOffersChgd = false;
		bool exitAppsChgd = false;
		bool campaignChgd = false;
		bool videoChgd = false;
		
		foreach(FieldInfo field in itemFields) {
			
			object oldVal = field.GetValue(this);
			object newVal = field.GetValue(data);
			
			string oldStr = JsonConvert.SerializeObject(oldVal);
			string newStr = JsonConvert.SerializeObject(newVal);
			
			if(isReady)
			{
				if(!skusChgd && field.Name.Equals("skus") && !oldStr.Equals(newStr))
					skusChgd = true;
				else if(!exitAppsChgd && field.Name.Equals("exitApps") && !oldStr.Equals(newStr))
					exitAppsChgd = true;
				else if(!freeOffersChgd && field.Name.Equals("freeOffers") && !oldStr.Equals(newStr))
					freeOffersChgd = true;
				else if(!campaignChgd && field.Name.StartsWith("campaign") && !oldStr.Equals(newStr))
					campaignChgd = true;
				else if(!videoChgd && field.Name.Equals("videosEnabled") && !oldStr.Equals(newStr))
					videoChgd = true;
			}
			
			if(newVal!=null) field.SetValue(this, newVal);
			
		}
		
		if(skusChgd && skusChanged!=null)
			skusChanged();
		
		if(freeOffersChgd && offersChanged!=null )
			offersChanged();
		
		if(exitAppsChgd && exitAppsChanged!=null )
			exitAppsChanged();
		
		if(campaignChgd && campaignsChanged!=null )
			campaignsChanged();
		
		if(videoChgd && videoSettingsChanged!=null )
			videoSettingsChanged();
		
	}
	
	
	public static WWWForm FormData(SyncType syncType){
		
	
		WWWForm form = new WWWForm();
		
		form.AddField("user_id",DataController.instance.user_id);
		form.AddField("pass",DataController.instance.pass);
		form.AddField("uuid",SystemInfo.deviceUniqueIdentifier);
		
		#if UNITY_ANDROID
		form.AddField("os","android");
		
		if(GarnodorTools.PGS.IsSignedIn){
			form.AddField("gpgs_id",GarnodorTools.PGS.GetLocalPlayerInfo().playerId);
		}
		
		#elif UNITY_WINRT
			#if UNITY_METRO
			form.AddField("os","wp8.1");
			#else
			form.AddField("os","wp8");
			#endif
		#elif UNITY_IPHONE
		form.AddField("os","ios");
		#endif
		
		
		form.AddField("sync_type",syncType.ToString());
		form.AddField("name",DataController.instance.username);
		form.AddField("wins",DataController.instance.wins);
		form.AddField("token",DataController.instance.pushToken);
		form.AddField("launchcount",DataController.instance.launchCount);
		form.AddField("coins",DataController.instance.coins);
		form.AddField("purchased_skus",DataController.instance.purchasedSKUS);
		
		
		form.AddField("offer_app_completed",DataController.instance.offerAppCompleted);
		form.AddField("tickets",DataController.instance.tickets);
		
		foreach(CarData car in ApplicationController.instance.cars){
			if(car.isPurchased){
				form.AddField("cars[]",car.model);
			}
		}
	
	
		form.AddField("minigame_spin_count",DataController.instance.miniGameSpinCount);
		
		
		form.AddField("advertising_id",DataController.instance.advertising_id);
		form.AddField("ad_impressions",DataController.instance.adImpressions);
		form.AddField("ad_clicks",DataController.instance.adClicks);
		form.AddField("referrer",DataController.instance.referrer);
		form.AddField("language",I2.Loc.LocalizationManager.CurrentLanguageCode);
		
		form.AddField("version",Constants.versionCode);
		
		form.AddField("quality",DataController.instance.qualityLevel);
		
		form.AddField("coin_transactions",DataController.instance.latestCointransactions);
			
		return form;
		
	}
	
	public void SyncWithWeb(SyncType syncType){
 		
 		ApplicationController.instance.StartCoroutine(WaitAndSync(syncType));
 		
 	}
	
 	public IEnumerator WaitAndSync(SyncType syncType){
 		
 		while(isSyncing){
 			yield return new WaitForSeconds(0.5f);
 		}
 		
 		ApplicationController.instance.StartCoroutine(SyncWithWebEnumerator(syncType));
 	}
 	
	public IEnumerator SyncWithWebEnumerator(SyncType syncType){
		
		isSyncing = true;
		
		WWWForm form = FormData(syncType);
		
		WWW www = new WWW("https://racing-api.example/cmd/sync",form);
		
		yield return www;
		
		if(www.error==null){
		
			try {
				
				SyncData jsonData = JsonConvert.DeserializeObject<SyncData>(www.text);
				
				if(jsonData!=null){
					
				
					if(syncType!=SyncType.USER && jsonData.settings!=null)
					{
							ObscuredPrefs.SetString("settings",JsonConvert.SerializeObject(jsonData.settings));
							SetValuesWithObject(jsonData.settings);
					}
					
					if(syncType!=SyncType.SETTINGS){
						if(jsonData.userID>0 && DataController.instance.user_id!=jsonData.userID)
						{
							DataController.instance.user_id = jsonData.userID;
							if(userIDChanged!=null) userIDChanged();
						}
						if(jsonData.pass!=null) DataController.instance.pass = jsonData.pass;
					}
				}else{
	 				Debug.Log("gecersiz settings datasi");
 				}
			} catch(Exception e){
				Debug.Log(e.Message);
			}
		}
		
		isSyncing = false;
	}
}

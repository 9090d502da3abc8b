/*
 * Keeps one controller alive across scenes and turns store, sign-in, quest, purchase and push
 * events into changes on DataController.instance, popups, analytics and web syncs. Awake keeps the
 * first instance and destroys later copies. Start runs init once per process, guarded by the
 * static didInitExecute flag. Inventory flows from queryInventory through queryInventorySucceeded
 * into the static storeItems list, which getSKUInfo and purchase verification read later. Sign-in
 * state lives in static fields and is broadcast through profileChanged, and through
 * profileImageChanged once an avatar loads. Static ad helpers gate banners and interstitials on
 * the adFree flag.
 */
using GarnodorTools;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;

public class ApplicationController : MonoBehaviour
{
    public Color[] bodyColors;
    public Color[] tireColors;

    /// <summary>
    /// getCarWithModel searches this list by model. init writes each car's position here into its
    /// index field, so the list order sets the car indices.
    /// </summary>
    public List<CarData> cars;
	public SyncedData syncedData;
    public StoreData storedata;

    public static string selectedCar = "kawasaki_ninja_zx10r";
    public static string selectedLevel = "desert";

    public static bool shouldForwardToRooms;
    public static bool shouldForwardToStore;
    /// <summary>
    /// Static, so it outlives the duplicate controllers destroyed in Awake and limits init to one
    /// run per process.
    /// </summary>
    public static bool didInitExecute;

    /*social*/
    public static bool isLoggedIn;
    /// <summary>
    /// Set on sign-in. updatePicture downloads it into playerImageTexture.
    /// </summary>
    public static string playerImageURL;
    public static Texture2D playerImageTexture;

    /*GoogleIAB*/
    public static bool inventoryReady;
    public static GameType gameType;
    public static LaneType laneType;

    public delegate void profileChangedDelegate();
    /// <summary>
    /// Raised on sign-in, sign-out and test login. This controller subscribes onProfileChanged
    /// itself, so each raise while it is enabled also starts a user sync.
    /// </summary>
    public static event profileChangedDelegate profileChanged;
    public delegate void profileImageChangedDelegate();
    public static event profileImageChangedDelegate profileImageChanged;
    public delegate void pricesChangedDelegate();
    /// <summary>
    /// Raised after queryInventorySucceeded rebuilds storeItems and the stored prices.
    /// </summary>
    public static event pricesChangedDelegate pricesChanged;

    public GameObject menuSoundControllerPrefab;

    public static float lastAuthenticationAttempt;

    /*IAP*/
    public static List<StoreItem> storeItems;

    /// <summary>
    /// Set by the first Awake. The static helpers here, such as getCarWithModel and bannerClicked,
    /// dereference it, so they need that Awake to have run first.
    /// </summary>
    public static ApplicationController instance;

    public List<iPhoneGeneration> lowEndiPhones;

    /* tracking start*/
    public static bool isFirstLaunch;
    /* tracking end*/
    
    public static CarData getCarWithModel(string model)
    {
        // Linear scan by model string. Returns the first match, or null when no car has that
        // model.
        foreach (var car in instance.cars)
        {
            if (car.model == model)
            {
                return car;
            }
        }
        return null;
    }

    void Awake()
    {
        // A controller from an earlier scene already exists, so this copy destroys itself and
        // returns before it sets instance or initialises syncedData.
        if (instance)
        {
            DestroyObject(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        instance = this;
		// Initialised in Awake, before Start's init reads syncedData.skus to query inventory.
		syncedData.Init();
		settingsReady();
    }

    void Start()
    {      
        if (!didInitExecute)
        {
            didInitExecute = true;
            init();
        }
    }

    void OnEnable()
    {
        // skusChanged reruns queryInventory whenever the synced SKU list changes.
        SyncedData.skusChanged += queryInventory;

        GarnodorManager.queryInventorySucceededEvent += queryInventorySucceeded;
        GarnodorManager.authenticationSucceededEvent += authenticationSucceeded;
        GarnodorManager.authenticationFailedEvent += authenticationFailed;
        GarnodorManager.userSignedOutEvent += userSignedOut;

        GarnodorManager.questCompletedEvent += questCompleted;
        GarnodorManager.questClaimedRewardsForQuestMilestoneEvent += questClaimed;

        GarnodorManager.purchaseSucceededEvent += trackSucceededPurchase;
        GarnodorManager.purchaseFailedEvent += trackFailedPurchase;

        GarnodorManager.pushRegistrationCompleteEvent += pushRegistrationComplete;
        GarnodorManager.referrerReceivedEvent += referrerReceived;
        GarnodorManager.pushNotificationReceivedEvent += pushNotificationReceived;
        profileChanged += onProfileChanged;
    }

    void OnDisable()
    {
        // Removes each handler attached in OnEnable, so a disabled controller stops receiving
        // static events.
        SyncedData.skusChanged -= queryInventory;

        GarnodorManager.queryInventorySucceededEvent -= queryInventorySucceeded;
        GarnodorManager.authenticationSucceededEvent -= authenticationSucceeded;
        GarnodorManager.authenticationFailedEvent -= authenticationFailed;
        GarnodorManager.userSignedOutEvent -= userSignedOut;

        GarnodorManager.questCompletedEvent -= questCompleted;
        GarnodorManager.questClaimedRewardsForQuestMilestoneEvent -= questClaimed;

        GarnodorManager.purchaseSucceededEvent -= trackSucceededPurchase;
        GarnodorManager.purchaseFailedEvent -= trackFailedPurchase;

        GarnodorManager.pushRegistrationCompleteEvent -= pushRegistrationComplete;
        GarnodorManager.referrerReceivedEvent -= referrerReceived;
        GarnodorManager.pushNotificationReceivedEvent -= pushNotificationReceived;
        profileChanged -= onProfileChanged;
    }

    void trackSucceededPurchase(Purchase purchase)
    {
        // The SKU is recorded as purchased at once. The coroutine does the analytics and the
        // ad-free update only after the server answers.
        StartCoroutine(checkPurchaseSignature(purchase.originalJson, purchase.signature, purchase.productId, purchase.orderId));
        DataController.instance.addPurchasedSKU(purchase.productId);
    }

    IEnumerator checkPurchaseSignature(string originalJson, string signature, string productId, string orderId)
    {
        // Posts the store's JSON and signature with the user and advertising ids. Only an
        // error-free reply whose body is exactly OK goes on.
        WWWForm form = new WWWForm();

        form.AddField("signature", signature);
        form.AddField("json", originalJson);
        form.AddField("user_id", DataController.instance.user_id);
        form.AddField("advertising_id", DataController.instance.advertising_id);

        var www = new WWW("https://motoracing.garnodor.mobi/cmd/verifypurchase", form);
        yield return www;

        if (www.error != null || www.text != "OK")
        {
            yield break;
        }

        // Price info comes from storeItems, so nothing is logged when inventory has not been
        // queried yet or the SKU is unknown.
        var skuInfo = getSKUInfo(productId);

        if (skuInfo != null)
        {
            Analytics.LogItem(orderId, "IAP", skuInfo.price, skuInfo.currencyCode, skuInfo.name, skuInfo.sku);
            CoinPackData cData = storedata.getCoinPackWithID(skuInfo.sku);
            TicketPackData tData = storedata.getTicketPackWithID(skuInfo.sku);
            // Buying any coin or ticket pack flagged adFree turns ads off. A SKU that matches
            // neither pack leaves the flag unchanged.
            if ((cData != null && cData.adFree) || (tData != null && tData.adFree))
            {
                DataController.instance.adFree = true;
            }
        }
    }

    void trackFailedPurchase(string message, int i)
    {
		// The integer argument is ignored; only the message reaches analytics.
		Analytics.LogEvent("Paid Store","Purchase Failed" , message);
    }

    void onProfileChanged()
    {
        syncedData.SyncWithWeb(SyncType.USER);
    }

    void queryInventory()
    {
        // An empty SKU list skips the store query entirely.
        if (syncedData.skus.Count > 0)
        {
            IAB.queryInventory(syncedData.skus.ToArray());
        }
    }

    void questClaimed(QuestMilestone milestone)
    {
        // Reward kinds are tested in order: coins, then free car, then unlock, then tickets. Only
        // the first matching key is granted.
        var data = Extensions.dictionaryFromJson(milestone.rewardData);
        if (data.ContainsKey("coins"))
        {         
            // The value goes through ToString and then int.Parse, so a non-integer reward throws
            // here.
            var amount = int.Parse(data["coins"].ToString());
            DataController.instance.addCoins(amount, 
                            DataController.CoinTransactionType.QUEST);
            PopupController.display(ScriptLocalization.congratulations, ScriptLocalization.coinsaddedforquest.Replace("%1", amount.ToString()));
            PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        }
        else if (data.ContainsKey("freeCar") && data.ContainsKey("freeDuration"))
        {
            var model = data["freeCar"].ToString();
            var duration = int.Parse(data["freeDuration"].ToString());
            // Current Unix seconds. For example, freeDuration 7200 gives end = now + 7200 and
            // hours = RoundToInt(7200 / 3600f) = 2, which the popup shows.
            var now = (int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;
            var end = duration + now;
            int hours = Mathf.RoundToInt(duration / 3600f);
            DataController.instance.setCarFreeUntil(model, end);
            FreeCarPopupController.display(model, hours);
        }
        else if (data.ContainsKey("unlockCar"))
        {
            var model = data["unlockCar"].ToString();
            CarData car = getCarWithModel(model);
            car.isPurchased = true;
            // Also makes the unlocked car the last selected car.
            DataController.instance.lastSelectedCarModel = car.model;
            PopupController.display(ScriptLocalization.congratulations, ScriptLocalization.carwonwithquest);
            PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        }
        else if (data.ContainsKey("ticket"))
        {
            var amount = int.Parse(data["ticket"].ToString());
            // Tickets are added straight to the counter, with no transaction type as coins have.
            DataController.instance.tickets += amount;
            PopupController.display(ScriptLocalization.congratulations, ScriptLocalization.ticketwonwithquest.Replace("%1", amount.ToString()));
            PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        }
    }
  
    void questCompleted(Quest quest)
    {
        PGS.ShowStateChangedPopup(quest.questId);
    }



    public static StoreItem getSKUInfo(string sku)
    {
        // Exists and Find each scan the list. Returns null when storeItems is unset or holds no
        // matching SKU.
        if (storeItems != null && storeItems.Exists(i => i.sku == sku))
        {
            return storeItems.Find(i => i.sku == sku);
        }

        return null;
    }

    void queryInventorySucceeded(List<Purchase> purchases, List<SkuInfo> skuInfos)
    {
        // Marks inventory ready, so checkIfInventoryReady stops querying again.
        inventoryReady = true;

        // Replaces the whole list each time, so SKUs missing from the latest reply drop out.
        storeItems = new List<StoreItem>();
        foreach (var skuInfo in skuInfos)
        {
            // priceAmountMicros counts millionths of a unit, so 1990000 becomes 1.99. The
            // formatted price string goes separately to setPriceOf, and StoreData's pack lookups
            // later copy it into their price fields.
            storeItems.Add(new StoreItem
            {
                currencyCode = skuInfo.priceCurrencyCode,
                name = skuInfo.title,
                price = skuInfo.priceAmountMicros / 1000000f,
                sku = skuInfo.productId
            });
            DataController.instance.setPriceOf(skuInfo.productId, skuInfo.price);
        }
        if (pricesChanged != null) { pricesChanged(); }

        string[] purchaseIds = new string[purchases.Count];
        for (int i = 0; i < purchases.Count; i++)
        {
            purchaseIds[i] = purchases[i].productId;
        }
        // Passes every owned product reported by the query to consumeProducts.
        IAB.consumeProducts(purchaseIds);
    }

    public bool checkIfInventoryReady()
    {
        // When inventory is not ready, this returns false and starts a new query. The result
        // arrives later through queryInventorySucceeded and pricesChanged.
        if (inventoryReady)
            return true;

        IAB.queryInventory(instance.syncedData.skus.ToArray());
        
        return false;
    }

    void authenticationFailed(int error)
    {
        // Ignored unless someone is signed in, so repeated failures while signed out change
        // nothing.
        if (!isLoggedIn) { return; }
        
        Debug.Log("auth_fail");
        isLoggedIn = false;
        DataController.instance.rejectedSignIn = true;
    }

    void authenticationSucceeded(string userId)
    {
        // Repeated success events are ignored once signed in, so profileChanged fires once per
        // sign-in.
        if (isLoggedIn) { return; }
        var androidPlayerInfo = PGS.GetLocalPlayerInfo();
        DataController.instance.username = androidPlayerInfo.name;
        isLoggedIn = true;
        playerImageURL = androidPlayerInfo.avatarUrl; 
        DataController.instance.rejectedSignIn = false;
        // profileChanged is raised before the avatar download starts. profileImageChanged follows
        // only if the download succeeds.
        if (profileChanged != null) { profileChanged(); } 
        StartCoroutine(updatePicture());
    }

    IEnumerator updatePicture()
    {
        WWW www = new WWW(playerImageURL);
        yield return www;
        // Errors and textures of 8 pixels or less per side are rejected, which leaves the previous
        // texture in place.
        if (www.error == null && www.texture != null && www.texture.width > 8 && www.texture.height > 8)
        {
            playerImageTexture = www.texture;
            if (profileImageChanged != null) { profileImageChanged(); }
        }
    }

    public void userSignedOut()
    {
        isLoggedIn = false;
        // Sign-out is recorded as a rejected sign-in, the same as authenticationFailed does.
        DataController.instance.rejectedSignIn = true;

        if (profileChanged != null) { profileChanged(); }
    }

	void settingsReady()
	{
	}

    void firstLaunch()
    {
        // Called from init only when launchCount has just become 1.
        isFirstLaunch = true;
		Debug.Log("FIRST_LAUNCH");
    }

    public static void displayBanner()
    {
        if (DataController.instance.adFree)
        {
            return;
        }
        Mediation.CreateBanner(AdPlacement.BottomCenter);
    }

    public static void hideBanner()
    {
        Mediation.DestroyBanner();
    }

    public static void bannerClicked(object banner, System.EventArgs args)
    {
        // Each banner click bumps the stored click count and logs the synced admobCPC value as a
        // USD item under a unique id.
        DataController.instance.adClicks++;
        Analytics.LogEvent("AD", "Clicked Banner", string.Empty);

        Analytics.LogItem(Utilities.uniqueID, "ADS", instance.syncedData.admobCPC, "USD", "Banner", "banner");
    }

    public static void cacheInterstitial()
    {
        if (DataController.instance.adFree)
        {
            return;
        }

        // Requests a new interstitial only when none is ready, which avoids duplicate fetches.
        if (!Mediation.IsInterstitialReady())
        {
            Mediation.RequestInterstitial();
			GarnodorTools.Analytics.LogEvent("AD", "Fetch", "Interstitial");
        }
    }

    public static void displayInterstitial()
    {
        // Skips ad-free players and anyone with fewer than five plays; for example, gamePlayCount
        // 4 returns here.
        if (DataController.instance.adFree || DataController.instance.gamePlayCount < 5)
        {
            return;
        }

        string network = Mediation.LoadedInterstitialNetwork();

        // An empty network name means nothing is loaded. In that case a fetch starts for next time
        // instead of a display.
        if (!network.Equals(string.Empty))
        {
            DataController.instance.recordInterstitialDisplay();
			GarnodorTools.Analytics.LogEvent("AD", "Interstitial" , network);
            Mediation.DisplayInterstitial();
        }
        else
        {
			GarnodorTools.Analytics.LogEvent("AD", "Interstitial" , "FAILED");
            Mediation.RequestInterstitial();
        }
    }
       
    void init()
    {
        // Picks up a platform sign-in that already exists by reusing the success handler.
        if (!isLoggedIn && PGS.IsSignedIn)
        {
            authenticationSucceeded(PGS.GetLocalPlayerInfo().playerId);
        }

        QualitySettings.SetQualityLevel(DataController.instance.qualityLevel);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        DataController.instance.launchCount++;


        /* tracking start */
        if (DataController.instance.launchCount == 1)
        {
            firstLaunch();
        }
        /* tracking end */

        if (DataController.instance.qualityLevel > 0)
        {
            // Any quality level above 0 targets 60 fps. Level 0 sets targetFrameRate to 0.
            Application.targetFrameRate = 60;
        }
        else
        {
            Application.targetFrameRate = 0;
        }

        // Writes each car's list position, and each tire, color and decal array position, into its
        // index field, so the indices match the serialised order.
        for (int carIndex = 0; carIndex < cars.Count; carIndex++)
        {
            CarData car = cars[carIndex];
            car.index = carIndex;

            for (int i = 0; i < car.availableTires.Length; i++)
            {
                car.availableTires[i].index = i;
            }
            for (int i = 0; i < car.availableColors.Length; i++)
            {
                car.availableColors[i].index = i;
            }
            for (int i = 0; i < car.availableDecals.Length; i++)
            {
                car.availableDecals[i].index = i;
            }
        }

        registerForPushNotifications();

        setupLocalNotifications();

        // First store query at launch. Later SKU changes come through skusChanged.
        queryInventory();

        Mediation.Init();

        // Custom dimension 1 records whether analytics was online at launch.
        Analytics.SetDimension(1, Analytics.IsOnline ? "online" : "offline");
    }

    void openedFromNotification(string extraData)
    {
        Analytics.LogEvent("Push" , "Clicked" , extraData);
    }

    void setupLocalNotifications()
    {
        // Cancels each stored scheduled notification before rescheduling, so launches don't stack
        // duplicates. An id of 0 means nothing is stored.
        if (DataController.instance.pushID1 != 0)
        {
            Notification.cancelNotification(DataController.instance.pushID1);
        }

        if (DataController.instance.pushID2 != 0)
        {
            Notification.cancelNotification(DataController.instance.pushID2);
        }
        if (DataController.instance.pushID3 != 0)
        {
            Notification.cancelNotification(DataController.instance.pushID3);
        }


        if (DataController.instance.pushID4 != 0)
        {
            Notification.cancelNotification(DataController.instance.pushID4);
            // pushID4 is also reset to 0, because its rescheduling below is conditional and the
            // old id would otherwise remain.
            DataController.instance.pushID4 = 0;
        }

        if (DataController.instance.pushID5 != 0)
        {
            Notification.cancelNotification(DataController.instance.pushID5);
        }

        //day
        DataController.instance.pushID1 = Notification.scheduleNotification(Constants.pushIDInterval1, "Moto Racing", ScriptLocalization.pushmessage1, ScriptLocalization.pushmessage1, "push1", "small_notification", string.Empty);
        //week
        DataController.instance.pushID2 = Notification.scheduleNotification(Constants.pushIDInterval2, "Moto Racing", ScriptLocalization.pushmessage, ScriptLocalization.pushmessage, "push2", "small_notification", string.Empty);
        //month
        DataController.instance.pushID3 = Notification.scheduleNotification(Constants.pushIDInterval3, "Moto Racing", ScriptLocalization.pushmessage, ScriptLocalization.pushmessage, "push3", "small_notification", string.Empty);


        // Except on Thursdays and Fridays, push4 is scheduled at the seconds from today's midnight
        // to the date Extensions.Next returns for Saturday.
        if (DateTime.Today.DayOfWeek != DayOfWeek.Thursday && DateTime.Today.DayOfWeek != DayOfWeek.Friday)
        {
            int seconds = (int)Extensions.Next(DateTime.Today, DayOfWeek.Saturday).Subtract(DateTime.Today).TotalSeconds;
            DataController.instance.pushID4 = Notification.scheduleNotification(seconds, "Moto Racing", ScriptLocalization.pushmessage, ScriptLocalization.pushmessage, "push4", "small_notification", string.Empty);
        }

        DataController.instance.pushID5 = Notification.scheduleNotification(Constants.pushIDInterval5, "Moto Racing", ScriptLocalization.pushmessage, ScriptLocalization.pushmessage, "push5", "small_notification", string.Empty);

    }


    public void pushNotificationReceived(string jsonData)
    {
        Debug.Log("json: " + jsonData);
        // Each key is handled on its own, so a payload with several of freeTicket, freeCoin and
        // freeCar grants all of them, each opening a popup.
        Dictionary<string , object> data = Extensions.dictionaryFromJson(jsonData);
        if (data.ContainsKey("freeTicket"))
        {         
            var amount = Convert.ToInt32(data["freeTicket"]);
            DataController.instance.tickets += amount;
            PopupController.display(ScriptLocalization.congratulations, ScriptLocalization.pushfreeticket.Replace("%1", amount.ToString()));
            PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
            // Yes takes the player to the bonus game through MenuController.
            PopupController.addButton(ScriptLocalization.yes, () => 
            {
                MenuController.instance.buttonBonusGameClicked();
            }, PopupButtonColor.YELLOW);
        }

        if (data.ContainsKey("freeCoin"))
        {         
            var amount = Convert.ToInt32(data["freeCoin"]);
            DataController.instance.addCoins(amount, DataController.CoinTransactionType.PUSH);
            PopupController.display(ScriptLocalization.congratulations, ScriptLocalization.coinsadded);
            PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        }

        if (data.ContainsKey("freeCar") && data.ContainsKey("freeDuration"))
        {
            string model = (string)data["freeCar"];
            var duration = Convert.ToInt32(data["freeDuration"]);
            // Same free-car timing as in questClaimed.
            var now = (int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;
            var end = duration + now;
            int hours = Mathf.RoundToInt(duration / 3600f);
            DataController.instance.setCarFreeUntil(model, end);
            FreeCarPopupController.display(model, hours);
        }
    }

    public void referrerReceived(string referrer)
    {
        // Stores the referrer and then uploads it with a user sync. pushRegistrationComplete does
        // the same for the token.
        DataController.instance.referrer = referrer;
        syncedData.SyncWithWeb(SyncType.USER);
    }

    public void pushRegistrationComplete(string token)
    {
        DataController.instance.pushToken = token;
        syncedData.SyncWithWeb(SyncType.USER);
    }

    void registerForPushNotifications()
    {
        // On iPhone a stored token skips registration. Other platforms always call Push.init.
        if (!DataController.instance.pushToken.Equals(string.Empty) && Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return;
        }
        Push.init();
    }


    public static void loginWithTestUser()
    {
        // Does the same as authenticationSucceeded but with fixed values, and leaves
        // rejectedSignIn untouched.
        isLoggedIn = true;
        DataController.instance.username = "TestRider";
        playerImageURL = "https://avatars.example/testrider/128.jpg";

        if (profileChanged != null) { profileChanged(); }
        instance.StartCoroutine(instance.updatePicture());
    }
}

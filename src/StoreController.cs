/*
 * Runs the in-game store: a paid tab of coin packs sold through in-app purchase and a free tab of
 * offers that grant coins for social, rating, sign-in, email and app-install actions. display
 * hides the active menu screen, opens the store and rebuilds the coin pack labels and the offer
 * list from synced and store data. Each offer's data carries offerStarted and offerCompleted
 * flags. A click sets started; a later check on resume, profile change, timer or second click
 * awards coins, marks the offer completed and rebuilds the list. updateOffers raises offersChanged
 * after every rebuild.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.Events;

[Serializable]
public class CoinPack {
	public string sku;
	public GameObject container;
	public Text coinsLabel;
	public Text priceLabel;
	public GameObject extraGO;
	public Text extraLabel;
	public GameObject adFreeGO;
	public GameObject discountGO;
	public Text discountLabel;
}

public class StoreController : MonoBehaviour {

	public GameObject storeGO;
	public GameObject bottomGO;
	public GameObject paidTabGO;
	public GameObject freeTabGO;
	public Image paidTabButtonHighlight;
	public Text paidTabButtonLabel;
	public Image freeTabButtonHighlight;
	public Text freeTabButtonLabel;
	public GameObject noOffersLeftGO;
	/// <summary>
	/// Real time at which the app went to the background. On return, offers are credited only if
	/// more than five seconds have passed.
	/// </summary>
	private float timePaused;
	public GameObject freeOfferPrefab;
	public Transform freeOffersContainer;
	
	public CoinPack[] coinPacks;

	/// <summary>
	/// Offers currently listed. It stays null until updateOffers first runs, and getOfferWithType
	/// relies on that.
	/// </summary>
	List<FreeOffer> offers;

	private static StoreController _instance;

	public delegate void offersChangedHandler();
	public static event offersChangedHandler offersChanged;

	public static bool isOpen {
		get {
			return instance.storeGO.activeSelf;
		}
	}
	
	public static StoreController instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType<StoreController>();
			}
			
			return _instance;
		}
	}

	public void display ()
	{
		if (MiniGameController.isOpen) {
			if (MiniGameController.instance.isBusy) return;
			MiniGameController.instance.buttonBackClicked ();
		}

		MenuController.instance.hideActiveScreen ();
		storeGO.SetActive (true);


		SharedMenusController.instance.storeOpened ();
								
		updateCoinPackLabels ();	

		updateOffers ();

		GarnodorTools.Analytics.LogScreen ("Store Paid");
		
	}

	/// <summary>
	/// Rebuilds the free offer list from scratch: the old offer objects are destroyed and new ones
	/// are made from the prefab. FreeOffer instances from an earlier call no longer belong to the
	/// list.
	/// </summary>
	void updateOffers ()
	{
		offers = new List<FreeOffer>();

		// Remove the previous children which were created from prefabs.
		int zChildren = freeOffersContainer.transform.childCount;
		// Walking the children from last to first keeps the indices valid while they are
		// destroyed.
		for (int zChild = zChildren - 1; zChild >= 0; zChild--) {
			Destroy (freeOffersContainer.transform.GetChild (zChild).gameObject);
		}
	
		foreach (FreeOfferData offerData in ApplicationController.instance.syncedData.freeOffers) {
			switch (offerData.offerType) {
			// Social, sign-in, rate and plus-one offers stay listed until they are completed.
			case FreeOfferType.FBLIKE:
			case FreeOfferType.SIGNIN:
			case FreeOfferType.RATE:
			case FreeOfferType.PLUSONE:
			case FreeOfferType.TWITTER:
				if(! offerData.offerCompleted){
					offers.Add(FreeOffer.newOffer(offerData, freeOfferPrefab));
				}
				break;
			// The email offer depends on a DataController flag and on email sharing support, not
			// on its completed flag.
			case FreeOfferType.MAIL:
				if(DataController.instance.offerMailAvailable && GarnodorTools.Sharing.isMethodAvailable(GarnodorTools.SharingMethod.EMAIL)){
					offers.Add(FreeOffer.newOffer(offerData, freeOfferPrefab));
				}
				break;
			// App offers are skipped on iPhone. Elsewhere they are listed while started or while
			// the app is not installed, and only if not completed. For example, an app already
			// installed before the offer was started is not listed.
			case FreeOfferType.APP:
				if(Application.platform != RuntimePlatform.IPhonePlayer){
					if(offerData.offerStarted || ! GarnodorTools.Sharing.IsAppInstalled(offerData.appPackage)){
						if(! offerData.offerCompleted){
							offers.Add(FreeOffer.newOffer(offerData, freeOfferPrefab));
						}
					}
				}
				break;
			}
		}
		
		
		if (offers.Count > 0) {
			noOffersLeftGO.SetActive(false);

			foreach (FreeOffer offer in offers) {
				// worldPositionStays is false, so each prefab keeps its local layout under the
				// container.
				offer.container.transform.SetParent (freeOffersContainer, false);
			}

		} else {
			noOffersLeftGO.SetActive(true);
		}

		if (offersChanged != null) {
			offersChanged ();
		}
	}

	/// <summary>
	/// Builds the list on first use. Returns null when no offer of that type is currently listed,
	/// for example after it was completed.
	/// </summary>
	public FreeOffer getOfferWithType (FreeOfferType offerType)
	{
		if (offers == null) {
			updateOffers ();
		}

		return offers.FirstOrDefault (offer => offer.offerData.offerType == offerType);
	}

	/// <summary>
	/// A result of zero means the offer is not listed, not necessarily that it is worth nothing.
	/// </summary>
	public int getCoinsForOfferType (FreeOfferType offerType)
	{
		FreeOffer offer = getOfferWithType(offerType);

		if (offer != null) {
			return offer.offerData.coins;
		}

		return 0;
	}
			
	/// <summary>
	/// Runs on profileChanged. When the player is logged in and DataController has no record of a
	/// completed sign-in, a started sign-in offer shows its popup. Coins are then added once,
	/// guarded by offerCompleted, and the list is rebuilt.
	/// </summary>
	void updateGoogleProfile ()
	{
		if (ApplicationController.isLoggedIn) {

			FreeOffer googleOffer = getOfferWithType (FreeOfferType.SIGNIN);
			// A null result may only mean the list is out of date, so the list is rebuilt and the
			// lookup repeated once.
			if(googleOffer == null){
				updateOffers();
				googleOffer = getOfferWithType (FreeOfferType.SIGNIN);
			}

			if(googleOffer != null && ! DataController.instance.offerSigninCompleted){
				if(googleOffer.offerData.offerStarted){
					googleOffer.offerData.offerStarted = false;

					PopupController.display(ScriptLocalization.congratulations, ScriptLocalization.coinsadded);				
					PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);

					GarnodorTools.Analytics.LogEvent("Free Store", "Earned Coins", "Google+");
				}
				if(! googleOffer.offerData.offerCompleted){
					DataController.instance.addCoins(googleOffer.offerData.coins, DataController.CoinTransactionType.FREEOFFER);

					googleOffer.offerData.offerCompleted = true;	
				}
				updateOffers();
			}
		}
	}

	public void hide (bool force = false)
	{
		// Unless forced, leaving the paid tab with no recorded purchases and no free tab visit in
		// the last 48 hours (2 * 86400 s) asks about free coins instead of closing. Answering no
		// stamps the visit time and calls hide again, which then passes this check. Answering yes
		// switches to the free tab and keeps the store open.
		if (!force && paidTabGO.activeSelf && DataController.instance.purchasedSKUS.Equals(string.Empty) && DataController.instance.lastFreeStoreVisitTime < Utilities.currentTimestamp - 24 * 60 * 60 * 2) {
			PopupController.display(ScriptLocalization.freecoins, ScriptLocalization.wouldyoulikefreecoins);
			PopupController.addButton(ScriptLocalization.no, () => { DataController.instance.lastFreeStoreVisitTime = Utilities.currentTimestamp; hide(false); }, PopupButtonColor.GRAY);						
			PopupController.addButton(ScriptLocalization.yes, tabFreeClicked, PopupButtonColor.YELLOW);						
			
			return;
		}
		
		SharedMenusController.instance.storeClosed ();
		
		// A forced hide skips the click sound and does not reshow the menu's active screen.
		if (!force) {
			MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
			MenuController.instance.displayActiveScreen();
		}

		storeGO.SetActive (false);
	}

	void OnEnable ()
	{
		ApplicationController.profileChanged += updateGoogleProfile;
		SyncedData.offersChanged += updateOffers;
	}

	void OnDisable ()
	{
		ApplicationController.profileChanged -= updateGoogleProfile;
		SyncedData.offersChanged -= updateOffers;
	}

	public void displayFacebookPage ()
	{
		StartCoroutine (displayFacebookPageCoroutine ());
	}

	public void displayTwitterPage ()
	{
		StartCoroutine (displayTwitterPageCoroutine ());
	}

	/// <summary>
	/// Opens the app link first. After a one-second wait, it opens the web page if less than three
	/// seconds of real time have passed. If the app opened and the player stayed away longer, the
	/// web fallback is skipped.
	/// </summary>
	IEnumerator displayTwitterPageCoroutine ()
	{
		Application.OpenURL ("twitter://user?screen_name=garnodormobi");
		
		float currentTime = Time.realtimeSinceStartup;
		yield return new WaitForSeconds (1);
		float passedTime = Time.realtimeSinceStartup - currentTime;
		
		if (passedTime < 3) {
			Application.OpenURL ("https://twitter.com/garnodormobi");
		}
	}

	/// <summary>
	/// Same app-then-web fallback as the other social page coroutine.
	/// </summary>
	IEnumerator displayFacebookPageCoroutine ()
	{
		Application.OpenURL ("fb://page/0000000000000000");

		float currentTime = Time.realtimeSinceStartup;
		yield return new WaitForSeconds (1);				
		float passedTime = Time.realtimeSinceStartup - currentTime;

		if (passedTime < 3) {
			Application.OpenURL ("https://www.facebook.com/examplegamepage");
		}
	}

	/// <summary>
	/// On a return after more than five seconds away, each started like, rate or follow offer is
	/// marked completed and paid once. Other offer types are not settled here. The list is rebuilt
	/// on every resume.
	/// </summary>
	void OnApplicationPause (bool isClosed)
	{
		if (isClosed) {
			timePaused = Time.realtimeSinceStartup;
		} else {
			if (offers != null && timePaused > 0 && Time.realtimeSinceStartup - timePaused > 5) {

				foreach(FreeOffer offer in offers){
					if(offer.offerData.offerStarted){
						switch(offer.offerData.offerType){
						case FreeOfferType.FBLIKE:
						case FreeOfferType.RATE:
						case FreeOfferType.TWITTER:							
							offer.offerData.offerStarted = false;
							offer.offerData.offerCompleted = true;
							DataController.instance.addCoins(offer.offerData.coins, DataController.CoinTransactionType.FREEOFFER);
				
							PopupController.display(ScriptLocalization.thankyou, ScriptLocalization.coinsadded);				
							PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
							
							GarnodorTools.Analytics.LogEvent("Free Store", "Earned Coins", offer.offerData.offerType.ToString());
							
							break;
						}
					}
				}
			}
			
			updateOffers();
		}
	}

	public void buttonCoinPackClicked (GameObject buttonGO)
	{
		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);

		// Purchases are refused with an error popup until the inventory reports ready.
		if (!ApplicationController.instance.checkIfInventoryReady ()) {
			PopupController.display(ScriptLocalization.error, ScriptLocalization.payment_notready);				
			PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			return;
		}

		// A button missing from coinPacks gives null here, and the sku access on the next line
		// then throws.
		CoinPack coinPack = getCoinPackByGameObject (buttonGO);
		
		// Pack data is read before the purchase, so the callback credits the coin amount known at
		// click time.
		CoinPackData coinPackData = ApplicationController.instance.storedata.getCoinPackWithID (coinPack.sku);

		LoadingController.display ();

		GarnodorTools.IAB.purchaseProduct (coinPack.sku, "consume", (bool success, string message) => {

			LoadingController.hide ();
			
			if (success) {
				DataController.instance.addCoins(coinPackData.coins,DataController.CoinTransactionType.PURCHASE);
				MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
			} else {
				PopupController.display(ScriptLocalization.error, string.Format(ScriptLocalization.payment_failed, message));				
				PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			}
		});

		// Logged as soon as the purchase starts, whatever its result.
		GarnodorTools.Analytics.LogEvent ("Paid Store", "Clicked", coinPack.sku);
	}
	
	CoinPack getCoinPackByGameObject (GameObject go)
	{
		for (int i = 0; i < coinPacks.Length; i++) {
			if (coinPacks [i].container == go) {
				return coinPacks [i];
			}
		}

		return null;
	}
	


	/// <summary>
	/// Fills each pack's labels from store data. The extra badge shows advantage in preference to
	/// popular, and the discount badge appears only when the discount is above zero.
	/// </summary>
	void updateCoinPackLabels ()
	{
		foreach (CoinPack coinPack in coinPacks) {
			CoinPackData coinPackData = ApplicationController.instance.storedata.getCoinPackWithID (coinPack.sku);
			
			coinPack.coinsLabel.text = coinPackData.coins.ToString ("N0");
			coinPack.priceLabel.text = coinPackData.price;
			coinPack.adFreeGO.SetActive (coinPackData.adFree);
		
			coinPack.extraGO.SetActive (coinPackData.advantage || coinPackData.popular);
			
			if(coinPackData.advantage){
				coinPack.extraLabel.text = ScriptLocalization.advantage.ToUpper();
			} else if(coinPackData.popular){
				coinPack.extraLabel.text = ScriptLocalization.popular.ToUpper();
			}

			if(coinPackData.discount > 0){
				coinPack.discountGO.SetActive(true);
				// The discount number fills the {0} placeholder of the localized template.
				coinPack.discountLabel.text = ScriptLocalization.discount.Replace("{0}", coinPackData.discount.ToString());
			}else{
				coinPack.discountGO.SetActive(false);
			}
		}
	}

	public void tabFreeClicked ()
	{
		// Clicking the tab that is already open does nothing.
		if (freeTabGO.activeSelf)
			return;

		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);

		paidTabGO.SetActive (false);
		freeTabGO.SetActive (true);			
		
		paidTabButtonHighlight.enabled = false;
		// The 0.67 grey marks the inactive tab's label.
		paidTabButtonLabel.color = new Color(0.67f, 0.67f, 0.67f, 1);
		
		freeTabButtonLabel.color = Color.white;
		freeTabButtonHighlight.enabled = true;

		GarnodorTools.Analytics.LogScreen ("Store Free");

		// This stamp is what hide's free coins prompt compares against the 48-hour window.
		DataController.instance.lastFreeStoreVisitTime = Utilities.currentTimestamp;
	}

	public void tabPaidClicked ()
	{
		if (paidTabGO.activeSelf)
			return;

		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);

		paidTabGO.SetActive (true);
		freeTabGO.SetActive (false);			
		
		paidTabButtonHighlight.enabled = true;
		paidTabButtonLabel.color = Color.white;
		
		freeTabButtonLabel.color = new Color(0.67f, 0.67f, 0.67f, 1);
		freeTabButtonHighlight.enabled = false;
		
		GarnodorTools.Analytics.LogScreen ("Store Paid");
	}
	

	/// <summary>
	/// Runs three seconds after a plus-one click. It hides the loading overlay, records the
	/// plus-one in DataController and pays out if a plus-one offer is still listed.
	/// </summary>
	public IEnumerator hideLoadingController ()
	{
		yield return new WaitForSeconds (3);

		LoadingController.hide ();

		DataController.instance.offerPlusOneCompleted = true;
		FreeOffer plusOneOffer = instance.getOfferWithType (FreeOfferType.PLUSONE);

		if (plusOneOffer != null) {
			DataController.instance.addCoins(plusOneOffer.offerData.coins, DataController.CoinTransactionType.FREEOFFER);
			
			PopupController.display(ScriptLocalization.thankyou, ScriptLocalization.coinsadded);				
			PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
		}

		updateOffers ();
	}


	
	/// <summary>
	/// Dispatches on the offer type. Sign-in pays at once when the player is already logged in;
	/// otherwise it starts sign-in and waits for updateGoogleProfile. Like, follow and rate offers
	/// only mark the offer started for OnApplicationPause to settle. Plus-one pays in
	/// hideLoadingController.
	/// </summary>
	public void buttonOfferClicked (FreeOffer offer)
	{
		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);

		switch(offer.offerData.offerType){
		case FreeOfferType.SIGNIN:
			if(ApplicationController.isLoggedIn){
				offer.offerData.offerStarted = false;

				PopupController.display(ScriptLocalization.congratulations, ScriptLocalization.coinsadded);				
				PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);

				GarnodorTools.Analytics.LogEvent("Free Store", "Earned Coins", "Google+");

				DataController.instance.addCoins(offer.offerData.coins, DataController.CoinTransactionType.FREEOFFER);

				offer.offerData.offerCompleted = true;	

				updateOffers();
			} else {
				offer.offerData.offerStarted = true;
				GarnodorTools.PGS.SignIn ();
			}
			break;
		case FreeOfferType.FBLIKE:
			offer.offerData.offerStarted = true;
			displayFacebookPage ();
			break;
		case FreeOfferType.TWITTER:
			offer.offerData.offerStarted = true;
			displayTwitterPage ();
			break;
		case FreeOfferType.RATE:
			offer.offerData.offerStarted = true;
			Application.OpenURL (Constants.marketURL);
			break;
		case FreeOfferType.PLUSONE:
			offer.offerData.offerStarted = true;

			LoadingController.display ();
			StartCoroutine (hideLoadingController ());

			GarnodorTools.Sharing.PlusOne (Constants.googlePlusURL);
			break;
		case FreeOfferType.MAIL:
			offer.offerData.offerStarted = true;

			GarnodorTools.Analytics.LogEvent ("INVITE", "Clicked", "Email from Store");
				
			BatchEmailSender.sendEmailBatch(this);
			break;
		case FreeOfferType.APP:
			// The first click marks the app offer started and opens its link. A later click checks
			// whether the app is installed, then either pays and launches it or offers the
			// download link again.
			if(offer.offerData.offerStarted){
				if(GarnodorTools.Sharing.IsAppInstalled(offer.offerData.appPackage)){
					offer.offerData.offerStarted = false;
					offer.offerData.offerCompleted = true;
					DataController.instance.addCoins(offer.offerData.coins,  DataController.CoinTransactionType.FREEOFFER);

					PopupController.display(ScriptLocalization.thankyou, ScriptLocalization.coinsadded);				
					PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);	

					GarnodorTools.Analytics.LogEvent("Free Store", "Earned Coins", offer.offerData.offerType.ToString());
						
					// Records the offer's revenue value in USD against the app package.
					GarnodorTools.Analytics.LogItem(offer.offerData.appPackage, "Free Coins", offer.offerData.revenue, "USD", offer.offerData.appName, offer.offerData.appPackage);
								
					updateOffers();
					GarnodorTools.Sharing.LaunchApp(offer.offerData.appPackage);

				} else {
					PopupController.display(ScriptLocalization.error, ScriptLocalization.pleasemakesuredownload);				
					PopupController.addButton(ScriptLocalization.cancel.ToUpper(), null, PopupButtonColor.GRAY);	
					PopupController.addButton(ScriptLocalization.download.ToUpper(), () => {
						
						Application.OpenURL(offer.offerData.appLink);
						
					}, PopupButtonColor.YELLOW);							
				}
			} else {
				offer.offerData.offerStarted = true;
				Application.OpenURL(offer.offerData.appLink);		
				updateOffers();
			}
			break;
		}
	}

	
}

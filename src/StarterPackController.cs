/*
 * Shows a limited-time starter pack offer, built from the synced starter pack data, and runs its
 * purchase. display starts a coroutine that fills the labels one frame later and then shows the
 * container. It also enables the component, so Update keeps the countdown running; hide turns both
 * off. The countdown runs from the stored install timestamp plus the pack's duration and refreshes
 * about once a second, throttled by a static timestamp. A successful purchase grants coins,
 * tickets and the car, selects that car and overwrites the install timestamp.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;
using System;

public class StarterPackController : MonoBehaviour {

	public GameObject container;
	public RawImage carImage;
	public Text coinLabel;
	public Text ticketLabel;
	public Text oldPriceLabel;
	public Text priceLabel;
	public Text timeLeftLabel;
	
	public static bool isTimerActive;
	/// <summary>
	/// Time of the last countdown refresh. Starting at -5 lets the first check pass immediately.
	/// Because the field is static, it survives across instances and scene loads.
	/// </summary>
	public static float lastTimerUpdate = -5;

	private static StarterPackController _instance;
	
	public static StarterPackController instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType<StarterPackController>();
			}
			
			return _instance;
		}
	}

	private void updateValues ()
	{
		// Without synced starter pack data there is nothing to show, and the labels keep their
		// previous text.
		if (ApplicationController.instance.syncedData.starterPack == null)
						return;

		carImage.texture = MultiPlayerRenderCamera.instance.getCarTexture (ApplicationController.instance.syncedData.starterPack.carModel);

		coinLabel.text = string.Format (ScriptLocalization.bonus_coin, ApplicationController.instance.syncedData.starterPack.coins.ToString ("N0"));
		ticketLabel.text = string.Format (ScriptLocalization.bonus_ticket, ApplicationController.instance.syncedData.starterPack.tickets);

		// The price from DataController is used first, and the synced price string is the fallback
		// when that returns null.
		if (DataController.instance.getPriceOf ("starter_pack") != null) {
			priceLabel.text = DataController.instance.getPriceOf("starter_pack");
		} else {
			priceLabel.text = ApplicationController.instance.syncedData.starterPack.price;	
		}

		if (DataController.instance.getPriceOf ("starter_pack_old") != null) {
			oldPriceLabel.text = DataController.instance.getPriceOf("starter_pack_old");
			
		} else {
			oldPriceLabel.text = ApplicationController.instance.syncedData.starterPack.oldPrice;		
		}
		

		updateTimer ();
	}

	public IEnumerator displayDelayed ()
	{
		yield return new WaitForEndOfFrame ();

		updateValues ();
		container.SetActive (true);
	}

	public static void display ()
	{
		instance.StartCoroutine (instance.displayDelayed ());
		// Enabling the component is what lets Update drive the countdown while the pack is shown.
		instance.enabled = true;
	}

	public void buttonCloseClicked ()
	{
		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
		hide ();
	}

	void Update()
	{
		updateTimer ();
	}

	void updateTimer()
	{
		// Refreshes once more than one second has passed since the last update. For example, a
		// refresh at 10.0 allows the next one at 11.01.
		if (lastTimerUpdate < Time.time - 1) {
			
			if(ApplicationController.instance.syncedData.starterPack == null) return;


			lastTimerUpdate = Time.time;
			
			// Whole seconds since the Unix epoch, in UTC.
			int now = (int)System.DateTime.UtcNow.Subtract (new System.DateTime (1970, 1, 1)).TotalSeconds;
			int started = DataController.instance.installTimeStamp;
			
			// Remaining time is install time plus pack duration minus now. Example: installed at
			// 1000 with a duration of 86400 and now at 50000 gives 37400 s, shown as 10:23:20.
			TimeSpan timeSpan = TimeSpan.FromSeconds (started + ApplicationController.instance.syncedData.starterPack.duration - now);
			
			// The hours come from TotalHours, so a duration over a day shows as, for example,
			// 30:00:00 instead of wrapping.
			timeLeftLabel.text = string.Format ("{0:D2}:{1:D2}:{2:D2}", Mathf.FloorToInt ((float)timeSpan.TotalHours), (int)timeSpan.Minutes, (int)timeSpan.Seconds);
			
			// With less than one second left, the panel closes and the menu is asked to show the
			// starter pack icon.
			if (timeSpan.TotalSeconds < 1) {
				hide ();
				MenuController.instance.displayStarterPackIcon();
			}
		}
	}

	public static bool isOpen {
		get {
			return instance.container.activeSelf;
		}
	}

	public void hide ()
	{
		container.SetActive (false);
		instance.enabled = false;
	}

	public void buttonBuyClicked ()
	{
		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);

		LoadingController.display ();

		// The loading overlay shown just before this call is hidden first in both outcomes of the
		// callback.
		GarnodorTools.IAB.purchaseProduct ("starter_pack", "consume", (bool success, string message) => {

			LoadingController.hide ();

			if (success) {
				DataController.instance.addCoins(ApplicationController.instance.syncedData.starterPack.coins,DataController.CoinTransactionType.STARTERPACK);
				DataController.instance.tickets += ApplicationController.instance.syncedData.starterPack.tickets;
				DataController.instance.setCarPurchased(ApplicationController.instance.syncedData.starterPack.carModel, true);	
				DataController.instance.lastSelectedCarModel = ApplicationController.instance.syncedData.starterPack.carModel;
				// With the install timestamp set to 1, any later timer check finds the pack
				// already expired.
				DataController.instance.installTimeStamp = 1;
				
				hide();
			} else {
				PopupController.display(ScriptLocalization.error, message);				
				PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.GRAY);
				
			}
		});

	
		// Logged on every click, before the purchase result is known.
		GarnodorTools.Analytics.LogEvent ("Paid Store", "Clicked", "starter_pack");
	}
}

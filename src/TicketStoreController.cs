/*
 * Ticket store panel. display fills each pack's count and price labels from store data and opens
 * the container. A pack button is matched to its pack by button object, then a consumable purchase
 * starts through GarnodorTools.IAB. On success the pack's tickets are credited, ticketPurchased is
 * raised and the panel closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class TicketStoreController : MonoBehaviour {

	private static TicketStoreController _instance;
	public static TicketStoreController instance{
		get{ 
			// Lazy lookup that caches the first instance found in the scene.
			if(_instance==null) _instance = FindObjectOfType<TicketStoreController>();
			return _instance;
		}
	}
	
	public GameObject container;
	
	public TicketPack[] ticketPacks;
	
	
	
	public static bool isOpen{
		get{ return instance.container.activeSelf; }
	}
	
	public void hide(){
		
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		
		container.SetActive (false);
		Time.timeScale = 1f;
	}
	
	public static void display(){
		instance.updateTicketPackLabels();
		instance.container.SetActive (true);
	}
	
	public void buttonTicketPackClicked(GameObject buttonGO){
		
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		
		// Stops before any pack lookup or purchase when the inventory isn't ready, showing an
		// error popup instead.
		if(!ApplicationController.instance.checkIfInventoryReady()){
			
			PopupController.display(I2.Loc.ScriptLocalization.error, I2.Loc.ScriptLocalization.payment_notready);
			PopupController.addButton (I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			return;
		}
		
		// Matches by reference against each pack's container.
		TicketPack ticketPack = getTicketPackByGameObject(buttonGO);
		
		TicketPackData ticketPackData = ApplicationController.instance.storedata.getTicketPackWithID(ticketPack.id);
		
		LoadingController.display();
		
		// The callback runs when the purchase finishes; the analytics event below is logged as
		// soon as the request starts, whatever its outcome.
		GarnodorTools.IAB.purchaseProduct(ticketPackData.id,"consume",delegate (bool success,string message){
			
			LoadingController.hide();
			
			if(success){
			
				// Tickets are credited only on success, using the amount from store data rather
				// than anything on the button.
				DataController.instance.tickets += ticketPackData.ticket;
				
				// The event is static, so listeners hear purchases from any store instance.
				if(ticketPurchased!=null) ticketPurchased.Invoke();
				
				MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
				hide();
			}else{
				
				PopupController.display(I2.Loc.ScriptLocalization.error, string.Format(I2.Loc.ScriptLocalization.payment_failed,message));
				PopupController.addButton (I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			}
			
		});
		
		GarnodorTools.Analytics.LogEvent("Ticket Store","Clicked",ticketPackData.id);
	}

	TicketPack getTicketPackByGameObject(GameObject go){
		for (int i = 0; i < ticketPacks.Length; i++) {
			if(ticketPacks[i].container==go){
				return ticketPacks[i];
			}
		}
		return null;
	}
	
	void updateTicketPackLabels(){
		foreach(TicketPack ticketPack in ticketPacks){
			
			TicketPackData ticketPackData = ApplicationController.instance.storedata.getTicketPackWithID(ticketPack.id);
			
			// N0 groups thousands with no decimals, e.g. 1500 shows as 1,500 in an English
			// culture.
			ticketPack.countLabel.text = ticketPackData.ticket.ToString("N0");
			// Prefers the store price for the pack id and falls back to the store data price text
			// when none is known.
			ticketPack.priceLabel.text = DataController.instance.getPriceOf(ticketPack.id) ?? ticketPackData.price;
		}
	}

	public delegate void TicketPurchasedDelegate();
	public static event TicketPurchasedDelegate ticketPurchased;
	
}

[System.Serializable()]
public class TicketPack {
	
	public string id;
	/// <summary>
	/// Button object that buttonTicketPackClicked compares against to find this pack.
	/// </summary>
	public GameObject container;
	
	public Text countLabel;
	public Text priceLabel;
}

/*
 * Runs a countdown offer to continue the current run with a ticket. While the component is
 * enabled, a bar drains over the timer, and reaching zero declines the offer. Continuing without
 * tickets pauses the game and opens the ticket store; a purchase there restarts the countdown at
 * eight seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExtraLifeUIController : MonoBehaviour {

	private float timerLeft;
	public static float timerDuration = 4f;

	private static ExtraLifeUIController _instance;
	public static ExtraLifeUIController instance {
		get {
			if(_instance == null){
				_instance = FindObjectOfType<ExtraLifeUIController>();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Open means the component is enabled, which is also what lets Update run the countdown.
	/// </summary>
	public static bool isOpen {
		get {
			return instance.enabled;
		}
	}

	
	public Animator animator;

	public Image timerProgressFG;


	void OnEnable() {
		TicketStoreController.ticketPurchased += ticketPurchased;
	}
	
	void OnDisable() {
		TicketStoreController.ticketPurchased -= ticketPurchased;
	}

	void ticketPurchased(){
		timerLeft = timerDuration = 8f;
	}

	public void buttonContinueClicked(){
		if(DataController.instance.tickets<1){
			Time.timeScale = 0f;
			TicketStoreController.display();
		}else{
			hide ();
			GameController.instance.playerContinuesWithTicket();
		}
	}

	void Update(){

		if( timerLeft > 0f){
			// The fill is the fraction of time left: with a 4 second duration and 1 second gone,
			// 3/4 = 0.75.
			timerProgressFG.fillAmount = timerLeft / timerDuration;
			timerLeft -= Time.deltaTime;

		}else{
			// Declining hides the dialog, which disables this component, so this runs once per
			// expiry.
			buttonCancelClicked();
		}
	}

	public void buttonCancelClicked() {
		hide ();
		GameController.instance.playerDoesntContinueWithTicket();
	}

	public void display(){
		enabled = true;
		timerDuration = 4f;
		timerLeft = timerDuration;
		animator.Play("extraLifeAppear");
	}
	
	public void hide(){
		enabled = false;
		animator.Play("extraLifeDisappear");
	}
}

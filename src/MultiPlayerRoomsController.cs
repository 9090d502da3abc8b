/*
 * Builds the multiplayer room-selection menu from the synced game types. It rebuilds the room list
 * each time the menu is shown, when the connection raises its settings event, and after a level
 * purchase. Clicking a locked room offers to buy its level with coins. Clicking an unlocked room
 * stores the room and level in statics and moves on to the matching screen.
 */
using System.Collections.Generic;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class MultiPlayerRoomsController : MonoBehaviour {

	/// <summary>
	/// Coin cost to unlock each level, keyed by the same level strings that game types carry.
	/// RoomClicked indexes it with room.Level, so every locked level must have an entry here or the
	/// lookup throws KeyNotFoundException.
	/// </summary>
	Dictionary<string, int> levelPrices = new Dictionary<string, int> { {"village", 0} , { "desert", 5000 }, {"city", 10000 }, {"winter", 20000 } };

	/// <summary>
	/// Subscribed only while enabled, and OnDisable removes the same handler, so the static event
	/// never calls into a disabled controller.
	/// </summary>
	void OnEnable() {
		MultiplayerConnection.MultiPlayerSettingsReceived += OnMultiPlayerSettingsReceived;
	}

	void OnDisable() {
		MultiplayerConnection.MultiPlayerSettingsReceived -= OnMultiPlayerSettingsReceived;
	}

	private static MultiPlayerRoomsController _instance;
	/// <summary>
	/// Found in the scene on first access and cached. The static Hide goes through this, so a
	/// controller must exist in the scene.
	/// </summary>
	public static MultiPlayerRoomsController instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<MultiPlayerRoomsController>();
			}
			return _instance;
		}
	}

	public GameObject Container;
	public GameObject RoomPrefab;
	public GameObject RoomsContainer;
	public Text StatusText;

	public void Display() {
		MenuController.menuState = MenuState.ROOMSELECT;
		updateContents();
		Container.SetActive(true);

		SharedMenusController.instance.signInActive = true;

		GarageCameraController.displayFlag();

		GarnodorTools.Analytics.LogScreen("Multiplayer Room Selection");
	}

	public static void Hide() {
		// The status text is shown again on hide. updateContents hides it only once game types
		// exist, so it stays visible until data has arrived.
		instance.StatusText.gameObject.SetActive(true);
		instance.Container.SetActive(false);
		GarageCameraController.hideFlag();
	}

	public void ButtonBackClicked() {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		Hide();
		GarageController.instance.display();
	}
	
	void OnMultiPlayerSettingsReceived() {
		updateContents();
	}

	void updateContents() {
		// Walks the children backwards and destroys every existing room before rebuilding, so
		// repeated calls do not stack duplicate entries.
		for (int count = RoomsContainer.transform.childCount - 1;  count >= 0; count--) {
			Destroy(RoomsContainer.transform.GetChild(count).gameObject);
		}
		
		// With no game types yet, the list stays empty and the status text keeps its current
		// visibility.
		if (ApplicationController.instance.syncedData.gameTypes != null) {
			StatusText.gameObject.SetActive(false); 
		
			foreach(MultiPlayerGameType gameType in ApplicationController.instance.syncedData.gameTypes) {
				GameObject roomGO = Instantiate(RoomPrefab);
				Room room = roomGO.GetComponent<Room>();
				Button selectButton = roomGO.GetComponent<Button>();
				
				// The lambda captures this iteration's Room component and reads GameType when
				// clicked, which is after Setup below has filled it.
				selectButton.onClick.AddListener(() => {
					RoomClicked(room.GameType);
				});
				
				room.Setup(gameType);
				// Passing false keeps the prefab's local layout values instead of preserving its
				// world position.
				roomGO.transform.SetParent(RoomsContainer.transform, false);
			}
		}

	}

	void RoomClicked(MultiPlayerGameType room) {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

		// A locked room opens a two-step popup: confirming checks the player's coins, then either
		// offers the store or buys the level.
		if (!DataController.instance.isLevelUnlocked(room.Level)) {
			// room is locked, show warning.
			PopupController.display(ScriptLocalization.warning, string.Format(ScriptLocalization.roomnotunlocked, Utilities.ucFirst(room.Level), levelPrices[room.Level]));
			PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
			PopupController.addButton(ScriptLocalization.yes, () => {
				// check if there's coin to unlock this level
				if (DataController.instance.coins < levelPrices[room.Level]) {
					PopupController.display(ScriptLocalization.warning, ScriptLocalization.notenoughcoinsforroom);
					PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
					PopupController.addButton(ScriptLocalization.yes, () => {
						StoreController.instance.display();
					}, PopupButtonColor.YELLOW);
				}
				else {
					DataController.instance.removeCoins(levelPrices[room.Level], DataController.CoinTransactionType.LEVELPURCHASE);
					DataController.instance.unlockLevel(room.Level);
					MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
					// Rebuilds the list so the purchased room's Setup now shows it as unlocked.
					updateContents();
				}
			}, PopupButtonColor.YELLOW);

			return;
		}

		// The selection is kept in statics. FindRandomOpponentEnumerator later reads
		// SelectedRoomType.RoomID from here.
		MultiplayerConnection.SelectedRoomType = room;
		ApplicationController.selectedLevel = room.Level;

		MultiPlayerRoomsController.Hide();
		MultiPlayerMatchingController.instance.Display();
	}
	
}

/*
 * Shows an exit dialog with buttons to quit or cancel, listing other apps from the synced
 * settings; each slot shows a name and icon and opens that app's link when tapped. The slots are
 * refreshed when settings arrive, when the app list changes, and each time the dialog is
 * displayed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitController : MonoBehaviour {

	public GameObject container;
	public GameObject exitAppsContainer;
	
	public ExitAppUI[] exitAppsUI;


	private static ExitController _instance;
	public static ExitController instance {
		get{
			if(_instance == null){
				_instance = FindObjectOfType<ExitController>();
			}
			return _instance;
		}
	}

	void OnEnable() {
		SyncedData.settingsReady += updateApps;
		SyncedData.exitAppsChanged += updateApps;
	}

	void OnDisable() {
		SyncedData.settingsReady -= updateApps;
		SyncedData.exitAppsChanged -= updateApps;
	}

	public static bool isOpen {
		get {
			return instance.container.activeSelf;
		}
	}

	public static void display(){
		instance.updateApps();
		instance.container.SetActive(true);
	}


	public void buttonExitClicked() {
		Application.Quit ();

	}
	
	public void hide() {
		container.SetActive(false);
	}
	
	public void buttonCancelClicked() {
		hide ();
	}

	/// <summary>
	/// Slot i is filled from app i: with three slots and two apps, slots 0 and 1 are filled and
	/// slot 2 is hidden.
	/// </summary>
	void updateApps(){
		for( int i = 0; i < exitAppsUI.Length; i++){
			if(ApplicationController.instance.syncedData.exitApps.Count>i){
				// Copies the loop index so each closure keeps its own slot rather than the loop's
				// final value.
				int capturedIndex = i;
				exitAppsUI[i].name.text = ApplicationController.instance.syncedData.exitApps[i].name;

				// A filled slot becomes visible only once its icon texture loads; a failed load
				// hides it.
				Utilities.loadImageWithCache(ApplicationController.instance.syncedData.exitApps[i].icon, this, delegate(Texture2D texture){
					if(exitAppsUI[capturedIndex].icon != null && texture != null){
						exitAppsUI[capturedIndex].icon.texture = texture;
						exitAppsUI[capturedIndex].container.SetActive(true);
					}
					else
						exitAppsUI[capturedIndex].container.SetActive(false);
				});
				// Clears earlier listeners because this runs on every refresh; without this, one
				// tap would open the link several times.
				exitAppsUI[i].button.onClick.RemoveAllListeners();
				exitAppsUI[i].button.onClick.AddListener(() => 
				                                         Application.OpenURL(ApplicationController.instance.syncedData.exitApps[capturedIndex].url));
			}
			else
				exitAppsUI[i].container.SetActive(false);
		}
		// The whole app list is hidden when there are no apps.
		exitAppsContainer.SetActive(ApplicationController.instance.syncedData.exitApps.Count!=0);
	}
}

[System.Serializable]
public class ExitAppUI {
	public GameObject container;
	public Button button;
	public Text name;
	public RawImage icon;
}

/*
 * Drives the level selection screen. Start resolves each level's unlock and download state and
 * finds its UI children by name, then updateLevelPreviews renders every tile from those flags.
 * Clicking a tile runs a coroutine that either buys a locked level with coins, or downloads a
 * streamed bundle if needed and then selects the level and opens mode select. The last selected
 * level, stored in DataController, drives both the tile highlight and the next button.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;

public class LevelMenuController : MonoBehaviour {
	
	private static LevelMenuController _instance;
	/// <summary>
	/// Found in the scene on first access and cached; it searches again only while no instance has
	/// been found.
	/// </summary>
	public static LevelMenuController instance { get {if(_instance == null){_instance = FindObjectOfType<LevelMenuController>();}return _instance;}}
	public GameObject containerGO;

	public Material desaturatedLevelMaterial;
	
	public LevelData[] levels;

	public Button nextButton;
	public Text nextButtonText;
	public Shadow nextButtonTextShadow;
	
	void Start () {	

        foreach (LevelData level in levels)
        {
            level.isUnlocked = DataController.instance.isLevelUnlocked(level.id);
            // Non-streamed levels count as downloaded; streamed ones check the cache for version 1
            // of the same URL the download uses, so both versions must match.
            level.isDownloaded = !level.streamed || Caching.IsVersionCached(levelDownloadUrl(level.id), 1);
            // Each tile must have children with these exact names, plus a price child under
            // lockInfo, or these lookups fail.
            level.lockIcon = level.containerGO.transform.FindChild("lockIcon").gameObject;
            level.downloadIcon = level.containerGO.transform.FindChild("downloadIcon").gameObject;
            level.downloadProgress = level.containerGO.transform.FindChild("downloadProgress").GetComponent<Image>();
            level.downloadLabel = level.containerGO.transform.FindChild("downloadLabel").GetComponent<Text>();
            level.lockInfo = level.containerGO.transform.FindChild("lockInfo").gameObject;
            level.developmentInfo = level.containerGO.transform.FindChild("development").gameObject;
            level.priceText = level.lockInfo.transform.FindChild("price").GetComponent<Text>();
            level.image = level.containerGO.transform.FindChild("img").GetComponent<RawImage>();
	    }

        updateLevelPreviews();
        updateNextButton();
	}
    void updateNextButton()
    {
        // An empty last selection means nothing was picked yet, so the button is greyed to 30%
        // alpha without shadow.
        if (DataController.instance.lastSelectedLevel.Equals(string.Empty))
        {
            nextButton.interactable = false;
            nextButtonText.color = new Color(0, 0, 0, 0.3f);
            nextButtonTextShadow.enabled = false;
        }
        else
        {
            nextButton.interactable = true;
            nextButtonText.color = new Color(0, 0, 0, 1);
            nextButtonTextShadow.enabled = true;
        }
    }

    public void buttonNextClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        ApplicationController.selectedLevel = DataController.instance.lastSelectedLevel;
        hide();
        ModeSelectController.instance.display();
    }

    void updateLevelPreviews()
	{

        foreach (LevelData level in levels)
        {
            // States are checked in priority order: unreleased, then locked, then not downloaded,
            // then ready; only the first matching branch runs.
            if(!level.isReleased)
            {
                level.image.material = desaturatedLevelMaterial;
                level.developmentInfo.SetActive(true);
            }
    		else if(!level.isUnlocked)
    		{
    			// N0 formats with group separators and no decimals in the current culture, e.g.
    			// 12500 becomes 12,500 under English formatting.
    			level.priceText.text = level.price.ToString("N0");
    			level.image.material = desaturatedLevelMaterial;
    			level.lockIcon.SetActive(true);
    			level.lockInfo.SetActive(true);
    		}
    		else if(!level.isDownloaded)
    		{
    			level.lockIcon.SetActive(false);
    			level.lockInfo.SetActive(false);
    			level.downloadIcon.SetActive(true);
    			level.downloadLabel.gameObject.SetActive(true);
    			level.downloadLabel.text = ScriptLocalization.download;
    			level.downloadProgress.gameObject.SetActive(true);
    		}
    		else
    		{
                level.image.material = null;
    			level.downloadIcon.SetActive(false);
    			level.downloadProgress.gameObject.SetActive(false);
    			level.downloadLabel.gameObject.SetActive(false);
    			level.lockIcon.SetActive(false);
    			level.lockInfo.SetActive(false);			
    		}
            // The highlight is set regardless of the state above, and the match is also copied
            // into ApplicationController.selectedLevel.
            if (level.id == DataController.instance.lastSelectedLevel) { 
                level.selectedBG.enabled = true;
                ApplicationController.selectedLevel = level.id;
            }
            else level.selectedBG.enabled = false;
        }
	}
	
	public string levelDownloadUrl(string levelID)
	{
		// The level id is URL-escaped and substituted for the {file} placeholder.
		return "https://content.example/bundle/scene/{file}.unity3D".Replace("{file}", WWW.EscapeURL(levelID));
	}
	
	public LevelData levelFromID(string levelID)
	{
		// Linear search returning the first level with a matching id, or null when none matches.
		foreach(LevelData level in levels)
			if(level.id == levelID) return level;
		
		return null;
	}
	
	void Update()
	{
        foreach (LevelData level in levels)
        {
			// Only in-flight downloads are drawn; e.g. progress 0.25 gives fill 0.75, so the
			// overlay shrinks as it completes, and label %25.
			if(level.downloader == null) continue;
			if(level.downloader.progress >= 1) continue;
			
    		level.downloadProgress.fillAmount = 1-level.downloader.progress;
    		level.downloadLabel.text = "%" + (int)(level.downloader.progress*100);
		}
	}

	IEnumerator buttonLevelClickedRoutine(LevelData level)
	{
        if (!level.isReleased) yield break;

		if(level.isUnlocked)
		{
			// A non-null downloader means a download is already running, so repeated clicks don't
			// start a second one; the click that started it selects the level once it is done.
			if(level.downloader != null && !level.downloader.isDone) yield break;
			// A download starts only for streamed levels with no download yet that Unity cannot
			// already load; a finished earlier download goes straight to selection.
			if(level.streamed && level.downloader == null && !Application.CanStreamedLevelBeLoaded(level.id))
			{
				level.downloader = WWW.LoadFromCacheOrDownload(levelDownloadUrl(level.id), 1);
				yield return level.downloader;
				
				if(level.downloader.error != null)
				{
					PopupController.display(ScriptLocalization.error, ScriptLocalization.leveldownloaderror + level.downloader.error);
					PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.GRAY);
					// Clearing the downloader lets the next click retry the download.
					level.downloader = null;
		            updateLevelPreviews();
					yield break;
				}
	
				AssetBundle levelBundle = level.downloader.assetBundle; // We wanna make sure it won't be unloaded
				
				level.isDownloaded = true;
	            updateLevelPreviews();
			}
	         
			ApplicationController.selectedLevel = level.id;
            DataController.instance.lastSelectedLevel = level.id;
			hide();
			ModeSelectController.instance.display();
		}
		else
		{
			// An exact balance is enough; a purchase only unlocks the tile, so another click is
			// needed to select it.
			if(DataController.instance.coins >= level.price)
			{
				DataController.instance.removeCoins(level.price, DataController.CoinTransactionType.LEVELPURCHASE);
				DataController.instance.unlockLevel(level.id);
				level.isUnlocked = true;
	            updateLevelPreviews();
                MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
			}
			else
			{
				PopupController.display(ScriptLocalization.warning, ScriptLocalization.notenoughcoinsforitem);
				PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
				// Yes opens the store screen.
				PopupController.addButton(ScriptLocalization.yes, delegate()
				{ 
					StoreController.instance.display();
				}, PopupButtonColor.YELLOW);
			}
		}

	}
	
	public void buttonLevelClicked(string levelName)
	{
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

		LevelData level = levelFromID (levelName);
		StartCoroutine(buttonLevelClickedRoutine(level));
	}
	
	public void display()
	{
		// Marks this screen as the active menu and refreshes tiles and the next button from
		// current data before showing the container and shared background.
		MenuController.menuState = MenuState.LEVELSELECT;
		
		updateLevelPreviews();
        updateNextButton();
		containerGO.SetActive(true);
		
		SharedMenusController.instance.signInActive = true;
		SharedMenusController.instance.displayCenterBG();

		GarnodorTools.Analytics.LogScreen ("Level Selection");
    }
	public void hide()
	{
        containerGO.SetActive(false);
		SharedMenusController.instance.hideCenterBG();
    }
	
	public void buttonBackClicked()
	{
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		
		hide();
		
		GarageController.instance.display();
	}
}

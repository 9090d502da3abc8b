/*
 * Shows the game-mode picker, highlights the stored mode and copies its game type and lane type
 * into ApplicationController. Picking a mode saves it and loads the "game" scene at once. The Next
 * button loads the same scene with the settings that display already applied. Each mode button is
 * matched to its GameModeData through the GameObject it passes in.
 */
using UnityEngine;

public class ModeSelectController : MonoBehaviour
{
    public GameObject containerGO;

    public GameModeData[] gameModes;
    public UnityEngine.UI.Button nextButton;
    public UnityEngine.UI.Text nextButtonText;
    public UnityEngine.UI.Shadow nextButtonTextShadow;

    private static ModeSelectController _instance;

	public static ModeSelectController instance
	{
		get
		{
			if (_instance == null)
				_instance = FindObjectOfType<ModeSelectController>();
			
			return _instance;
		}
	}

    /// <summary>
    /// Linear search by GameObject reference. It returns null when the object is in no entry.
    /// </summary>
    private GameModeData getGameModeDataByGameObject(GameObject go)
    {
        for (int i = 0; i < gameModes.Length; i++)
        {
            if (gameModes[i].go == go)
            {
                return gameModes[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Stores the chosen id and sets the type and lane before loading, so the game scene reads this
    /// mode.
    /// </summary>
    public void buttonModeClicked(GameObject gameObject)
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

        GameModeData gameModeData = getGameModeDataByGameObject(gameObject);

        DataController.instance.lastSelectedGameMode = gameModeData.id;
        ApplicationController.gameType = gameModeData.gameType;
        ApplicationController.laneType = gameModeData.laneType;

		LoadingController.display();
		MenuSoundController.stopMenuMusic();
		Application.LoadLevel("game");
    }

    public void buttonNextClicked()
    {
        LoadingController.display();
        MenuSoundController.stopMenuMusic();
        Application.LoadLevel("game");
    }

    /// <summary>
    /// Fixed indices 0, 1 and 3 get the one-way, two-way and time-attack high scores, so gameModes
    /// needs at least four entries. The loop highlights the stored mode and applies its settings.
    /// </summary>
    private void updateGameModes()
    {   
        gameModes[0].highScoreLabel.text = DataController.instance.highscoreForOneWay.ToString();
        gameModes[1].highScoreLabel.text = DataController.instance.highscoreForTwoWay.ToString();
        gameModes[3].highScoreLabel.text = DataController.instance.highscoreForTimeAttack.ToString();

        foreach (GameModeData gameModeData in gameModes)
        {
            if (gameModeData.id == DataController.instance.lastSelectedGameMode)
            {
                gameModeData.selectedBG.enabled = true;
                ApplicationController.gameType = gameModeData.gameType;
                ApplicationController.laneType = gameModeData.laneType;
            }
            else
            {
                gameModeData.selectedBG.enabled = false;
            }
        }
    }

    void updateNextButton()
    {
        // An empty stored mode id disables Next and dims its text to 30% alpha.
        if (DataController.instance.lastSelectedGameMode.Equals(string.Empty))
        {
            nextButton.interactable = false;
            nextButtonText.color = new Color(0, 0, 0, 0.3f);
            nextButtonTextShadow.enabled = false;
        }
        else
        {
            nextButton.interactable = true;
            nextButtonText.color = new Color(0, 0, 0, 1.0f);
            nextButtonTextShadow.enabled = true;
        }
    }

    public void display()
    {
        // Refreshing before the panel is shown means the highlight and ApplicationController's
        // settings match the stored mode before Next can be pressed.
        updateGameModes();
        updateNextButton();
        
        MenuController.menuState = MenuState.MODESELECT;
        containerGO.SetActive(true);

        SharedMenusController.instance.signInActive = true;
        SharedMenusController.instance.displayCenterBG();

        GarnodorTools.Analytics.LogScreen("Mode Selection");
	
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
        LevelMenuController.instance.display();
    }
}

[System.Serializable]
public class GameModeData
{
    public GameObject go;
    public UnityEngine.UI.Image selectedBG;
    public UnityEngine.UI.Text highScoreLabel;
    public string id;
    public GameType gameType;
    public LaneType laneType;
}

using UnityEngine;

/// <summary>
/// In-game tutorial overlay, one panel per step. Callers set Time.timeScale to 0 before showing a
/// step, so nothing here waits on scaled time: a panel stays up until a tap or Escape closes it.
/// Closing clears the step's "show once" flag and raises its ended event, which resumes the game.
/// </summary>
public class TutorialController : MonoBehaviour {

	public delegate void tutorialEndedHandler();
	public static event tutorialEndedHandler tutorialEnded;
	public static event tutorialEndedHandler slowMotionTutorialEnded;
	public static event tutorialEndedHandler nitroTutorialEnded;
	public static event tutorialEndedHandler highSpeedTutorialEnded;

	public delegate void tutorialVisibilityChangedHandler(TutorialStep step);
	/// <summary>
	/// Raised with the step when a panel opens, and with NONE when it closes.
	/// </summary>
	public static event tutorialVisibilityChangedHandler tutorialVisibilityChanged;

	public GameObject container;
	public GameObject controlsGO;
	public GameObject highSpeedGO;
	public GameObject nitroGO;

	private TutorialStep activeStep = TutorialStep.NONE;

	private static TutorialController _instance;

	public static TutorialController instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<TutorialController>();
			}
			return _instance;
		}
	}

	public static bool isOpen {
		get { return instance.container.activeSelf; }
	}

	public static void displayControls () {
		instance.display(TutorialStep.CONTROLS, instance.controlsGO);
	}

	public static void displayHighSpeed () {
		instance.display(TutorialStep.HIGHSPEED, instance.highSpeedGO);
	}

	public static void displayNitro () {
		instance.display(TutorialStep.NITRO, instance.nitroGO);
	}

	void display (TutorialStep step, GameObject panel) {
		activeStep = step;
		container.SetActive(true);
		panel.SetActive(true);

		if (tutorialVisibilityChanged != null) {
			tutorialVisibilityChanged(step);
		}
	}

	public void buttonCloseClicked () {
		closeActiveTutorial();
	}

	public static void closeActiveTutorial () {
		instance.close();
	}

	void close () {
		TutorialStep step = activeStep;
		activeStep = TutorialStep.NONE;

		controlsGO.SetActive(false);
		highSpeedGO.SetActive(false);
		nitroGO.SetActive(false);
		container.SetActive(false);

		if (tutorialVisibilityChanged != null) {
			tutorialVisibilityChanged(TutorialStep.NONE);
		}

		// The flag is cleared before the event, so the game that resumes sees the step as done.
		switch (step) {
		case TutorialStep.CONTROLS:
			DataController.instance.shouldDisplayTutorialForControls = false;
			if (tutorialEnded != null) {
				tutorialEnded();
			}
			break;
		case TutorialStep.HIGHSPEED:
			DataController.instance.shouldDisplayTutorialForHighSpeed = false;
			if (highSpeedTutorialEnded != null) {
				highSpeedTutorialEnded();
			}
			break;
		case TutorialStep.NITRO:
			DataController.instance.shouldDisplayTutorialForNitro = false;
			if (nitroTutorialEnded != null) {
				nitroTutorialEnded();
			}
			break;
		}
	}
}

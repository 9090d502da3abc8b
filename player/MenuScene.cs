// The main menu's own screens (start-up, top bar, settings, daily bonus, invite, exit, popups) and the garage's
// billboard. Windows start closed; the settings widgets raise SettingsController's handlers as the inspector wired.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes {
	static void RegisterMenuPrefabs() {
		// The prefab is a bare object holding MenuSoundController; MenuCore below hands its path
		// to ApplicationController.
		Player.RegisterPrefab("General/MenuSoundController", () => Make("MenuSoundController", null, typeof(MenuSoundController)));
	}

	static void MenuCore(Transform canvas) {
		// ApplicationController and DataController share one root object outside the canvas.
		GameObject app = Make("ApplicationController", null, typeof(ApplicationController), typeof(DataController));
		// Loads the path registered in RegisterMenuPrefabs.
		app.GetComponent<ApplicationController>().menuSoundControllerPrefab = Resources.Load<GameObject>("General/MenuSoundController");
		Part<MenuController>(canvas);
		Part<SharedMenusController>(canvas);

		PopupController popup = Part<PopupController>(canvas);
		popup.container = Closed("container", popup.transform).transform;
		// Three buttons named button1 to button3, unlike the race's two numbered from 0; each gets
		// its Image and Button after being created inactive.
		popup.usableButtons = Enumerable.Range(1, 3).Select(i => {
			GameObject b = Closed("button" + i, popup.container);
			b.AddComponent<Image>();
			b.AddComponent<Button>();
			return new PopupButton { gameObject = b, buttonSprite = b.GetComponent<Image>(), buttonLabel = Make("label", b.transform, typeof(Text)).GetComponent<Text>() };
		}).ToList();

		// canvas.Find returns the direct child named after the type, which Part has just made, so
		// the container lands under its controller.
		Part<LoadingController>(canvas).container = Closed("container", canvas.Find("LoadingController"));
		Part<DailyBonusController>(canvas).container = Closed("container", canvas.Find("DailyBonusController"));
		ExitController exit = Part<ExitController>(canvas);
		exit.container = Closed("container", exit.transform);
		exit.exitAppsContainer = Make("exitApps", exit.container.transform);
		// Three exit app slots, app1 to app3, each a Button with a name label and icon; the slots
		// stay active inside the closed container.
		exit.exitAppsUI = Enumerable.Range(1, 3).Select(i => {
			GameObject slot = Make("app" + i, exit.exitAppsContainer.transform, typeof(Button));
			return new ExitAppUI { container = slot, button = slot.GetComponent<Button>(), name = Make("name", slot.transform, typeof(Text)).GetComponent<Text>(),
				icon = Make("icon", slot.transform, typeof(RawImage)).GetComponent<RawImage>() };
		}).ToArray();
		Part<FreeCarPopupController>(canvas).container = Closed("container", canvas.Find("FreeCarPopupController"));
		Part<HighlightController>(canvas).container = Closed("container", canvas.Find("HighlightController"));
		InviteController invite = Part<InviteController>(canvas);
		invite.container = Closed("container", invite.transform);
		// Three key images, key1 to key3, in the closed invite container.
		invite.keyOn = Enumerable.Range(1, 3).Select(i => Make("key" + i, invite.container.transform, typeof(Image)).GetComponent<Image>()).ToArray();

		// The same settings panel as the race's pause screen builds.
		Settings(canvas);

		BillboardController billboard = Make("Billboard", null, typeof(BillboardController), typeof(MeshRenderer)).GetComponent<BillboardController>();
		billboard.meshRenderer = billboard.GetComponent<MeshRenderer>();
		// The billboard's renderer gets two fresh materials.
		billboard.meshRenderer.materials = new[] { new Material(), new Material() };
	}

	/// <summary>Settings, opened from the menu and from the race's pause screen.</summary>
	static void Settings(Transform canvas) {
		// The widgets are children of the closed container, so they hide with it.
		SettingsController settings = Part<SettingsController>(canvas);
		Transform panel = (settings.container = Closed("container", settings.transform)).transform;
		// Each widget's listener is the controller's matching handler, so changing a widget's
		// value calls that handler.
		settings.sfxToggle = Toggle(panel, "sfxToggle", settings.sfxChanged);
		settings.musicToggle = Toggle(panel, "musicToggle", settings.musicChanged);
		settings.controlList = Select(panel, "controlList", settings.controlChanged, "gyro", "buttons", "wheel", "joystick");
		settings.cameraList = Select(panel, "cameraList", settings.cameraChanged, "top", "hood", "back");
		settings.accelerationList = Select(panel, "accelerationList", settings.accelerationChanged, "manuel", "auto");
		settings.qualityList = Select(panel, "qualityList", settings.qualityChanged, "low", "medium", "high");
		// No options are passed, so the language list starts empty.
		settings.languageList = Select(panel, "languageList", settings.languageChanged);
		Slider sensitivity = settings.sensitivitySlider = Make("sensitivitySlider", panel, typeof(Slider)).GetComponent<Slider>();
		// Sensitivity ranges from 1 to 10.
		sensitivity.minValue = 1f;
		sensitivity.maxValue = 10f;
		sensitivity.onValueChanged.AddListener(settings.sensitivityChanged);
	}

	static Checkbox Toggle(Transform panel, string name, UnityAction<bool> handler) {
		Checkbox box = Make(name, panel, typeof(Checkbox)).GetComponent<Checkbox>();
		// The handler receives the checkbox's new bool value.
		box.onValueChanged.AddListener(handler);
		return box;
	}

	static SelectBox Select(Transform panel, string name, UnityAction<string> handler, params string[] options) {
		SelectBox box = Make(name, panel, typeof(SelectBox)).GetComponent<SelectBox>();
		// The params array is copied into a new list; with no options passed it is an empty list.
		box.options = new List<string>(options);
		box.onValueChanged.AddListener(handler);
		return box;
	}
}

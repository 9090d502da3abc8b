// The main menu's own screens (start-up, top bar, settings, daily bonus, invite, exit, popups).
using System;
using UnityEngine;

public static partial class Scenes {
	static void RegisterMenuPrefabs() {
		Player.RegisterPrefab("General/MenuSoundController", () => Make("MenuSoundController", null, typeof(MenuSoundController)));
	}

	static void MenuCore(Transform canvas) {
		GameObject app = Make("ApplicationController", null, typeof(ApplicationController), typeof(DataController));
		app.GetComponent<ApplicationController>().menuSoundControllerPrefab = Resources.Load<GameObject>("General/MenuSoundController");
		foreach (Type t in new[] { typeof(MenuController), typeof(SharedMenusController), typeof(PopupController), typeof(LoadingController),
			typeof(SettingsController), typeof(DailyBonusController), typeof(InviteController), typeof(ExitController),
			typeof(FreeCarPopupController), typeof(HighlightController) })
			Make(t.Name, canvas, t);
	}
}

// The scenes and Resources prefabs of the start, each the shortest list of the game's own components (and the
// named children its code looks up). Inspector values come from src/Resources/<TypeName>.json; fields left
// null are filled by the engine stand-in as a scene would.
using System;
using UnityEngine;

public static class Scenes {
	public static void Register() {
		WWW.handler = GameServer.Handle;
		Player.RegisterScene("loader", () => Make("Loader", null, typeof(LoaderController)));
		Player.RegisterScene("mainmenu", MainMenu);
		Player.RegisterPrefab("General/MenuSoundController", () => Make("MenuSoundController", null, typeof(MenuSoundController)));
	}

	/// <summary>A new object under parent with the given components.</summary>
	public static GameObject Make(string name, Transform parent, params Type[] components) {
		GameObject go = new GameObject(name, components);
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	static void MainMenu() {
		GameObject app = Make("ApplicationController", null, typeof(ApplicationController), typeof(DataController));
		app.GetComponent<ApplicationController>().menuSoundControllerPrefab = Resources.Load<GameObject>("General/MenuSoundController");
		Transform canvas = Make("Canvas", null).transform;
		foreach (Type t in new[] { typeof(MenuController), typeof(SharedMenusController), typeof(PopupController), typeof(LoadingController),
			typeof(StoreController), typeof(TicketStoreController), typeof(StarterPackController), typeof(PromotionController),
			typeof(SettingsController), typeof(DailyBonusController), typeof(InviteController), typeof(ExitController),
			typeof(FreeCarPopupController), typeof(HighlightController), typeof(GarageController), typeof(LevelMenuController),
			typeof(ModeSelectController), typeof(MiniGameController), typeof(MultiPlayerRoomsController),
			typeof(MultiPlayerMatchingController), typeof(ShareController) })
			Make(t.Name, canvas, t);
	}
}

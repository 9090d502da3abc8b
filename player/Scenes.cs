// The scenes and Resources prefabs of the start, each the shortest list of the game's own components (and the
// named children its code looks up). Inspector values come from src/Resources/<TypeName>.json; fields left
// null are filled by the engine stand-in as a scene would. One file per part of the game (partial class).
using System;
using UnityEngine;

public static partial class Scenes {
	public static void Register() {
		WWW.handler = GameServer.Handle;
		Player.RegisterScene("loader", () => Make("Loader", null, typeof(LoaderController)));
		Player.RegisterScene("mainmenu", MainMenu);
		RegisterMenuPrefabs();
		RegisterGaragePrefabs();
		RegisterGamePrefabs();
		RegisterMultiplayerPrefabs();
	}

	/// <summary>A new object under parent with the given components.</summary>
	public static GameObject Make(string name, Transform parent, params Type[] components) {
		GameObject go = new GameObject(name, components);
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	static void MainMenu() {
		Transform canvas = Make("Canvas", null).transform;
		MenuCore(canvas);
		Store(canvas);
		Garage(canvas);
		Wheel(canvas);
		Rooms(canvas);
	}
}

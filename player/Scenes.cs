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
		RegisterToolScenes();
	}

	/// <summary>A new object under parent with the given components.</summary>
	public static GameObject Make(string name, Transform parent, params Type[] components) {
		GameObject go = new GameObject(name, components);
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>A new object named after its one component T; off where the race switches it on itself.</summary>
	static T Part<T>(Transform parent, bool enabled = true) where T : Behaviour {
		T part = Make(typeof(T).Name, parent, typeof(T)).GetComponent<T>();
		part.enabled = enabled;
		return part;
	}

	/// <summary>A panel, closed until its controller opens it.</summary>
	static GameObject Closed(string name, Transform parent, params Type[] components) {
		GameObject go = Make(name, parent, components);
		go.SetActive(false);
		return go;
	}

	static void MainMenu() {
		Transform showroom = Showroom();
		Transform canvas = Make("Canvas", null).transform;
		MenuCore(canvas);
		Store(canvas);
		Garage(canvas, showroom);
		Wheel(canvas);
		Rooms(canvas);
	}
}

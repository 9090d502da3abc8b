// The "game" scene (racing) and the Resources prefabs it loads.
using System;
using UnityEngine;

public static partial class Scenes {
	static void RegisterGamePrefabs() {
	}
}

// The bonus wheel of the main menu.
using System;
using UnityEngine;

public static partial class Scenes {
	static void Wheel(Transform canvas) {
		Make("MiniGameController", canvas, typeof(MiniGameController));
	}
}

// Multiplayer's screens of the main menu (rooms, matching).
using System;
using UnityEngine;

public static partial class Scenes {
	static void Rooms(Transform canvas) {
		foreach (Type t in new[] { typeof(MultiPlayerRoomsController), typeof(MultiPlayerMatchingController) })
			Make(t.Name, canvas, t);
	}
}

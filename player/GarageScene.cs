// The garage and the selection screens of the main menu (garage, level select, mode select, share).
using System;
using UnityEngine;

public static partial class Scenes {
	static void Garage(Transform canvas) {
		foreach (Type t in new[] { typeof(GarageController), typeof(LevelMenuController), typeof(ModeSelectController), typeof(ShareController) })
			Make(t.Name, canvas, t);
	}
}

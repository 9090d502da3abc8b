/*
 * A garage paint colour; its Color tab type keeps its saved purchases apart.
 */
using UnityEngine;
using System;

[Serializable]
public class CarColor : GarageItem {

	public Color color;

	public override GarageTabType type {
		get { return GarageTabType.Color; }
	}
}

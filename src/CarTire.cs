/*
 * A garage tire option with its colour, filed under the Tires tab.
 */
using UnityEngine;
using System;

[Serializable]
public class CarTire : GarageItem {

	public Color color;

	public override GarageTabType type {
		get { return GarageTabType.Tires; }
	}
}

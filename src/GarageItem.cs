using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// A colour, decal or tire a car offers in the garage. index is its position in the car's
/// available* array: the saved selection and the multiplayer id. type keeps the saved purchase
/// lists of the three kinds apart.
/// </summary>
[Serializable]
public abstract class GarageItem {

	// A price of 0 makes the item free.
	public int price;

	[NonSerialized]
	public int index;

	// Swatch and its "isselected" mark, set when the garage builds the swatch list.
	[NonSerialized]
	public GameObject relatedGameObject;
	[NonSerialized]
	public Image isselected;

	public abstract GarageTabType type { get; }
}

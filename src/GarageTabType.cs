/*
 * Four serializable garage tabs numbered 0 to 3 by declaration order, so reordering them changes
 * their values.
 */
using System;

[Serializable]
public enum GarageTabType
{
	Color,
	Decal,
	Upgrades,
	Tires
}

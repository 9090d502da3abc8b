using System;

/// <summary>
/// folder "0" is no decal; any other names the Resources folder "Decals/&lt;folder&gt;" holding the
/// decal and its icon.
/// </summary>
[Serializable]
public class CarDecal : GarageItem {

	public string folder;

	public override GarageTabType type {
		get { return GarageTabType.Decal; }
	}
}

using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// One tab of the garage's bottom menu. Colour swatches sit directly in container; decal and
/// tire swatches sit in its first child, the scroll content.
/// </summary>
[Serializable]
public class GarageTab {

	public GarageTabType type;
	public GameObject button;
	public GameObject container;
	public GameObject highlight;
	public Image icon;
}

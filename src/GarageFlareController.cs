using UnityEngine;

/// <summary>
/// Marks a car prefab's garage flare; removed from a car that is only rendered to a picture.
/// </summary>
public class GarageFlareController : MonoBehaviour {
}

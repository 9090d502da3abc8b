/*
 * Applies the configured render queue to this renderer's shared material at startup.
 */
using UnityEngine;

public class ParticleSortingLayer : MonoBehaviour {

	public int renderQueue;

	void Start () {
		renderer.sharedMaterial.renderQueue = renderQueue;
	}
}

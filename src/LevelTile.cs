/*
 * Describes one track tile with its allowed successor types and repeat counts; Awake sets the
 * length from the ground mesh's depth.
 */
using UnityEngine;

public class LevelTile : MonoBehaviour {

    public float tileLength;
    public MeshFilter tileGround;
    public int tileType;
    public int[] nextTileTypes;
    public int minRepeat;
    public int maxRepeat;

    public float lightProbeZOffset;

    // Use this for initialization
    void Awake()
    {
        tileLength = tileGround.sharedMesh.bounds.size.z;
    }
}

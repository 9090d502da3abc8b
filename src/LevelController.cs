/*
 * Sets the scene's fog, lightmap, light probes and global reflection texture, then builds an
 * endless track along z by recycling pooled LevelTile objects. Start gathers the child tiles, adds
 * at least two clones of each to the pool usableTiles, and calls resetLevel. During play, Update
 * keeps adding tiles until the track reaches 250 units past the car and returns tiles behind the
 * camera's near limit to the pool. getNextTile repeats the last tile's type for a random run, then
 * picks a random follower type from that tile's nextTileTypes, cloning an active tile when the
 * pool has none of the type.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class HSVSettings {
    /// <summary>
    /// Factors that adjustedColor multiplies brightness and saturation by.
    /// </summary>
    public float bFactor;
    public float sFactor;
}


[RequireComponent (typeof (LightProbeGroup))]
public class LevelController : MonoBehaviour
{
    public Texture2D lightmapTexture;
    public Texture2D skyboxTexture;
    public Cubemap reflectionTexture;

    public Color fogColor;
    public LightProbes lightprobes;
    public HSVSettings hsvSettings;

    public List<LevelTile> activeTiles;
    public List<LevelTile> usableTiles;

    public Transform lightZoneTransform;
    public Transform darkZoneTransform;

    /// <summary>
    /// Number of tiles placed in the current run, and the run length drawn for it in getNextTile.
    /// </summary>
    int currentRepeatCount;
    int totalRepeatCount;
    Transform _carTransform;

    /// <summary>
    /// Z position where the most recently placed tile starts.
    /// </summary>
    float currentZEnd = -20;

    static LevelController _instance;

    public static LevelController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<LevelController>();
            }
            return _instance;
        }
    }

    // Use this for initialization
    void Start()
    {
        RenderSettings.fogColor = this.fogColor;

        // Installs lightmapTexture as the scene's only lightmap.
        LightmapData[] lightmapArray = new LightmapData[1];
        LightmapData lightmapData = new LightmapData();
        lightmapData.lightmapFar = lightmapTexture;
        lightmapArray[0] = lightmapData; 
        
        LightmapSettings.lightProbes = this.lightprobes;
        LightmapSettings.lightmapsMode = LightmapsMode.Single;
        LightmapSettings.lightmaps = lightmapArray;

        Shader.SetGlobalTexture("_ReflectionTex", reflectionTexture);

        _carTransform = GameController.carController.transform;

        List<LevelTile> clones = new List<LevelTile>();

        LevelTile[] allRTiles = GetComponentsInChildren<LevelTile>();

        foreach (LevelTile levelTile in allRTiles) {
            usableTiles.Add(levelTile);
        }
        foreach (LevelTile levelTile in usableTiles) {
            // Each original tile gets max(maxRepeat, 2) clones. They are collected in a separate
            // list because adding them to usableTiles during this loop would break its
            // enumeration.
            for (int i = 0; i < Mathf.Max(levelTile.maxRepeat, 2); i++) {
                GameObject clone = Instantiate(levelTile.gameObject);
                clone.name = levelTile.name;
                clone.transform.SetParent(this.transform, true);

                clones.Add(clone.GetComponent<LevelTile>());
            }
        }

        foreach (LevelTile item in clones) {
            usableTiles.Add (item);
        }

        resetLevel();
    }

    /// <summary>
    /// Converts the color to HSB and scales its brightness and saturation; for example, a bFactor
    /// of 0.5 halves the brightness.
    /// </summary>
    public Color adjustedColor(Color originalColor) {

        // colorize
        HSBColor hsbColor = HSBColor.FromColor(originalColor);
        hsbColor.b = hsbColor.b * hsvSettings.bFactor;
        hsbColor.s = hsbColor.s * hsvSettings.sFactor;
        return hsbColor.ToColor();
    }

    /// <summary>
    /// Returns every active tile to the pool and parks all pooled tiles at z -2000. The first tile
    /// placed afterwards goes to z -20, regardless of this currentZEnd value.
    /// </summary>
    public void resetLevel() {
        // recycle tiles

        foreach(LevelTile tile in activeTiles) {
            usableTiles.Add(tile);   
        }
        
        activeTiles.Clear();

        // bring tiles back
        foreach (LevelTile tile in usableTiles) {
            tile.transform.position = new Vector3(0, 0, -2000);
        }

        currentZEnd = 0;    
    }

    // Update is called once per frame
    void Update()
    {
        // Tiles are placed only while the game is STARTING or INGAME and a car exists.
        if ((GameController.gameStatus != GameStatus.INGAME && GameController.gameStatus != GameStatus.STARTING) || GameController.carController == null) {
            return;
        }

        while (currentZEnd < _carTransform.position.z + 250) {
            prepareNewTile();
        }

        // Recycles from the front once a tile's far end is behind the camera's near limit, but
        // always keeps at least one active tile so getLastTile has a tile to return.
        while (activeTiles.Count > 1 && activeTiles[0].transform.position.z + activeTiles[0].tileLength < CameraController.instance.cameraNearLimit) {
            usableTiles.Add(activeTiles[0]);
            activeTiles.RemoveAt(0);
        }
    }

    LevelTile getLastTile() {
        return activeTiles[activeTiles.Count - 1];
    }

    /// <summary>
    /// When the pool has no tile of this type, a matching active tile is cloned and the clone added
    /// to the pool; returns null if no tile of the type exists anywhere.
    /// </summary>
    LevelTile getUsableTileWithType (int tileType) {
        foreach (LevelTile tile in usableTiles) {
            if (tile.tileType == tileType) {
                return tile;
            }
        }

        foreach (LevelTile tile in activeTiles) {
            if (tile.tileType == tileType) {
                GameObject clone = Instantiate(tile.gameObject);
                clone.name = tile.name;
                clone.transform.SetParent(this.transform, true);

                usableTiles.Add(clone.GetComponent<LevelTile>());
                return clone.GetComponent<LevelTile>();
            }
        }
        return null;
    }

    LevelTile getNextTilewithTypes (int[] tileTypes) {
        // shuffle
        for (int i = 0; i < tileTypes.Length; i++) {
            int temp = tileTypes[i];
            int randomIndex = UnityEngine.Random.Range(i, tileTypes.Length);
            tileTypes[i] = tileTypes[randomIndex];
            tileTypes[randomIndex] = temp;
        }

        foreach (int tileType in tileTypes) {
            foreach (LevelTile tile in usableTiles) {
                if (tile.tileType == tileType) {
                    return tile;
                }
            }
        }
        foreach (LevelTile tile in activeTiles) {
            foreach (int tileType in tileTypes) {
                if (tile.tileType == tileType) {
                    GameObject clone = Instantiate(tile.gameObject);
                    clone.name = tile.name;
                    clone.transform.SetParent(this.transform, true);

                    usableTiles.Add(clone.GetComponent<LevelTile>());
                    return clone.GetComponent<LevelTile>();
                }
            }
        }
        return null;
    }

    LevelTile getNextTile () {
        if (activeTiles.Count == 0) {
            // With no active tiles, the first pooled tile starts the track.
            return usableTiles[0];
        }

        LevelTile lastTile = getLastTile();
        LevelTile nextTile;

        // Within a run the same type repeats; when the run ends, a new type and a run length in
        // [minRepeat, maxRepeat) are drawn. For example, minRepeat 2 and maxRepeat 5 give a run of
        // 2, 3 or 4 tiles.
        if (currentRepeatCount < totalRepeatCount) {
            nextTile = getUsableTileWithType(lastTile.tileType);
        }
        else {
            nextTile = getNextTilewithTypes(lastTile.nextTileTypes);
            if (nextTile == null) {
                nextTile = getUsableTileWithType(lastTile.tileType);
            }

            totalRepeatCount = UnityEngine.Random.Range(nextTile.minRepeat, nextTile.maxRepeat);
            currentRepeatCount = 0;
        }

        return nextTile;
    }

    void prepareNewTile () {
        LevelTile newTile = getNextTile();
        // Counts the tile toward the current run before placing it.
        currentRepeatCount++;

        usableTiles.Remove(newTile);

        // Each new tile starts where the previous one ends, at its start plus its length; for
        // example, a previous tile at 40 with length 30 puts the new one at 70.
        float zEnd = activeTiles.Count > 0 ? activeTiles[activeTiles.Count - 1].tileLength + currentZEnd : -20;

        currentZEnd = zEnd;

        activeTiles.Add(newTile);
        newTile.transform.position = new Vector3(0, 0, zEnd);
    }
}

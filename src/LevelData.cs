/*
 * Plain serializable record for one level tile: id, price and release flag come from the
 * Inspector, while the hidden references and the unlock and download flags are filled in at
 * runtime by the level menu.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class LevelData
{
	public string id;
	public GameObject containerGO;
	public bool streamed;
	public int price;
    [HideInInspector]
    public WWW downloader;
    [HideInInspector]
	public GameObject lockIcon;
    [HideInInspector]
	public GameObject lockInfo;
    [HideInInspector]
    public GameObject developmentInfo;
    [HideInInspector]
	public GameObject downloadIcon;
    [HideInInspector]
	public Image downloadProgress;
    [HideInInspector]
	public Text downloadLabel;
    [HideInInspector]
	public RawImage image;
    [HideInInspector]
	public Text priceText;
    public Image selectedBG;
    public bool isUnlocked;
    public bool isReleased;
    public bool isDownloaded;
}

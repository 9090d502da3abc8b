/*
 * Shows the first synced exit app on a billboard mesh. Its image becomes the texture of the
 * renderer's second material, and its name, cut to 25 characters, becomes the label. updateTexture
 * runs on Start and whenever settings or the exit-app list change. An empty list hides the
 * billboard and its collider. A click during car selection opens the app's url.
 */
using UnityEngine;

public class BillboardController : MonoBehaviour
{
    public GameObject billboard;
    public BoxCollider boxCollider;
    private static Texture2D texture;
    /// <summary>
    /// Static, so the state is shared by every billboard. It is compared with the MD5 of the image
    /// address.
    /// </summary>
    private static string textureHash = string.Empty;
    public MeshRenderer meshRenderer;
    public TextMesh textMesh;

	void Start ()
	{
        updateTexture();
	}

    void OnEnable()
    {
        SyncedData.settingsReady += updateTexture;
		SyncedData.exitAppsChanged += updateTexture;
    }

    void OnDisable()
    {
        SyncedData.settingsReady -= updateTexture;
		SyncedData.exitAppsChanged -= updateTexture;
    }

    private void updateTexture()
    {
		if (ApplicationController.instance.syncedData.exitApps.Count > 0)
        {
			// A missing image or name leaves the billboard as it is.
			if (ApplicationController.instance.syncedData.exitApps[0].image == null | ApplicationController.instance.syncedData.exitApps[0].name == null) { return; }
			// A different image address starts a cached load. The billboard appears only when a
			// non-null texture arrives in the callback.
			if (textureHash != Utilities.md5(ApplicationController.instance.syncedData.exitApps[0].image))
            {
				Utilities.loadImageWithCache(ApplicationController.instance.syncedData.exitApps[0].image , this, delegate(Texture2D tex) 
				{
                    if (tex != null)
                    {
                        meshRenderer.materials[1].mainTexture = tex;
                        meshRenderer.materials[1].mainTexture.anisoLevel = 5;
                        billboard.SetActive(true);
                        boxCollider.enabled = true;
                    }
                });				
            }
            else if (texture != null)
            {
                meshRenderer.materials[1].mainTexture = texture;
                billboard.SetActive(true);
                boxCollider.enabled = true;
            }
            else
            {
                return;
            }
			// The label keeps at most 25 characters; a 30-character name is cut to its first 25.
			textMesh.text = ApplicationController.instance.syncedData.exitApps[0].name.Substring(0, Mathf.Min(25, ApplicationController.instance.syncedData.exitApps[0].name.Length));
        }
        else
        {
            billboard.SetActive(false);
            boxCollider.enabled = false;
        }
    }

    void OnMouseDown()
    {
        if (MenuController.menuState == MenuState.CARSELECT)
        {
			// A click counts only when the main camera's yaw is strictly between 107 and 247
			// degrees and the store is closed.
			if (107 < UnityEngine.Camera.main.transform.eulerAngles.y) 
			{				
				if (UnityEngine.Camera.main.transform.eulerAngles.y < 247 && !StoreController.isOpen)
				{
					Application.OpenURL(ApplicationController.instance.syncedData.exitApps[0].url);
				}
			}
        }
    }
}

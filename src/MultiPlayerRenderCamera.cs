/*
 * Builds car images off-screen. It creates a car prefab under carPosTransform and applies the
 * chosen color, decal and tires. It then renders dedicated cameras into temporary render textures
 * and copies the pixels into new Texture2D objects. The car object is destroyed afterwards. The
 * MultiPlayerCarData overload produces a 600×340 view from camOrtho and a 20×40 top view from
 * camTop. The string overload produces only the 600×340 view, using the first cosmetic option of
 * each kind. carGO and carController are overwritten on each call and refer to the car being
 * rendered.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Handles rendering the selected car to texture for other people to see
/// </summary>
public class MultiPlayerRenderCamera : MonoBehaviour
{
    public static MultiPlayerRenderCamera instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MultiPlayerRenderCamera>();
            }

            return _instance;
        }
    }
    private static MultiPlayerRenderCamera _instance;

    public Transform carPosTransform;

    public GameObject carGO;
    public CarController carController;

    public Camera camOrtho;
    public Camera camTop;

    /// <summary>
    /// Gets the car texture.
    /// </summary>
    /// <returns>The car texture.</returns>
    /// <param name="carData">Car data.</param>
    public RenderCamTextureSet getCarTexture(MultiPlayerCarData carData)
    {
        // Returned with both textures null when there is no car data or no matching prefab under
        // Resources/Cars.
        RenderCamTextureSet toRet = new RenderCamTextureSet();

        if (carData == null)
        {
            return toRet;
        }

        GameObject carPrefab = Resources.Load("Cars/" + carData.CarModel) as GameObject;
        if (carPrefab == null)
        {
            return toRet;
        }

        // The garage flare component is removed, and the shadow, headlight and stoplight are
        // switched off, so they do not appear in the captured image.
        carGO = Instantiate(carPrefab);
        carController = carGO.GetComponent<CarController>();
        Destroy(carGO.GetComponent<GarageFlareController>());
        carController.shadowGameTransform.gameObject.SetActive(false);
        carController.headlight.SetActive(false);
        carController.stoplight.SetActive(false);

        carGO.transform.parent = carPosTransform;
        carGO.transform.localPosition = Vector3.zero;

        // Stored IDs are indexes into the model's option lists. itemOrFirst falls back to the
        // first option when an ID is out of range.
        carController.setColor(itemOrFirst(carController.carData.availableColors, carData.ColorID));
        carController.setDecal(itemOrFirst(carController.carData.availableDecals, carData.DecalID));
        carController.setTires(itemOrFirst(carController.carData.availableTires, carData.TireID));

        //************************************************* Render topdown
        Camera cam = camOrtho;
        // A pooled temporary render texture with a 24-bit depth buffer is used as the camera
        // target. It must be released after the copy.
        RenderTexture Temp_RT = RenderTexture.GetTemporary(600, 340, 24, RenderTextureFormat.ARGB32);
        toRet.orthoTexture = new Texture2D(600, 340, TextureFormat.ARGB32, false);
        //Prepare shader methods
        RenderTexture.active = Temp_RT;
        // ReadPixels copies from RenderTexture.active, so the camera's target must be made active
        // before rendering and reading.
        cam.targetTexture = Temp_RT;
        GL.Clear(true, true, new Color(0, 0, 0, 0.0f), 0.0f);
        //Render the cam
        cam.Render();
        //copy it out to the texture
        toRet.orthoTexture.ReadPixels(new Rect(0, 0, Temp_RT.width, Temp_RT.height), 0, 0);
        toRet.orthoTexture.Apply();
        // Returns the render texture to Unity's temporary pool once its pixels are in the
        // Texture2D.
        RenderTexture.ReleaseTemporary(Temp_RT);
        //*************************************************************** End topdown

        //************************************************* Render topdown
        RenderTexture Temp_RT2 = RenderTexture.GetTemporary(20, 40, 24, RenderTextureFormat.ARGB32);
        toRet.topTexture = new Texture2D(20, 40, TextureFormat.ARGB32, false);
        //Prepare shader methods
        RenderTexture.active = Temp_RT2;
        camTop.targetTexture = Temp_RT2;
        // An orthographic size is half the view height, so 0.505 × size.y makes the view just
        // taller than the car's size.y.
        camTop.orthographicSize = carController.carData.size.y * 0.505f;
        GL.Clear(true, true, new Color(0, 0, 0, 0.0f), 0.0f);
        //Render the cam
        camTop.Render();
        //copy it out to the texture
        toRet.topTexture.ReadPixels(new Rect(0, 0, Temp_RT2.width, Temp_RT2.height), 0, 0);
        toRet.topTexture.Apply();
        RenderTexture.ReleaseTemporary(Temp_RT2);
        //*************************************************************** End topdown

        Destroy(carGO);

        return toRet;
    }

    /// <summary>
    /// Needs a prefab at Resources/Cars/&lt;carModel&gt;. It renders only the front view, with the
    /// first color, decal and tires, and a 16-bit depth buffer.
    /// </summary>
    public Texture2D getCarTexture(string carModel)
    {
        Texture2D toRet = new Texture2D(600, 340, TextureFormat.ARGB32, false);

        carGO = Instantiate(Resources.Load("Cars/" + carModel) as GameObject);
        carController = carGO.GetComponent<CarController>();
        Destroy(carGO.GetComponent<GarageFlareController>());
        carController.shadowGameTransform.gameObject.SetActive(false);
        carController.headlight.SetActive(false);
        carController.stoplight.SetActive(false);

        carGO.transform.parent = carPosTransform;
        carGO.transform.localPosition = Vector3.zero;

        carController.setColor(carController.carData.availableColors[0]);
        carController.setDecal(carController.carData.availableDecals[0]);
        carController.setTires(carController.carData.availableTires[0]);

        //************************************************* Render topdown
        Camera cam = camOrtho;
        RenderTexture Temp_RT = RenderTexture.GetTemporary(600, 340, 16, RenderTextureFormat.ARGB32);
        //Prepare shader methods
        RenderTexture.active = Temp_RT;
        cam.targetTexture = Temp_RT;
        GL.Clear(true, true, new Color(0, 0, 0, 0.0f), 0.0f);
        //Render the cam
        cam.Render();
        //copy it out to the texture
        toRet.ReadPixels(new Rect(0, 0, Temp_RT.width, Temp_RT.height), 0, 0);
        toRet.Apply();
        RenderTexture.ReleaseTemporary(Temp_RT);
        //*************************************************************** End topdown

        Destroy(carGO);

        return toRet;
    }

    /// <summary>
    /// Returns items[index] when the index is in range, and otherwise the first item. Example: with
    /// 5 colors, ID 7 or −1 both give colors[0]. An empty list throws.
    /// </summary>
    private static T itemOrFirst<T>(IList<T> items, int index)
    {
        return index >= 0 && index < items.Count ? items[index] : items[0];
    }
}

/// <summary>
/// Contains the generated textures from the render camera
/// </summary>
public class RenderCamTextureSet
{
    /// <summary>
    /// Both fields stay null when getCarTexture returns early.
    /// </summary>
    public Texture2D topTexture;
    public Texture2D orthoTexture;
}

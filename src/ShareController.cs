using GarnodorTools;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class ShareController : MonoBehaviour {
    public GameObject containerGO;
    public GameObject[] hideObjects;
    public GameObject androidBadge;
    public GameObject iosBadge;
    public InputField text;

    public bool isProcessingScreenshot = false;

    public static bool isOpen = false;

    private static ShareController _instance;

    public static ShareController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<ShareController>();
            }
            return _instance;
        }
    }

    public void buttonPictureClicked() {
        containerGO.SetActive(true);
        GarageController.instance.containerGO.SetActive(false);

        SharedMenusController.instance.hide();

        isOpen = true;
    }

    public void buttonPictureShareClicked() {
        if (!isProcessingScreenshot)
            StartCoroutine(shareScreenshot());
    }

    public void buttonPictureCloseClicked() {
        containerGO.SetActive(false);
        GarageController.instance.containerGO.SetActive(true);

        SharedMenusController.instance.display();

        isOpen = false;
    }

    public IEnumerator shareScreenshot() {
        if (ScriptLocalization.addtext.Equals(text.text) || text.text.Equals(string.Empty)) {
            text.enabled = false;
        }

        isProcessingScreenshot = true;

        androidBadge.SetActive(true);
        iosBadge.SetActive(true);

        foreach (GameObject go in hideObjects) {
            go.SetActive(false);
        }

        yield return new WaitForEndOfFrame();

        Texture2D screenTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);
        screenTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenTexture.Apply();

        byte[] dataToSave = screenTexture.EncodeToPNG();
        Destroy(screenTexture);

        string destination = Path.Combine(Application.persistentDataPath, System.DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".png");
        File.WriteAllBytes(destination, dataToSave);

        // ANDROID
        #if UNITY_ANDROID
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), "http://share.example");
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "http://share.example");
            intentObject.Call<AndroidJavaObject>("setType", "image/png");

            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call("startActivity", intentObject);
        #endif

        androidBadge.SetActive(false);
        iosBadge.SetActive(false);

        isProcessingScreenshot = false;

        foreach (GameObject go in hideObjects) {
            go.SetActive(true);
        }

        text.enabled = true;
    }
}

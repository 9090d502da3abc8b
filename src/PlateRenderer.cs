/*
 * Renders the license plate on demand. changeText shows the EU badge when the synced country code
 * is in euMembers, sets the plate and country text, and renders the plate camera once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class PlateRenderer : MonoBehaviour
{
    public Camera plateCamera;
    public GameObject euGO;
    public TextMesh textMesh;
    public TextMesh countryTextMesh;
    public List<string> euMembers;



    private static PlateRenderer _instance;
    public static PlateRenderer instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PlateRenderer>();
            }
            return _instance;
        }
    }

    public bool isEUMember()
    {
        return euMembers.Contains(ApplicationController.instance.syncedData.countryCode);
    }

    public void changeText(string text)
    {
        euGO.SetActive(isEUMember());
        textMesh.text = text;
        countryTextMesh.text = ApplicationController.instance.syncedData.countryCode;


        plateCamera.Render();
    }

    /// <summary>
    /// The camera disables itself after rendering, so it draws only on explicit Render calls.
    /// </summary>
    void OnPostRender()
    {
        plateCamera.enabled = false;
    }
}

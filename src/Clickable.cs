/*
 * Invisible UI Graphic: its vertex fill adds nothing, so nothing renders.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class Clickable : Graphic
{
    protected override void OnFillVBO(List<UIVertex> vbo)
    {
        return;
    }
}

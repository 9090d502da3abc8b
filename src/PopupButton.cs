/*
 * One popup button: its object, background image, label and delegate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class PopupButton
{
    public GameObject gameObject;
    public Image buttonSprite;
    public Text buttonLabel;

    public delegate void ButtonDelegate();
    public ButtonDelegate buttonDelegate;
}

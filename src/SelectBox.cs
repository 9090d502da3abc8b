using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

[Serializable]
public class SelectBoxEvent : UnityEvent<string> {}

/// <summary>
/// Shows one of a list of options. setValue only shows a value; a player's choice of an option
/// also raises onValueChanged with it, which the inspector wires to the owner's handler.
/// </summary>
public class SelectBox : MonoBehaviour {

	public Text label;

	[SerializeField]
	private List<string> _options = new List<string>();

	public SelectBoxEvent onValueChanged = new SelectBoxEvent();

	private string value;

	public List<string> options {
		set {
			_options = value;
		}
	}

	public void setValue (string newValue)
	{
		value = newValue;
		label.text = value;
	}

	/// <summary>
	/// A tap on one of the options.
	/// </summary>
	public void optionClicked (string option)
	{
		setValue (option);
		onValueChanged.Invoke (value);
	}
}

using UnityEngine;
using UnityEngine.Events;
using System;

[Serializable]
public class CheckboxEvent : UnityEvent<bool> {}

/// <summary>
/// On/off toggle. Setting isChecked only shows the state; a player's tap flips it and raises
/// onValueChanged, which the inspector wires to the owner's handler.
/// </summary>
public class Checkbox : MonoBehaviour {

	public GameObject checkmark;

	public CheckboxEvent onValueChanged = new CheckboxEvent();

	private bool _isChecked;

	public bool isChecked {
		get {
			return _isChecked;
		}
		set {
			_isChecked = value;
			checkmark.SetActive (value);
		}
	}

	public void buttonClicked ()
	{
		isChecked = !isChecked;
		onValueChanged.Invoke (isChecked);
	}
}

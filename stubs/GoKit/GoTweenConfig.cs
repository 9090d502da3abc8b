// Stand-in for GoKit's GoTweenConfig, GoEaseType and GoUpdateType: the fluent description of a
// tween (which properties go to which values, the easing and the clock it runs on).
using System.Collections.Generic;
using UnityEngine;

public enum GoEaseType
{
	Linear,
	CircIn,
	CircOut,
	CircInOut,
	ElasticOut
}

public enum GoUpdateType
{
	Update,                      // scaled time (Time.deltaTime)
	TimeScaleIndependentUpdate   // unscaled time (Time.unscaledDeltaTime)
}

public class GoTweenConfig
{
	internal class Property
	{
		public string name;       // property of the target
		public object endValue;   // float, Vector2 or Vector3
		public bool isRelative;   // endValue is added to the start value
	}

	internal readonly List<Property> properties = new List<Property>();
	internal GoEaseType easeType = GoEaseType.Linear;
	internal GoUpdateType updateType = GoUpdateType.Update;

	GoTweenConfig add(string name, object endValue, bool isRelative) {
		properties.Add(new Property { name = name, endValue = endValue, isRelative = isRelative });
		return this;
	}

	public GoTweenConfig position(Vector3 endValue, bool isRelative = false) {
		return add("position", endValue, isRelative);
	}

	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) {
		return add("localPosition", endValue, isRelative);
	}

	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) {
		return add("localScale", endValue, isRelative);
	}

	/// <summary>Euler angles in degrees, moved component by component.</summary>
	public GoTweenConfig localRotation(Vector3 endValue, bool isRelative = false) {
		return add("localEulerAngles", endValue, isRelative);
	}

	public GoTweenConfig anchoredPosition(Vector2 endValue, bool isRelative = false) {
		return add("anchoredPosition", endValue, isRelative);
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) {
		return add(propertyName, endValue, isRelative);
	}

	public GoTweenConfig setEaseType(GoEaseType easeType) {
		this.easeType = easeType;
		return this;
	}

	public GoTweenConfig setUpdateType(GoUpdateType updateType) {
		this.updateType = updateType;
		return this;
	}
}

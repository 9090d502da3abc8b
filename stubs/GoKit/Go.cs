// Stand-in for GoKit's Go and GoTween: Go.to moves each configured property of the target (found
// by reflection) from its value at the call to the end value over the duration, eased, on the
// engine loop. A hidden runner object kept across scene loads advances the tweens in its
// Update with Time.deltaTime or Time.unscaledDeltaTime, as the config asks. A tween whose target
// has been destroyed is dropped.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Go
{
	static readonly List<GoTween> tweens = new List<GoTween>();
	static GoKitRunner runner;

	public static GoTween to(object target, float duration, GoTweenConfig config) {
		var tween = new GoTween(target, duration, config);
		tweens.Add(tween);
		if (runner == null) {
			var go = new GameObject("GoKit");
			go.hideFlags = HideFlags.HideAndDontSave;
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<GoKitRunner>();
		}
		return tween;
	}

	internal static void update() {
		foreach (GoTween tween in tweens.ToArray()) {
			if (!tween.update()) tweens.Remove(tween);
		}
	}
}

public class GoKitRunner : MonoBehaviour
{
	void Update() {
		Go.update();
	}
}

public class GoTween
{
	class Channel
	{
		public Func<object> get;
		public Action<object> set;
		public object start, end;
	}

	readonly object target;
	readonly float duration;
	readonly GoTweenConfig config;
	readonly List<Channel> channels = new List<Channel>();
	float elapsed;

	internal GoTween(object target, float duration, GoTweenConfig config) {
		this.target = target;
		this.duration = duration;
		this.config = config;

		foreach (GoTweenConfig.Property property in config.properties) {
			Channel channel = bind(target, property.name);
			channel.start = channel.get();
			channel.end = property.isRelative ? add(channel.start, property.endValue) : property.endValue;
			channels.Add(channel);
		}
	}

	static Channel bind(object target, string name) {
		Type type = target.GetType();
		PropertyInfo propertyInfo = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
		if (propertyInfo != null) {
			return new Channel {
				get = () => propertyInfo.GetValue(target, null),
				set = value => propertyInfo.SetValue(target, value, null)
			};
		}
		throw new ArgumentException("GoTween: " + type.Name + " has no property " + name);
	}

	/// <summary>Advances the tween one frame; false once it is done or its target is gone.</summary>
	internal bool update() {
		var unityObject = target as UnityEngine.Object;
		if (!ReferenceEquals(unityObject, null) && unityObject == null) return false;

		elapsed += config.updateType == GoUpdateType.TimeScaleIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
		bool done = elapsed >= duration;
		float t = done ? 1f : ease(config.easeType, elapsed / duration);

		foreach (Channel channel in channels) {
			channel.set(done ? channel.end : lerp(channel.start, channel.end, t));
		}
		return !done;
	}

	static object add(object a, object b) {
		if (a is float) return (float)a + Convert.ToSingle(b);
		if (a is Vector2) return (Vector2)a + (Vector2)b;
		if (a is Vector3) return (Vector3)a + (Vector3)b;
		throw new ArgumentException("GoTween: cannot tween a " + a.GetType().Name);
	}

	/// <summary>Unclamped, so an easing that overshoots (elastic) carries past the end value.</summary>
	static object lerp(object a, object b, float t) {
		if (a is float) return (float)a + (Convert.ToSingle(b) - (float)a) * t;
		if (a is Vector2) return (Vector2)a + ((Vector2)b - (Vector2)a) * t;
		if (a is Vector3) return (Vector3)a + ((Vector3)b - (Vector3)a) * t;
		throw new ArgumentException("GoTween: cannot tween a " + a.GetType().Name);
	}

	static float ease(GoEaseType easeType, float t) {
		switch (easeType) {
		case GoEaseType.CircIn:
			return 1f - (float)Math.Sqrt(1f - t * t);
		case GoEaseType.CircOut:
			return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
		case GoEaseType.CircInOut:
			if (t < 0.5f) return (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f;
			return ((float)Math.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f) / 2f;
		case GoEaseType.ElasticOut:
			if (t <= 0f) return 0f;
			if (t >= 1f) return 1f;
			return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
		default:
			return t;
		}
	}
}

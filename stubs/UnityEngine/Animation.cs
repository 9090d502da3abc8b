// Stand-in for the engine's animation types (UnityEngine: Animator, AnimationCurve, Keyframe). Animator holds the
// state it was told to play and its parameters (nothing moves). AnimationCurve evaluates for real: cubic Hermite
// between keys from their tangents (an infinite tangent holds the left key's value), clamped outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Animator : Behaviour {
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public float speed = 1f;
		/// <summary>The state last passed to Play.</summary>
		public string currentState { get; private set; }

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
		public void Play(string stateName, int layer, float normalizedTime) { currentState = stateName; }
		public void SetTrigger(string name) { parameters[name] = true; }
		public void ResetTrigger(string name) { parameters[name] = false; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public float GetFloat(string name) { return parameters.TryGetValue(name, out object v) && v is float f ? f : 0f; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public int GetInteger(string name) { return parameters.TryGetValue(name, out object v) && v is int i ? i : 0; }
	}

	[Serializable]
	public struct Keyframe {
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) {
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve {
		Keyframe[] keyframes = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		/// <summary>The keys, kept sorted by time.</summary>
		public Keyframe[] keys {
			get { return (Keyframe[])keyframes.Clone(); }
			set {
				keyframes = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(keyframes, (a, b) => a.time.CompareTo(b.time));
			}
		}
		public int length { get { return keyframes.Length; } }
		public Keyframe this[int index] { get { return keyframes[index]; } }

		public float Evaluate(float t) {
			Keyframe[] k = keyframes;
			if (k.Length == 0) return 0f;
			if (t <= k[0].time) return k[0].value;
			if (t >= k[k.Length - 1].time) return k[k.Length - 1].value;
			int i = 0;
			while (t > k[i + 1].time) i++;
			Keyframe a = k[i], b = k[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}
	}
}

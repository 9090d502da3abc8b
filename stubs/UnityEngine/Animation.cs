// Stand-in for the engine's animation types (UnityEngine: Animator, AnimationCurve, Keyframe). Animator holds the
// state it was told to play (nothing moves). AnimationCurve evaluates for real: cubic Hermite
// between keys from their tangents (an infinite tangent holds the left key's value), clamped outside the keys.
using System;

namespace UnityEngine {
	public class Animator : Behaviour {
		/// <summary>The state last passed to Play.</summary>
		public string currentState { get; private set; }

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer, float normalizedTime) { currentState = stateName; }
	}

	[Serializable]
	public struct Keyframe {
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	[Serializable]
	public class AnimationCurve {
		Keyframe[] keyframes = new Keyframe[0];

		/// <summary>The keys, kept sorted by time.</summary>
		public Keyframe[] keys {
			set {
				keyframes = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(keyframes, (a, b) => a.time.CompareTo(b.time));
			}
		}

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

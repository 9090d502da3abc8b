// Stand-in for the engine's camera, scene lighting and effect holders (UnityEngine: Camera, Gizmos, RenderSettings,
// QualitySettings, LightmapSettings, LightmapData, LightProbes, LightProbeGroup, TextMesh, ParticleSystem, LayerMask)
// and the UnityEngine.Rendering namespace the game imports. Plain holders of what is set; nothing is drawn. Camera's
// point conversions are real projections from its transform, field of view (or orthographic size) and aspect.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Camera : Behaviour {
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public int cullingMask = -1, eventMask = -1;
		public RenderTexture targetTexture;

		/// <summary>The first enabled, active camera tagged "MainCamera", or null.</summary>
		public static Camera main {
			get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")); }
		}
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

		/// <summary>Draws nothing: there is no picture here.</summary>
		public void Render() { }

		// Half the view's height at distance z in front of the camera.
		float HalfHeight(float z) { return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

		public Vector3 ViewportToWorldPoint(Vector3 v) {
			float h = HalfHeight(v.z), w = h * aspect;
			Vector3 local = new Vector3((v.x * 2f - 1f) * w, (v.y * 2f - 1f) * h, v.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToViewportPoint(Vector3 p) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = HalfHeight(local.z), w = h * aspect;
			if (h == 0f) return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / (2f * w) + 0.5f, local.y / (2f * h) + 0.5f, local.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z)); }
	}

	/// <summary>
	/// Layer names and masks. The engine's built-in layers keep their numbers; the project's own layers (its
	/// settings file is not here) get the free numbers from 8 up in the order their names are first asked for.
	/// </summary>
	public struct LayerMask {
		static readonly List<string> names = new List<string> {
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
		public static int NameToLayer(string layerName) {
			if (string.IsNullOrEmpty(layerName)) return -1;
			int i = names.IndexOf(layerName);
			if (i < 0 && names.Count < 32) { names.Add(layerName); i = names.Count - 1; }
			return i;
		}
	}

	public static class Gizmos {
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public static class RenderSettings {
		public static bool fog;
		public static Color fogColor = Color.gray;
	}

	public enum QualityLevel { Fastest }

	public static class QualitySettings {
		static int level;
		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, 5); }
		public static QualityLevel currentLevel { get { return (QualityLevel)level; } }
	}

	public enum LightmapsMode { Single = 0 }

	public class LightmapData {
		public Texture2D lightmapFar;
	}

	public class LightProbes : Object { }

	public class LightProbeGroup : Behaviour { }

	public static class LightmapSettings {
		public static LightmapData[] lightmaps = new LightmapData[0];
		public static LightmapsMode lightmapsMode;
		public static LightProbes lightProbes;
	}

	public class TextMesh : Component {
		public string text = "";
	}

	public class ParticleSystem : Component {
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		/// <summary>Emits particles at once; none are simulated here.</summary>
		public void Emit(int count) { }
	}
}

namespace UnityEngine.Rendering {
	// The game imports this namespace but names nothing from it.
	internal static class Placeholder { }
}

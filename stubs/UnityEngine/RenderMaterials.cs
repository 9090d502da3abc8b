// Stand-in for the engine's Material and Shader (UnityEngine): plain holders of the properties set on them.
// Shader.Find hands out one Shader per name; shader properties are ids from PropertyToID; globals are kept.
using System.Collections.Generic;

namespace UnityEngine {
	public class Shader : Object {
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly List<string> idNames = new List<string>();
		static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

		/// <summary>
		/// An unknown name makes and keeps a new Shader in this stub, so it never gives null,
		/// unlike Unity, where Shader.Find returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) {
			if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
		public static int PropertyToID(string name) {
			if (!ids.TryGetValue(name, out int id)) { ids[name] = id = idNames.Count; idNames.Add(name); }
			return id;
		}
		internal static string PropertyName(int id) { return id >= 0 && id < idNames.Count ? idNames[id] : ""; }
		public static void SetGlobalFloat(int id, float value) { globals[id] = value; }
		public static void SetGlobalTexture(string name, Texture value) { globals[PropertyToID(name)] = value; }
		/// <summary>
		/// Does nothing in this stub, whereas Unity fully loads all shaders here.
		/// </summary>
		public static void WarmupAllShaders() { }
	}

	public class Material : Object {
		Dictionary<string, object> values = new Dictionary<string, object>();
		public Shader shader;
		public int renderQueue = 2000;

		/// <summary>A blank placeholder material (what Resources.Load of art gives), with a default shader.</summary>
		public Material() : this(Shader.Find("Diffuse")) { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) {
			shader = source.shader; renderQueue = source.renderQueue;
			values = new Dictionary<string, object>(source.values);
			name = source.name;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string name, Color value) { values[name] = value; }
		public Color GetColor(string name) { return values.TryGetValue(name, out object v) && v is Color c ? c : Color.white; }
		public void SetTexture(string name, Texture value) { values[name] = value; }
		public Texture GetTexture(string name) { return values.TryGetValue(name, out object v) ? v as Texture : null; }
		public void SetFloat(string name, float value) { values[name] = value; }
		public void SetFloat(int id, float value) { SetFloat(Shader.PropertyName(id), value); }
	}
}

// Stand-in for the game engine's services (UnityEngine): Application, Resources, TextAsset, PlayerPrefs (saved
// to one JSON file), WWW and WWWForm (answered by the handler a start program sets), Debug, Input values,
// Screen, SystemInfo and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine {
	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }

	public static class Application {
		public static int targetFrameRate = -1;
		public static RuntimePlatform platform = RuntimePlatform.Android;
		/// <summary>
		/// Always true here, while the engine reports false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static int loadedLevel { get { return Player.loadedLevel; } }
		public static string loadedLevelName { get { return Player.loadedLevelName; } }
		/// <summary>PERSISTENT_DATA_PATH points it elsewhere (tests start empty there).</summary>
		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "motoracing");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static void LoadLevel(string name) { Player.RequestLevel(name); }
		public static void LoadLevel(int index) { Player.RequestLevel(Player.SceneName(index)); }
		public static bool CanStreamedLevelBeLoaded(string name) { return Player.HasScene(name); }
		/// <summary>
		/// Only logs the address; the engine opens it with the system's browser or handler.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		/// <summary>
		/// Broadcasts OnApplicationQuit, saves preferences and sets the flag that ends Player.Run,
		/// but the process keeps going, where the engine closes the application.
		/// </summary>
		public static void Quit() {
			Player.Broadcast("OnApplicationQuit");
			PlayerPrefs.Save();
			Player.quitRequested = true;
		}
	}

	public class TextAsset : Object {
		public string text;
	}

	public static class Resources {
		internal static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		/// <summary>A registered prefab, a text file of the Resources folder, or blank art of the asked type.</summary>
		public static Object Load(string path, Type type) {
			if (type == typeof(Object) || type == typeof(GameObject)) {
				GameObject prefab = Player.LoadPrefab(path);
				if (prefab != null || type == typeof(GameObject)) return prefab;
			}
			if (type == typeof(Object) || type == typeof(TextAsset)) {
				foreach (string ext in new[] { ".json", ".txt", ".csv", ".bytes" }) {
					string file = Path.Combine(Folder, path + ext);
					if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
				}
				if (type == typeof(TextAsset)) return null;
			}
			// A path with no prefab or text file still gives a new blank object of the asked type
			// (a Texture2D for plain Object), where the engine returns null for a missing
			// resource; here null comes only for GameObject, TextAsset, abstract types or types
			// without a parameterless constructor.
			Type art = type == typeof(Object) ? typeof(Texture2D) : type;
			if (art.IsAbstract || art.GetConstructor(Type.EmptyTypes) == null) return null;
			Object blank = (Object)Activator.CreateInstance(art);
			blank.name = Path.GetFileName(path);
			return blank;
		}
	}

	public static class PlayerPrefs {
		static Dictionary<string, object> values;
		static bool dirty;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
		static Dictionary<string, object> Values {
			get {
				if (values == null) Reload();
				return values;
			}
		}
		public static void Reload() {
			string file = FilePath;
			values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) : new Dictionary<string, object>();
			dirty = false;
		}
		internal static void Flush() { if (dirty) Save(); }
		static void Set(string key, object value) { Values[key] = value; dirty = true; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key, int defaultValue = 0) {
			return Values.TryGetValue(key, out object v) && (v is long || v is int || v is double || v is float) ? (int)Convert.ToDouble(v) : defaultValue;
		}
		public static float GetFloat(string key, float defaultValue = 0f) {
			return Values.TryGetValue(key, out object v) && (v is long || v is int || v is double || v is float) ? (float)Convert.ToDouble(v) : defaultValue;
		}
		public static string GetString(string key, string defaultValue = "") {
			return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		}
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) dirty = true; }
		public static void DeleteAll() { Values.Clear(); dirty = true; }
		public static void Save() {
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
			dirty = false;
		}
	}

	public sealed class WWWForm {
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public Dictionary<string, string> headers = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data {
			get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
		}
	}

	/// <summary>A request answered by <see cref="handler"/> (the start sets it to the game server stand-in); with none
	/// the device is offline. A handler answers the body, or null for a missing page.</summary>
	public class WWW {
		public static Func<WWW, byte[]> handler;
		public readonly string url;
		public readonly byte[] postData;
		public string error;
		public byte[] bytes = new byte[0];
		public bool isDone = true;
		public float progress = 1f;
		public WWW(string url) : this(url, (byte[])null) { }
		public WWW(string url, WWWForm form) : this(url, form.data) { }
		public WWW(string url, byte[] postData) {
			this.url = url;
			this.postData = postData;
			// The request is answered at once inside the constructor, so isDone is already true
			// and progress 1, while the engine's WWW runs in the background and finishes on a
			// later frame.
			if (handler == null) { error = "Could not resolve host: " + new Uri(url).Host; return; }
			byte[] answer = handler(this);
			if (answer == null) error = "404 Not Found"; else bytes = answer;
		}
		/// <summary>The posted fields, decoded from the urlencoded body.</summary>
		public Dictionary<string, string> PostedFields() {
			var result = new Dictionary<string, string>();
			if (postData == null) return result;
			foreach (string pair in Encoding.UTF8.GetString(postData).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)) {
				string[] kv = pair.Split(new[] { '=' }, 2);
				result[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
			}
			return result;
		}
		public string text { get { return error == null ? Encoding.UTF8.GetString(bytes) : ""; } }
		public Texture2D texture {
			get {
				if (error != null) return null;
				Texture2D t = new Texture2D(2, 2);
				return t.LoadImage(bytes) ? t : null;
			}
		}
		public Texture2D textureNonReadable { get { return texture; } }
		public AssetBundle assetBundle { get { return error == null ? new AssetBundle { name = url } : null; } }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static WWW LoadFromCacheOrDownload(string url, int version) { WWW w = new WWW(url); if (w.error == null) Caching.Store(url, version); return w; }
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
		/// <summary>
		/// Draws nothing, where the engine draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
	}

	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch {
		public int fingerId;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
		public int tapCount;
	}

	/// <summary>Input values that the start's commands or a test set; "down" and "up" last one frame.</summary>
	public static class Input {
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
		public static Vector3 mousePosition;
		public static Vector3 acceleration = new Vector3(0f, 0f, -1f);
		public static List<Touch> touches = new List<Touch>();

		public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return mouseHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }
		public static bool GetMouseButtonUp(int button) { return mouseUp[button]; }
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }

		public static void SetAxis(string name, float value) { axes[name] = value; }
		public static void SetKey(KeyCode key, bool pressed) {
			if (pressed && held.Add(key)) down.Add(key);
			if (!pressed && held.Remove(key)) up.Add(key);
		}
		public static void SetMouse(Vector3 position, bool? pressed) {
			mousePosition = position;
			if (pressed == true && !mouseHeld[0]) { mouseHeld[0] = true; mouseDown[0] = true; }
			if (pressed == false && mouseHeld[0]) { mouseHeld[0] = false; mouseUp[0] = true; }
		}
		internal static void EndFrame() {
			down.Clear(); up.Clear();
			Array.Clear(mouseDown, 0, 3); Array.Clear(mouseUp, 0, 3);
		}
		internal static void Clear() {
			axes.Clear(); held.Clear(); EndFrame(); Array.Clear(mouseHeld, 0, 3);
			touches.Clear(); mousePosition = Vector3.zero; acceleration = new Vector3(0f, 0f, -1f);
		}
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
	public static class Screen {
		public static int width = 1280, height = 720;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}
	public static class SystemInfo {
		public static string deviceUniqueIdentifier { get { return Environment.MachineName.GetHashCode().ToString("x8"); } }
		public static int systemMemorySize = 2048, processorCount = Environment.ProcessorCount;
		public static bool supportsAccelerometer = true;
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public sealed class ExecuteInEditMode : Attribute { }
	public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
}

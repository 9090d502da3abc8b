// Stand-in for the engine's download cache, asset bundles, on-screen keyboard and iOS device model (UnityEngine:
// Caching, AssetBundle, TouchScreenKeyboard, iPhone, iPhoneGeneration), and for the UnityEngine.SceneManagement and UnityEngine.Analytics namespaces
// the game imports. Plain holders; the cache keeps its list in a file under the persistent data folder, as a device
// keeps its downloads on disk.
using System.IO;

namespace UnityEngine {
	public static class Caching {
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "cache.txt"); } }
		/// <summary>Records a downloaded bundle (called by WWW.LoadFromCacheOrDownload once it is answered).</summary>
		internal static void Store(string url, int version) { File.AppendAllLines(FilePath, new[] { version + " " + url }); }
		public static bool IsVersionCached(string url, int version) {
			return File.Exists(FilePath) && System.Array.IndexOf(File.ReadAllLines(FilePath), version + " " + url) >= 0;
		}
	}

	public class AssetBundle : Object { }

	public enum iPhoneGeneration { Unknown }

	/// <summary>The iOS device; this machine is none.</summary>
	public static class iPhone {
		public static iPhoneGeneration generation = iPhoneGeneration.Unknown;
	}

	public class TouchScreenKeyboard { }
}

namespace UnityEngine.SceneManagement {
	// The game imports this namespace but names nothing from it.
	internal static class Placeholder { }
}

namespace UnityEngine.Analytics {
	// The game imports this namespace but names nothing from it.
	internal static class Placeholder { }
}

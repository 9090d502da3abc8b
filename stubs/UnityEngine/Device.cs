// Stand-in for the engine's download cache, asset bundles, on-screen keyboard and iOS device model (UnityEngine:
// Caching, AssetBundle, TouchScreenKeyboard, iPhone, iPhoneGeneration), and for the UnityEngine.SceneManagement and UnityEngine.Analytics namespaces
// the game imports. Plain holders.
using System.Collections.Generic;

namespace UnityEngine {
	public static class Caching {
		static readonly HashSet<(string, int)> cached = new HashSet<(string, int)>();
		/// <summary>Records a downloaded bundle (called by WWW.LoadFromCacheOrDownload once it is answered).</summary>
		internal static void Store(string url, int version) { cached.Add((url, version)); }
		public static bool IsVersionCached(string url, int version) { return cached.Contains((url, version)); }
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

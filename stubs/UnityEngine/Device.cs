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
		public static bool CleanCache() { cached.Clear(); return true; }
	}

	public class AssetBundle : Object {
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public enum iPhoneGeneration {
		Unknown, iPhone, iPhone3G, iPhone3GS, iPodTouch1Gen, iPodTouch2Gen, iPodTouch3Gen, iPad1Gen, iPhone4, iPodTouch4Gen,
		iPad2Gen, iPhone4S, iPad3Gen, iPhone5, iPodTouch5Gen, iPadMini1Gen, iPad4Gen, iPhone5C, iPhone5S, iPadAir1,
		iPadMini2Gen, iPhone6, iPhone6Plus, iPadMini3Gen, iPadAir2,
		iPhoneUnknown = 10001, iPadUnknown = 10002, iPodTouchUnknown = 10003
	}

	/// <summary>The iOS device; this machine is none.</summary>
	public static class iPhone {
		public static iPhoneGeneration generation = iPhoneGeneration.Unknown;
	}

	public class TouchScreenKeyboard {
		public string text = "";
		public bool active, done;
		public static TouchScreenKeyboard Open(string text) { return new TouchScreenKeyboard { text = text, active = true }; }
	}
}

namespace UnityEngine.SceneManagement {
	// The game imports this namespace but names nothing from it.
	internal static class Placeholder { }
}

namespace UnityEngine.Analytics {
	// The game imports this namespace but names nothing from it.
	internal static class Placeholder { }
}

// Stand-in for GarnodorTools.Tools, the device SDK's install referrer and network state. The game
// server stand-in answers in-process, so the device is always connected and the connection
// monitor has no change to report.

namespace GarnodorTools
{
	public static class Tools
	{
		/// <summary>The install referrer; empty, as for an app not installed through a link.</summary>
		public static string referrer {
			get { return string.Empty; }
		}

		public static bool isConnected {
			get { return true; }
		}

		public static void enableConnectionMonitor() { }

		public static void disableConnectionMonitor() { }
	}
}

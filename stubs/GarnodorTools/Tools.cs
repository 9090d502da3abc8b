// Stand-in for GarnodorTools.Tools, the device SDK's install referrer and network state. The device
// is connected while the engine's web requests reach a server (the start's `connection` command turns
// it off and on); the connection monitor reports a change while it runs.

namespace GarnodorTools
{
	public static class Tools
	{
		/// <summary>The install referrer; empty, as for an app not installed through a link.</summary>
		public static string referrer {
			get { return string.Empty; }
		}

		public static bool isConnected {
			get { return UnityEngine.WWW.handler != null; }
		}

		static bool monitoring;

		public static void enableConnectionMonitor() { monitoring = true; }

		public static void disableConnectionMonitor() { monitoring = false; }

		/// <summary>The device's network went off or on: the monitor, while it runs, tells the game.</summary>
		public static void connectivityChanged() { if (monitoring) GarnodorManager.raiseConnectivityChanged(isConnected); }
	}
}

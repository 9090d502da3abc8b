// Stand-in for GarnodorTools.Tools, the device SDK's install referrer and network state. The game
// server stand-in answers in-process, so the device counts as connected; the connection monitor
// raises GarnodorManager.connectivityChangedEvent on a change while it is enabled.
using UnityEngine;

namespace GarnodorTools
{
	public static class Tools
	{
		static bool connected = true;
		static bool monitorEnabled;
		static string installReferrer = string.Empty;

		/// <summary>The install referrer; empty, as for an app not installed through a link.</summary>
		public static string referrer {
			get { return installReferrer; }
		}

		public static bool isConnected {
			get { return connected; }
		}

		public static void enableConnectionMonitor() {
			monitorEnabled = true;
		}

		public static void disableConnectionMonitor() {
			monitorEnabled = false;
		}

		/// <summary>For tests: the network goes up or down.</summary>
		public static void setConnected(bool nowConnected) {
			if (connected == nowConnected) return;
			connected = nowConnected;
			Debug.Log("Tools: " + (nowConnected ? "connected" : "disconnected"));
			if (monitorEnabled) {
				GarnodorManager.raiseConnectivityChanged(nowConnected);
			}
		}

		/// <summary>For tests: the store hands over an install referrer (referrerReceivedEvent).</summary>
		public static void receiveReferrer(string value) {
			installReferrer = value;
			GarnodorManager.raiseReferrerReceived(value);
		}
	}
}

// Stand-in for GarnodorTools.Analytics, the device SDK's analytics client: each screen, event and
// item is written as a log line (UnityEngine.Debug.Log) instead of being sent.
using System;
using System.IO;
using UnityEngine;

namespace GarnodorTools
{
	public static class Analytics
	{
		static string advertisingId;

		public static bool IsOnline {
			get { return Tools.isConnected; }
		}

		/// <summary>The device's advertising id: made once and kept in the app's data folder.</summary>
		public static string AdvertisingID {
			get {
				if (advertisingId == null) {
					string path = Path.Combine(Application.persistentDataPath, "advertising_id");
					if (File.Exists(path)) {
						advertisingId = File.ReadAllText(path).Trim();
					} else {
						advertisingId = Guid.NewGuid().ToString();
						Directory.CreateDirectory(Application.persistentDataPath);
						File.WriteAllText(path, advertisingId);
					}
				}
				return advertisingId;
			}
		}

		public static void LogScreen(string screenName) {
			Debug.Log("Analytics: screen " + screenName);
		}

		public static void LogEvent(string category, string action, string label) {
			Debug.Log("Analytics: event " + category + " / " + action + " / " + label);
		}

		public static void LogItem(string transactionId, string category, double price, string currencyCode, string name, string sku) {
			Debug.Log("Analytics: item " + transactionId + " / " + category + " / " + name + " (" + sku + ") " + price + " " + currencyCode);
		}

		public static void SetDimension(int index, string value) {
			Debug.Log("Analytics: dimension " + index + " = " + value);
		}
	}
}

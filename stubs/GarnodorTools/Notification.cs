// Stand-in for GarnodorTools.Notification, the device SDK's local notifications: each scheduled
// notification gets a new id (never 0) and is kept until cancelled; none is shown here.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarnodorTools
{
	public static class Notification
	{
		static int lastId;
		static readonly Dictionary<int, DateTime> scheduled = new Dictionary<int, DateTime>();

		public static int scheduleNotification(int delaySeconds, string title, string text, string ticker, string tag, string smallIcon, string extraData) {
			int id = ++lastId;
			scheduled[id] = DateTime.Now.AddSeconds(delaySeconds);
			Debug.Log("Notification: #" + id + " \"" + title + "\" " + text + " at " + scheduled[id].ToString("yyyy-MM-dd HH:mm:ss"));
			return id;
		}

		public static void cancelNotification(int id) {
			if (scheduled.Remove(id)) {
				Debug.Log("Notification: #" + id + " cancelled");
			}
		}

		/// <summary>Whether a notification with this id is scheduled and not cancelled.</summary>
		public static bool isScheduled(int id) {
			return scheduled.ContainsKey(id);
		}
	}
}

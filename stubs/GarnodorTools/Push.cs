// Stand-in for GarnodorTools.Push, the device SDK's remote-notification client. Here no push
// service can be reached, so registration never completes by itself; tests deliver what the
// service would through the two calls below.
using UnityEngine;

namespace GarnodorTools
{
	public static class Push
	{
		public static void init() {
			Debug.Log("Push: registration requested, no push service");
		}

		/// <summary>For tests: the push service hands out a token (pushRegistrationCompleteEvent).</summary>
		public static void completeRegistration(string token) {
			GarnodorManager.raisePushRegistrationComplete(token);
		}

		/// <summary>For tests: a remote notification with its JSON payload arrives.</summary>
		public static void receiveNotification(string json) {
			GarnodorManager.raisePushNotificationReceived(json);
		}
	}
}

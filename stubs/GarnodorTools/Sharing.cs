// Stand-in for GarnodorTools.Sharing, the device SDK's sharing and app-launch helpers. Here a
// share writes the shared text as a log line; no other app is installed.
using UnityEngine;

namespace GarnodorTools
{
	public static class Sharing
	{
		/// <summary>Every channel "shares" by logging here, so each is available.</summary>
		public static bool isMethodAvailable(SharingMethod method) {
			return true;
		}

		public static bool IsAppInstalled(string packageName) {
			return false;
		}

		public static void LaunchApp(string packageName) {
			Debug.Log("Sharing: cannot launch " + packageName + ", not installed");
		}

		public static void PlusOne(string url) {
			Debug.Log("Sharing: +1 " + url);
		}

		public static void FacebookInvite(string appLinkUrl, string previewImageUrl) {
			Debug.Log("Sharing: Facebook invite " + appLinkUrl + " (preview " + previewImageUrl + ")");
		}

		public static void TwitterShare(string text, string url) {
			Debug.Log("Sharing: Twitter " + text + " " + url);
		}

		public static void WhatsappShare(string text) {
			Debug.Log("Sharing: WhatsApp " + text);
		}

		public static void GooglePlusShare(string text, string url) {
			Debug.Log("Sharing: Google+ " + text + " " + url);
		}

		public static void Others(string text) {
			Debug.Log("Sharing: other app " + text);
		}

		public static void EmailInvite(string subject, string body) {
			Debug.Log("Sharing: e-mail \"" + subject + "\" " + body);
		}

		/// <summary>The recipients come encrypted for the mail app; they are passed on unread.</summary>
		public static void EmailInviteEncryptedEmails(string subject, string body, string encryptedEmails) {
			Debug.Log("Sharing: e-mail \"" + subject + "\" " + body + " (to " + encryptedEmails.Length + " chars of encrypted recipients)");
		}
	}
}

// Stand-in for GarnodorTools.PGS, the device SDK's games-service client (sign-in, leaderboards,
// achievements, quests, events). Here no games service can be reached: the player is never
// signed in and SignIn answers through GarnodorManager.authenticationFailedEvent.
using UnityEngine;

namespace GarnodorTools
{
	public static class PGS
	{
		/// <summary>Error code handed to authenticationFailedEvent: no games service here.</summary>
		public const int SIGN_IN_UNAVAILABLE = 1;

		public static bool IsSignedIn {
			get { return false; }
		}

		public static void SignIn() {
			Debug.Log("PGS: sign-in failed, no games service");
			GarnodorManager.raiseAuthenticationFailed(SIGN_IN_UNAVAILABLE);
		}

		/// <summary>Nobody is signed in, so there is nothing to sign out and no event.</summary>
		public static void SignOut() {
			Debug.Log("PGS: sign-out (not signed in)");
		}

		/// <summary>The signed-in player, or null when nobody is signed in (always, here).</summary>
		public static PlayerInfo GetLocalPlayerInfo() {
			return null;
		}

		public static void IncrementEvent(string eventId, int amount) {
			Debug.Log("PGS: event " + eventId + " +" + amount + " not sent (not signed in)");
		}

		public static void SubmitScore(string leaderboardId, long score, string tag) {
			Debug.Log("PGS: score " + score + " for " + leaderboardId + " not sent (not signed in)");
		}

		public static void UnlockAchievement(string achievementId, bool showPopup) {
			Debug.Log("PGS: achievement " + achievementId + " not unlocked (not signed in)");
		}

		public static void ShowAchievements() {
			Debug.Log("PGS: achievements screen not shown (not signed in)");
		}

		public static void ShowLeaderboards() {
			Debug.Log("PGS: leaderboards screen not shown (not signed in)");
		}

		public static void ShowQuestList() {
			Debug.Log("PGS: quest list not shown (not signed in)");
		}

		public static void ShowStateChangedPopup(string questId) {
			Debug.Log("PGS: quest " + questId + " changed state");
		}

		/// <summary>For tests: the games service reports a claimed quest milestone reward.</summary>
		public static void claimQuestMilestone(QuestMilestone milestone) {
			GarnodorManager.raiseQuestMilestoneClaimed(milestone);
		}
	}
}

/*
 * Queues achievement ids in a static list with no duplicates, and later submits each one through
 * GarnodorTools.PGS.UnlockAchievement.
 */
using System.Collections.Generic;
using UnityEngine;

public class Achievements : MonoBehaviour {
	public static List<string> pendingAchievements;

	/// <summary>
	/// The list is created on the first call.
	/// </summary>
	public static void prepareAchievementForUnlock(string achievement) {
		if (pendingAchievements == null) {
			pendingAchievements = new List<string>();
		}
		
		if (!pendingAchievements.Contains(achievement)) {
			pendingAchievements.Add(achievement);
		}
	}

	/// <summary>
	/// Nothing happens when the list was never created or is empty.
	/// </summary>
	public static void unlockPendingAchievements() {
		if (pendingAchievements == null || pendingAchievements.Count == 0) {
			return;
		}

		foreach (string achievement in pendingAchievements) {
			GarnodorTools.PGS.UnlockAchievement(achievement, true);
		}
	}
}

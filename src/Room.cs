/*
 * Fills one room tile from a game type: name, colour, level background, online count, bet, target,
 * and locked or unlocked state. Its info button opens a popup describing how the room is won.
 */
using System;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class Room : MonoBehaviour
{
	public MultiPlayerGameType GameType;
	public RawImage BgImage;
	public Image OverlayImage;
	public Text NameLabel;
	public string Level;

	public Text OnlineCountText;
	public Text WinnerPaidText;
	public Text TargetText;
	public Text BetText;
	public Button InfoClickable;

	public Texture2D LevelDesertTexture;
	public Texture2D LevelVillageTexture;
	public Texture2D LevelCityTexture;
	public Texture2D LevelWinterTexture;

	public Text RoomLockedDescription;
	public GameObject LockedGroup;
	public GameObject UnlockedGroup;

	public void Setup(MultiPlayerGameType gameType) {
		GameType = gameType;

		NameLabel.text = GameType.Name;
		NameLabel.color = GameType.Color;

		// An unrecognised level leaves the background texture as set on the prefab.
		switch (gameType.Level) {
			case "desert":
				BgImage.texture = LevelDesertTexture;
				break;
			case "village":
				BgImage.texture = LevelVillageTexture;
				break;
			case "city":
				BgImage.texture = LevelCityTexture;
				break;
			case "winter":
				BgImage.texture = LevelWinterTexture;
				break;
		}
		OverlayImage.color = GameType.Color;
		// "N0" adds group separators and no decimals, so 12345 shows as "12,345" under an English
		// culture.
		OnlineCountText.text = gameType.Online.ToString("N0");
		// The winner-paid label shows the same Bet value as BetText.
		WinnerPaidText.text = GameType.Bet.ToString("N0");
		BetText.text = GameType.Bet.ToString("N0");
		
		// Distance takes precedence over points. A TargetDistance of 3 shows "3 KM", while 0 or
		// less falls back to TargetPoint.
		if (GameType.TargetDistance > 0) {
			TargetText.text = GameType.TargetDistance + " KM";
		}
		else {
			TargetText.text = GameType.TargetPoint.ToString("N0");
		}

		// Exactly one of the two groups is active at a time.
		LockedGroup.SetActive(!DataController.instance.isLevelUnlocked(gameType.Level));
		UnlockedGroup.SetActive(DataController.instance.isLevelUnlocked(gameType.Level));
		// Uses the raw level string here, whereas the controller's locked-room popup capitalises
		// it.
		RoomLockedDescription.text = string.Format(ScriptLocalization.roomnotunlockedshort, GameType.Level);
	}

	public void InfoClickableClicked() {
		string targetDescription;
		
		if (GameType.TargetDistance > 0) {
			// Replaces the "%1" placeholder and uses the same distance-over-points rule as Setup.
			targetDescription = ScriptLocalization.firstwhoreachdistance.Replace("%1", GameType.TargetDistance.ToString());
		}
		else {
			targetDescription = ScriptLocalization.firstwhoreachscore.Replace("%1", GameType.TargetPoint.ToString());
		}
		
		PopupController.display(ScriptLocalization.multiplayergametype, targetDescription);
		PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
	}
}

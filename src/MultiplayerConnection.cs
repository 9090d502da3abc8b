/*
 * Keeps one persistent connection object across scenes and talks to the multiplayer server through
 * form POSTs. It finds a random opponent in the selected room, requests rematches, and saves
 * finished games. A found match is stored in the static GameData and announced through the
 * GameReady or GameNotFound events, while a rematch reports back through a callback. CarData and
 * SelectedRoomType must be set before searching, and GameData must be set before saving or
 * rematching.
 */
using System;
using System.Collections;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;

public class MultiplayerConnection : MonoBehaviour {

	public delegate void GameReadyHandler(GameData gameData);
	public delegate void GameNotFoundHandler();

	public static event GameReadyHandler GameReady;
	public static event GameNotFoundHandler GameNotFound;

	public static MultiplayerConnection Instance;

	public delegate void MultiPlayerSettingsReceivedHandler();
	public static event MultiPlayerSettingsReceivedHandler MultiPlayerSettingsReceived;

	public static MultiPlayerCarData CarData;
	public static GameData GameData;

	/// <summary>
	/// Derived from the current match, and null before any match has been found.
	/// </summary>
	public static MultiPlayerCarData OpponentCarData {
		get {
			if (GameData == null) {
				return null;
			}

			return GameData.Opponent.CarData;
		}
	}

	public static MultiPlayerGameType SelectedRoomType;

	/// <summary>
	/// The first instance survives scene loads and becomes Instance. Any later copy, for example
	/// from reloading the scene, destroys itself.
	/// </summary>
	void Awake() {
		if (Instance) {
			DestroyObject(gameObject);
		}
		else {
			DontDestroyOnLoad(gameObject);
			Instance = this;
		}
	}
	
	/// <summary>
	/// The request is sent and its response is never inspected.
	/// </summary>
	public void SaveGame(byte[] carPositions, byte[] ingameData, bool didWin, bool didFinish) {
		StartCoroutine(SaveGameEnumerator(carPositions, ingameData, didWin, didFinish));
	}
	
	/// <summary>
	/// Kept so CancelFindRandomOpponent can stop a pending search. It stays non-null after a search
	/// finishes on its own.
	/// </summary>
	public static Coroutine FindGameCoroutine;

	public static Texture2D SelfCarPicture;
	public static Texture2D OpponentCarPicture;
	public static Texture2D SelfCarTopPicture;
	public static Texture2D OpponentCarTopPicture;

	public static bool isConnected = true;

	void OnEnable() {
		GarnodorManager.connectivityChangedEvent += connectivityChanged;
	}

	void OnDisable() {
		GarnodorManager.connectivityChangedEvent -= connectivityChanged;
	}

	/// <summary>
	/// Mirrors the external connectivity event. A successful search also sets this to true.
	/// </summary>
	void connectivityChanged(bool nowConnected) {
		isConnected = nowConnected;
	}

	/// <summary>
	/// Reads the game, room and seed from GameData, so it only works after a match. Booleans are
	/// sent as "1" or "0", and the binary blobs are base64-encoded and left out when null.
	/// </summary>
	public IEnumerator SaveGameEnumerator(byte[] carPositions, byte[] ingameData, bool didWin, bool didFinish) {
		WWWForm form = new WWWForm();
		form.AddField("user_id", DataController.instance.user_id);
		form.AddField("version", Constants.versionCode);
		form.AddField("game_id", GameData.GameID);
		form.AddField("room_id", GameData.RoomID);
		form.AddField("seed", GameData.Seed);
		form.AddField("is_P1", GameData.IsPlayer1 ? "1" : "0");
		form.AddField("did_win", didWin ? "1" : "0");
		form.AddField("did_finish", didFinish ? "1" : "0");
		form.AddField("car_data", JsonConvert.SerializeObject(CarData));

		if (carPositions != null) {
			form.AddField("car_positions", Convert.ToBase64String(carPositions));
		}

		if (ingameData != null) {
			form.AddField("ingame_data", Convert.ToBase64String(ingameData));
		}

		WWW www = new WWW(Constants.urlMultiplayerSaveGame, form);
		yield return www;
	}

	public void CancelFindRandomOpponent() {
		if (FindGameCoroutine != null) {
			StopCoroutine(FindGameCoroutine);
			FindGameCoroutine = null;
		}
	}

	/// <summary>
	/// Each call starts a new search and keeps only the latest handle.
	/// </summary>
	public void FindRandomOpponent() {
		FindGameCoroutine = StartCoroutine(FindRandomOpponentEnumerator());
	}

	public delegate void RematchResultDelegate(bool isSuccess, GameData gameData);
	/// <summary>
	/// Guards RematchOpponent: a call made while a request is pending immediately reports failure.
	/// </summary>
	public static bool IsRematchRequested;

	/// <summary>
	/// Returns an enumerator, so the caller must start it with StartCoroutine.
	/// </summary>
	public IEnumerator RematchOpponent(RematchResultDelegate rematchResult) {
		if (IsRematchRequested) {
			rematchResult(false, null);
			yield break;
		}

		IsRematchRequested = true;

		// Waits a random 2 to 5 seconds before sending, the same delay the random search uses.
		yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));

		WWWForm form = new WWWForm();

		form.AddField("user_id", DataController.instance.user_id);
		form.AddField("game_id", GameData.GameID);
		form.AddField("room_id", GameData.RoomID);
		form.AddField("car_data", JsonConvert.SerializeObject(CarData));
		// The opponent id is JSON-serialised, so a string id is sent with quotes.
		form.AddField("opponent_id", JsonConvert.SerializeObject(GameData.Opponent.UserID));
		form.AddField("opponent_car", JsonConvert.SerializeObject(OpponentCarData));
		form.AddField("type", "rematch");

		WWW www = new WWW(Constants.urlMultiplayerFindGame, form);
		yield return www;
		// Cleared as soon as a response arrives, whatever the outcome.
		IsRematchRequested = false;

		if (www.error == null) {
			try {
				GameData gameData = JsonConvert.DeserializeObject<GameData>(www.text);
				
				if (gameData != null) {
					// The opponent's loaded picture is carried over into the new GameData,
					// replacing whatever the response held, so the texture survives the swap.
					Texture2D opponentPictureCache = GameData.Opponent.PictureTexture;
					GameData = gameData;

					if (opponentPictureCache != null) {
						GameData.Opponent.PictureTexture = opponentPictureCache;
					}
					// Reset on every new match, the same as in the random search.
					GameData.MultiplayerData.ResetIndexes();

					rematchResult(true, GameData);
				}
				else {
					rematchResult(false, null);
				}
			} catch {
				rematchResult(false, null);
			}
		}
		else {
			rematchResult(false, null);
		}
	}

	public IEnumerator FindRandomOpponentEnumerator() {
		yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));

		WWWForm form = new WWWForm();
		form.AddField("user_id", DataController.instance.user_id);
		form.AddField("room_id", SelectedRoomType.RoomID);
		form.AddField("car_data", JsonConvert.SerializeObject(CarData));

		WWW www = new WWW(Constants.urlMultiplayerFindGame, form);
		yield return www;

		if (www.error == null) {
			Debug.Log(www.text);
			try {
				GameData gameData = JsonConvert.DeserializeObject<GameData>(www.text);
				
				if (gameData != null) {
					// Receiving a match marks the client as connected, turns the connection
					// monitor on and clears any leftover rematch flag.
					isConnected = true;
					GarnodorTools.Tools.enableConnectionMonitor();
					IsRematchRequested = false;
					GameData = gameData;
					GameData.MultiplayerData.ResetIndexes();
					Debug.Log("gameid: " + gameData.GameID);
					// Static events are null when they have no subscribers, hence the checks.
					if (GameReady != null) {
						GameReady(gameData);
					}
				}
				else {
					if (GameNotFound != null) {
						GameNotFound();
					}
				}
			} catch(Exception) {
				if (GameNotFound != null) {
					GameNotFound();
				}
			}
		}
		else {
			if (GameNotFound != null) {
				GameNotFound();
			}
		}
	}
}

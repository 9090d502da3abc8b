/*
 * Exercises the multiplayer flow: buying the second car that entering requires, unlocking rooms
 * with coins, matchmaking against a server, racing recorded opponents, and reading the byte
 * formats of recorded positions and events. Races are stored in a server.json file in the folder
 * named by the GAME_SERVER_PATH environment variable, and Races reads it back. RaceAgainst posts a
 * race as another player and then sets the connection's static state directly, skipping the menus.
 * Coin balances, win counts and that folder are shared state that the tests set and read between
 * steps.
 */
using System;
using System.IO;
using System.Linq;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MultiplayerTests {
	static void Tap(Component c) { c.GetComponent<Button>().onClick.Invoke(); }
	/// <summary>
	/// The last active popup button is taken as the confirming one.
	/// </summary>
	static void PopupYes() { Tap(PopupController.instance.activeButtons.Last().buttonSprite); }
	/// <summary>
	/// First throws if no room on screen has that level, so a misspelt level fails at once.
	/// </summary>
	static void Room(string level) { Tap(Player.FindAll(typeof(Room)).Cast<Room>().First(r => r.GameType.Level == level)); }
	/// <summary>
	/// Coins end at n by removing the difference. Some tests pass an n above the balance, so a
	/// negative amount is removed.
	/// </summary>
	static void SetCoins(int n) { DataController.instance.removeCoins(DataController.instance.coins - n, DataController.CoinTransactionType.MULTIPLAYERBET); }
	static JArray Races() { return (JArray)JObject.Parse(File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("GAME_SERVER_PATH"), "server.json")))["races"]; }

	/// <summary>A player on empty prefs (sharing a server folder when given) buys a second car and enters the rooms.</summary>
	static void EnterRooms(string server = null) {
		GameRun.Start();
		// The folder is set after Start, so a second player can race against what an earlier
		// player saved to the same folder.
		if (server != null) Environment.SetEnvironmentVariable("GAME_SERVER_PATH", server);
		// The first play without multiplayer leads to the garage, where a second car is bought.
		// The entering test shows that multiplayer asks for two cars.
		GameRun.Command("wait 3", "MenuController.buttonPlaynowClicked false", "wait 1", "GarageController.buttonNextCarClicked", "GarageController.buttonBuyClicked",
			"MenuController.buttonGarageBackClicked", "wait 1", "MenuController.buttonPlaynowClicked true", "wait 1", "GarageController.buttonNextClicked");
	}

	/// <summary>Finds an opponent in the room and races it with the gas held until the race is over.</summary>
	static void RaceIn(string level = "village") {
		Room(level);
		GameRun.Command("MultiPlayerMatchingController.ButtonRandomOpponentClicked", "wait 10", "InputController.gasPressed");
		// Gas stays held, and the loop runs one second at a time for at most 100 s until the race
		// is over. The extra 1.5 s lets the end of the race finish.
		for (int i = 0; i < 100 && GameController.gameStatus != GameStatus.GAMEOVER; i++) Player.Run(1f);
		Player.Run(1.5f);
	}

	/// <summary>A race in the village room against a recorded opponent (samples of time and distance) posted by
	/// another player, run past its countdown.</summary>
	static void RaceAgainst(float[] samples, params IngameData[] events) {
		GameRun.Start();
		Player.Run(3f);
		WWWForm form = new WWWForm();
		// Each space-separated pair is split on '=' into a form field name and value.
		foreach (string field in "user_id=99 room_id=1 seed=7 is_P1=1 did_finish=1".Split(' ')) form.AddField(field.Split('=')[0], field.Split('=')[1]);
		form.AddField("car_data", "{\"CarModel\":\"honda_pcx_125\"}");
		// Each (time, z) pair becomes a 20-byte record of five floats: time, x 1.75, z, and two
		// zeros, in the order MultiplayerData reads back as Time, PosX, PosZ, RotationX and Score.
		// For example {0,0,100,10} is an opponent that covers only 10 in 100 s.
		form.AddField("car_positions", Convert.ToBase64String(Floats(Enumerable.Range(0, samples.Length / 2).SelectMany(i => new[] { samples[2 * i], 1.75f, samples[2 * i + 1], 0f, 0f }).ToArray())));
		form.AddField("ingame_data", Convert.ToBase64String(events.SelectMany(e => e.Serialize()).ToArray()));
		// The request is not waited for. The 3 s run before it and the 12 s after it give the
		// server time, and take the race past its countdown.
		new WWW("http://game-server.example/cmd/savegame2", form);
		ApplicationController.gameType = GameType.MULTIPLAYER;
		MultiplayerConnection.CarData = new MultiPlayerCarData("honda_pcx_125", 0, 0, 0, 140, 90, 100, 30, 2);
		MultiplayerConnection.SelectedRoomType = ApplicationController.instance.syncedData.gameTypes[0];
		ApplicationController.selectedLevel = "village";
		MultiplayerConnection.Instance.FindRandomOpponent();
		Player.Run(12f);
	}

	static void Finish() {
		Transform car = GameController.carController.transform;
		// z is set one past the room's target distance times 1000, just beyond the finish; x is
		// kept.
		car.position = new Vector3(car.position.x, 0f, MultiplayerConnection.SelectedRoomType.TargetDistance * 1000f + 1f);
		Player.Run(0.1f);
	}

	/// <summary>
	/// BitConverter writes each float as four bytes in the machine's byte order, the same form the
	/// reader expects.
	/// </summary>
	static byte[] Floats(params float[] values) { return values.SelectMany(BitConverter.GetBytes).ToArray(); }

	[Fact]
	public void EnteringUnlocksAndPicksARoomThenFindsAnOpponent() {
		GameRun.Start();
		GameRun.Command("wait 3", "MenuController.buttonPlaynowClicked true", "wait 0.5");
		// One owned car is not enough: the popup asks for the limit, with %1 filled in as 2.
		Assert.Equal(ScriptLocalization.multiplayercarlimit.Replace("%1", "2"), PopupController.instance.messageLabel.text);
		GameRun.Command("MenuController.buttonPlaynowClicked false", "wait 1", "GarageController.buttonNextCarClicked", "GarageController.buttonBuyClicked",
			"MenuController.buttonGarageBackClicked", "wait 1");
		int coins = DataController.instance.coins;
		GameRun.Command("MenuController.buttonPlaynowClicked true", "wait 1", "GarageController.buttonNextClicked");
		// Entering the rooms with two cars adds 1500 coins and opens room selection with the newly
		// bought car.
		Assert.Equal((MenuState.ROOMSELECT, coins + 1500), (MenuController.menuState, DataController.instance.coins));
		Assert.Equal("vespa_gts_300", MultiplayerConnection.CarData.CarModel);

		Room("desert");
		Player.Run(0.5f);
		PopupYes();
		// Confirming the locked desert room takes 5000 coins and unlocks it.
		Assert.Equal((coins + 1500 - 5000, true), (DataController.instance.coins, DataController.instance.isLevelUnlocked("desert")));
		SetCoins(19999);
		Room("winter");
		Player.Run(0.5f);
		PopupYes();
		Player.Run(0.5f);
		Assert.Equal(ScriptLocalization.notenoughcoinsforroom, PopupController.instance.messageLabel.text);
		PopupYes();
		Assert.True(StoreController.isOpen);
		// Without enough coins for winter, the store opens and neither the coins nor the lock
		// change.
		Assert.Equal((19999, false), (DataController.instance.coins, DataController.instance.isLevelUnlocked("winter")));
		GameRun.Command("StoreController.hide");

		// A search the server does not answer: the server error, the opponent choice open again.
		Room("desert");
		MultiPlayerMatchingController matching = MultiPlayerMatchingController.instance;
		Assert.Equal((MenuState.MATCHING, "Desert"), (MenuController.menuState, matching.RoomText.text));
		// With the connection off, the search ends in the server-error popup after about 5.5 s,
		// and the opponent choice is shown again for a retry.
		GameRun.Command("connection off", "MultiPlayerMatchingController.ButtonRandomOpponentClicked", "wait 5.5");
		Assert.Equal(ScriptLocalization.multiplayer_servererror, PopupController.instance.messageLabel.text);
		Assert.True(matching.OpponentTypeGO.activeSelf);

		GameRun.Command("click OK", "connection on", "MultiPlayerMatchingController.ButtonRandomOpponentClicked", "wait 5.1");
		Assert.Equal(("Ghost", "0"), (matching.OpponenentName.text, matching.OpponenentWins.text));
		Assert.NotNull(MultiplayerConnection.SelfCarPicture);
		Assert.NotNull(MultiplayerConnection.OpponentCarTopPicture);
		GameRun.Command("wait 3.3");
		// After the opponent is found, 3.3 s more shows the 1,000 bet text and loads the race
		// level.
		Assert.Equal(("1,000", "game"), (matching.SafeCoinText.text, Application.loadedLevelName));
	}

	[Fact]
	public void EveryRoomHasARecordedRaceToItsDistance() {
		EnterRooms();
		// Skip(1) leaves out the first room; each other room is confirmed through its unlock popup
		// before racing.
		foreach (var room in ApplicationController.instance.syncedData.gameTypes.Skip(1)) {
			Room(room.Level);
			Player.Run(0.5f);
			PopupYes();
			RaceIn(room.Level);
			Assert.Equal((room.RoomID, GameStatus.GAMEOVER), (MultiplayerConnection.GameData.RoomID, GameController.gameStatus));
			// Both finish times are positive, so the player and the recording each reached the
			// room's distance.
			Assert.True(GameController.multiplayerSelfFinishTime > 0f && GameController.multiplayerOpponentFinishTime > 0f);
			Assert.NotEqual("", GameController.instance.multiplayerUIController.endingOpponentTime.text);
			GameRun.Command("InputController.homeClicked", "wait 2");
		}
	}

	[Fact]
	public void TheRecordedRaceFinishesAndIsRematchedThenTheSavedRaceIsRacedByAnotherPlayer() {
		EnterRooms();
		string server = Environment.GetEnvironmentVariable("GAME_SERVER_PATH");
		int coins = DataController.instance.coins;
		RaceIn();
		// The house racer's recorded race finishes at 38.8 s, a little ahead of this one: its time is shown.
		Assert.Equal((coins, 0), (DataController.instance.coins, DataController.instance.wins));
		// The recorded opponent finished first, so no coins or wins are added, but the player's
		// own time still becomes the best for distance 2.
		Assert.Equal("00:38:83", GameController.instance.multiplayerUIController.endingOpponentTime.text);
		Assert.Equal(GameController.multiplayerSelfFinishTime, DataController.instance.getHighScoreForDistance(2));
		JToken race = Races().Single();
		Assert.Equal(("1", "1", "0", "1"), ((string)race["room_id"], (string)race["is_P1"], (string)race["did_win"], (string)race["did_finish"]));
		byte[] positions = Convert.FromBase64String((string)race["car_positions"]), events = Convert.FromBase64String((string)race["ingame_data"]);
		Assert.Equal(0, positions.Length % 20);
		// Taking every byte at a multiple of the record length picks each event's type byte, and
		// the last one must be the finish.
		Assert.Equal(IngameData.FINISH, events.Where((b, i) => i % IngameData.LENGTH == 0).Last());
		string name = DataController.instance.username;

		// A rematch once the opponent is in: answered after 2 to 5 s, the bet taken, the same opponent again.
		GameRun.Command("InputController.restartClicked", "wait 5.5");
		// The rematch takes the 500 bet and loads a fresh race whose clock is still under 5 s.
		Assert.Equal((coins - 500, "game"), (DataController.instance.coins, Application.loadedLevelName));
		Assert.True(GameController.multiplayerGameTime < 5f);
		Assert.Equal("Ghost", MultiplayerConnection.GameData.Opponent.Name);
		GameRun.Command("InputController.homeClicked", "wait 2");
		Assert.Equal(("mainmenu", MenuState.ROOMSELECT), (Application.loadedLevelName, MenuController.menuState));
		race = Races().Last();
		// The rematch was left by going home, so the second saved race is marked as neither
		// finished nor won, though its positions were still sent.
		Assert.Equal((2, "0", "0"), (Races().Count, (string)race["did_finish"], (string)race["did_win"]));
		Assert.NotEmpty((string)race["car_positions"]);

		EnterRooms(server);
		coins = DataController.instance.coins;
		RaceIn();
		GameData game = MultiplayerConnection.GameData;
		// The second player is matched with the first player's saved race, so its opponent is that
		// player's name, the player is not player 1, and the seed is the stored game's.
		Assert.Equal((name, false, 1234), (game.Opponent.Name, game.IsPlayer1, game.Seed));
		// The opponent's replayed position passes z 1000, so the stored positions were played
		// back.
		Assert.True(GameController.opponentController.getPosition().z > 1000f);
		// Each win in this race pays 500, so the balance equals the start plus 500 times the win
		// count.
		Assert.Equal(coins + 500 * DataController.instance.wins, DataController.instance.coins);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TheFirstPastTheFinishWinsTheBetAndTheBestTimeIsKept(bool opponentFirst) {
		// {0,0,1,2500} puts the opponent 2500 along after 1 s, past the finish before the player.
		// {0,0,100,10} barely moves, so the player wins.
		RaceAgainst(opponentFirst ? new[] { 0f, 0f, 1f, 2500f } : new[] { 0f, 0f, 100f, 10f });
		int coins = DataController.instance.coins;
		Finish();
		float time = GameController.multiplayerSelfFinishTime;
		Assert.True(time > 0);
		Assert.Equal(opponentFirst ? (coins, 0) : (coins + 500, 1), (DataController.instance.coins, DataController.instance.wins));
		Assert.Equal(time, DataController.instance.getHighScoreForDistance(2));
		// A lower time is better: setting a slower time returns false and keeps the record, and a
		// faster one returns true and replaces it.
		Assert.False(DataController.instance.setHighScoreForDistance(2, time + 1));
		Assert.True(DataController.instance.setHighScoreForDistance(2, time - 1));
		Assert.Equal(time - 1, DataController.instance.getHighScoreForDistance(2));
	}

	[Fact]
	public void ARematchNeedsTheBetAndTakesItOnlyWhenItStarts() {
		RaceAgainst(new[] { 0f, 0f, 1f, 2500f }, new IngameDataFinished(1f));
		Finish();
		SetCoins(499);
		GameRun.Command("InputController.restartClicked", "wait 0.5");
		// With 499 coins the rematch is refused by the coin popup and nothing is taken.
		Assert.Equal((ScriptLocalization.notenoughcoinsforroom, 499), (PopupController.instance.messageLabel.text, DataController.instance.coins));
		GameRun.Command("PopupController.hide");
		SetCoins(500);
		GameRun.Command("InputController.restartClicked", "wait 5.5");
		// Exactly 500 is enough, and the bet is taken only once the new race has loaded, leaving
		// 0.
		Assert.Equal((0, "game"), (DataController.instance.coins, Application.loadedLevelName));
		Assert.True(GameController.multiplayerGameTime < 5f);

		// Asked more than 10 s after the finish: declined without asking, nothing taken.
		SetCoins(600);
		Player.Run(2f);
		Finish();
		// The rematch is asked for more than 10 s after this finish, so it is declined without a
		// search and the 600 coins stay.
		GameRun.Command("wait 10.5", "InputController.restartClicked", "wait 0.5");
		Assert.Equal((ScriptLocalization.opponentrejected, 600), (PopupController.instance.messageLabel.text, DataController.instance.coins));
	}

	[Fact]
	public void AwayMoreThanThreeSecondsEndsTheRace() {
		RaceAgainst(new[] { 0f, 0f, 100f, 10f });
		Assert.Equal(GameStatus.INGAME, GameController.gameStatus);
		float raceTime = GameController.multiplayerGameTime;
		GameRun.Command("pause 2.9");
		// While paused the race clock stands still, to 3 decimal places.
		Assert.Equal(raceTime, GameController.multiplayerGameTime, 3);
		GameRun.Command("wait 0.5");
		Assert.Equal((GameStatus.INGAME, false), (GameController.gameStatus, PopupController.isOpen));
		// A pause of 3.2 s is past the 3 s limit, so the race ends with time stopped and the
		// connection-lost title.
		GameRun.Command("pause 3.2", "wait 0.5");
		Assert.Equal((GameStatus.GAMEOVER, 0f, ScriptLocalization.connectionlost), (GameController.gameStatus, Time.timeScale, PopupController.instance.titleLabel.text));
	}

	[Fact]
	public void FourSecondsWithoutConnectionEndTheRace() {
		RaceAgainst(new[] { 0f, 0f, 100f, 10f });
		GameRun.Command("connection off", "wait 3.9");
		Assert.True(GameController.instance.connectionLostLabel.activeSelf);
		// Turning the connection back on resets the count: another 3.9 s offline still leaves the
		// race running, and the next 0.2 s passes 4 s and ends it.
		GameRun.Command("connection on", "connection off", "wait 3.9");
		Assert.Equal(GameStatus.INGAME, GameController.gameStatus);
		GameRun.Command("wait 0.2");
		Assert.Equal((GameStatus.GAMEOVER, false, ScriptLocalization.connectionlost), (GameController.gameStatus, GameController.instance.connectionLostLabel.activeSelf, PopupController.instance.titleLabel.text));
	}

	[Fact]
	public void TheSameSeedLaysOutTheSameTraffic() {
		RaceAgainst(new[] { 0f, 0f, 100f, 10f });
		Func<MultiPlayerTrafficController> another = () => {
			// Each call creates a fresh traffic controller from the resource, enables it and steps
			// once, so its cars are laid out from the current game's seed.
			MultiPlayerTrafficController t = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("General/MultiPlayerTrafficController"))).GetComponent<MultiPlayerTrafficController>();
			t.enabled = true;
			Player.Step();
			return t;
		};
		Func<MultiPlayerTrafficController, string> layout = t => string.Join(";", t.aiControllers.Select(ai =>
			$"{ai.currentLaneIndex} {ai.multiplayerPositionMin} {ai.multiplayerPositionMax} {ai.multiplayerSinOffset} {ai.multiplayerXOffset}"));
		MultiPlayerTrafficController first = another();
		Assert.Equal(layout(first), layout(another()));
		MultiplayerConnection.GameData.Seed = 8;
		// Changing only the seed changes the layout, so the layout depends on the seed.
		Assert.NotEqual(layout(first), layout(another()));
	}

	[Fact]
	public void RecordedPositionsAndEventsAreReadInOrder() {
		byte[] events = new IngameData[] { new IngameDataNitroChanged(1.5f, true), new IngameDataFinished(9f) }.SelectMany(e => e.Serialize()).ToArray();
		// Two events of 11 bytes each make 22.
		Assert.Equal(22, events.Length);
		// Ten floats make two position records of five floats each, 20 bytes per record.
		MultiplayerData data = new MultiplayerData(Floats(0.1f, -1.75f, 3f, 2f, 10f, 0.2f, -1.5f, 6f, 0f, 20f), events);

		CarPositionData first = data.GetNextOppponentPosition();
		Assert.Equal(new[] { 0.1f, -1.75f, 3f, 2f, 10f }, new[] { first.Time, first.PosX, first.PosZ, first.RotationX, first.Score });
		Assert.True(data.HasPositionDataLeft);
		Assert.Equal(6f, data.GetNextOppponentPosition().PosZ);
		Assert.False(data.HasPositionDataLeft);

		IngameDataNitroChanged nitro = Assert.IsType<IngameDataNitroChanged>(data.GetNextIngameData());
		Assert.Equal((1.5f, true), (nitro.Time, nitro.isOn));
		Assert.Equal(9f, Assert.IsType<IngameDataFinished>(data.GetNextIngameData()).Time);
		Assert.False(data.HasIngameDataLeft);

		// ResetIndexes rewinds both the position reader and the event reader to their starts.
		data.ResetIndexes();
		Assert.Equal(0.1f, data.GetNextOppponentPosition().Time);
		Assert.True(data.HasIngameDataLeft);
		// Without an event array there is never an event left to read.
		Assert.False(new MultiplayerData(new byte[0], null).HasIngameDataLeft);
	}

	[Fact]
	public void EachEventTypeRoundTripsThroughItsElevenBytes() {
		IngameDataCrash crash = (IngameDataCrash)IngameData.Deserialize(new IngameDataCrash(2.5f, 7, CollisionType.BACK, true).Serialize());
		Assert.Equal((IngameData.CRASH, 2.5f, 7, CollisionType.BACK, true), (crash.DataType, crash.Time, crash.AIIndex, crash.CollisionType, crash.CarCrashed));
		// A negative AI index and the false flag come back unchanged too.
		crash = (IngameDataCrash)IngameData.Deserialize(new IngameDataCrash(3f, -1, CollisionType.LEFT, false).Serialize());
		Assert.Equal((-1, CollisionType.LEFT, false), (crash.AIIndex, crash.CollisionType, crash.CarCrashed));

		IngameDataMultiplierChanged multiplier = (IngameDataMultiplierChanged)IngameData.Deserialize(new IngameDataMultiplierChanged(4f, 3).Serialize());
		Assert.Equal((IngameData.MULTIPLIER, 4f, 3), (multiplier.DataType, multiplier.Time, multiplier.Multiplier));
		IngameDataNitroChanged nitro = (IngameDataNitroChanged)IngameData.Deserialize(new IngameDataNitroChanged(5f, false).Serialize());
		Assert.Equal((IngameData.NITRO, 5f, false), (nitro.DataType, nitro.Time, nitro.isOn));
		IngameData finished = IngameData.Deserialize(new IngameDataFinished(6f).Serialize());
		Assert.Equal((IngameData.FINISH, 6f), (finished.DataType, finished.Time));

		// An unknown type reads as nothing, and the reader still moves past its 11 bytes.
		byte[] unknown = new byte[IngameData.LENGTH];
		// Only the type byte is set; 9 is not one of the known types, so the record reads as null.
		unknown[0] = 9;
		Assert.Null(IngameData.Deserialize(unknown));
		MultiplayerData data = new MultiplayerData(new byte[0], unknown.Concat(new IngameDataFinished(7f).Serialize()).ToArray());
		Assert.Null(data.GetNextIngameData());
		Assert.Equal(7f, data.GetNextIngameData().Time);
	}
}


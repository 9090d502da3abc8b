// Game server stand-in: the multiplayer game server (/cmd/savegame2 keeps races, /cmd/findgame2 hands one out).
// A race is kept as posted (user, room, seed, lane, result, car data, base64 positions and events); a search answers
// a GameData built from the newest replayable race of another player in that room (a rematch: of the same opponent),
// or an empty body when there is none. multiplayer.json holds the races the server kept before any player came.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class GameServer {
	static byte[] SaveGame(Dictionary<string, string> form) {
		JObject state = Load();
		JArray races = (JArray)(state["races"] ?? (state["races"] = new JArray()));
		JObject race = JObject.FromObject(form);
		race["id"] = races.Count + 1 + Data("multiplayer")["races"].Count();
		race["car_data"] = JToken.Parse(form["car_data"]);
		races.Add(race);
		Save(state);
		return Text("OK");
	}

	static byte[] FindGame(Dictionary<string, string> form) {
		JObject state = Load();
		string room = form["room_id"];
		// A rematch replays the same opponent again; a search takes anyone but the asker.
		Func<JToken, bool> wanted = form.TryGetValue("type", out string type) && type == "rematch"
			? (Func<JToken, bool>)(r => (string)r["user_id"] == form["opponent_id"])
			: r => (string)r["user_id"] != form["user_id"];
		// Replayable: finished, with the recorded positions the opponent is driven by.
		JToken race = Data("multiplayer")["races"].Concat(state["races"] ?? new JArray())
			.LastOrDefault(r => (string)r["room_id"] == room && (string)r["did_finish"] == "1" && r["car_positions"] != null && wanted(r));
		if (race == null) return Text("");
		JToken player = state["players"]?[(string)race["user_id"]] ?? race;
		return Json(new {
			GameID = (int)race["id"],
			RoomID = (int)race["room_id"],
			IsPlayer1 = (string)race["is_P1"] != "1",
			Seed = (int)race["seed"],
			Opponent = new {
				UserID = (int)race["user_id"],
				Name = (string)player["name"] ?? "",
				Country = (string)player["country"] ?? "",
				Wins = (int?)player["wins"] ?? 0,
				PictureURL = "",
				CarData = race["car_data"],
			},
			MultiplayerData = new { OpponentPositions = Positions(race["car_positions"]), IngameData = (string)race["ingame_data"] },
		});
	}

	/// <summary>Posted positions are base64 already; the data file lists each sample as [time, x, z, pitch, score].</summary>
	static string Positions(JToken positions) {
		if (positions.Type == JTokenType.String) return (string)positions;
		return Convert.ToBase64String(positions.SelectMany(sample => sample.SelectMany(v => BitConverter.GetBytes((float)v))).ToArray());
	}
}

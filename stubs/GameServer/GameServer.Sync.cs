// Game server stand-in: the sync API (/cmd/sync) and the batch email invite (/cmd/getbatch, /cmd/checkbatch).
// Players are kept by id with their pass and what their last sync posted; the settings document is settings.json,
// the invite mail and its recipients batch.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

public static partial class GameServer {
	static JObject Players(JObject state) { return (JObject)(state["players"] ?? (state["players"] = new JObject())); }

	/// <summary>The player whose id (posted as idField) and pass match, or null.</summary>
	static JObject Account(JObject state, Dictionary<string, string> form, string idField) {
		form.TryGetValue(idField, out string id);
		form.TryGetValue("pass", out string pass);
		JObject player = id == null ? null : Players(state)[id] as JObject;
		return player != null && (string)player["pass"] == pass ? player : null;
	}

	static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

	/// <summary>A new player (no id, or an id and pass that do not match) gets an id and a pass; the posted fields
	/// are kept. Answers the settings document with the player's invite link, the count of players who came
	/// through it, and each room's count of players seen in the last 15 minutes.</summary>
	static byte[] Sync(Dictionary<string, string> form) {
		JObject state = Load();
		JObject players = Players(state);
		JObject player = Account(state, form, "user_id");
		string id = player == null ? (players.Count + 1).ToString() : form["user_id"];
		if (player == null) players[id] = player = new JObject { ["pass"] = Guid.NewGuid().ToString("N").Substring(0, 12) };
		foreach (var field in form) if (field.Key != "user_id" && field.Key != "pass") player[field.Key] = field.Value;
		player["seen"] = Now;
		Save(state);

		JObject settings = Data("settings");
		settings["campaignAudiR8Link"] = (string)settings["campaignAudiR8Link"] + id;
		settings["campaignAudiR8Count"] = players.Properties().Count(p => (string)p.Value["referrer"] == id);
		int online = players.Properties().Count(p => (long)p.Value["seen"] > Now - 900);
		foreach (JToken room in settings["gameTypes"]) room["Online"] = online;
		return Json(new { settings, userID = int.Parse(id), pass = (string)player["pass"] });
	}

	/// <summary>The invite mail with the recipients this player was not handed yet, encrypted for the mail app
	/// (empty when none are left); the batch waits for its check.</summary>
	static byte[] GetBatch(Dictionary<string, string> form) {
		JObject state = Load();
		JObject player = Account(state, form, "uid");
		if (player == null) return Json(new { });
		JObject batch = Data("batch");
		JArray invited = (JArray)(player["invited"] ?? (player["invited"] = new JArray()));
		string[] to = batch["recipients"].Select(r => (string)r).Except(invited.Select(r => (string)r)).ToArray();
		foreach (string r in to) invited.Add(r);
		player["batch"] = to.Length > 0;
		Save(state);
		return Json(new {
			refCode = form["uid"] + "-" + invited.Count, subject = batch["subject"], content = batch["content"],
			emails = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join(",", to)))
		});
	}

	/// <summary>Pays the mail offer's coins once for the batch last handed to this player.</summary>
	static byte[] CheckBatch(Dictionary<string, string> form) {
		JObject state = Load();
		JObject player = Account(state, form, "uid");
		bool success = player != null && (bool?)player["batch"] == true;
		if (success) {
			player["batch"] = false;
			Save(state);
		}
		int coins = (int)Data("settings")["freeOffers"].First(o => (string)o["offerType"] == "MAIL")["coins"];
		return Json(new { success, coins = success ? coins : 0 });
	}
}

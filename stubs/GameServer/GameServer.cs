// Stand-in for the game's web servers: answers, in process, the URLs the game calls (the sync and batch API,
// purchase verification, the multiplayer game server, the content server), from its own data file and what was
// posted to it. What it keeps lives in one JSON file under GAME_SERVER_PATH (default: a folder beside the
// players' data), so two players share it. Unknown URLs are missing pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static partial class GameServer {
	static string Folder {
		get {
			string path = Environment.GetEnvironmentVariable("GAME_SERVER_PATH");
			if (string.IsNullOrEmpty(path)) path = Path.Combine(Application.persistentDataPath, "..", "motoracing-server");
			Directory.CreateDirectory(path);
			return path;
		}
	}

	/// <summary>What the server keeps (players, batches, races), read and written whole on each request.</summary>
	static JObject Load() {
		string file = Path.Combine(Folder, "server.json");
		return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
	}
	static void Save(JObject state) { File.WriteAllText(Path.Combine(Folder, "server.json"), state.ToString()); }

	/// <summary>The server's own data file (settings document...), shipped beside the stand-in.</summary>
	static JObject Data(string name) {
		return JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameServer", name + ".json")));
	}

	static byte[] Text(string s) { return Encoding.UTF8.GetBytes(s); }
	static byte[] Json(object o) { return Text(JsonConvert.SerializeObject(o)); }

	public static byte[] Handle(WWW request) {
		Uri uri = new Uri(request.url);
		Dictionary<string, string> form = request.PostedFields();
		switch (uri.AbsolutePath) {
			case "/cmd/verifypurchase": return Text("INVALID");
			case "/cmd/sync": return Sync(form);
			case "/cmd/getbatch": return GetBatch(form);
			case "/cmd/checkbatch": return CheckBatch(form);
			case "/cmd/savegame2": return SaveGame(form);
			case "/cmd/findgame2": return FindGame(form);
		}
		return Content(uri);
	}
}

// Game server stand-in: the multiplayer game server (/cmd/savegame2 keeps races, /cmd/findgame2 hands one out).
using System;
using System.Collections.Generic;

public static partial class GameServer {
	static byte[] SaveGame(Dictionary<string, string> form) { return null; }
	static byte[] FindGame(Dictionary<string, string> form) { return null; }
}

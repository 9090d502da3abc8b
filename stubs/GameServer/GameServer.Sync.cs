// Game server stand-in: the sync API (/cmd/sync) and the batch email invite (/cmd/getbatch, /cmd/checkbatch).
using System;
using System.Collections.Generic;

public static partial class GameServer {
	static byte[] Sync(Dictionary<string, string> form) { return null; }
	static byte[] GetBatch(Dictionary<string, string> form) { return null; }
	static byte[] CheckBatch(Dictionary<string, string> form) { return null; }
}

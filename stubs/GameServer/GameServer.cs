// Stand-in for the game's web servers: answers, in process, the URLs the game calls, from its own data file and
// what was posted to it. Unknown URLs are missing pages.
using System;
using UnityEngine;

public static class GameServer {
	public static byte[] Handle(WWW request) {
		return null;
	}
}

// Game server stand-in: the content server (streamed level bundles) and image URLs (blank pictures).
using System;
using System.Collections.Generic;

public static partial class GameServer {
	static byte[] Content(Uri uri) { return null; }
}

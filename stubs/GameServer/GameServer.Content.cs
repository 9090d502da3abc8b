// Game server stand-in: the content server (streamed level bundles) and image URLs (blank pictures).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static partial class GameServer {
	static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".gif" };

	/// <summary>A level's bundle when the content server holds it (content.json), a blank PNG for an image URL,
	/// else a missing page.</summary>
	static byte[] Content(Uri uri) {
		if (uri.Host == "content.example" && uri.AbsolutePath.StartsWith("/bundle/scene/")) {
			string level = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(uri.AbsolutePath));
			return Data("content")["bundles"].Any(b => (string)b == level) ? Text("bundle " + level) : null;
		}
		if (IsImage(uri)) return new Texture2D(16, 16).EncodeToPNG();
		return null;
	}

	/// <summary>An http(s) URL of an image file, or a picture the settings document names (avatars, promotions,
	/// exit-app icons).</summary>
	static bool IsImage(Uri uri) {
		if (uri.Scheme != "http" && uri.Scheme != "https") return false;
		if (imageExtensions.Any(e => uri.AbsolutePath.EndsWith(e, StringComparison.OrdinalIgnoreCase))) return true;
		return Data("settings").Descendants().OfType<JValue>().Any(v => v.Type == JTokenType.String && (string)v == uri.OriginalString);
	}
}

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

public static class Utilities {

	public delegate void imageLoadedDelegate(Texture2D texture);

	// Downloaded images by url, for the rest of the run.
	private static Dictionary<string, Texture2D> imageCache = new Dictionary<string, Texture2D>();

	/// <summary>
	/// Unix time: whole seconds since 1970-01-01 UTC.
	/// </summary>
	public static int currentTimestamp {
		get {
			return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		}
	}

	/// <summary>
	/// A new id on every read, so each tracked transaction gets its own.
	/// </summary>
	public static string uniqueID {
		get {
			return Guid.NewGuid().ToString();
		}
	}

	/// <summary>
	/// Tilt where the device can feel it, buttons elsewhere.
	/// </summary>
	public static ControlMode defaultControlMode {
		get {
			return SystemInfo.supportsAccelerometer ? ControlMode.GYRO : ControlMode.BUTTONS;
		}
	}

	/// <summary>
	/// 0 low, 1 medium, 2 high. iPhones listed in ApplicationController.lowEndiPhones are low;
	/// other devices go by memory (MB) and cores.
	/// </summary>
	public static int calculateDeviceQualityLevel () {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return ApplicationController.instance.lowEndiPhones.Contains(iPhone.generation) ? 0 : 2;
		}
		if (SystemInfo.systemMemorySize < 1024 || SystemInfo.processorCount < 2) {
			return 0;
		}
		if (SystemInfo.systemMemorySize < 2048 || SystemInfo.processorCount < 4) {
			return 1;
		}
		return 2;
	}

	/// <summary>
	/// Lower-case hex MD5 of the UTF-8 bytes of text.
	/// </summary>
	public static string md5 (string text) {
		byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));

		StringBuilder result = new StringBuilder();
		foreach (byte b in hash) {
			result.Append(b.ToString("x2"));
		}
		return result.ToString();
	}

	public static string ucFirst (string text) {
		if (string.IsNullOrEmpty(text)) {
			return text;
		}
		return char.ToUpper(text[0]) + text.Substring(1);
	}

	/// <summary>
	/// A copy of prefab under parent, with its local position, rotation and scale reset.
	/// </summary>
	public static GameObject AddChild (GameObject parent, GameObject prefab) {
		GameObject child = GameObject.Instantiate(prefab);
		Transform t = child.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		return child;
	}

	/// <summary>
	/// Hands the image at url to callback: at once when it is cached, else once host has
	/// downloaded it. A failed download hands null and is not cached, so it is tried again next
	/// time.
	/// </summary>
	public static void loadImageWithCache (string url, MonoBehaviour host, imageLoadedDelegate callback) {
		Texture2D cached;
		if (imageCache.TryGetValue(url, out cached) && cached != null) {
			callback(cached);
			return;
		}
		host.StartCoroutine(loadImage(url, callback));
	}

	static IEnumerator loadImage (string url, imageLoadedDelegate callback) {
		WWW www = new WWW(url);
		yield return www;

		Texture2D texture = www.error == null ? www.texture : null;
		if (texture != null) {
			imageCache[url] = texture;
			callback(texture);
		} else {
			callback(null);
		}
	}
}

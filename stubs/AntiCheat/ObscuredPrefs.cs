// Stand-in for CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs, PlayerPrefs with values protected
// from editing. Here the values go to UnityEngine.PlayerPrefs as they are; bools are stored as
// ints 0/1 and lists as a JSON array string.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		public static int GetInt(string key, int defaultValue = 0) {
			return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : defaultValue;
		}

		public static void SetInt(string key, int value) {
			PlayerPrefs.SetInt(key, value);
		}

		public static float GetFloat(string key, float defaultValue = 0f) {
			return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetFloat(key) : defaultValue;
		}

		public static void SetFloat(string key, float value) {
			PlayerPrefs.SetFloat(key, value);
		}

		public static string GetString(string key, string defaultValue = "") {
			return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : defaultValue;
		}

		public static void SetString(string key, string value) {
			PlayerPrefs.SetString(key, value);
		}

		public static bool GetBool(string key, bool defaultValue = false) {
			return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) != 0 : defaultValue;
		}

		public static void SetBool(string key, bool value) {
			PlayerPrefs.SetInt(key, value ? 1 : 0);
		}

		public static void DeleteKey(string key) {
			PlayerPrefs.DeleteKey(key);
		}

		public static void DeleteAll() {
			PlayerPrefs.DeleteAll();
		}

		/// <summary>The list stored under key (a JSON array), or a new empty one.</summary>
		public static T GetList<T>(string key) where T : new() {
			string json = GetString(key, null);
			if (string.IsNullOrEmpty(json)) return new T();
			return JsonConvert.DeserializeObject<T>(json);
		}

		/// <summary>Appends item to the list stored under key.</summary>
		public static void AddListItem<T>(string key, T item) {
			List<T> list = GetList<List<T>>(key);
			list.Add(item);
			SetString(key, JsonConvert.SerializeObject(list));
		}
	}
}

// Stand-in for GarnodorTools.General, the device SDK's clipboard access: the clipboard text is kept.
using UnityEngine;

namespace GarnodorTools
{
	public static class General
	{
		static string clipboard = string.Empty;

		public static void setClipboard(string text) {
			clipboard = text;
			Debug.Log("General: clipboard " + text);
		}

		public static string getClipboard() {
			return clipboard;
		}
	}
}

// Stand-in for GarnodorTools.Push, the device SDK's remote-notification client. Here no push
// service can be reached, so registration never completes.
using UnityEngine;

namespace GarnodorTools
{
	public static class Push
	{
		public static void init() {
			Debug.Log("Push: registration requested, no push service");
		}
	}
}

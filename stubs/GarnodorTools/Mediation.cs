// Stand-in for GarnodorTools.Mediation, the device SDK's ad mediation. Here no ad network can be
// reached: banners show nothing and no interstitial is ever ready.
using UnityEngine;

namespace GarnodorTools
{
	public static class Mediation
	{
		public static void Init() {
			Debug.Log("Mediation: init, no ad network");
		}

		public static void CreateBanner(AdPlacement placement) {
			Debug.Log("Mediation: banner at " + placement + " requested, no ad");
		}

		public static void DestroyBanner() {
		}

		public static bool IsInterstitialReady() {
			return false;
		}

		public static void RequestInterstitial() {
			Debug.Log("Mediation: interstitial requested, no fill");
		}

		/// <summary>The network of the loaded interstitial, empty when none is loaded.</summary>
		public static string LoadedInterstitialNetwork() {
			return string.Empty;
		}

		public static void DisplayInterstitial() {
		}
	}
}

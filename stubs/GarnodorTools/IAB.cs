// Stand-in for GarnodorTools.IAB, the device SDK's in-app billing client. Here no store can be
// reached: an inventory query answers with no purchases and no product details, and a purchase
// answers unpaid. Only a test's own call to succeedNextPurchase() makes the next purchase succeed.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace GarnodorTools
{
	public static class IAB
	{
		/// <summary>Error code handed to purchaseFailedEvent: the purchase was not paid.</summary>
		public const int PURCHASE_UNPAID = 1;
		public const string UNPAID_MESSAGE = "The payment was not completed.";

		static bool nextPurchaseSucceeds;
		static int orderCount;

		/// <summary>For tests only: the next purchaseProduct call is paid (the start's commands reach only the game's
		/// own types, so only a test's own call gets here).</summary>
		public static void succeedNextPurchase() {
			nextPurchaseSucceeds = true;
		}

		public static void queryInventory(string[] skus) {
			Debug.Log("IAB: inventory query for " + skus.Length + " products: none owned, no product details");
			GarnodorManager.raiseQueryInventorySucceeded(new List<Purchase>(), new List<SkuInfo>());
		}

		/// <summary>
		/// Answers through GarnodorManager's purchase events and then the callback (success,
		/// message), both before returning.
		/// </summary>
		public static void purchaseProduct(string sku, string purchaseType, Action<bool, string> callback) {
			if (nextPurchaseSucceeds) {
				nextPurchaseSucceeds = false;
				orderCount++;
				var purchase = new Purchase {
					productId = sku,
					orderId = "ORDER." + orderCount,
					signature = string.Empty
				};
				purchase.originalJson = JsonConvert.SerializeObject(new Dictionary<string, object> {
					{ "orderId", purchase.orderId },
					{ "productId", sku },
					{ "purchaseType", purchaseType },
					{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }
				});
				Debug.Log("IAB: purchase of " + sku + " paid, order " + purchase.orderId);
				GarnodorManager.raisePurchaseSucceeded(purchase);
				if (callback != null) callback(true, string.Empty);
				return;
			}

			Debug.Log("IAB: purchase of " + sku + " not paid");
			GarnodorManager.raisePurchaseFailed(UNPAID_MESSAGE, PURCHASE_UNPAID);
			if (callback != null) callback(false, UNPAID_MESSAGE);
		}

		public static void consumeProducts(string[] skus) {
			Debug.Log("IAB: consumed " + skus.Length + " products");
		}
	}
}

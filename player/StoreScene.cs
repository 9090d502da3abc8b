// The store's screens of the main menu (coin store, ticket store, starter pack, promotion).
using System;
using UnityEngine;

public static partial class Scenes {
	static void Store(Transform canvas) {
		foreach (Type t in new[] { typeof(StoreController), typeof(TicketStoreController), typeof(StarterPackController), typeof(PromotionController) })
			Make(t.Name, canvas, t);
	}
}

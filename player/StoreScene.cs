// The store's screens of the main menu (coin store, ticket store, starter pack, promotion) and the free offer
// prefab. Windows start closed; a pack's button is an object named after its SKU (a tap: buttonCoinPackClicked SKU).
using UnityEngine;

public static partial class Scenes {
	static void Store(Transform canvas) {
		Player.RegisterPrefab("Store/FreeOffer", () => {
			GameObject offer = Make("FreeOffer", null, typeof(FreeOffer));
			offer.GetComponent<FreeOffer>().container = offer;
			return offer;
		});

		StoreController store = Make("StoreController", canvas, typeof(StoreController)).GetComponent<StoreController>();
		store.storeGO = Closed("storeGO", store.transform);
		store.paidTabGO = Make("paidTabGO", store.storeGO.transform);
		store.freeTabGO = Make("freeTabGO", store.storeGO.transform);
		store.freeTabGO.SetActive(false);
		store.freeOfferPrefab = Resources.Load<GameObject>("Store/FreeOffer");
		foreach (CoinPack pack in store.coinPacks) pack.container = Make(pack.sku, store.paidTabGO.transform);

		TicketStoreController tickets = Make("TicketStoreController", canvas, typeof(TicketStoreController)).GetComponent<TicketStoreController>();
		tickets.container = Closed("container", tickets.transform);
		foreach (TicketPack pack in tickets.ticketPacks) pack.container = Make(pack.id, tickets.container.transform);

		StarterPackController starter = Make("StarterPackController", canvas, typeof(StarterPackController)).GetComponent<StarterPackController>();
		starter.container = Closed("container", starter.transform);

		PromotionController promotion = Make("PromotionController", canvas, typeof(PromotionController)).GetComponent<PromotionController>();
		promotion.container = Closed("container", promotion.transform);
		promotion.enabled = false;
	}

	/// <summary>A window, closed until its controller opens it.</summary>
}

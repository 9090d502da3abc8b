/*
 * Drives the coin store, ticket store, starter pack, promotion and free-coin offers through
 * scripted commands on a running game, then checks coins, tickets, saved purchase records and
 * popups after each step. Every test begins from a fresh launch run into the menu. Tap sends one
 * command line and then advances half a second, so its effects have landed before the asserts run.
 * A purchase fails unless IAB.succeedNextPurchase was called just before it, and that call covers
 * only the next purchase. LastTransaction parses the stored JSON list of coin transactions and
 * returns the type of the newest entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GarnodorTools;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoreTests {
	static DataController Data { get { return DataController.instance; } }
	/// <summary>
	/// Returns null when no popup is open, so Assert.Null(Popup) means no popup is showing.
	/// </summary>
	static string Popup { get { return PopupController.isOpen ? PopupController.instance.messageLabel.text : null; } }
	static DataController.CoinTransactionType LastTransaction {
		// Last throws on an empty list, so this is read only after some coin transaction has been
		// stored.
		get { return JsonConvert.DeserializeObject<List<DataController.StoredTransaction>>(Data.latestCointransactions).Last().transactionType; }
	}

	/// <summary>A fresh start, run into the menu.</summary>
	static void StartInMenu() {
		GameRun.Start();
		// Three seconds is well past the 1.5 seconds the launch test needs to reach the main menu.
		Player.Run(3f);
	}

	/// <summary>Quits and starts the game again on the same saved data.</summary>
	static void Relaunch() {
		// The saved data survives the relaunch, which is what lets the promotion tests see state
		// from the first launch.
		GameRun.Relaunch();
		Player.Run(3f);
	}

	static void Tap(string line) {
		GameRun.Command(line);
		Player.Run(0.5f);
	}

	static void PressPopupButton(int index) {
		// Invokes the onClick of the indexed active popup button directly; in the free-coins
		// question, index 1 switches to the free tab and index 0 closes the store.
		PopupController.instance.activeButtons[index].buttonSprite.GetComponent<Button>().onClick.Invoke();
		Player.Run(0.5f);
	}

	/// <summary>
	/// The payment-failed text with IAB.UNPAID_MESSAGE formatted into it; the starter pack and
	/// promotion show the bare UNPAID_MESSAGE instead.
	/// </summary>
	static string Failed { get { return string.Format(ScriptLocalization.payment_failed, IAB.UNPAID_MESSAGE); } }

	[Fact]
	public void CoinStoreJob() {
		StartInMenu();
		Tap("StoreController.display");
		Assert.True(StoreController.isOpen);
		// Pack index 1 is coinpack_2, the pack bought below; N0 applies the culture's group
		// separators, matching the label.
		Assert.Equal(110000.ToString("N0"), StoreController.instance.coinPacks[1].coinsLabel.text);
		Assert.Equal("$4.99", StoreController.instance.coinPacks[1].priceLabel.text);
		int coins = Data.coins;

		// With inventory marked not ready, the first tap only shows the not-ready message, and the
		// repeated tap shows the payment failure because no success was armed.
		ApplicationController.inventoryReady = false;
		Tap("StoreController.buttonCoinPackClicked coinpack_2");
		Assert.Equal(ScriptLocalization.payment_notready, Popup);
		Tap("StoreController.buttonCoinPackClicked coinpack_2");
		Assert.Equal(Failed, Popup);
		Assert.Equal(coins, Data.coins);
		// An empty string means no purchase has been recorded.
		Assert.Equal("", Data.purchasedSKUS);

		Tap("PopupController.buttonCloseClicked");
		IAB.succeedNextPurchase();
		Tap("StoreController.buttonCoinPackClicked coinpack_2");
		// The balance grows by exactly the 110,000 coins shown on the pack label, and no popup
		// follows.
		Assert.Equal(coins + 110000, Data.coins);
		Assert.Null(Popup);
		Assert.Equal(DataController.CoinTransactionType.PURCHASE, LastTransaction);

		// Something was bought: closing does not ask about free coins.
		Tap("StoreController.hide");
		Assert.False(StoreController.isOpen);
		Assert.Null(Popup);
	}

	[Fact]
	public void ClosingThePaidTabAsksAboutFreeCoinsUntilTheFreeTabIsSeen() {
		StartInMenu();
		Tap("StoreController.display");
		Tap("StoreController.hide");
		// Hiding the paid tab before the free tab has been seen does not close the store; it asks
		// the free-coins question first.
		Assert.Equal(ScriptLocalization.wouldyoulikefreecoins, Popup);
		Assert.True(StoreController.isOpen);
		PressPopupButton(1);
		Assert.True(StoreController.instance.freeTabGO.activeSelf);
		Assert.False(StoreController.instance.paidTabGO.activeSelf);
		// Once the free tab has been seen, hiding from the paid tab closes the store without
		// asking.
		Tap("StoreController.tabPaidClicked");
		Tap("StoreController.hide");
		Assert.False(StoreController.isOpen);
		Assert.Null(Popup);

		// Two days later it asks again; "no" closes and counts as a visit.
		Data.lastFreeStoreVisitTime = Utilities.currentTimestamp - 2 * 24 * 3600 - 10;
		// The visit time is now 2 × 24 × 3600 + 10 = 172,810 seconds ago, just over two days,
		// which brings the question back.
		Tap("StoreController.display");
		Tap("StoreController.hide");
		Assert.Equal(ScriptLocalization.wouldyoulikefreecoins, Popup);
		PressPopupButton(0);
		Assert.False(StoreController.isOpen);
		Assert.Null(Popup);
		// The five-second slack allows for game time passing between the button press and this
		// check.
		Assert.True(Data.lastFreeStoreVisitTime >= Utilities.currentTimestamp - 5);
	}

	[Fact]
	public void FreeCoinsJob() {
		StartInMenu();
		Tap("StoreController.display");
		Tap("StoreController.tabFreeClicked");
		// The free tab holds seven offer entries.
		Assert.Equal(7, StoreController.instance.freeOffersContainer.childCount);
		int coins = Data.coins;

		// The menu's rate button starts the rate offer. The pause true/false pair stands for
		// leaving the app and coming back: 0.5 s after the first tap plus 6 s, which is more than
		// five seconds away.
		Tap("MenuController.buttonRateUsClicked");
		Tap("StoreController.OnApplicationPause true");
		Player.Run(6f);
		Tap("StoreController.OnApplicationPause false");
		Assert.Equal(coins + 2500, Data.coins);
		Assert.Equal(DataController.CoinTransactionType.FREEOFFER, LastTransaction);
		Assert.Equal(ScriptLocalization.coinsadded, Popup);
		Assert.True(Data.offerRateCompleted);
		// A completed offer is removed, so looking it up returns null.
		Assert.Null(StoreController.instance.getOfferWithType(FreeOfferType.RATE));
	}

	[Theory]
	[InlineData(FreeOfferType.RATE, 4f, false)]
	[InlineData(FreeOfferType.FBLIKE, 6f, true)]
	[InlineData(FreeOfferType.TWITTER, 6f, true)]
	public void SocialOffersArePaidOnlyAfterMoreThanFiveSecondsAway(FreeOfferType type, float away, bool paid) {
		StartInMenu();
		Tap("StoreController.display");
		FreeOffer offer = StoreController.instance.getOfferWithType(type);
		int coins = Data.coins;
		// Called directly rather than through Tap, so no time passes before the pause.
		StoreController.instance.buttonOfferClicked(offer);
		Tap("StoreController.OnApplicationPause true");
		Player.Run(away - 0.5f);
		Tap("StoreController.OnApplicationPause false");
		Assert.Equal(paid ? coins + offer.offerData.coins : coins, Data.coins);
		Assert.Equal(paid, offer.offerData.offerCompleted);
		Assert.Equal(!paid, offer.offerData.offerStarted);
	}

	[Fact]
	public void SignInPlusOneAppAndMailOffers() {
		StartInMenu();
		Tap("StoreController.display");
		int coins = Data.coins;

		// Sign-in: not signed in, the tap asks to sign in (the stand-in refuses); signed in, it pays.
		FreeOffer signIn = StoreController.instance.getOfferWithType(FreeOfferType.SIGNIN);
		// When not signed in, the tap marks the offer started but pays nothing.
		StoreController.instance.buttonOfferClicked(signIn);
		Assert.True(signIn.offerData.offerStarted);
		Assert.Equal(coins, Data.coins);
		// The finally resets the signed-in flag even if the call throws, so later steps run signed
		// out.
		try {
			ApplicationController.isLoggedIn = true;
			StoreController.instance.buttonOfferClicked(StoreController.instance.getOfferWithType(FreeOfferType.SIGNIN));
		} finally { ApplicationController.isLoggedIn = false; }
		// The += updates the running expectation and checks the 2000-coin payment in one step.
		Assert.Equal(coins += 2000, Data.coins);
		Assert.True(Data.offerSigninCompleted);

		// +1: paid 3 s after the tap.
		Tap("MenuController.buttonPlusOneClicked");
		// Tap has run only 0.5 s, so the +1 payment is not made yet; the three seconds below bring
		// the 1000 coins.
		Assert.Equal(coins, Data.coins);
		Player.Run(3f);
		Assert.Equal(coins += 1000, Data.coins);
		Assert.True(Data.offerPlusOneCompleted);

		// App: the first tap opens its page, the next finds it not installed.
		Tap("MenuController.buttonGameOfferClicked");
		// The menu's game-offer button marks the offer's app as started, so the next tap on the
		// APP offer checks for the install instead.
		Assert.True(Data.isOfferAppStarted("example.truckparking"));
		StoreController.instance.buttonOfferClicked(StoreController.instance.getOfferWithType(FreeOfferType.APP));
		Player.Run(0.5f);
		// The app is not installed, so the second tap only asks for the download and pays nothing.
		Assert.Equal(ScriptLocalization.pleasemakesuredownload, Popup);
		Assert.Equal(coins, Data.coins);

		// Mail: the invite batch is sent and checked, then paid.
		StoreController.instance.buttonOfferClicked(StoreController.instance.getOfferWithType(FreeOfferType.MAIL));
		// Ten seconds cover sending and checking the invite batch before the 5000 coins are paid.
		Player.Run(10f);
		Assert.Equal(coins + 5000, Data.coins);
		Assert.Equal(DataController.CoinTransactionType.FREEOFFER, LastTransaction);
	}

	[Fact]
	public void TicketStoreJob() {
		StartInMenu();
		// Time scale is zeroed before opening, so the last assert shows that a successful purchase
		// also restores it to 1.
		Time.timeScale = 0f;
		Tap("TicketStoreController.display");
		Assert.True(TicketStoreController.isOpen);
		// Pack index 1 is ticketpack_2, worth the 15 tickets checked below.
		Assert.Equal("15", TicketStoreController.instance.ticketPacks[1].countLabel.text);
		int tickets = Data.tickets;
		Tap("TicketStoreController.buttonTicketPackClicked ticketpack_2");
		// A failed ticket purchase leaves both the tickets and the open store unchanged.
		Assert.Equal(Failed, Popup);
		Assert.Equal(tickets, Data.tickets);
		Assert.True(TicketStoreController.isOpen);

		IAB.succeedNextPurchase();
		Tap("TicketStoreController.buttonTicketPackClicked ticketpack_2");
		Assert.Equal(tickets + 15, Data.tickets);
		// A successful ticket purchase closes the store.
		Assert.False(TicketStoreController.isOpen);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void StarterPackJob() {
		StartInMenu();
		Tap("MenuController.buttonStarterPackClicked");
		StarterPackController pack = StarterPackController.instance;
		Assert.True(StarterPackController.isOpen);
		// The countdown starts at 72 hours from the install time; the pattern also accepts a few
		// seconds less, in case the clock ticks before the check.
		Assert.Matches(@"^(72:00:00|71:59:5\d)$", pack.timeLeftLabel.text);
		Assert.Equal(("$1.99", "$6.99"), (pack.priceLabel.text, pack.oldPriceLabel.text));
		// The pack counts down from the install time, on the clock.
		Data.installTimeStamp -= 3600;
		// Moving the install time one hour back makes the label read 71 hours after the next
		// refresh.
		Player.Run(1.5f);
		Assert.Matches(@"^(71:00:00|70:59:5\d)$", pack.timeLeftLabel.text);

		int coins = Data.coins, tickets = Data.tickets;
		Tap("StarterPackController.buttonBuyClicked");
		Assert.Equal(IAB.UNPAID_MESSAGE, Popup);
		Assert.False(Data.isCarPurchased("yamaha_yzf_r6"));
		Assert.True(StarterPackController.isOpen);

		IAB.succeedNextPurchase();
		Tap("StarterPackController.buttonBuyClicked");
		// One starter purchase adds 50,000 coins and 10 tickets, grants and selects the pack's
		// car, and closes the pack.
		Assert.Equal((coins + 50000, tickets + 10), (Data.coins, Data.tickets));
		Assert.Equal(DataController.CoinTransactionType.STARTERPACK, LastTransaction);
		Assert.True(Data.isCarPurchased("yamaha_yzf_r6"));
		Assert.Equal("yamaha_yzf_r6", Data.lastSelectedCarModel);
		Assert.False(StarterPackController.isOpen);
		// Only the pack's own id is recorded.
		Assert.Equal("starter_pack", Data.purchasedSKUS);
	}

	[Fact]
	public void PromotionJob() {
		StartInMenu();
		// The settings document arrives with the first sync; its promotion shows from the next launch.
		Assert.False(PromotionController.isOpen);
		// The promotion is now open on launch, with under an hour left according to the 59:5x
		// pattern.
		Relaunch();
		Assert.True(PromotionController.isOpen);
		Assert.Equal("weekend1", PromotionController.currentPromotion.id);
		Assert.Equal(("$9.99", "$24.99"), (PromotionController.instance.priceLabel.text, PromotionController.instance.oldPriceLabel.text));
		Assert.Matches(@"^59:5\d$", PromotionController.instance.timeLeftLabel.text);

		int coins = Data.coins, tickets = Data.tickets;
		// Ads are switched back on so the later assert shows that the promotion itself makes the
		// game ad-free.
		Data.adFree = false;
		Tap("PromotionController.buttonBuyClicked");
		Assert.Equal(IAB.UNPAID_MESSAGE, Popup);
		Assert.True(PromotionController.isOpen);

		IAB.succeedNextPurchase();
		Tap("PromotionController.buttonBuyClicked");
		// The promotion adds 300,000 coins and 10 tickets, plus its car.
		Assert.Equal((coins + 300000, tickets + 10), (Data.coins, Data.tickets));
		Assert.Equal(DataController.CoinTransactionType.PROMOTION, LastTransaction);
		Assert.True(Data.isCarPurchased("ducati_panigale_1199"));
		Assert.True(Data.adFree);
		Assert.False(PromotionController.isOpen);
		// Marked as promoted, the promotion is not offered again on later launches, as the next
		// test shows.
		Assert.True(Data.isPromotionPromoted("weekend1"));
	}

	[Fact]
	public void PromotionClosesWhenItsTimeRunsOutAndIsNotShownAgain() {
		StartInMenu();
		Relaunch();
		Assert.True(PromotionController.isOpen);
		// With two seconds left, running three seconds takes the timer past zero, which closes the
		// promotion and marks it promoted.
		PromotionController.timeLeft = 2;
		Player.Run(3f);
		Assert.False(PromotionController.isOpen);
		Assert.True(Data.isPromotionPromoted("weekend1"));
		Relaunch();
		// After a relaunch no promotion is pending.
		Assert.False(PromotionController.hasPromotion);
		Assert.False(PromotionController.isOpen);
	}

	[Fact]
	public void PurchaseBookkeeping() {
		StartInMenu();
		// Product details from the billing service replace the store's own prices.
		typeof(GarnodorManager).GetMethod("raiseQueryInventorySucceeded", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] {
			new List<Purchase>(), new List<SkuInfo> { new SkuInfo { productId = "coinpack_1", title = "Coins", price = "1,09 €", priceAmountMicros = 1090000, priceCurrencyCode = "EUR" } } });
		// The private static event raiser is invoked through reflection, with no purchases and one
		// product, as a billing inventory reply would arrive; the product's price string replaces
		// the store's own.
		Assert.Equal("1,09 €", Data.getPriceOf("coinpack_1"));
		// The numeric price comes from priceAmountMicros: 1,090,000 / 1,000,000 = 1.09, checked to
		// three decimals.
		Assert.Equal(1.09, ApplicationController.getSKUInfo("coinpack_1").price, 3);
		Tap("StoreController.display");
		Assert.Equal("1,09 €", StoreController.instance.coinPacks[0].priceLabel.text);

		// Paid purchases are recorded in order; an unpaid one is not. The server refuses the purchase, so an
		// ad-free pack does not turn ads off.
		Data.adFree = false;
		IAB.succeedNextPurchase();
		Tap("StoreController.buttonCoinPackClicked coinpack_3");
		Tap("StoreController.buttonCoinPackClicked coinpack_1");
		IAB.succeedNextPurchase();
		Tap("TicketStoreController.display");
		Tap("TicketStoreController.buttonTicketPackClicked ticketpack_1");
		// Ids are joined with '|' in purchase order. coinpack_1 is missing because the single
		// armed success was used by coinpack_3.
		Assert.Equal("coinpack_3|ticketpack_1", Data.purchasedSKUS);
		Assert.False(Data.adFree);
	}
}

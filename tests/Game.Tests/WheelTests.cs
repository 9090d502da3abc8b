/*
 * Plays the bonus wheel from the menu. Open starts a fresh game, sets the ticket count and opens
 * the wheel. Weights rewrites each piece's realCount so only the listed prizes can be drawn. Swipe
 * drags the mouse leftwards at height 360 to start a spin. Tests then advance time by the wheel's
 * own totalSpinDuration and check the piece left as activePiece, the payout and its transaction
 * record, and the wheel's reset afterwards; other tests call the draw and the car and tire pickers
 * directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>The bonus wheel (C8): a ticket a spin, the draw by realCount, the payout of the piece under the pin.</summary>
public class WheelTests {
	/// <summary>The main menu from the start, that many tickets, the wheel opened from the menu.</summary>
	static MiniGameController Open(int tickets) {
		GameRun.Start();
		Player.Run(2f);
		// Tickets are set only after two seconds, once the menu and saved data have loaded.
		DataController.instance.tickets = tickets;
		GameRun.Command("MenuController.buttonBonusGameClicked");
		Player.Run(0.5f);
		Assert.True(MiniGameController.isOpen);
		return MiniGameController.instance;
	}

	/// <summary>Sets the prize table's weights (realCount): the prizes given, every other one 0.</summary>
	static void Weights(MiniGameController wheel, params (MiniGamePieceType type, int amount, int weight)[] weights) {
		// For example, Weights(wheel, (COIN, 2500, 1)) gives realCount 1 to every COIN 2500 piece
		// and 0 to all others; repeated tuples for one prize add up.
		foreach (MiniGamePieceData d in wheel.pieceDatas) d.realCount = weights.Where(w => w.type == d.type && w.amount == d.amount).Sum(w => w.weight);
	}

	/// <summary>
	/// Press, move after 0.1 s, release with no wait; callers advance time themselves.
	/// </summary>
	static void Swipe(int fromX, int toX) {
		GameRun.Command("mouse " + fromX + " 360 down");
		Player.Run(0.1f);
		GameRun.Command("mouse " + toX + " 360");
		Player.Run(0.1f);
		GameRun.Command("mouse " + toX + " 360 up");
	}

	[Fact]
	public void ASwipeSpinPaysThePieceThatStopsUnderThePin() {
		MiniGameController wheel = Open(1);
		Weights(wheel, (MiniGamePieceType.COIN, 2500, 1));
		int coins = DataController.instance.coins;
		Swipe(900, 700);
		Assert.True(wheel.isBusy);
		// The spin takes its ticket as soon as it starts.
		Assert.Equal(0, DataController.instance.tickets);
		Assert.InRange(wheel.totalSpinDuration, 11f, 14f);

		// After the full duration the wheel has stopped, but the prize is not paid yet.
		Player.Run(wheel.totalSpinDuration);
		MiniGamePiece won = MiniGameController.activePiece;
		Vector3 slot = won.transform.localPosition;
		Assert.Equal(2500, won.data.amount);
		// The won piece lies within 125 units either side of the pin, measured in the pin's local
		// space.
		Assert.InRange(wheel.topPin.InverseTransformPoint(won.transform.position).x, -125f, 125f);
		Assert.Equal(coins, DataController.instance.coins);

		// The payout lands 1.2 s after the stop, together with the three-second coin rain.
		Player.Run(1.2f);
		Assert.Equal(coins + 2500, DataController.instance.coins);
		var last = JsonConvert.DeserializeObject<List<DataController.StoredTransaction>>(DataController.instance.latestCointransactions).Last();
		Assert.Equal((DataController.CoinTransactionType.MINIGAME, 2500), (last.transactionType, last.coins));
		Assert.True(wheel.coinRain3Seconds.activeSelf);

		// Back is ignored while the wheel is busy celebrating.
		GameRun.Command("MiniGameController.buttonBackClicked");
		Assert.True(MiniGameController.isOpen);
		Player.Run(2.5f);
		// 2.5 s later the won piece is shown at double scale; after 3 s more the wheel is reset,
		// the piece returned to its slot (x checked to one decimal), and the next Back closes the
		// wheel.
		Assert.Equal(2f, won.transform.localScale.x, 3);
		Player.Run(3f);
		Assert.False(wheel.isBusy);
		Assert.False(wheel.coinRain3Seconds.activeSelf);
		Assert.Equal(Vector2.zero, wheel.pieces.anchoredPosition);
		Assert.Same(wheel.pieces, won.transform.parent);
		Assert.Equal(1f, won.transform.localScale.x, 3);
		Assert.Equal(slot.x, won.transform.localPosition.x, 1);
		GameRun.Command("MiniGameController.buttonBackClicked");
		Assert.False(MiniGameController.isOpen);
	}

	[Fact]
	public void WithNoTicketsASpinOffersTheTicketStoreAndAPushTicketReopensTheWheel() {
		// With no tickets, the swipe neither spins nor moves the wheel nor counts a spin; it opens
		// a popup whose Buy button leads to the ticket store.
		MiniGameController wheel = Open(0);
		Swipe(900, 700);
		Player.Run(0.1f);
		Assert.False(wheel.isBusy);
		Assert.Equal(0, DataController.instance.tickets);
		Assert.Equal(0, DataController.instance.miniGameSpinCount);
		Assert.Equal(Vector2.zero, wheel.pieces.anchoredPosition);
		Assert.True(PopupController.isOpen);
		GameRun.Command("click Buy");
		Assert.True(TicketStoreController.isOpen);
		TicketStoreController.instance.hide();
		GameRun.Command("MiniGameController.buttonBackClicked");
		Assert.False(MiniGameController.isOpen);

		// A push granting one free ticket asks a question; Yes reopens the wheel, and the ticket
		// is spent on the next spin, leaving zero again.
		GameRun.Command("ApplicationController.pushNotificationReceived {\"freeTicket\":1}");
		Player.Run(0.1f);
		GameRun.Command("click Yes");
		Assert.True(MiniGameController.isOpen);
		GameRun.Command("MiniGameController.buttonSwipeClicked");
		Assert.True(wheel.isBusy);
		Assert.Equal(0, DataController.instance.tickets);
	}

	[Theory]
	[InlineData(false, MiniGamePieceType.CAR)]
	[InlineData(true, MiniGamePieceType.COIN)]
	public void TheSecondSpinIsACarUnlessOneWasWon(bool carWon, MiniGamePieceType expected) {
		MiniGameController wheel = Open(1);
		Weights(wheel, (MiniGamePieceType.COIN, 500, 1));
		// With one spin already counted, this swipe is the second spin. It is drawn as a car
		// unless guaranteedCarWon is set, even though the weights allow only 500 coins.
		DataController.instance.miniGameSpinCount = 1;
		DataController.instance.guaranteedCarWon = carWon;
		GameRun.Command("MiniGameController.buttonSwipeClicked");
		// winningPiece is already chosen when the swipe command returns.
		Assert.Equal(expected, wheel.winningPiece.data.type);
		Assert.Equal(2, DataController.instance.miniGameSpinCount);
	}

	[Fact]
	public void TheDrawFollowsRealCount() {
		MiniGameController wheel = Open(0);
		Weights(wheel, (MiniGamePieceType.COIN, 500, 3), (MiniGamePieceType.TICKET, 1, 1));
		// The private draw is invoked 4000 times with weights 3:1, which should give about 3000
		// coin draws; 2850 to 3150 is accepted.
		MethodInfo choose = typeof(MiniGameController).GetMethod("chooseWinningPiece", BindingFlags.Instance | BindingFlags.NonPublic);
		List<MiniGamePiece> draws = Enumerable.Range(0, 4000).Select(_ => (MiniGamePiece)choose.Invoke(wheel, null)).ToList();
		Assert.All(draws, p => Assert.Contains((p.data.type, p.data.amount), new[] { (MiniGamePieceType.COIN, 500), (MiniGamePieceType.TICKET, 1) }));
		Assert.InRange(draws.Count(p => p.data.type == MiniGamePieceType.COIN), 2850, 3150);
		// More than one distinct piece name among the 500-coin draws shows the draw spreads over
		// every piece carrying an equal prize.
		Assert.True(draws.Where(p => p.data.amount == 500).Select(p => p.name).Distinct().Count() > 1);
	}

	[Theory]
	[InlineData(MiniGamePieceType.COIN, 10000)]
	[InlineData(MiniGamePieceType.TICKET, 3)]
	[InlineData(MiniGamePieceType.CAR, 1)]
	[InlineData(MiniGamePieceType.TIRE, 1)]
	public void EachPrizeIsPaidAndACarOrTireCanBeViewed(MiniGamePieceType type, int amount) {
		MiniGameController wheel = Open(1);
		Weights(wheel, (type, amount, 1));
		int coins = DataController.instance.coins;
		// The first car in list order that is not owned; a CAR prize must unlock exactly this one.
		CarData nextCar = ApplicationController.instance.cars.First(c => !c.isPurchased);
		GameRun.Command("MiniGameController.buttonSwipeClicked");
		// The spin plus the 1.2 s payout delay.
		Player.Run(wheel.totalSpinDuration + 1.2f);
		Assert.Equal((type, amount), (MiniGameController.activePiece.data.type, MiniGameController.activePiece.data.amount));
		Assert.Equal(coins + (type == MiniGamePieceType.COIN ? amount : 0), DataController.instance.coins);
		Assert.Equal(type == MiniGamePieceType.TICKET ? amount : 0, DataController.instance.tickets);
		CarData car = MiniGameController.unlockedCarModel;
		if (type == MiniGamePieceType.CAR) {
			Assert.Same(nextCar, car);
			Assert.True(DataController.instance.guaranteedCarWon);
		}
		if (type == MiniGamePieceType.TIRE) {
			CarTire tire = MiniGameController.unlockedTireModel;
			// A tire prize never gives the tire at index 0; the won tire is owned and selected for
			// the car.
			Assert.NotEqual(0, tire.index);
			Assert.True(DataController.instance.isGarageItemPurchased(car.model, tire));
			Assert.Equal(tire.index, DataController.instance.getLastSelectedTiresForCar(car.model));
		}
		// Prize types ordered below CAR stop here; the rest checks the car that a CAR or TIRE
		// prize leaves owned and selected.
		if (type < MiniGamePieceType.CAR) return;
		Assert.True(car.isPurchased);
		Assert.Equal(car.model, DataController.instance.lastSelectedCarModel);

		Player.Run(4f);
		MiniGamePiece piece = MiniGameController.activePiece;
		// Four seconds on, the tire pictures are shown only for a TIRE prize.
		Assert.Equal(type == MiniGamePieceType.TIRE, piece.tireTexture.gameObject.activeSelf && piece.tireCarTexture.texture != null);
		GameRun.Command("click button");
		Assert.False(MiniGameController.isOpen);
		// The piece's button closes the wheel and opens the garage at the won car, read through
		// Program.Resolve.
		Assert.Equal(ApplicationController.instance.cars.IndexOf(car), (int)Program.Resolve("GarageController.currentCarIndex"));
		if (type == MiniGamePieceType.TIRE) Assert.Same(MiniGameController.unlockedTireModel, car.lastSelectedTire);
		Player.Run(1.5f);
		Assert.False(wheel.isBusy);
		GameRun.Command("MenuController.buttonGarageBackClicked");
	}

	[Fact]
	public void WithEverythingOwnedTheLastCarAndTheLastTireAreGivenAgain() {
		GameRun.Start();
		Player.Run(2f);
		List<CarData> cars = ApplicationController.instance.cars;
		CarData car = cars[0];
		// While the car has a locked tire, the pick is never index 0; once all are owned, the last
		// tire is returned.
		Assert.NotEqual(0, MiniGameController.getRandomLockedTireForCar(car).index);
		foreach (CarTire tire in car.availableTires) DataController.instance.setGarageItemPurchased(car.model, tire);
		Assert.Same(car.availableTires.Last(), MiniGameController.getRandomLockedTireForCar(car));
		// A tire is won for an owned car that still lacks one.
		DataController.instance.setCarPurchased(cars[1].model, true);
		// Ten draws in a row give cars[1], since the other owned car has no locked tire left.
		Assert.All(Enumerable.Range(0, 10), i => Assert.Equal(cars[1].model, MiniGameController.getRandomUnlockedCar().model));
		foreach (CarData c in cars) DataController.instance.setCarPurchased(c.model, true);
		// With every car owned, the next locked car falls back to the last one in the list.
		Assert.Same(cars.Last(), MiniGameController.getNextLockedCar());
	}
}

/*
 * Drives the garage, level and mode menus with the same start commands that a player's taps send,
 * then checks the saved data, the coins and the visible UI. Each test starts the game on empty
 * saved data with GameRun.Start and lets time pass with Player.Run so screens can open. Button
 * handlers are sent as command lines through GameRun.Command. The static helpers read the shown
 * car and the coin balance, read the newest entry of the stored coin log, tap swatches, and check
 * and close popups. Coins are compared before and after each action, and LastTransaction ties each
 * charge to its transaction type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The garage and the selection screens (jobs C1-C7) and the rules they rest on.</summary>
public class GarageTests {
	/// <summary>
	/// Valid only once the garage exists; Car reads the data of whichever car the garage shows, so
	/// it changes as the arrows are pressed.
	/// </summary>
	static GarageController Garage { get { return GarageController.instance; } }
	static CarData Car { get { return Garage.currentCar.carData; } }
	static int Coins { get { return DataController.instance.coins; } }

	/// <summary>The menu, then the garage opened by the single-player play button.</summary>
	static void OpenGarage() {
		GameRun.Start();
		Player.Run(2f);
		GameRun.Command("MenuController.buttonPlaynowClicked false");
		Player.Run(1f);
	}

	/// <summary>Leaves only the given coins (a purchase elsewhere spent the rest).</summary>
	static void SpendAllBut(int coins) { DataController.instance.removeCoins(Coins - coins, DataController.CoinTransactionType.UPGRADE); }

	/// <summary>
	/// Reads the stored coin log as JSON from the obscured prefs key and takes its newest entry, so
	/// it throws when nothing has been logged yet; call it only after a charge.
	/// </summary>
	static DataController.StoredTransaction LastTransaction() {
		return JsonConvert.DeserializeObject<List<DataController.StoredTransaction>>(ObscuredPrefs.GetString("cointransactions")).Last();
	}

	/// <summary>A tap on a swatch of the open tab.</summary>
	static void TapSwatch(GarageTab tab, int index) {
		// Colour swatches sit directly under the tab's container, while decal and tire swatches
		// sit one level down under its first child; the index counts from the first swatch.
		Transform list = tab.type == GarageTabType.Color ? tab.container.transform : tab.container.transform.GetChild(0);
		list.GetChild(index).GetComponent<Button>().onClick.Invoke();
	}

	static void AssertPopup(string message) {
		// A short run lets the popup open before it is checked; hiding it afterwards means later
		// commands start with no popup open.
		Player.Run(0.1f);
		Assert.True(PopupController.isOpen);
		Assert.Equal(message, PopupController.instance.messageLabel.text);
		PopupController.hide();
	}

	[Fact]
	public void BrowsingWrapsAndOnlyABoughtCarBecomesTheSelectedOne() {
		OpenGarage();
		Assert.Equal(MenuState.CARSELECT, MenuController.menuState);
		// A fresh save starts on this car. Previous from it wraps to the last car in the list, and
		// two nexts then pass back through the start car to the one after it, which is not owned.
		Assert.Equal("honda_pcx_125", Garage.currentCar.model);
		GameRun.Command("GarageController.buttonPreviousCarClicked");
		Assert.Equal(ApplicationController.instance.cars.Last().model, Garage.currentCar.model);
		GameRun.Command("GarageController.buttonNextCarClicked");
		GameRun.Command("GarageController.buttonNextCarClicked");
		Assert.Equal("vespa_gts_300", Garage.currentCar.model);
		Assert.True(Garage.buyButtonGO.activeSelf);
		// Prices are shown with group separators in the current culture, so 8000 is compared
		// through the same N0 format.
		Assert.Equal(8000.ToString("N0"), Garage.purchasePrice.text);
		Assert.Equal("honda_pcx_125", DataController.instance.lastSelectedCarModel);

		// Buying an unowned car both pays for it and makes it the selected car, logged as a car
		// purchase of minus 8000.
		int coins = Coins;
		GameRun.Command("GarageController.buttonBuyClicked");
		Assert.True(Car.isPurchased);
		Assert.Equal("vespa_gts_300", DataController.instance.lastSelectedCarModel);
		Assert.Equal(coins - 8000, Coins);
		Assert.Equal((DataController.CoinTransactionType.CARPURCHASE, -8000), (LastTransaction().transactionType, LastTransaction().coins));
		Assert.False(Garage.buyButtonGO.activeSelf);
		Assert.True(Garage.nextButtonGO.activeSelf);

		// The next car is shown and made unaffordable: the buy fails with a popup, the 1000 coins
		// stay, and the bought car stays selected; cancel returns the garage to that selected car.
		GameRun.Command("GarageController.buttonNextCarClicked");
		SpendAllBut(1000);
		GameRun.Command("GarageController.buttonBuyClicked");
		AssertPopup(I2.Loc.ScriptLocalization.notenoughcoinsforitem);
		Assert.False(Car.isPurchased);
		Assert.Equal(1000, Coins);
		Assert.Equal("vespa_gts_300", DataController.instance.lastSelectedCarModel);
		GameRun.Command("GarageController.buttonCancelClicked");
		Assert.Equal("vespa_gts_300", Garage.currentCar.model);

		// Leaving the garage while an unowned car is shown puts the last selected owned car back
		// on display.
		GameRun.Command("GarageController.buttonNextCarClicked");
		GameRun.Command("MenuController.buttonGarageBackClicked");
		Player.Run(1f);
		Assert.Equal(MenuState.PLAYNOWSCREEN, MenuController.menuState);
		Assert.Equal("vespa_gts_300", Garage.currentCar.model);
	}

	[Fact]
	public void APricedItemIsPreviewedUntilBoughtAndAnOwnedOneIsSavedPerCar() {
		OpenGarage();
		// The start car is owned, so its items can be tried. Each row pairs a tab with this car's
		// saved choice and a string for how the car looks, so a preview can be told apart from a
		// saved change.
		CarController car = Garage.currentCar;
		var kinds = new (GarageTab tab, Func<int> saved, Func<string> look)[] {
			(Garage.colorsTab, () => DataController.instance.getLastSelectedColorForCar(car.model), () => car.bodyColorMat.color.ToString()),
			(Garage.decalsTab, () => DataController.instance.getLastSelectedDecalForCar(car.model), () => car.bodyColorMat.shader.name),
			(Garage.tiresTab, () => DataController.instance.getLastSelectedTiresForCar(car.model), () => car.tireColorMat.color.ToString()),
		};
		foreach (var (tab, saved, look) in kinds) {
			Garage.tabClicked(tab.button);
			Player.Run(0.1f);
			Assert.True(tab.container.activeSelf);
			string before = look();
			int coins = Coins;

			// Tapping a priced swatch previews it and shows the price but saves nothing; cancel
			// puts the old look back.
			TapSwatch(tab, 1);
			Assert.True(Garage.purchasePriceContainerGO.activeSelf);
			Assert.NotEqual(before, look());
			Assert.Equal(0, saved());
			GameRun.Command("GarageController.buttonCancelClicked");
			Assert.False(Garage.purchasePriceContainerGO.activeSelf);
			Assert.Equal(before, look());

			// Buying swatch 2 charges its price, logs a garage item purchase, saves 2 as the car's
			// choice and hides that swatch's purchase marker.
			TapSwatch(tab, 2);
			string bought = look();
			GarageItem item = tab.type == GarageTabType.Color ? Car.availableColors[2]
				: tab.type == GarageTabType.Decal ? (GarageItem)Car.availableDecals[2] : Car.availableTires[2];
			GameRun.Command("GarageController.buttonBuyClicked");
			Assert.Equal(coins - item.price, Coins);
			Assert.Equal(DataController.CoinTransactionType.GARAGEITEM, LastTransaction().transactionType);
			Assert.Equal(2, saved());
			Assert.Equal(bought, look());
			Assert.False(item.relatedGameObject.transform.Find("purchase").gameObject.activeSelf);

			// An owned swatch is saved on tap with no price shown, so switching between 0 and 2
			// changes the saved choice each time; ownership is kept per car, so the other car does
			// not own the item.
			TapSwatch(tab, 0);
			Assert.Equal(0, saved());
			TapSwatch(tab, 2);
			Assert.False(Garage.purchasePriceContainerGO.activeSelf);
			Assert.Equal(2, saved());
			Assert.False(DataController.instance.isGarageItemPurchased("vespa_gts_300", item));
		}
		// Choices made on the start car leave the other car's saved colour at its default of 0.
		Assert.Equal(0, DataController.instance.getLastSelectedColorForCar("vespa_gts_300"));

		// With 100 coins the purchase of colour 1 fails with a popup, and the saved colour stays
		// 2.
		SpendAllBut(100);
		Garage.tabClicked(Garage.colorsTab.button);
		Player.Run(0.1f);
		TapSwatch(Garage.colorsTab, 1);
		GameRun.Command("GarageController.buttonBuyClicked");
		AssertPopup(I2.Loc.ScriptLocalization.notenoughcoinsforitem);
		Assert.Equal(100, Coins);
		Assert.Equal(2, DataController.instance.getLastSelectedColorForCar(car.model));

		// The arrows to another owned car with the tab open: the tab lists that car's swatches once open.
		DataController.instance.setCarPurchased(ApplicationController.instance.cars[1].model, true);
		GameRun.Command("GarageController.buttonNextCarClicked");
		Player.Run(0.1f);
		// The car change may close the tab, so it is opened again when needed.
		if (!Garage.colorsTab.container.activeSelf) Garage.tabClicked(Garage.colorsTab.button);
		Player.Run(0.1f);
		Assert.Equal(Car.availableColors.Length, Garage.colorsTab.container.transform.childCount);
	}

	[Fact]
	public void UpgradesChargeThenRaiseTheLevelUntilTheMaximum() {
		OpenGarage();
		GameRun.Command("GarageController.buttonNextCarClicked");
		// Buys the car after the start one, so its upgrade levels start at 0, then opens the
		// upgrades tab by its name.
		GameRun.Command("GarageController.buttonBuyClicked");
		GameRun.Command("GarageController.tabClicked upgradesTab");
		var stats = new (string type, Func<int> level, Func<int> price, Text label)[] {
			("maxSpeed", () => Car.maxSpeedUpgradeLevel, () => Car.upgradeMaxSpeedPrice, Garage.upgradeMaxSpeedCoinLabel),
			("acceleration", () => Car.accelerationUpgradeLevel, () => Car.upgradeAccelerationPrice, Garage.upgradeAccelerationCoinLabel),
			("handling", () => Car.handlingUpgradeLevel, () => Car.upgradeHandlingPrice, Garage.upgradeHandlingCoinLabel),
			("braking", () => Car.brakingUpgradeLevel, () => Car.upgradeBrakingPrice, Garage.upgradeBrakingCoinLabel),
			("nitro", () => Car.nitroUpgradeLevel, () => Car.upgradeNitroPrice, Garage.upgradeNitroCoinLabel),
		};
		// The level is still the old one when the coins go (listeners of the balance see it).
		var levelWhenCharged = new List<int>();
		// current points at the stat under test, so the coin listener records that stat's level at
		// the moment the balance changes.
		Func<int> current = null;
		DataController.coinChangedDelegate charged = () => levelWhenCharged.Add(current());
		DataController.coinsChanged += charged;
		try {
			foreach (var (type, level, price, label) in stats) {
				current = level;
				levelWhenCharged.Clear();
				// Five paid steps per stat: each step shows its price on the label, charges
				// exactly that price and raises the level by one, and is logged as a car upgrade.
				for (int i = 0; i < 5; i++) {
					int coins = Coins, cost = price();
					Assert.Equal(cost.ToString("N0"), label.text);
					GameRun.Command("GarageController.buttonUpgradeClicked " + type);
					Assert.Equal((i + 1, coins - cost), (level(), Coins));
					Assert.Equal(DataController.CoinTransactionType.CARUPGRADE, LastTransaction().transactionType);
				}
				// Levels 0 to 4 were seen at charge time, so each level rises only after its coins
				// are taken.
				Assert.Equal(new[] { 0, 1, 2, 3, 4 }, levelWhenCharged);
				// A sixth click at level 5 charges nothing, and the label then reads the max
				// reached text.
				int atMax = Coins;
				GameRun.Command("GarageController.buttonUpgradeClicked " + type);
				Assert.Equal((5, atMax), (level(), Coins));
				Assert.Equal(I2.Loc.ScriptLocalization.maxreached, label.text);
			}
		} finally { DataController.coinsChanged -= charged; }
		// Five max-speed steps of 7.8 on this car's base of 160 give 199.
		Assert.Equal(160f + 5 * 7.8f, Car.upgradedMaxSpeed, 3);

		// Another car is bought and left with 1000 coins, too few for its first nitro step: a
		// popup shows, and the level stays 0 with the coins unchanged.
		GameRun.Command("GarageController.buttonNextCarClicked");
		GameRun.Command("GarageController.buttonBuyClicked");
		SpendAllBut(1000);
		GameRun.Command("GarageController.buttonUpgradeClicked nitro");
		AssertPopup(I2.Loc.ScriptLocalization.notenoughcoinsforupgrade);
		Assert.Equal((0, 1000), (Car.nitroUpgradeLevel, Coins));
	}

	[Theory]
	[InlineData(0, 2500, 1600, 5000, 220f, 150f, 160f, 65f, 3.5f)]
	[InlineData(1, 3700, 2500, 7500, 227.8f, 157.5f, 167.5f, 68f, 4.5f)]
	[InlineData(2, 5000, 3300, 10000, 235.6f, 165f, 175f, 71f, 5.5f)]
	public void UpgradePricesAndEffectsFollowTheLevel(int level, int price, int brakingPrice, int nitroPrice,
		float maxSpeed, float braking, float handling, float acceleration, float nitro) {
		GameRun.Start();
		Player.Run(2f);
		// The car's data is changed directly, without the garage; each loop pass raises all five
		// stats by one level.
		CarData car = ApplicationController.getCarWithModel("kawasaki_ninja_zx10r");
		Assert.Equal(25000, car.price);
		for (int i = 0; i < level; i++) {
			car.increaseMaxSpeedUpgradeLevel(); car.increaseBrakingUpgradeLevel(); car.increaseHandlingUpgradeLevel();
			car.increaseAccelerationUpgradeLevel(); car.increaseNitroUpgradeLevel();
		}
		// From the rows, the first three stats cost 2500, 3700 and 5000 at levels 0 to 2 (steps of
		// 1200 and then 1300), braking costs 1600, 2500 and 3300, and nitro costs 5000 plus 2500
		// per level.
		Assert.Equal((price, price, price, brakingPrice, nitroPrice),
			(car.upgradeMaxSpeedPrice, car.upgradeAccelerationPrice, car.upgradeHandlingPrice, car.upgradeBrakingPrice, car.upgradeNitroPrice));
		// Each level adds 7.8 to max speed from 220, 7.5 to braking and handling from 150 and 160,
		// 3 to acceleration from 65 and 1 to nitro from 3.5.
		Assert.Equal(maxSpeed, car.upgradedMaxSpeed, 3);
		Assert.Equal(braking, car.upgradedBraking, 3);
		Assert.Equal(handling, car.upgradedHandling, 3);
		Assert.Equal(acceleration, car.upgradedAcceleration, 3);
		Assert.Equal(nitro, car.upgradedNitro, 3);
		// DataController reports the same handling level by model as the car object holds.
		Assert.Equal(level, DataController.instance.getHandlingUpgradeLevelForCar(car.model));
	}

	[Fact]
	public void TheCameraOrbitsWithinItsLimitsAndACarPictureIsSaved() {
		OpenGarage();
		GarageCameraController camera = GarageCameraController.instance;
		Assert.True(camera.canMove);
		// The garage camera starts pitched at 12 degrees and turned to 220 degrees.
		Assert.Equal(12f, camera.transform.eulerAngles.x, 1);
		Assert.Equal(220f, camera.transform.eulerAngles.y, 1);
		// A one-finger horizontal drag of 20 pixels held for 0.2 seconds turns the camera past 222
		// degrees; the check comes a second after the finger lifts.
		Input.touches.Add(new Touch { position = new Vector2(600, 300), deltaPosition = new Vector2(20, 0) });
		Player.Run(0.2f);
		Input.touches.Clear();
		Player.Run(1f);
		Assert.True(camera.transform.eulerAngles.y > 222f);
		// A long upward drag of minus 300 pixels for a full second leaves the pitch between 50 and
		// 60 degrees.
		Input.touches.Add(new Touch { position = new Vector2(600, 300), deltaPosition = new Vector2(0, -300) });
		Player.Run(1f);
		Input.touches.Clear();
		Player.Run(1f);
		Assert.InRange(camera.transform.eulerAngles.x, 50f, 60f);
		// Two fingers are placed 200, then 600, then 1000 pixels apart around the same centre;
		// this widening pinch drives the target distance to its minimum, and a second later the
		// actual distance has reached it.
		for (int spread = 200; spread <= 1000; spread += 400) {
			Input.touches.Clear();
			Input.touches.Add(new Touch { position = new Vector2(600 - spread / 2, 300) });
			Input.touches.Add(new Touch { position = new Vector2(600 + spread / 2, 300) });
			Player.Run(0.1f);
		}
		Input.touches.Clear();
		Player.Run(1f);
		Assert.Equal(camera.minDistance, camera.targetDistance);
		Assert.Equal(camera.minDistance, camera.distance, 2);

		// The tires tab switches the camera to its tire view, and a second click on the same tab
		// brings back the garage view.
		GameRun.Command("GarageController.tabClicked tiresTab");
		Player.Run(1f);
		Assert.Equal("TIRE", Program.Resolve("GarageCameraController.cameraType").ToString());
		GameRun.Command("GarageController.tabClicked tiresTab");
		Player.Run(1f);
		Assert.Equal("GARAGE", Program.Resolve("GarageCameraController.cameraType").ToString());

		// Opening the picture screen hides the garage panel. Sharing writes exactly one PNG into
		// the persistent data folder, which must decode at the screen's size, and closing the
		// screen brings the garage panel back.
		GameRun.Command("ShareController.buttonPictureClicked");
		Assert.True(ShareController.isOpen);
		Assert.False(Garage.containerGO.activeSelf);
		GameRun.Command("ShareController.buttonPictureShareClicked");
		Player.Run(0.1f);
		string picture = Directory.GetFiles(Application.persistentDataPath, "*.png").Single();
		Texture2D image = new Texture2D(2, 2);
		Assert.True(image.LoadImage(File.ReadAllBytes(picture)));
		Assert.Equal((Screen.width, Screen.height), (image.width, image.height));
		GameRun.Command("ShareController.buttonPictureCloseClicked");
		Assert.True(Garage.containerGO.activeSelf);

		// Leaving the garage turns the camera to the play-now view.
		GameRun.Command("MenuController.buttonGarageBackClicked");
		Player.Run(1f);
		Assert.Equal("PLAYNOW", Program.Resolve("GarageCameraController.cameraType").ToString());
	}

	[Fact]
	public void TheChosenCarLevelAndModeStartTheGame() {
		OpenGarage();
		GameRun.Command("GarageController.buttonNextCarClicked");
		GameRun.Command("GarageController.buttonBuyClicked");
		GameRun.Command("GarageController.tabClicked colorsTab");
		Player.Run(0.1f);
		// Colour 2 is previewed but not bought, then cancelled, so the car data sent to
		// multiplayer keeps colour 0 and this car's base max speed of 160.
		TapSwatch(Garage.colorsTab, 2);
		GameRun.Command("GarageController.buttonCancelClicked");
		GameRun.Command("GarageController.buttonNextClicked");
		Assert.Equal("vespa_gts_300", ApplicationController.selectedCar);
		MultiPlayerCarData snapshot = MultiplayerConnection.CarData;
		Assert.Equal(("vespa_gts_300", 0, 160f), (snapshot.CarModel, snapshot.ColorID, snapshot.MaxSpeed));
		Assert.Equal(MenuState.LEVELSELECT, MenuController.menuState);
		// No level is remembered on a fresh save, so the next button stays disabled until a level
		// is picked.
		Assert.False(LevelMenuController.instance.nextButton.interactable);

		// The first tap on a level stays on the level screen; a second tap on the same level
		// selects it and opens mode selection.
		GameRun.Command("LevelMenuController.buttonLevelClicked desert");
		Player.Run(0.1f);
		Assert.Equal(MenuState.LEVELSELECT, MenuController.menuState);
		GameRun.Command("LevelMenuController.buttonLevelClicked desert");
		Player.Run(0.1f);
		Assert.Equal(("desert", MenuState.MODESELECT), (ApplicationController.selectedLevel, MenuController.menuState));
		// Time attack loads the game scene with four lanes and is saved as the last mode.
		GameRun.Command("ModeSelectController.buttonModeClicked timeattack");
		Player.Run(0.5f);
		Assert.Equal("game", Application.loadedLevelName);
		Assert.Equal(("vespa_gts_300", "desert", GameType.TIME_ATTACK, LaneType.FOURLANES),
			(ApplicationController.selectedCar, ApplicationController.selectedLevel, ApplicationController.gameType, ApplicationController.laneType));
		Assert.Equal("timeattack", DataController.instance.lastSelectedGameMode);
	}

	[Fact]
	public void TheLastLevelAndModeAreRememberedForNext() {
		OpenGarage();
		// Remembered choices are set directly. The level screen then enables next with that level
		// highlighted, and the mode screen highlights the first mode in its list, showing the
		// one-way record.
		DataController.instance.lastSelectedLevel = "village";
		DataController.instance.lastSelectedGameMode = "twoway";
		DataController.instance.highscoreForOneWay = 1234;   // two-way runs' record (GameOverController)
		GameRun.Command("GarageController.buttonNextClicked");
		Assert.True(LevelMenuController.instance.nextButton.interactable);
		Assert.True(LevelMenuController.instance.levelFromID("village").selectedBG.enabled);
		GameRun.Command("LevelMenuController.buttonNextClicked");
		ModeSelectController modes = ModeSelectController.instance;
		Assert.Equal("1234", modes.gameModes[0].highScoreLabel.text);
		Assert.True(modes.gameModes[0].selectedBG.enabled);
		Assert.False(modes.gameModes[1].selectedBG.enabled);
		// Back from each screen returns to the one before it; next then goes on with the
		// remembered level and mode, which starts an endless two-lane run on the start car.
		GameRun.Command("ModeSelectController.buttonBackClicked");
		Assert.Equal(MenuState.LEVELSELECT, MenuController.menuState);
		GameRun.Command("LevelMenuController.buttonBackClicked");
		Assert.Equal(MenuState.CARSELECT, MenuController.menuState);
		GameRun.Command("GarageController.buttonNextClicked");
		GameRun.Command("LevelMenuController.buttonNextClicked");
		GameRun.Command("ModeSelectController.buttonNextClicked");
		Player.Run(0.5f);
		Assert.Equal("game", Application.loadedLevelName);
		Assert.Equal(("honda_pcx_125", "village", GameType.ENDLESS, LaneType.TWOLANES),
			(ApplicationController.selectedCar, ApplicationController.selectedLevel, ApplicationController.gameType, ApplicationController.laneType));
	}

	[Fact]
	public void ALevelIsBoughtWithoutBeingSelectedAndAStreamedOneDownloadsOrOffersARetry() {
		OpenGarage();
		GameRun.Command("GarageController.buttonNextClicked");
		LevelMenuController menu = LevelMenuController.instance;
		Assert.True(DataController.instance.isLevelUnlocked("village"));
		Assert.False(menu.levelFromID("village").lockIcon.activeSelf);
		// A locked level shows its price, 10000, with group separators.
		LevelData city = menu.levelFromID("city");
		Assert.True(city.lockInfo.activeSelf);
		Assert.Equal(10000.ToString("N0"), city.priceText.text);

		// Tapping a locked level that can be paid for only buys it: coins drop by 10000, a level
		// purchase is logged, no level is remembered, and the download icon replaces the lock.
		int coins = Coins;
		GameRun.Command("LevelMenuController.buttonLevelClicked city");
		Player.Run(0.1f);
		Assert.True(DataController.instance.isLevelUnlocked("city"));
		Assert.Equal((coins - 10000, DataController.CoinTransactionType.LEVELPURCHASE), (Coins, LastTransaction().transactionType));
		Assert.Equal("", DataController.instance.lastSelectedLevel);
		Assert.True(city.downloadIcon.activeSelf);
		Assert.False(city.lockInfo.activeSelf);

		// A level the content server does not hold fails: the error popup, and a later tap tries again.
		city.id = "atlantis";
		GameRun.Command("LevelMenuController.buttonLevelClicked atlantis");
		Player.Run(0.1f);
		Assert.True(PopupController.isOpen);
		Assert.StartsWith(I2.Loc.ScriptLocalization.leveldownloaderror, PopupController.instance.messageLabel.text);
		Assert.Null(city.downloader);
		Assert.Equal(MenuState.LEVELSELECT, MenuController.menuState);
		PopupController.hide();
		city.id = "city";
		// A tap while its download is still running waits for it.
		city.downloader = new WWW(menu.levelDownloadUrl("city")) { isDone = false, progress = 0.5f };
		GameRun.Command("LevelMenuController.buttonLevelClicked city");
		Player.Run(0.1f);
		Assert.Equal((MenuState.LEVELSELECT, ""), (MenuController.menuState, DataController.instance.lastSelectedLevel));
		// With the downloader cleared, the tap downloads the level: it is cached under version 1
		// of its URL, the icon goes away, and the level is both selected and remembered.
		city.downloader = null;
		GameRun.Command("LevelMenuController.buttonLevelClicked city");
		Player.Run(0.1f);
		Assert.True(city.isDownloaded);
		Assert.False(city.downloadIcon.activeSelf);
		Assert.True(Caching.IsVersionCached(menu.levelDownloadUrl("city"), 1));
		Assert.Equal(("city", "city", MenuState.MODESELECT), (ApplicationController.selectedLevel, DataController.instance.lastSelectedLevel, MenuController.menuState));

		GameRun.Command("ModeSelectController.buttonBackClicked");
		// 19999 coins are too few for this level, so it costs more than that; the tap shows the
		// popup and leaves the level locked and the coins as they were.
		SpendAllBut(19999);
		GameRun.Command("LevelMenuController.buttonLevelClicked winter");
		AssertPopup(I2.Loc.ScriptLocalization.notenoughcoinsforitem);
		Assert.False(DataController.instance.isLevelUnlocked("winter"));
		Assert.Equal(19999, Coins);
	}

	[Fact]
	public void AFreeCarsHoursRoundUpAndAnExpiredOneIsRemoved() {
		GameRun.Start();
		Player.Run(2f);
		DataController data = DataController.instance;
		// 5400 seconds is an hour and a half, counted as 2 hours because part hours round up.
		// While it is free, the car counts as bought, and the garage shows it with the test-drive
		// note.
		DataController.instance.setCarFreeUntil("bmw_s1000rr", Utilities.currentTimestamp + 5400);
		Assert.Equal(2, data.hoursLeftForFreeCar("bmw_s1000rr"));
		Assert.True(data.isCarPurchased("bmw_s1000rr"));
		GameRun.Command("MenuController.displaySelectedCarModelInGarage bmw_s1000rr");
		Player.Run(1f);
		Assert.True(Garage.testDriveGO.activeSelf);
		// The hour count appears with a space on each side inside the localized note.
		Assert.Contains(" 2 ", Garage.testDriveText.text);
		Assert.Equal("bmw_s1000rr", data.lastSelectedCarModel);

		// 1800 seconds rounds up to 1 hour. A time one second in the past gives 0, deletes the
		// free-until key and ends the car's ownership.
		data.setCarFreeUntil("bmw_s1000rr", Utilities.currentTimestamp + 1800);
		Assert.Equal(1, data.hoursLeftForFreeCar("bmw_s1000rr"));
		data.setCarFreeUntil("bmw_s1000rr", Utilities.currentTimestamp - 1);
		Assert.Equal(0, data.hoursLeftForFreeCar("bmw_s1000rr"));
		Assert.False(PlayerPrefs.HasKey("carFree_bmw_s1000rr"));
		Assert.False(data.isCarPurchased("bmw_s1000rr"));
		// Moving away and back refreshes the garage, which then offers the car for sale instead of
		// showing the test-drive note.
		GameRun.Command("GarageController.buttonNextCarClicked");
		GameRun.Command("GarageController.buttonPreviousCarClicked");
		Assert.False(Garage.testDriveGO.activeSelf);
		Assert.True(Garage.buyButtonGO.activeSelf);
	}
}

/*
 * Drives a running game through GameRun commands and Player.Run time steps, then asserts on the
 * static controller instances and on DataController's saved values. Each test starts from Menu,
 * which begins on empty data and lets two seconds pass so the first sync can answer. Relaunch
 * restarts the app on the same saved data and server, so tests can change values and then check
 * what survived the launch. Escape and Press send input with short waits so the UI can react. Sync
 * posts another device's sync form, and ServerPlayer reads the server's JSON state to check what
 * reached it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using GarnodorTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The main menu's jobs (A1-A14) and the save data, sync and localization under them (F1-F3).</summary>
public class MenuTests {
	const int DefaultBalance = 867725562;   // the game's default coins and tickets

	/// <summary>The game started on empty data, in the menu, its first sync answered.</summary>
	static DataController Menu() {
		GameRun.Start();
		Player.Run(2f);
		return DataController.instance;
	}

	/// <summary>The app closed and started again on the same saved data and server.</summary>
	static DataController Relaunch() {
		GameRun.Relaunch();
		// Callers take the instance from this return value again after each relaunch rather than
		// keeping their old reference.
		Player.Run(2f);
		return DataController.instance;
	}

	static void Escape() {
		// The key is held for 0.1 seconds so that at least one frame sees it down before the
		// release.
		GameRun.Command("key Escape down");
		Player.Run(0.1f);
		GameRun.Command("key Escape up");
	}

	/// <summary>A tap on the open popup's button with that label.</summary>
	static void Press(string label) {
		GameRun.Command("click " + label);
		// The 0.2 seconds give the popup time to close and the button's action time to run.
		Player.Run(0.2f);
	}

	/// <summary>Another device's first sync, posting what its game posts.</summary>
	static void Sync(string referrer) {
		WWWForm form = new WWWForm();
		// A zero id with an empty pass makes the server create a new account; the referrer field
		// links that account to the id passed in.
		form.AddField("user_id", 0);
		form.AddField("pass", "");
		form.AddField("sync_type", "USER");
		form.AddField("referrer", referrer);
		// The request is not awaited; the caller's later Player.Run or sync gives it time to reach
		// the server.
		new WWW("https://racing-api.example/cmd/sync", form);
	}

	static JObject ServerPlayer(int id) {
		// GAME_SERVER_PATH must be set; players are keyed by their id as a string.
		string file = Path.Combine(Environment.GetEnvironmentVariable("GAME_SERVER_PATH"), "server.json");
		return (JObject)JObject.Parse(File.ReadAllText(file))["players"][id.ToString()];
	}

	[Fact]
	public void StartUpQueueShowsOneThingAfterAnother() {
		DataController data = Menu();
		// On the first launch, push IDs 1, 2, 3 and 5 are scheduled, while push ID 4 is zero
		// exactly on Thursdays and Fridays, and no popup, bonus, highlight or promotion opens.
		Assert.Equal(1, data.launchCount);
		Assert.True(new[] { data.pushID1, data.pushID2, data.pushID3, data.pushID5 }.All(Notification.isScheduled));
		Assert.Equal(DateTime.Today.DayOfWeek == DayOfWeek.Thursday || DateTime.Today.DayOfWeek == DayOfWeek.Friday, data.pushID4 == 0);
		Assert.False(PopupController.isOpen || DailyBonusController.isOpen || HighlightController.isOpen || PromotionController.instance.enabled);

		// Making today the bonus date makes the bonus due, so the second launch queues promotion,
		// daily bonus, bonus-game highlight and earn-coins popup, each appearing only after the
		// one before is closed.
		data.nextBonusDate = DateTime.Today;
		Relaunch();
		Assert.True(PromotionController.instance.enabled);
		PromotionController.instance.hide();
		Player.Run(0.3f);
		Assert.True(DailyBonusController.isOpen);
		GameRun.Command("DailyBonusController.buttonClaimNowClicked");
		Player.Run(0.3f);
		Assert.Equal("Bonus game", HighlightController.instance.titleLabel.text);
		GameRun.Command("HighlightController.buttonCloseClicked");
		Player.Run(0.3f);
		Assert.Equal("Earn coins", PopupController.instance.titleLabel.text);
		Press("No");
		Assert.False(PopupController.isOpen);

		// The third launch asks for a rating instead, and declining it leads straight to the
		// quests highlight.
		Relaunch();
		Assert.Equal("Rate us", PopupController.instance.titleLabel.text);
		Press("No");
		Player.Run(0.2f);
		Assert.True(HighlightController.isOpen);
		Assert.Equal("Quests", HighlightController.instance.titleLabel.text);
	}

	[Fact]
	public void NewVersionPopupAtMostHourly() {
		Menu();
		// Settings live as JSON in ObscuredPrefs, so setting one flag there is enough to make the
		// next launch see a new version.
		JObject settings = JObject.Parse(ObscuredPrefs.GetString("settings"));
		settings["newVersion"] = true;
		ObscuredPrefs.SetString("settings", settings.ToString());
		Relaunch();
		Assert.Equal("New version", PopupController.instance.titleLabel.text);
		Press("Cancel");
		// The flag is written again so the second launch still sees it; the popup stays shut only
		// because one was already shown within the hour.
		ObscuredPrefs.SetString("settings", settings.ToString());
		Relaunch();
		Assert.False(PopupController.isOpen);
	}

	[Fact]
	public void EscapeClosesTheTopLayerThenOpensTheExitDialog() {
		Menu();
		GameRun.Command("MenuController.buttonSettingsClicked");
		GameRun.Command("MenuController.buttonDailyBonusClicked");
		PopupController.display("Title", "Message");
		Player.Run(0.2f);
		Escape();
		Assert.False(PopupController.isOpen);
		// Settings closes before the daily bonus even though it was opened first, so Escape
		// follows a fixed layer order rather than the order of opening.
		Escape();
		Assert.False(SettingsController.isOpen);
		Assert.True(DailyBonusController.isOpen);
		Escape();
		Assert.False(DailyBonusController.isOpen);
		// Closing the last layer does not also open the exit dialog; that takes one more press.
		Assert.False(ExitController.isOpen);
		Escape();
		Assert.True(ExitController.isOpen);
		Escape();
		Assert.False(ExitController.isOpen);
	}

	[Fact]
	public void ExitDialogAndBillboardShowTheSyncedApps() {
		Menu();
		ExitController exit = ExitController.instance;
		GameRun.Command("ExitController.display");
		Player.Run(0.2f);
		// The sync provides two exit apps, so only the first two of the three slots are shown.
		Assert.Equal(new[] { true, true, false }, exit.exitAppsUI.Select(slot => slot.container.activeSelf));
		Assert.Equal(new[] { "Truck Parking 3D", "Bike Stunts" }, exit.exitAppsUI.Take(2).Select(slot => slot.name.text));
		Assert.NotNull(exit.exitAppsUI[1].icon.texture);
		// GameRun.Output captures the log written while the button's click handler runs, including
		// the store link it opens.
		Assert.Contains("OpenURL: market://details?id=example.bikestunts", GameRun.Output(exit.exitAppsUI[1].button.onClick.Invoke));

		BillboardController billboard = UnityEngine.Object.FindObjectOfType<BillboardController>();
		Assert.True(billboard.billboard.activeSelf && billboard.boxCollider.enabled);
		Assert.Equal("Truck Parking 3D", billboard.textMesh.text);
		// The billboard opens its link only in the car-select state, and only through the camera
		// tagged MainCamera while that camera is turned 180 degrees to face it.
		MenuController.menuState = MenuState.CARSELECT;
		Camera camera = GarageCameraController.instance.GetComponent<Camera>();
		camera.tag = "MainCamera";
		camera.transform.eulerAngles = new Vector3(0f, 180f, 0f);
		Assert.Contains("OpenURL: market://details?id=example.truckparking", GameRun.Output(() => GameRun.Command("BillboardController.OnMouseDown")));
		camera.transform.eulerAngles = Vector3.zero;
		// With the camera turned back to zero, the same click opens nothing.
		Assert.DoesNotContain("OpenURL", GameRun.Output(() => GameRun.Command("BillboardController.OnMouseDown")));

		GameRun.Command("ExitController.buttonCancelClicked");
		Assert.False(ExitController.isOpen);
		GameRun.Command("ExitController.buttonExitClicked");
		Assert.True(Player.quitRequested);
	}

	[Fact]
	public void TopBarCountsTheCoinsAndOpensTheStore() {
		DataController data = Menu();
		Text label = SharedMenusController.instance.coinsLabel;
		int coins = data.coins;
		GameRun.Command("DataController.addCoins 1000 PUSH");
		Player.Run(0.3f);
		// While the count rises, the label is tinted green and still shows an in-between number;
		// it reaches the final value about 1.3 seconds later.
		Assert.True(label.color.g > label.color.r);
		Assert.NotEqual(coins.ToString("N0"), label.text);
		Player.Run(1f);
		Assert.Equal((coins + 1000).ToString("N0"), label.text);
		GameRun.Command("DataController.removeCoins 5000 CARPURCHASE");
		Player.Run(0.3f);
		Assert.True(label.color.r > label.color.g);
		Player.Run(1f);
		// Adding 1000 and then removing 5000 leaves the balance 4000 below its start, written with
		// the current culture's N0 grouping.
		Assert.Equal((coins - 4000).ToString("N0"), label.text);
		GameRun.Command("SharedMenusController.buttonStoreClicked");
		Assert.True(StoreController.isOpen);
	}

	[Fact]
	public void SignInFailsHereAndSignOutShowsTheButtonAgain() {
		DataController data = Menu();
		SharedMenusController top = SharedMenusController.instance;
		GameRun.Command("SharedMenusController.buttonSigninClicked");
		// In this environment, sign-in neither succeeds nor counts as a refusal, so the sign-in
		// button stays visible.
		Assert.False(data.rejectedSignIn || ApplicationController.isLoggedIn);
		Assert.True(top.signinButtonGO.activeSelf);

		ApplicationController.loginWithTestUser();
		Player.Run(0.5f);
		Assert.True(top.userInfoGO.activeSelf && !top.signinButtonGO.activeSelf);
		Assert.Equal("TestRider", top.usernameLabel.text);
		// The signed-in name is shown in the top bar and is also sent to the server's player
		// record.
		Assert.Equal("TestRider", (string)ServerPlayer(data.user_id)["name"]);

		GameRun.Command("MenuController.buttonSettingsClicked");
		Player.Run(0.2f);
		Assert.True(SettingsController.instance.signOutButton.activeSelf);
		GameRun.Command("SettingsController.buttonSignoutClicked");
		Assert.False(ApplicationController.isLoggedIn);
		// Signing out counts as a refusal, brings the sign-in button back and closes settings.
		Assert.True(data.rejectedSignIn && top.signinButtonGO.activeSelf && !SettingsController.isOpen);
	}

	[Fact]
	public void SocialButtonsAskForSignInAndQuestRewardsPayOut() {
		DataController data = Menu();
		// Even though sign-in fails, the quests button records when it was used, within the last
		// five seconds.
		Assert.Contains("PGS: sign-in failed", GameRun.Output(() => GameRun.Command("MenuController.buttonQuestsClicked")));
		Assert.InRange(data.featureUsageQuests, Utilities.currentTimestamp - 5, Utilities.currentTimestamp);

		int coins = data.coins, tickets = data.tickets;
		// Quest rewards are JSON objects whose key picks the payout: coins, ticket, unlockCar, or
		// freeCar together with freeDuration in seconds.
		PGS.claimQuestMilestone(new QuestMilestone { rewardData = "{\"coins\":500}" });
		Player.Run(0.2f);
		Assert.Equal(coins + 500, data.coins);
		Assert.Equal("500 coins have been added for completing a quest.", PopupController.instance.messageLabel.text);
		PGS.claimQuestMilestone(new QuestMilestone { rewardData = "{\"ticket\":2}" });
		Player.Run(0.2f);
		Assert.Equal(tickets + 2, data.tickets);
		Assert.Equal("You won 2 ticket(s) for completing a quest!", PopupController.instance.messageLabel.text);
		PGS.claimQuestMilestone(new QuestMilestone { rewardData = "{\"unlockCar\":\"bmw_s1000rr\"}" });
		Assert.True(ApplicationController.getCarWithModel("bmw_s1000rr").isPurchased);
		// Unlocking a car also makes it the selected car.
		Assert.Equal("bmw_s1000rr", data.lastSelectedCarModel);
		PGS.claimQuestMilestone(new QuestMilestone { rewardData = "{\"freeCar\":\"audi_r8\",\"freeDuration\":7200}" });
		Player.Run(0.2f);
		// A free duration of 7200 seconds gives two hours left.
		Assert.Equal(2, data.hoursLeftForFreeCar("audi_r8"));
		Assert.Equal("You can ride this car for free for 2 more hours.", FreeCarPopupController.instance.messageLabel.text);
	}

	[Fact]
	public void SettingsShowSaveAndAnnounceTheirValues() {
		DataController data = Menu();
		GameRun.Command("MenuController.buttonSettingsClicked");
		Player.Run(0.2f);
		SettingsController settings = SettingsController.instance;
		Assert.True(SettingsController.isOpen);
		// These are the first-launch defaults shown by each dropdown.
		Assert.Equal(new[] { "gyro", "hood", "manuel", "medium", "English" }, new[] { settings.controlList, settings.cameraList,
			settings.accelerationList, settings.qualityList, settings.languageList }.Select(box => box.label.text));
		Assert.True(settings.sfxToggle.isChecked && settings.musicToggle.isChecked);
		Assert.Equal(6f, settings.sensitivitySlider.value);

		var events = new List<string>();
		DataController.cameraChanged += () => events.Add("camera");
		DataController.sensitivityChanged += v => events.Add("sensitivity " + v);
		settings.controlList.optionClicked("joystick");
		settings.cameraList.optionClicked("top");
		settings.accelerationList.optionClicked("auto");
		settings.qualityList.optionClicked("low");
		settings.sensitivitySlider.value = 3f;
		settings.sfxToggle.buttonClicked();
		settings.musicToggle.buttonClicked();
		// Only the camera and sensitivity changes raise events; control, acceleration, quality and
		// the two toggles raise none.
		Assert.Equal(new[] { "camera", "sensitivity 3" }, events);
		// Choosing the low quality option sets Unity's quality level to 0.
		Assert.Equal(0, QualitySettings.GetQualityLevel());
		MenuSoundController sound = MenuSoundController.instance;
		Assert.Equal(0f, sound.audioMenuMusic.volume);
		// Toggling sound effects and music off sets the menu music and every pooled source to zero
		// volume.
		Assert.True(sound.pool.SelectMany(p => p.sources).All(source => source.volume == 0f));

		data = Relaunch();
		// After a relaunch, all seven values come back from saved data and the dropdowns show them
		// again.
		Assert.Equal((ControlMode.JOYSTICK, CameraMode.TOP, AccelerationMode.AUTO, 0, 3f, 0f, 0f),
			(data.controlMode, data.cameraMode, data.accelerationMode, data.qualityLevel, data.sensitivity, data.sfxVolume, data.musicVolume));
		Assert.Equal("top", SettingsController.instance.cameraList.label.text);
	}

	[Fact]
	public void ResetAsksThenClearsAllButWhatItKeeps() {
		DataController data = Menu();
		data.addCoins(1000, DataController.CoinTransactionType.PUSH);
		data.tickets = 5;
		data.launchCount = 9;
		data.setCarPurchased("audi_r8", true);
		data.offerRateCompleted = true;
		data.shouldDisplayTutorialForControls = false;
		data.lastClaimedDailyBonusDayNumber = 3;
		// The account, the next bonus date and the install time are captured here so they can be
		// compared after the reset.
		var kept = (data.user_id, data.pass, data.nextBonusDate, data.installTimeStamp);
		GameRun.Command("SettingsController.buttonResetGameClicked");
		Player.Run(0.2f);
		Assert.Equal("All your progress, cars and coins will be deleted. Continue?", PopupController.instance.messageLabel.text);
		Press("Cancel");
		// Cancelling the reset prompt leaves the data as it was.
		Assert.Equal(5, data.tickets);

		GameRun.Command("SettingsController.buttonResetGameClicked");
		Player.Run(0.2f);
		Press("Reset");
		Player.Run(0.5f);
		Assert.Equal("mainmenu", Application.loadedLevelName);
		// Reset reloads the mainmenu scene and restores the default coins and tickets, a zero
		// launch count and an empty coin ledger.
		Assert.Equal((DefaultBalance, DefaultBalance, 0, ""), (data.coins, data.tickets, data.launchCount, data.latestCointransactions));
		Assert.False(ApplicationController.getCarWithModel("audi_r8").isPurchased);

		data = Relaunch();
		Assert.Equal(kept, (data.user_id, data.pass, data.nextBonusDate, data.installTimeStamp));
		// The bonus day, the rating flag and the tutorial flag all survive the reset, and the
		// launch count is 1 only because of this relaunch.
		Assert.Equal((3, true, false, 1), (data.lastClaimedDailyBonusDayNumber, data.offerRateCompleted, data.shouldDisplayTutorialForControls, data.launchCount));
		Assert.Equal(DefaultBalance, data.coins);
	}

	[Fact]
	public void DailyBonusOpensFromTheMenuAndPaysToday() {
		DataController data = Menu();
		data.nextBonusDate = DateTime.Today;
		GameRun.Command("MenuController.buttonDailyBonusClicked");
		Player.Run(1.2f);
		List<DailyBonus> days = DailyBonusController.instance.dailyBonuses;
		Assert.Equal(new[] { "Day 1", "Day 2", "Day 3", "Day 4" }, days.Select(day => day.dayLabel.text));
		// The expected text swaps in 2000 formatted with N0, so the check passes under any
		// culture's digit grouping.
		Assert.Equal("1 ticket(s)\n<color=\"#ffd800\">2,000 coins</color>".Replace("2,000", 2000.ToString("N0")), days[1].giftLabel.text);
		// Day 1 shows its claim button and day 2 shows its wait state.
		Assert.True(days[0].claimButtonGO.activeSelf && days[1].waitGO.activeSelf);
		int tickets = data.tickets;
		GameRun.Command("DailyBonusController.buttonClaimNowClicked");
		// Claiming day 1 pays one ticket and closes the window.
		Assert.Equal(tickets + 1, data.tickets);
		Assert.False(DailyBonusController.isOpen);
	}

	[Fact]
	public void DailyBonusFollowsTheDaySequence() {
		DataController data = Menu();
		DailyBonusController bonus = DailyBonusController.instance;
		(int, int) Claim() {
			int coins = data.coins, tickets = data.tickets;
			bonus.buttonClaimNowClicked();
			return (data.coins - coins, data.tickets - tickets);
		}
		Assert.False(DailyBonusController.canClaimBonus);
		// While no bonus is due, a claim pays nothing.
		Assert.Equal((0, 0), Claim());
		var paid = new List<(int, int)>();
		for (int day = 1; day <= 5; day++) {
			data.nextBonusDate = DateTime.Today;
			paid.Add(Claim());
			// Right after a paid claim, a second claim on the same day pays nothing.
			Assert.Equal((0, 0), Claim());
		}
		// Days 1 to 4 pay rising amounts, and day 5 pays the same as day 4, the last shown day.
		Assert.Equal(new[] { (0, 1), (2000, 1), (5000, 1), (7000, 2), (7000, 2) }, paid);
		// A bonus date in the past counts as a missed day, so the next claim starts again at day 1
		// and moves the next date to tomorrow.
		data.nextBonusDate = DateTime.Today.AddDays(-1);
		Assert.Equal((0, 1), Claim());
		Assert.Equal((1, DateTime.Today.AddDays(1)), (data.lastClaimedDailyBonusDayNumber, data.nextBonusDate));
	}

	[Fact]
	public void InviteSharesTheLinkAndThreeFriendsUnlockTheAudi() {
		DataController data = Menu();
		GameRun.Command("MenuController.buttonFreeCarClicked");
		Player.Run(1.2f);
		InviteController invite = InviteController.instance;
		// The invite link is the referrer address followed by the player's user id.
		string link = "https://racing-api.example/invite?referrer=" + data.user_id;
		Assert.Equal(link, invite.linkText.text);
		// Before any friend has joined, none of the key images is filled.
		Assert.True(invite.keyOn.All(key => key.fillAmount == 0f));
		// The share text includes the invite link.
		Assert.Contains("Sharing: WhatsApp Come and race me in Moto Racing! " + link, GameRun.Output(() => GameRun.Command("InviteController.buttonWhatsappClicked")));
		GameRun.Command("InviteController.buttonCopyClicked");
		Assert.Equal(link, General.getClipboard());
		// Copying the link closes the invite window.
		Assert.False(InviteController.isOpen);

		CarData audi = ApplicationController.getCarWithModel("audi_r8");
		for (int friends = 1; friends <= 3; friends++) {
			Sync(data.user_id.ToString());
			// Each friend's sync carries this user's id as referrer, and the following ALL sync
			// fetches the campaign count.
			ApplicationController.instance.syncedData.SyncWithWeb(SyncType.ALL);
			Player.Run(0.3f);
			Assert.Equal(friends, ApplicationController.instance.syncedData.campaignAudiR8Count);
			// The car is unlocked only on the third friend.
			Assert.Equal(friends == 3, audi.isPurchased);
		}
		Assert.Equal("You invited 3 friends and unlocked a free car!", PopupController.instance.messageLabel.text);
		Assert.True(data.campaignAudiR8Completed);
	}

	[Fact]
	public void BatchEmailInvitePaysOnceAServerBatchWasSent() {
		DataController data = Menu();
		int coins = data.coins;
		GameRun.Command("InviteController.buttonEmailClicked");
		Player.Run(0.5f);
		// The first e-mail send pays 5000 coins, counts one send for today and hides the loading
		// overlay afterwards.
		Assert.Equal((coins + 5000, 1), (data.coins, data.batchEmailCountForToday));
		Assert.Equal("Coins have been added to your account.", PopupController.instance.messageLabel.text);
		Assert.False(LoadingController.instance.container.activeSelf);

		GameRun.Command("InviteController.buttonEmailClicked");
		Player.Run(0.5f);
		// A second send right after shows the connection message and pays nothing.
		Assert.Equal("Please check your internet connection and try again.", PopupController.instance.messageLabel.text);
		Assert.Equal(coins + 5000, data.coins);

		// checkEmailBatch is private and static, so it is taken through reflection and started as
		// a coroutine on the application controller.
		System.Reflection.MethodInfo check = typeof(BatchEmailSender).GetMethod("checkEmailBatch", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
		ApplicationController.instance.StartCoroutine((System.Collections.IEnumerator)check.Invoke(null, new object[] { "", ApplicationController.instance }));
		Player.Run(5f);
		// After five seconds the check is still waiting and shows the loading overlay; two seconds
		// later it asks the player to send the e-mail.
		Assert.True(LoadingController.instance.container.activeSelf);
		Player.Run(2f);
		Assert.Equal("Please make sure you send the e-mail to earn your coins.", PopupController.instance.messageLabel.text);

		// The network gone between two checks: the loading overlay closes and the error shows.
		PopupController.hide();
		ApplicationController.instance.StartCoroutine((System.Collections.IEnumerator)check.Invoke(null, new object[] { "", ApplicationController.instance }));
		// The commands run in order: one second passes, the connection is cut, then three more
		// seconds pass.
		GameRun.Command("wait 1", "connection off", "wait 3");
		Assert.False(LoadingController.instance.container.activeSelf);
		Assert.Equal("Please check your internet connection and try again.", PopupController.instance.messageLabel.text);
		GameRun.Command("connection on");
		PopupController.hide();

		int user = data.user_id;
		// With no account id, the e-mail flow first syncs a new account, then still ends on the
		// connection message.
		data.user_id = 0;
		GameRun.Command("InviteController.buttonEmailClicked");
		Player.Run(0.5f);
		Assert.Equal("Please check your internet connection and try again.", PopupController.instance.messageLabel.text);
		Assert.NotEqual(0, data.user_id);
		Assert.NotEqual(user, data.user_id);
	}

	[Fact]
	public void MailOfferIsOpenForFewerThanFiveSendsADay() {
		DataController data = Menu();
		DateTime now = DateTime.UtcNow;
		// Five stored sends: the first is 25 hours old and the other four are 1 to 4 hours old, so
		// only four fall inside the last day.
		var sends = Enumerable.Range(0, 5).Select(i => new DataController.StoredBatchEmail { date = now.AddHours(i == 0 ? -25 : -i) }).ToList();
		ObscuredPrefs.SetString("batchemails", JsonConvert.SerializeObject(sends));
		// Fewer than five sends in the last day keep the mail offer open.
		Assert.Equal((4, true), (data.batchEmailCountForToday, data.offerMailAvailable));
		data.storeBatchEmail();
		// One more stored send brings the count to five and closes the offer.
		Assert.Equal((5, false), (data.batchEmailCountForToday, data.offerMailAvailable));
		ObscuredPrefs.SetString("batchemails", "not json");
		// Stored data that is not valid JSON counts as zero sends.
		Assert.Equal(0, data.batchEmailCountForToday);
	}

	[Fact]
	public void TimedFreeCarCountsHoursAndExpires() {
		DataController data = Menu();
		GameRun.Command("ApplicationController.pushNotificationReceived {\"freeCar\":\"kawasaki_ninja_zx10r\",\"freeDuration\":5400}");
		Player.Run(0.2f);
		Assert.True(FreeCarPopupController.instance.container.activeSelf);
		// A free duration of 5400 seconds, an hour and a half, is shown as 2 hours, so partial
		// hours round up.
		Assert.Equal("You can ride this car for free for 2 more hours.", FreeCarPopupController.instance.messageLabel.text);
		Assert.NotNull(FreeCarPopupController.instance.carTexture.texture);
		GameRun.Command("FreeCarPopupController.buttonCloseClicked");
		Assert.False(FreeCarPopupController.instance.container.activeSelf);

		string model = "kawasaki_ninja_zx10r";
		int now = Utilities.currentTimestamp;
		// 3601 seconds left gives 2 hours, while 3600 and 1 give 1, and the car counts as
		// purchased throughout.
		foreach (var (left, hours) in new[] { (3601, 2), (3600, 1), (1, 1) }) {
			data.setCarFreeUntil(model, now + left);
			Assert.Equal(hours, data.hoursLeftForFreeCar(model));
			Assert.True(data.isCarPurchased(model));
		}
		data.setCarFreeUntil(model, now - 1);
		Assert.Equal(0, data.hoursLeftForFreeCar(model));
		// Once the time has passed, the hours drop to 0, the carFree_ entry is cleared and the car
		// is no longer owned.
		Assert.False(ObscuredPrefs.GetInt("carFree_" + model, 0) != 0 || data.isCarPurchased(model));
	}

	[Fact]
	public void PushPayloadsPayAndTokenAndReferrerReachTheServer() {
		DataController data = Menu();
		int coins = data.coins, tickets = data.tickets;
		GameRun.Command("ApplicationController.pushNotificationReceived {\"freeTicket\":3}");
		Player.Run(0.2f);
		Assert.Equal(tickets + 3, data.tickets);
		// A freeTicket push adds tickets and offers to spin the bonus wheel.
		Assert.Equal("You received 3 free ticket(s)! Would you like to spin the bonus wheel now?", PopupController.instance.messageLabel.text);
		GameRun.Command("ApplicationController.pushNotificationReceived {\"freeCoin\":2500}");
		Player.Run(0.2f);
		Assert.Equal(coins + 2500, data.coins);
		Assert.Equal("Coins have been added to your account.", PopupController.instance.messageLabel.text);
		// A freeCoin push is recorded in the coin ledger as a PUSH transaction.
		Assert.Equal(DataController.CoinTransactionType.PUSH, JsonConvert.DeserializeObject<List<DataController.StoredTransaction>>(data.latestCointransactions).Last().transactionType);

		GameRun.Command("ApplicationController.pushRegistrationComplete token-1");
		GameRun.Command("ApplicationController.referrerReceived campaign-7");
		// The next USER sync, within 1.5 seconds, sends the push token and referrer to the server.
		Player.Run(1.5f);
		JObject player = ServerPlayer(data.user_id);
		Assert.Equal(("token-1", "campaign-7", "USER"), ((string)player["token"], (string)player["referrer"], (string)player["sync_type"]));
	}

	[Fact]
	public void PopupClosesBeforeItsButtonRunsAndLoadingOverlayToggles() {
		Menu();
		PopupController.display("Title", "Message");
		PopupController.addButton("Again", () => {
			// A button's action runs only after the popup has closed, so the action can open a new
			// popup.
			Assert.False(PopupController.isOpen);
			PopupController.display("Second", "Opened from the button");
			PopupController.addButton("OK");
		});
		Player.Run(0.2f);
		Assert.True(PopupController.isOpen);
		Assert.Equal(("Title", "Message"), (PopupController.instance.titleLabel.text, PopupController.instance.messageLabel.text));
		Press("Again");
		Assert.True(PopupController.isOpen);
		Assert.Equal("Second", PopupController.instance.titleLabel.text);
		// The second popup shows only its own button, not the first popup's.
		Assert.Equal(new[] { "OK" }, PopupController.instance.activeButtons.Select(b => b.buttonLabel.text));
		Press("OK");
		Assert.False(PopupController.isOpen);
		// Buttons are kept in a pool of three for reuse rather than discarded.
		Assert.Equal(3, PopupController.instance.usableButtons.Count);

		GameRun.Command("LoadingController.display");
		Assert.True(LoadingController.instance.container.activeSelf);
		GameRun.Command("LoadingController.hide");
		Assert.False(LoadingController.instance.container.activeSelf);
	}

	[Fact]
	public void AdsWaitForAdFreeOffFivePlaysAndTheInterval() {
		DataController data = Menu();
		// By default the game is ad-free, so none of the three ad calls writes anything to the
		// log.
		Assert.Equal("", GameRun.Output(() => {
			ApplicationController.displayInterstitial();
			ApplicationController.cacheInterstitial();
			ApplicationController.displayBanner();
		}));
		data.adFree = false;
		data.gamePlayCount = 4;
		// Interstitials stay off until five plays, so at four nothing is tried.
		Assert.DoesNotContain("Interstitial", GameRun.Output(ApplicationController.displayInterstitial));
		data.gamePlayCount = 5;
		// At five plays an interstitial is attempted; with no ad available here, only the failure
		// event is logged.
		Assert.Contains("Analytics: event AD / Interstitial / FAILED", GameRun.Output(ApplicationController.displayInterstitial));
		Assert.Contains("Mediation: banner", GameRun.Output(ApplicationController.displayBanner));

		Assert.Equal(180, ApplicationController.instance.syncedData.interstitialsMinInterval);
		int now = Utilities.currentTimestamp;
		// With a 180-second interval, a last display 181 seconds ago allows a new one and 100
		// seconds ago does not; a time in the future also allows one.
		foreach (var (last, show) in new[] { (now - 181, true), (now - 100, false), (now + 100, true) }) {
			data.lastInterstitialDisplayTime = last;
			Assert.Equal(show, data.shouldDisplayInterstitials);
		}
	}

	[Fact]
	public void CoinLedgerKeepsTheLastThirty() {
		DataController data = Menu();
		int coins = data.coins;
		for (int i = 1; i <= 31; i++) data.addCoins(i, DataController.CoinTransactionType.MINIGAME);
		data.removeCoins(100, DataController.CoinTransactionType.UPGRADE);
		var ledger = JsonConvert.DeserializeObject<List<DataController.StoredTransaction>>(data.latestCointransactions);
		Assert.Equal(30, ledger.Count);
		// The 31 additions and one removal make 32 entries, and keeping the last 30 drops the
		// first two, leaving 3 to 31 followed by -100.
		Assert.Equal(Enumerable.Range(3, 29).Append(-100), ledger.Select(t => t.coins));
		Assert.Equal(DataController.CoinTransactionType.UPGRADE, ledger.Last().transactionType);
		// The sum of 1 to 31 is 496, so the balance rises by 396 overall.
		Assert.Equal(coins + 31 * 32 / 2 - 100, data.coins);
		// Every change to the balance is also written to ObscuredPrefs under the coins key.
		Assert.Equal(data.coins, ObscuredPrefs.GetInt("coins"));
	}

	[Fact]
	public void SyncKeepsTheAccountAndAppliesSettingsWithTheirEvents() {
		DataController data = Menu();
		// The first sync on empty data creates account 1 with a 12-character pass.
		Assert.Equal(1, data.user_id);
		string pass = data.pass;
		Assert.Equal(12, pass.Length);
		SyncedData synced = ApplicationController.instance.syncedData;
		// These counts are what the server's sync currently provides.
		Assert.Equal((2, 4, 7, 11, true, 2), (synced.exitApps.Count, synced.gameTypes.Count, synced.freeOffers.Count, synced.skus.Count, synced.multiplayerEnabled, synced.multiplayerCarLimit));
		Assert.Equal("winter", synced.gameTypes[3].Level);
		Assert.Equal(50000, synced.starterPack.coins);
		// The synced settings are saved in ObscuredPrefs along with their version code.
		Assert.Equal(synced.versionCode, JsonConvert.DeserializeObject<SyncedData>(ObscuredPrefs.GetString("settings")).versionCode);

		int raised = 0;
		// The handler is attached after the restart but before any time passes, so it catches only
		// events raised after the launch's own sync.
		PlayerPrefs.Save();
		GameRun.Relaunch();
		SyncedData.campaignsChanged += () => raised++;
		Player.Run(2f);
		data = DataController.instance;
		Assert.Equal(0, raised);
		Sync("1");
		synced = ApplicationController.instance.syncedData;
		// A USER sync does not fetch campaign counts, so the new referral shows only after an ALL
		// sync, which also raises the campaign event once.
		synced.SyncWithWeb(SyncType.USER);
		Player.Run(0.3f);
		Assert.Equal(0, synced.campaignAudiR8Count);
		synced.SyncWithWeb(SyncType.ALL);
		Player.Run(0.3f);
		Assert.Equal((1, 1), (raised, synced.campaignAudiR8Count));
		// Syncing keeps the existing account and pass unchanged.
		Assert.Equal((1, pass), (data.user_id, data.pass));

		data.pass = "wrong";
		synced.SyncWithWeb(SyncType.ALL);
		Player.Run(0.3f);
		// A wrong pass makes the server create another account; ids 1 and 2 are already taken, so
		// it gets 3, along with a new pass.
		Assert.Equal(3, data.user_id);
		Assert.NotEqual("wrong", data.pass);
	}

	[Fact]
	public void TextsFillTheirPlaceholdersInTheChosenLanguage() {
		Menu();
		// Changing the language re-fills the translated texts.
		GameRun.Command("SettingsController.languageChanged English");
		Assert.Equal("English", I2.Loc.LocalizationManager.CurrentLanguage);
		Assert.Equal("Day 1", DailyBonusController.instance.dailyBonuses[0].dayLabel.text);
		GameRun.Command("MenuController.buttonPlaynowClicked true");
		Player.Run(0.2f);
		// The sync set the multiplayer car limit to 2, and a new player owns fewer cars, so
		// playing online is refused with that number filled into the message.
		Assert.Equal("You need at least 2 cars to play multiplayer.", PopupController.instance.messageLabel.text);
	}
}

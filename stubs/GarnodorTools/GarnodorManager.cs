// Stand-in for GarnodorManager, the device SDK's event hub (global namespace): the static events
// through which sign-in, billing, push, referrer, quest and connectivity answers reach the game.
// The SDK classes in GarnodorTools raise them through the internal raise* methods below.
using System;
using System.Collections.Generic;
using GarnodorTools;

public static class GarnodorManager
{
	public static event Action<string> authenticationSucceededEvent;     // player id
	public static event Action<int> authenticationFailedEvent;           // error code
	public static event Action userSignedOutEvent;

	public static event Action<Purchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;         // message, error code
	public static event Action<List<Purchase>, List<SkuInfo>> queryInventorySucceededEvent;

	public static event Action<string> pushNotificationReceivedEvent;    // JSON payload
	public static event Action<string> pushRegistrationCompleteEvent;    // push token
	public static event Action<string> referrerReceivedEvent;

	public static event Action<Quest> questCompletedEvent;
	public static event Action<QuestMilestone> questClaimedRewardsForQuestMilestoneEvent;

	public static event Action<bool> connectivityChangedEvent;           // now connected

	internal static void raiseAuthenticationFailed(int error) { if (authenticationFailedEvent != null) authenticationFailedEvent(error); }
	internal static void raisePurchaseSucceeded(Purchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }
	internal static void raisePurchaseFailed(string message, int error) { if (purchaseFailedEvent != null) purchaseFailedEvent(message, error); }
	internal static void raiseQueryInventorySucceeded(List<Purchase> purchases, List<SkuInfo> skuInfos) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skuInfos); }
	internal static void raiseConnectivityChanged(bool nowConnected) { if (connectivityChangedEvent != null) connectivityChangedEvent(nowConnected); }
	internal static void raiseQuestMilestoneClaimed(QuestMilestone milestone) { if (questClaimedRewardsForQuestMilestoneEvent != null) questClaimedRewardsForQuestMilestoneEvent(milestone); }
}

// Stand-in for the data types of the maker's device SDK (GarnodorTools) that the game reads:
// a store purchase, a product's store details, the signed-in player, quests, ad placement and
// sharing channels.
namespace GarnodorTools
{
	/// <summary>A completed store purchase, as handed to purchaseSucceededEvent.</summary>
	public class Purchase
	{
		public string productId;
		public string orderId;
		public string originalJson;   // the store's purchase record
		public string signature;      // the store's signature of originalJson
	}

	/// <summary>A product's details from the store (queryInventorySucceededEvent).</summary>
	public class SkuInfo
	{
		public string productId;
		public string title;
		public string price;              // formatted, with currency sign
		public long priceAmountMicros;    // price x 1,000,000
		public string priceCurrencyCode;
	}

	/// <summary>The signed-in player (PGS.GetLocalPlayerInfo).</summary>
	public class PlayerInfo
	{
		public string playerId;
		public string name;
		public string avatarUrl;
	}

	public class Quest
	{
		public string questId;
	}

	public class QuestMilestone
	{
		public string rewardData;   // JSON object, e.g. {"coins":500}
	}

	public enum AdPlacement
	{
		BottomCenter
	}

	/// <summary>The invite screen's sharing channels (InviteController.appIcons).</summary>
	public enum SharingMethod
	{
		MAIL,
		EMAIL = MAIL,   // both names are used for the e-mail channel
		FACEBOOK,
		TWITTER,
		WHATSAPP,
		GOOGLEPLUS,
		OTHERS
	}
}

/// <summary>
/// Seven free-offer kinds numbered 0 to 6; the first member is the default.
/// </summary>
public enum FreeOfferType
{
	FBLIKE = 0,
	SIGNIN = 1,
	RATE = 2,
	APP = 3,
	PLUSONE = 4,
	MAIL = 5,
	TWITTER = 6
}

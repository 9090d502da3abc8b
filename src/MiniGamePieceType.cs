/// <summary>
/// Four mini-game piece kinds numbered 0 to 3; the default value is COIN.
/// </summary>
public enum MiniGamePieceType
{
	COIN = 0,
	TICKET = 1,
	CAR = 2,
	TIRE = 3
}

/// <summary>
/// Four game modes numbered 0 to 3; the default value is ENDLESS.
/// </summary>
public enum GameType
{
	ENDLESS = 0,
	TIME_ATTACK = 1,
	FREE_RIDE = 2,
	MULTIPLAYER = 3
}

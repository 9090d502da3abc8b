/// <summary>
/// Five game states numbered 0 to 4; the default value is MENU.
/// </summary>
public enum GameStatus
{
	MENU = 0,
	PAUSED = 1,
	INGAME = 2,
	STARTING = 3,
	GAMEOVER = 4
}

/// <summary>
/// Seven menu states numbered 0 to 6; the default value is PLAYNOWSCREEN.
/// </summary>
public enum MenuState
{
	PLAYNOWSCREEN = 0,
	CARSELECT = 1,
	LEVELSELECT = 2,
	MODESELECT = 3,
	INGAME = 4,
	ROOMSELECT = 5,
	MATCHING = 6
}

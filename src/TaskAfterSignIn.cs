/// <summary>
/// Five tasks after sign-in numbered 0 to 4; the default NONE is zero.
/// </summary>
public enum TaskAfterSignIn
{
	NONE = 0,
	DISPLAYQUEST = 1,
	DISPLAYLEADERBOARDS = 2,
	DISPLAYACHIEVEMENTS = 3,
	MULTIPLAYER = 4
}

/// <summary>
/// Tutorial steps 1 to 4 follow NONE, which is zero and the default.
/// </summary>
public enum TutorialStep
{
	NONE = 0,
	CONTROLS = 1,
	HIGHSPEED = 2,
	SLOWMOTION = 3,
	NITRO = 4
}

/// <summary>
/// Two popup button colors; GRAY is zero and so the default.
/// </summary>
public enum PopupButtonColor
{
	GRAY = 0,
	YELLOW = 1
}

/// <summary>
/// Two notification kinds; NEAR_PASS is zero and so the default.
/// </summary>
public enum NotificationType
{
	NEAR_PASS = 0,
	OPPOSITE_DIRECTION = 1
}

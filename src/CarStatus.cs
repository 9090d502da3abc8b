/// <summary>
/// Four car states numbered 0 to 3; an unset value reads BLINKING, not NORMAL.
/// </summary>
public enum CarStatus
{
	BLINKING = 0,
	CRASHED = 1,
	SMALL_HIT = 2,
	NORMAL = 3
}

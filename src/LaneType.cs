/// <summary>
/// Two road layouts; FOURLANES is zero and so the default.
/// </summary>
public enum LaneType
{
	FOURLANES = 0,
	TWOLANES = 1
}

/// <summary>
/// Three horn sizes numbered 0 to 2; the default value is SMALL.
/// </summary>
public enum HornType
{
	SMALL = 0,
	MEDIUM = 1,
	BIG = 2
}

/// <summary>
/// Three crash directions numbered 0 to 2; the default value is FRONT.
/// </summary>
public enum CrashType
{
	FRONT = 0,
	LEFT = 1,
	RIGHT = 2
}

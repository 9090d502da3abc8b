/// <summary>
/// Two trigger kinds; AI is zero and so the default.
/// </summary>
public enum TriggerType
{
	AI = 0,
	EXTRA_TIME = 1
}

/// <summary>
/// Three sync scopes numbered 0 to 2; the default value is ALL.
/// </summary>
public enum SyncType
{
	ALL = 0,
	USER = 1,
	SETTINGS = 2
}

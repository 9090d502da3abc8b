/// <summary>
/// Two car roles; PLAYER is zero and so the default.
/// </summary>
public enum CarType
{
	PLAYER = 0,
	OPPONENT = 1
}

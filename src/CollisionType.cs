/// <summary>
/// Collision sides 0 to 3 plus NONE as 4; the default is LEFT, not NONE.
/// </summary>
public enum CollisionType
{
	LEFT = 0,
	RIGHT = 1,
	FRONT = 2,
	BACK = 3,
	NONE = 4
}

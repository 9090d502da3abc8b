/// <summary>
/// Four camera modes numbered 0 to 3; the default value is TOP.
/// </summary>
public enum CameraMode
{
	TOP = 0,
	HOOD = 1,
	BACK = 2,
	SLOWMOTION = 3
}

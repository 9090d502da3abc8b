/// <summary>
/// Five camera types numbered 0 to 4; the default value is PLAYNOW.
/// </summary>
public enum CameraType
{
	PLAYNOW = 0,
	GARAGE = 1,
	TIRE = 2,
	PLATE = 3,
	PICKER = 4
}

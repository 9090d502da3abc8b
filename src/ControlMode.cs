/// <summary>
/// Four input schemes numbered 0 to 3; the default value is GYRO.
/// </summary>
public enum ControlMode
{
	GYRO = 0,
	STEERING_WHEEL = 1,
	BUTTONS = 2,
	JOYSTICK = 3
}

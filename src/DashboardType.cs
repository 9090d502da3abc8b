/// <summary>
/// Four dashboard readouts numbered 0 to 3; the default value is Speed.
/// </summary>
public enum DashboardType
{
	Speed = 0,
	Rpm = 1,
	Gear = 2,
	Distance = 3
}

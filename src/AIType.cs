/// <summary>
/// Kind of traffic vehicle, set per traffic prefab; explicit values keep serialized values stable.
/// </summary>
public enum AIType
{
	CAR = 0,
	TRUCK = 1,
	BUS = 2
}

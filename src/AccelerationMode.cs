/// <summary>
/// Explicit values keep a stored acceleration preference pointing to the same mode. DIGITAL is
/// the stored default and shares MANUEL's value, so it behaves and shows as manual.
/// </summary>
public enum AccelerationMode
{
	MANUEL = 0,
	AUTO = 1,
	DIGITAL = 0
}

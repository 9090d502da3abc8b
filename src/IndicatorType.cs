/// <summary>
/// Three indicator styles numbered 0 to 2; the default value is Analog.
/// </summary>
public enum IndicatorType
{
	Analog = 0,
	Digital = 1,
	Bar = 2
}

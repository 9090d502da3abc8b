/// <summary>
/// Two render camera kinds; TOP is zero and so the default.
/// </summary>
public enum RenderCamType
{
	TOP = 0,
	ORTHO = 1
}

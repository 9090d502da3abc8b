/// <summary>
/// Three UV channels numbered 0 to 2; the default value is uv.
/// </summary>
public enum UVType
{
	uv = 0,
	uv1 = 1,
	uv2 = 2
}

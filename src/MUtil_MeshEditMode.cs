/// <summary>
/// Three mesh edit modes numbered 0 to 2 by declaration order.
/// </summary>
public enum MUtil_MeshEditMode
{
	vertices,
	faces,
	edges
}

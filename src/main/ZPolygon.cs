/// <summary>
/// One face of a ZMesh: vertex indices, per-vertex UVs and normals, texture data.
/// </summary>
public class ZPolygon
{
	public int[] vertex_indices;
	public Zuv[] uv_coords;
	public ZNormal[] normal_indices;
	public int texture_index;
	public int texture_info;
}

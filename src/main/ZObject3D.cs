public class ZObject3D
{
	public string name;
	public int parent = -1;
	public int zone_id;
	public ZNodeBitFlags flags;
	public int unk044;
	public ZBoundingBoxes bboxes = new ZBoundingBoxes();
	public ZPartition.Indices area_partition;
	public int matrix_signs;
	public int mesh_index = -1;
	public ZTransformation transformation;
	//ZNode, or JSONNode for a child given by index
	public object[] children = new object[0];
}

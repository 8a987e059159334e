/// <summary>
/// Node data for a level-of-detail node: its level, range, flags, zone, parent index (-1 by
/// default) and children, which start empty.
/// </summary>
public class ZLod
{
	public string name;
	public int level;
	public float[] range;
	public float[] unk116;
	public float unk60;
	public int unk76;
	public ZNodeBitFlags flags;
	public int zone_id;
	public ZPartition.Indices area_partition;
	public int parent = -1;
	public object[] children = new object[0];
	public int data_ptr;
	public int parent_array_ptr;
	public int children_array_ptr;
}

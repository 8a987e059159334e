/// <summary>
/// Node data for an empty: name, parent index (-1 by default), zone, flags and bounding boxes.
/// </summary>
public class ZEmpty
{
	public string name;
	public int parent = -1;
	public int zone_id;
	public ZNodeBitFlags flags;
	public int unk044;
	public ZBoundingBoxes bboxes = new ZBoundingBoxes();
	public ZPartition.Indices area_partition;
}

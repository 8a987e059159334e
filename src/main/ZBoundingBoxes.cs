using SimpleJSON;
using UnityEngine;

//the three bounding boxes of an Empty or Object3d node
public class ZBoundingBoxes
{
	public Box unk116 = new Box();
	public Box unk140 = new Box();
	public Box unk164 = new Box();

	public class Box
	{
		public Vector3 center;
		public Vector3 size;

		private JSONNode _asArray;

		//[min x, min y, min z, max x, max y, max z]
		public JSONNode asArray
		{
			get { return _asArray; }
			set
			{
				_asArray = value;
				if (value != null && value.Count == 6)
				{
					Vector3 a = new Vector3(value[0], value[1], value[2]);
					Vector3 b = new Vector3(value[3], value[4], value[5]);
					center = (a + b) * 0.5f;
					size = new Vector3(Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y), Mathf.Abs(b.z - a.z));
				}
			}
		}
	}
}

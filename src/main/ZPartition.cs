using SimpleJSON;
using UnityEngine;

public class ZPartition
{
	public int x;
	public int y;
	public int ptr;
	public Vector3 unk;
	public GameObject partitionCenter;

	public class Indices
	{
		public int x;
		public int y;

		public Indices(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		//[x, y] as the node data holds it, null otherwise
		public static implicit operator Indices(JSONNode node)
		{
			if (node != null && node.Count == 2)
			{
				return new Indices(node[0], node[1]);
			}
			return null;
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

public class ZMesh
{
	public int realIndex;
	public ZVertex[] vertices;
	public ZNormal[] normals;
	public ZPolygon[] polygons;
	public Mesh finalMesh;
	//material index of each submesh of finalMesh
	public LinkedList<int> subMeshMaterialIndices;
	public GameObject meshGameObject;
}

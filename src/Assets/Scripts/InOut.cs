using System;
using System.Collections.Generic;
using UnityEngine;
using Mech3DotNet;

/// <summary>
/// Convert an in-out map (like Sewer) into a connection network.
/// </summary>
public class InOut
{
	public InOut()
	{
	}
	
	/// <summary>
	/// Get all of the meshes in hierarchy.
	/// </summary>
	/// <param name="t"></param>
	/// <param name="meshList"></param>
	public static void ReadHierarchy(Transform t, LinkedList<Transform> meshList)
	{
		if (t && meshList != null)
		{
			MeshFilter mesh = t.gameObject.GetComponent<MeshFilter>();
			if (mesh)
			{
				if (!meshList.Contains(t))
					meshList.AddLast(t);
			}
			foreach(Transform tc in t)
			{
				ReadHierarchy(tc, meshList);
			}
		}
	}
	
	/// <summary>
	/// Convert mesh triangles to line segments.
	/// </summary>
	/// <param name="inout">IMPORTANT: The mesh must not be transformed or scaled in any way.</param>
	/// <returns>A net that constitutes the 'inout', of use with AStarGood or Strategist.</returns>
	public static AStar.Net Compute(Transform inout)
	{
		AStar.Net result = null;
		
		if (inout)
		{
			LinkedList<Transform> meshList = new LinkedList<Transform>();
			ReadHierarchy(inout, meshList);
			
			//a list of lines that denote solid obstructions, to be used to 'filter out' (sanity check) net lines
			LinkedList<InOut.Edge> finalNetEdgeChopList = null;
			//list of points that the respective nodes will be based on.
			LinkedList<Vector3> nodeVector3List = null;
			//list of points that will be usable when this function later transitions to a use of class AStar rather than struct InOut.Edge
			LinkedList<Vector3> tempNodeCordList = null;
			if (meshList.Count > 0)
			{
				foreach(Transform t in meshList)
				{
					MeshFilter mesh = t.gameObject.GetComponent<MeshFilter>();
					
					if (mesh)
					{
						if (finalNetEdgeChopList == null)
						{
							finalNetEdgeChopList = new LinkedList<Edge>();
						}
						if (nodeVector3List == null)
						{
							nodeVector3List = new LinkedList<Vector3>();
						}
						if (tempNodeCordList == null)
						{
							tempNodeCordList = new LinkedList<Vector3>();
						}
						
						if (mesh.sharedMesh.subMeshCount <= 1)
						{
							//go by 3's through each coordinate of the vertex/vector3 list
							for (int i = 0; i < mesh.sharedMesh.triangles.Length; i += 3)
							{
								int aTriangleA = mesh.sharedMesh.triangles[i];
								int aTriangleB = mesh.sharedMesh.triangles[i + 1];
								int bTriangleA = mesh.sharedMesh.triangles[i + 1];
								int bTriangleB = mesh.sharedMesh.triangles[i + 2];
								int cTriangleA = mesh.sharedMesh.triangles[i + 2];
								int cTriangleB = mesh.sharedMesh.triangles[i];
								
								finalNetEdgeChopList.AddLast(
									Edge.FromVec3(
										mesh.sharedMesh.vertices[aTriangleA] + t.gameObject.transform.position,
										mesh.sharedMesh.vertices[aTriangleB] + t.gameObject.transform.position
									)
								);
								
								finalNetEdgeChopList.AddLast(
									Edge.FromVec3(
										mesh.sharedMesh.vertices[bTriangleA] + t.gameObject.transform.position,
										mesh.sharedMesh.vertices[bTriangleB] + t.gameObject.transform.position
									)
								);
								
								finalNetEdgeChopList.AddLast(
									Edge.FromVec3(
										mesh.sharedMesh.vertices[cTriangleA] + t.gameObject.transform.position,
										mesh.sharedMesh.vertices[cTriangleB] + t.gameObject.transform.position
									)
								);
							}
							
							for (int i = 0; i < mesh.sharedMesh.vertices.Length; i++)
							{
								Vector3 vertex = mesh.sharedMesh.vertices[i];
								
								// Node positions stay in mesh-local coordinates; only the
								// obstruction edges get the transform offset. Vector3 == is
								// approximate, so near-identical vertices merge into one node.
								if (!nodeVector3List.Contains(vertex))
								{
									nodeVector3List.AddLast(vertex);
									
									//this works for most cases...? I call it 'marvelous optimism'.
									tempNodeCordList.AddLast(vertex);
								}
							}
						}
						else
						{
						for (int subM = 0; subM < mesh.sharedMesh.subMeshCount; subM++)
						{
							for (int i = 0; i < mesh.mesh.GetTriangles(subM).Length; i += 3)
							{
								int aTriangleA = mesh.sharedMesh.triangles[i];
								int aTriangleB = mesh.sharedMesh.triangles[i + 1];
								int bTriangleA = mesh.sharedMesh.triangles[i + 1];
								int bTriangleB = mesh.sharedMesh.triangles[i + 2];
								int cTriangleA = mesh.sharedMesh.triangles[i + 2];
								int cTriangleB = mesh.sharedMesh.triangles[i];
								
								finalNetEdgeChopList.AddLast(
									Edge.FromVec3(
										mesh.sharedMesh.vertices[aTriangleA] + t.gameObject.transform.position,
										mesh.sharedMesh.vertices[aTriangleB] + t.gameObject.transform.position
									)
								);
								
								finalNetEdgeChopList.AddLast(
									Edge.FromVec3(
										mesh.sharedMesh.vertices[bTriangleA] + t.gameObject.transform.position,
										mesh.sharedMesh.vertices[bTriangleB] + t.gameObject.transform.position
									)
								);
								
								finalNetEdgeChopList.AddLast(
									Edge.FromVec3(
										mesh.sharedMesh.vertices[cTriangleA] + t.gameObject.transform.position,
										mesh.sharedMesh.vertices[cTriangleB] + t.gameObject.transform.position
									)
								);
								
							}
							
							for (int i = 0; i < mesh.sharedMesh.vertices.Length; i++)
							{
								Vector3 vertex = mesh.sharedMesh.vertices[i];
								
								if (!nodeVector3List.Contains(vertex))
								{
									//skip vertices at the origin
									if (vertex != Vector3.zero && nodeVector3List != null)
									{
										nodeVector3List.AddLast(vertex);
										
										//this works for most cases...? I call it 'marvelous optimism'.
										tempNodeCordList.AddLast(vertex);
									}
								}
							}
							
							break;  //don't add duplicates for other sub-meshes
						}
						}
					}
				}
				
				if (nodeVector3List != null)
				{
					result = new AStar.Net();
					result.name = "outNet";
					result.netType = AStar.Net.NetType.AINet;
					LinkedList<AStar.Node> temp = new LinkedList<AStar.Node>();
					foreach(Vector3 v3n in nodeVector3List)
					{
						AStar.Node node = new AStar.Node(null, v3n);
						node.hasCoordinates = true;
						temp.AddLast(node);
					}
					ConnectNodes(temp, finalNetEdgeChopList, result);
				}
				
				if (result != null)
				{
					Main.reader.world.aiNets.AddLast(result);
				}
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Empties veclist. Each node is taken off the front and tried against every remaining node. A
	/// candidate link is dropped if either end lies within 10 units of the world origin, or if it
	/// crosses an obstruction edge. It is also dropped if it crosses a shorter link already added.
	/// Links it crosses that are no longer than it are removed in its favor.
	/// </summary>
	public static void ConnectNodes(LinkedList<AStar.Node> veclist, LinkedList<InOut.Edge> edges, AStar.Net theNet)
	{
		if (theNet != null)
		{
			LinkedList<InOut.Edge> addedEdgeChopList = new LinkedList<Edge>();
			LinkedList<InOut.Edge> edgeRemoveList = new LinkedList<Edge>();
			do
			{
				if (veclist.Count > 0)
				{
					LinkedListNode<AStar.Node> first = veclist.First;
					AStar.Node firstN = first.Value;
					veclist.RemoveFirst();
					theNet.nodes.AddLast(firstN);
					firstN.waynet = theNet;
					LinkedList<AStar.Node> removeList = null;
					foreach(AStar.Node kn in veclist)
					{
						if (! firstN.neighbors.Contains(kn))
						{
							InOut.Edge edge = Edge.FromVec3(firstN.position, kn.position);
							edge.representedNodeA = firstN;
							edge.representedNodeB = kn;
							
							if (Vector3.Distance(Vector3.zero, edge.a) > 10f
							    && Vector3.Distance(Vector3.zero, edge.b) > 10f)
							{
								// Reset per candidate so removals chosen for one candidate never
								// apply to another.
								edgeRemoveList.Clear();
								
								bool sanityFailure = false;
								foreach(InOut.Edge ce in edges)
								{
									if (EdgesIntersect(edge, ce))
									{
										sanityFailure = true;
										break;
									}
								}
								
								if (! sanityFailure)
								{
									sanityFailure = false;
									//in the case of overlapping net edges, work intelligently to
									//determine the most optimal line to have in the net.
									foreach(InOut.Edge ace in addedEdgeChopList)
									{
										//when two lines intersect, remove the longer one.
										if (EdgesIntersect(edge, ace))
										{
											if (edge.length <= ace.length)
											{
												edgeRemoveList.AddLast(ace);
											}
											else
											{
												sanityFailure = true;
												break;
											}
										}
									}
									
									if (! sanityFailure)
									{
										// Runs only when the candidate beat every link it crosses.
										// If it loses to any one, nothing is removed.
										foreach(InOut.Edge erm in edgeRemoveList)
										{
											if (erm.representedAstarConnection != null)
											{
												addedEdgeChopList.Remove(erm);
												theNet.connections.Remove(erm.representedAstarConnection);
												erm.representedAstarConnection.Disconnect();
											}
										}
									}
								}
								
								if (! sanityFailure)
								{
									kn.waynet = theNet;
									// Neighbors are recorded both ways, so the Contains check
									// above skips pairs that are already linked.
									firstN.neighbors.AddLast(kn);
									kn.neighbors.AddLast(firstN);
									
									// Edge is a struct, so the connection must be set before
									// AddLast. Only then does the stored copy carry it and allow
									// later removal.
									edge.representedAstarConnection = new AStar.Connection() { a = firstN, b = kn };
									theNet.connections.AddLast(edge.representedAstarConnection);
									
									addedEdgeChopList.AddLast(edge);
								}
							}
						}
					}
					
					if (removeList != null)
					{
						foreach(AStar.Node r in removeList)
						{
							veclist.AddLast(r);
						}
						removeList.Clear();
					}
				}
			}
			while (veclist.Count > 0);
		}
	}
	
	/// <summary>
	/// Value type. Copies in lists and loops are independent of each other.
	/// </summary>
	public struct Edge
	{
		//node endpoints (3D)
		public Vector3 a;
		public Vector3 b;
		
		public static Edge FromVec3(Vector3 a, Vector3 b)
		{
			return new Edge() { a = a, b = b };
		}
		
		//constants used for returning for Vector2 since those can't be readonly/constants
		private Vector2 _aVec2;
		private Vector2 _bVec2;
		
		//node endpoints (2D)
		public Vector2 aVec2
		{
			get
			{
				_aVec2.x = a.x;
				_aVec2.y = a.z;
				return _aVec2;
			}
		}
		public Vector2 bVec2
		{
			get
			{
				_bVec2.x = b.x;
				_bVec2.y = b.z;
				return _bVec2;
			}
		}
		
		public AStar.Connection representedAstarConnection;
		
		public AStar.Node representedNodeA;
		public AStar.Node representedNodeB;
		
		//length of the Edge as determined by distance center-to-center
		public float length
		{
			get
			{
				return Vector3.Distance(a, b);
			}
		}
	}
	
	/// <summary>
	/// Test for intersection
	/// </summary>
	/// <param name="a">Edge a</param>
	/// <param name="b">Edge b</param>
	/// <returns></returns>
	public static bool EdgesIntersect(InOut.Edge a, InOut.Edge b)
	{
		// Identical endpoints in the same order count as crossing, even though the parallel test
		// below would return false for them.
		if (a.aVec2 == b.aVec2 && a.bVec2 == b.bVec2)
			return true;
		return AreLinesIntersecting(a.aVec2, a.bVec2, b.aVec2, b.bVec2, true);
	}
	
	/// <summary>
	/// Determine if two 2D lines intersect.
	/// </summary>
	/// <returns>True if the lines specified intersect in some way.</returns>
	/// <param name="l1_p1">line 1 point 1</param>
	/// <param name="l1_p2">line 1 point 2</param>
	/// <param name="l2_p1">line 2 point 1</param>
	/// <param name="l2_p2">line 2 point 2</param>
	/// <param name="shouldIncludeEndPoints">
	/// If set to <c>true</c> end points can intersect to be considered 'true'.
	/// </param>
	public static bool AreLinesIntersecting(Vector2 l1_p1, Vector2 l1_p2, Vector2 l2_p1, Vector2 l2_p2, bool shouldIncludeEndPoints)
	{
		//To avoid floating point precision issues we can add a small value
		float epsilon = 0.00001f;
		
		bool isIntersecting = false;
		
		// Cross product of the two directions. Zero means parallel or collinear, which never
		// counts as intersecting.
		float denominator = (l2_p2.y - l2_p1.y) * (l1_p2.x - l1_p1.x) - (l2_p2.x - l2_p1.x) * (l1_p2.y - l1_p1.y);
		
		//If the denominator is 0, the lines are parallel
		if (denominator != 0)
		{
			// Fractions along each segment where the lines meet. For example, (0,0)-(2,0) and
			// (1,-1)-(1,1) give a denominator of 4 and u_a = u_b = 2/4 = 0.5, the midpoint of
			// both.
			float u_a = ((l2_p2.x - l2_p1.x) * (l1_p1.y - l2_p1.y) - (l2_p2.y - l2_p1.y) * (l1_p1.x - l2_p1.x)) / denominator;
			float u_b = ((l1_p2.x - l1_p1.x) * (l1_p1.y - l2_p1.y) - (l1_p2.y - l1_p1.y) * (l1_p1.x - l2_p1.x)) / denominator;
			
			//Are the line segments intersecting if the end points are the same
			if (shouldIncludeEndPoints)
			{
				//Is intersecting if u_a and u_b are between 0 and 1 or exactly 0 or 1
				if (u_a >= 0 + epsilon && u_a <= 1 - epsilon && u_b >= 0 + epsilon && u_b <= 1 - epsilon)
				{
					isIntersecting = true;
				}
			}
			else
			{
				//Is intersecting if u_a and u_b are between 0 and 1
				if (u_a > 0 + epsilon && u_a < 1 - epsilon && u_b > 0 + epsilon && u_b < 1 - epsilon)
				{
					isIntersecting = true;
				}
			}
		}
		
		return isIntersecting;
	}
}

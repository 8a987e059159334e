// AStar.Path: the A* search over a net's nodes and connections, and dropping reached nodes; InOut: the meshes an in-out net is read from.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AIPathTests
{
	/// <summary>
	/// Builds an undirected test net: node i is named "ni" for the assertions, and each link row
	/// {i, j} becomes a neighbor entry on both nodes plus one Connection between them.
	/// </summary>
	static AStar.Net NewNet(Vector3[] points, int[,] links)
	{
		AStar.Net net = new AStar.Net();
		for (int i = 0; i < points.Length; i++)
		{
			net.nodes.AddLast(new AStar.Node(net, points[i]) { name = "n" + i, hasCoordinates = true });
		}
		// Copies the nodes into an array so that the link rows can pick them by insertion index,
		// which a LinkedList cannot do directly.
		AStar.Node[] byIndex = net.nodes.ToArray();
		for (int i = 0; i < links.GetLength(0); i++)
		{
			AStar.Node a = byIndex[links[i, 0]], b = byIndex[links[i, 1]];
			a.neighbors.AddLast(b);
			b.neighbors.AddLast(a);
			net.connections.AddLast(new AStar.Connection { a = a, b = b });
		}
		return net;
	}

	// 0 and 3 face each other across an obstacle (no link); a short way round by 1, 2 and a long one by 4, 5.
	static AStar.Net AroundAnObstacle()
	{
		// The short way n0, n1, n2, n3 measures 50 + 100 + 50 = 200; the long way n0, n4, n5, n3
		// measures 200 + 100 + 200 = 500.
		return NewNet(new[] {
			new Vector3(0, 0, 0), new Vector3(0, 0, 50), new Vector3(100, 0, 50), new Vector3(100, 0, 0),
			new Vector3(0, 0, -200), new Vector3(100, 0, -200) },
			new int[,] { { 0, 1 }, { 1, 2 }, { 2, 3 }, { 0, 4 }, { 4, 5 }, { 5, 3 } });
	}

	// The path's nodes in walking order (the next one is currentPath.Last).
	static string[] Names(AStar.Path path)
	{
		return path.currentPath.Reverse().Select(n => n.name).ToArray();
	}

	[Fact]
	public void TheSearchTakesTheShortestWayAroundFromAndToTheNearestNodes()
	{
		// No owner is needed for BuildPath; 20 is the check distance that Update compares the
		// owner's distance against.
		AStar.Path path = new AStar.Path(null, 20f);
		// The start is about 7.1 from n0 and the goal 5 from n3, so those are the end nodes, and
		// the search takes the 200-long way rather than the 500-long one.
		path.BuildPath(new Vector3(-5, 3, 4), new Vector3(104, 0, -3), AroundAnObstacle());
		Assert.Equal(new[] { "n0", "n1", "n2", "n3" }, Names(path));

		//a cut connection sends it the long way
		AStar.Net net = AroundAnObstacle();
		// Links are added in row order, so the first connection whose a is n1 is the n1–n2 link;
		// cutting it leaves only the 500-long way round.
		net.connections.First(c => c.a.name == "n1").Disconnect();
		path.BuildPath(Vector3.zero, new Vector3(100, 0, 0), net);
		Assert.Equal(new[] { "n0", "n4", "n5", "n3" }, Names(path));
	}

	[Fact]
	public void WithoutARouteThePathIsEmpty()
	{
		// Two separate pairs, n0–n1 and n2–n3, with no link between them.
		AStar.Net net = NewNet(new[] { new Vector3(0, 0, 0), new Vector3(50, 0, 0), new Vector3(200, 0, 0), new Vector3(250, 0, 0) },
			new int[,] { { 0, 1 }, { 2, 3 } });
		AStar.Path path = new AStar.Path(null, 20f);
		// The goal's nearest node is n3, which is in the other pair, so there is no route and the
		// path comes out empty.
		path.BuildPath(Vector3.zero, new Vector3(250, 0, 0), net);
		Assert.Empty(path.currentPath);

		path.BuildPath(Vector3.zero, new Vector3(50, 0, 0), net);
		Assert.Equal(new[] { "n0", "n1" }, Names(path));
		// An empty net has no node near either end, and it also gives an empty path.
		path.BuildPath(Vector3.zero, Vector3.zero, new AStar.Net());
		Assert.Empty(path.currentPath);
	}

	[Fact]
	public void UpdateDropsTheNextNodeOnceTheOwnerIsWithinCheckDistance()
	{
		Engine.Reset();
		GameObject owner = new GameObject("owner");
		owner.transform.position = new Vector3(0, 10, 30);
		AStar.Path path = new AStar.Path(owner, 20f);
		path.BuildPath(Vector3.zero, new Vector3(100, 0, 0), AroundAnObstacle());
		// The owner is about 31.6 from n0 (30 without its height), which is beyond 20, so n0
		// stays.
		path.Update();
		Assert.Equal(new[] { "n0", "n1", "n2", "n3" }, Names(path));
		// Now the owner is 15 from n0 (about 11.2 without its height), which is within 20, so the
		// next Update drops n0.
		owner.transform.position = new Vector3(5, 10, 10);
		path.Update();
		Assert.Equal(new[] { "n1", "n2", "n3" }, Names(path));
	}

	[Fact]
	public void AnInoutReadsTheMeshesUnderAnObjectWithoutOne()
	{
		Engine.Reset();
		GameObject walls = new GameObject("inout");
		GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
		wall.transform.SetParent(walls.transform);
		LinkedList<Transform> meshes = new LinkedList<Transform>();
		InOut.ReadHierarchy(walls.transform, meshes);
		// The inout parent has no mesh of its own, so only the cube child's transform is gathered.
		Assert.Equal(new[] { wall.transform }, meshes);
	}
}

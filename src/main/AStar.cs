/*
 * Holds navigation nets of linked nodes and finds routes over them. A Net owns its nodes and
 * connections, and a Connection links two nodes as each other's neighbors. Path.BuildPath runs A*
 * from the node nearest the start to the node nearest the goal. It stores the route with the next
 * node last. Path.Update then pops that node each time the owner comes within checkDistance of it
 * horizontally. ClosestToPoint picks which net to route on.
 */
using System.Collections.Generic;
using UnityEngine;

//navigation nets of the world (ai nets, regions, way nets) and paths over them
public static class AStar
{
	//the net holding the node nearest to point
	public static Net ClosestToPoint(IEnumerable<Net> nets, Vector3 point, bool coordinatesOnly)
	{
		// Returns null when nets is null or empty, or has no eligible node. Squared distances are
		// compared because only their order matters.
		Net ret = null;
		if (nets != null)
		{
			float best = Mathf.Infinity;
			foreach (Net net in nets)
			{
				foreach (Node node in net.nodes)
				{
					if (coordinatesOnly && !node.hasCoordinates)
					{
						continue;
					}
					float d = (node.position - point).sqrMagnitude;
					if (d < best)
					{
						best = d;
						ret = net;
					}
				}
			}
		}
		return ret;
	}

	public class Node
	{
		public string name;
		public Vector3 position;
		public bool hasCoordinates;
		public Net waynet;
		public LinkedList<Node> neighbors = new LinkedList<Node>();

		public Node(Net net, Vector3 position)
		{
			waynet = net;
			this.position = position;
		}
	}

	public class Connection
	{
		public Node a;
		public Node b;

		public void Disconnect()
		{
			if (a != null && b != null)
			{
				// Removes each node from the other's neighbor list, then removes the connection
				// from the list of a's net.
				a.neighbors.Remove(b);
				b.neighbors.Remove(a);
				if (a.waynet != null)
				{
					a.waynet.connections.Remove(this);
				}
			}
		}
	}

	public class Net
	{
		public enum NetType
		{
			AINet,
			Region,
			WayNet
		}

		public string name;
		public NetType netType;
		public LinkedList<Node> nodes = new LinkedList<Node>();
		public LinkedList<Connection> connections = new LinkedList<Connection>();

		//named nodes by name, first one wins
		public Dictionary<string, Node> sortedNodes
		{
			get
			{
				Dictionary<string, Node> ret = new Dictionary<string, Node>();
				foreach (Node n in nodes)
				{
					if (n.name != null && !ret.ContainsKey(n.name))
					{
						ret.Add(n.name, n);
					}
				}
				return ret;
			}
		}

		public void DebugDisplay()
		{
			Color c = netType == NetType.WayNet ? Color.yellow : (netType == NetType.Region ? Color.blue : Color.green);
			foreach (Connection con in connections)
			{
				if (con.a != null && con.b != null)
				{
					Debug.DrawRay(con.a.position, con.b.position - con.a.position, c);
				}
			}
		}
	}

	public class Path
	{
		public GameObject owner;
		public float checkDistance;
		//the nodes left to reach, the next one last
		public LinkedList<Node> currentPath = new LinkedList<Node>();

		public Path(GameObject owner, float checkDistance)
		{
			this.owner = owner;
			this.checkDistance = checkDistance;
		}

		//A* over the net, from the node nearest to from to the node nearest to to; empty when no route joins them
		public void BuildPath(Vector3 from, Vector3 to, Net net)
		{
			currentPath.Clear();
			Node start = Nearest(net, from);
			Node goal = Nearest(net, to);
			if (start == null || goal == null)
			{
				return;
			}
			Dictionary<Node, float> cost = new Dictionary<Node, float>();
			Dictionary<Node, Node> cameFrom = new Dictionary<Node, Node>();
			List<Node> open = new List<Node>();
			HashSet<Node> closed = new HashSet<Node>();
			cost[start] = 0f;
			open.Add(start);
			while (open.Count > 0)
			{
				// Picks the open node with the lowest cost plus straight-line distance to the
				// goal. On a tie, the earlier node in the list is kept.
				Node current = open[0];
				foreach (Node n in open)
				{
					if (cost[n] + Vector3.Distance(n.position, goal.position) < cost[current] + Vector3.Distance(current.position, goal.position))
					{
						current = n;
					}
				}
				if (current == goal)
				{
					//the goal first, the next node last
					Node n = goal;
					// Walks cameFrom back from the goal. TryGetValue sets n to null at the start
					// node, which has no entry, and that ends the loop. For a route start, B,
					// goal, the list reads goal, B, start.
					while (n != null)
					{
						currentPath.AddLast(n);
						cameFrom.TryGetValue(n, out n);
					}
					return;
				}
				open.Remove(current);
				closed.Add(current);
				foreach (Node n in current.neighbors)
				{
					if (closed.Contains(n))
					{
						continue;
					}
					float c = cost[current] + Vector3.Distance(current.position, n.position);
					// A node reached by a cheaper route gets the new cost and parent. Closed nodes
					// are never reopened.
					if (!cost.TryGetValue(n, out float old) || c < old)
					{
						cost[n] = c;
						cameFrom[n] = current;
						if (!open.Contains(n))
						{
							open.Add(n);
						}
					}
				}
			}
		}

		static Node Nearest(Net net, Vector3 point)
		{
			Node ret = null;
			if (net != null)
			{
				float best = Mathf.Infinity;
				foreach (Node n in net.nodes)
				{
					float d = (n.position - point).sqrMagnitude;
					// Nodes without coordinates are skipped, so a net with none of them yields
					// null and BuildPath leaves the path empty.
					if (n.hasCoordinates && d < best)
					{
						best = d;
						ret = n;
					}
				}
			}
			return ret;
		}

		//drops the next node once the owner is within checkDistance of it
		public void Update()
		{
			if (owner != null && currentPath.Count > 0)
			{
				Vector3 toNext = currentPath.Last.Value.position - owner.transform.position;
				// Height is ignored, so only the horizontal distance counts against checkDistance.
				toNext.y = 0f;
				if (toNext.magnitude <= checkDistance)
				{
					currentPath.RemoveLast();
				}
			}
		}
	}
}

using Mech3AxInterop;
using System.Collections.Generic;
using UnityEngine;

//the data of one world, kept between visits
public class ZRoot
{
	private static Dictionary<string, ZRoot> _cached = new Dictionary<string, ZRoot>();

	public static ZRoot GetCachedOrNew(string world)
	{
		if (world == null)
		{
			world = string.Empty;
		}

		ZRoot ret = null;
		if (!_cached.TryGetValue(world, out ret))
		{
			ret = new ZRoot(world);
			_cached.Add(world, ret);
		}
		return ret;
	}

	public static AStar.Net LoadNetPath(Wrapper.RawDataBlock[] readerData, string name)
	{
		return null;
	}

	private string _worldName;

	public ZRoot(string world)
	{
		_worldName = world;
	}

	public string missionName;
	public Wrapper.RawDataBlock readerMFile;
	public Wrapper.RawDataBlock[] rawWorldReaderData;

	public Dictionary<string, ZTexture> manifestTextures;
	public string materialsJS;
	public string nodesJS;
	public string meshesJS;
	public ZMaterial[] materials;
	public ZMesh[] meshes;
	public Material[] sceneMaterials;

	public Dictionary<string, AnimDef> worldAnimation = new Dictionary<string, AnimDef>();

	#region Navigation
	public AStar.Net reg_ionet;
	public AStar.Net waynet;
	public LinkedList<AStar.Net> aiNets = new LinkedList<AStar.Net>();
	private LinkedList<AStar.Net> _regions = new LinkedList<AStar.Net>();

	public IEnumerable<AStar.Net> regions
	{
		get { return _regions; }
	}

	public void ReloadAINets(AStar.Net.NetType netType)
	{
		LinkedList<AStar.Net> list = netType == AStar.Net.NetType.Region ? _regions : aiNets;
		LinkedListNode<AStar.Net> n = list.First;
		while (n != null)
		{
			LinkedListNode<AStar.Net> next = n.Next;
			if (n.Value.netType == netType)
			{
				list.Remove(n);
			}
			n = next;
		}
	}
	#endregion

	#region Nodes
	public Dictionary<int, ZNode> nodes = new Dictionary<int, ZNode>();

	private Dictionary<string, ZNode> _rootNodes;
	private Dictionary<int, ZNode> _rootNodesFrom;

	//top level nodes (no parent, or the world as parent) by name, first one wins
	public Dictionary<string, ZNode> rootNodes
	{
		get
		{
			if (_rootNodes == null || _rootNodesFrom != nodes)
			{
				_rootNodes = new Dictionary<string, ZNode>();
				_rootNodesFrom = nodes;
				if (nodes != null)
				{
					foreach (ZNode n in nodes.Values)
					{
						ZNode p = null;
						if (n.parent >= 0 && n.parent != n.realIndex)
						{
							nodes.TryGetValue(n.parent, out p);
						}
						if ((p == null || p.nodeType == ZNode.NodeType.World) && !_rootNodes.ContainsKey(n.name))
						{
							_rootNodes.Add(n.name, n);
						}
					}
				}
			}
			return _rootNodes;
		}
	}

	public void ClearNodeData()
	{
		if (nodes != null)
		{
			foreach (ZNode n in nodes.Values)
			{
				if (n.unityOb != null)
				{
					Object.Destroy(n.unityOb);
				}
			}
		}
		nodes = new Dictionary<int, ZNode>();
		_rootNodes = null;
	}

	public void CleanupHierarchy()
	{
	}
	#endregion
}

using Mech3AxInterop;
using SimpleJSON;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

//the data of one world, kept between visits
//
//read from <zbd>/<world>/ (each archive a JSON object of entry name -> content; coordinates as the game's, mirrored
//on X like the meshes when Main.mirrorData is set):
//  gamez.zbd   "nodes": [ {"<NodeType>": {...}}, ... ] as Main.GenerateNode reads them; node 0 is the World node
//              ("partitions": rows of {x, y, ptr, unk}); a node with parent 0 and "area_partition" [column, row]
//              goes into that partition; Object3d "transformation" {rotation (radians), translation}, "mesh_index".
//              "meshes": [ {"vertices": [[x,y,z]...], "polygons": [ {"vertex_indices", "uv_coords", "texture_index"
//              (a material index)} ]} ] as Main.RawJsonZMeshes reads them; the front face winds so that
//              cross(v1 - v0, v2 - v0) points out.
//              "materials": [ {"Textured": {"texture": "name.tif"}} | {"Colored": {"color": [r, g, b]}} ]
//  rtexture.zbd  the world's textures (Main.LoadTextures)
//  anim.zbd    the world animations, name -> {"activation": AnimActivation name, "health", "anim_root": node,
//              "nodes": [node...], "sequences": [ {"activation": SeqActivation name, "events": [ {"ObjectActiveState":
//              {"node", "state"}} ]} ]} (AnimDef)
//  reader.zbd  the world's reader blocks: "world" (ZRD tree, <m1|m4>/fog/{color,range,altitude}), "reg_ionet_<world>",
//              "ainet*" (AI nets), "region*" (regions)
//  <mission>.zbd (readerm1...) the mission's reader blocks, among them "waynet_<n>"
//a net is a ZRD tree: [ [ "nodes", [ "<name>", [x, y, z], ... ], "connections", [ [i, j], ... ] ] ] (node indices)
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

	//the net in block name, null when there is none
	public static AStar.Net LoadNetPath(Wrapper.RawDataBlock[] readerData, string name)
	{
		Wrapper.RawDataBlock block = Wrapper.GetBlockEntry(readerData, name);
		if (block == null)
		{
			return null;
		}

		JSONNode top = JSONNode.Parse(block.dataAsText)[0];
		AStar.Net net = new AStar.Net();
		net.name = name;
		List<AStar.Node> byIndex = new List<AStar.Node>();
		JSONNode jNodes = ZMechDFN.ZRDnode(top, "nodes");
		if (jNodes != null)
		{
			for (int i = 0; i + 1 < jNodes.Count; i += 2)
			{
				JSONNode p = jNodes[i + 1];
				Vector3 pos = new Vector3(p[0], p[1], p[2]);
				if (Main.mirrorData)
				{
					pos = Vector3.Reflect(pos, Vector3.right);
				}
				AStar.Node node = new AStar.Node(net, pos);
				node.name = jNodes[i].Value;
				node.hasCoordinates = true;
				net.nodes.AddLast(node);
				byIndex.Add(node);
			}
		}

		JSONNode jCons = ZMechDFN.ZRDnode(top, "connections");
		if (jCons != null)
		{
			foreach (JSONNode c in jCons)
			{
				int a = c[0].AsInt;
				int b = c[1].AsInt;
				if (a >= 0 && b >= 0 && a < byIndex.Count && b < byIndex.Count && a != b)
				{
					byIndex[a].neighbors.AddLast(byIndex[b]);
					byIndex[b].neighbors.AddLast(byIndex[a]);
					net.connections.AddLast(new AStar.Connection { a = byIndex[a], b = byIndex[b] });
				}
			}
		}
		return net;
	}

	private string _worldName;
	private string _missionName;
	private Wrapper.RawDataBlock[] _worldReaderData = new Wrapper.RawDataBlock[0];

	public ZRoot(string world)
	{
		_worldName = world;
		Wrapper.RawDataBlock[] gamez = ReadArchive("gamez.zbd");
		materialsJS = Text(gamez, "materials");
		nodesJS = Text(gamez, "nodes");
		meshesJS = Text(gamez, "meshes");
		animData = ReadArchive("anim.zbd");
		_worldReaderData = ReadArchive("reader.zbd");
		rawWorldReaderData = _worldReaderData;
	}

	private Wrapper.RawDataBlock[] ReadArchive(string fileName)
	{
		if (Main.reader != null && Main.reader.mech3ZbdLocation != null)
		{
			string path = Path.Combine(Path.Combine(Main.reader.mech3ZbdLocation, _worldName), fileName);
			if (File.Exists(path))
			{
				Wrapper.ReaderMain(null, path);
				if (Wrapper.dataBlock != null)
				{
					return Wrapper.dataBlock.ToArray();
				}
			}
		}
		return new Wrapper.RawDataBlock[0];
	}

	private static string Text(Wrapper.RawDataBlock[] blocks, string name)
	{
		Wrapper.RawDataBlock b = Wrapper.GetBlockEntry(blocks, name);
		return b != null ? b.dataAsText : null;
	}

	//setting it reads the mission's reader file: readerMFile, and its blocks after the world's in rawWorldReaderData
	public string missionName
	{
		get { return _missionName; }
		set
		{
			_missionName = value;
			readerMFile = null;
			rawWorldReaderData = _worldReaderData;
			if (!string.IsNullOrEmpty(value))
			{
				Wrapper.RawDataBlock[] mission = ReadArchive(value + ".zbd");
				if (mission.Length > 0)
				{
					readerMFile = mission[0];
					List<Wrapper.RawDataBlock> all = new List<Wrapper.RawDataBlock>(_worldReaderData);
					all.AddRange(mission);
					rawWorldReaderData = all.ToArray();
				}
			}
		}
	}

	public Wrapper.RawDataBlock readerMFile;
	public Wrapper.RawDataBlock[] rawWorldReaderData;
	//anim.zbd, one block per animation
	public Wrapper.RawDataBlock[] animData;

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

	//drops the nets of that type (also those computed, like InOut's) and reads them again from the reader blocks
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

		string prefix = netType == AStar.Net.NetType.Region ? "region" : "ainet";
		if (netType == AStar.Net.NetType.Region && reg_ionet != null)
		{
			list.AddLast(reg_ionet);
		}
		if (rawWorldReaderData != null && netType != AStar.Net.NetType.WayNet)
		{
			foreach (Wrapper.RawDataBlock b in rawWorldReaderData)
			{
				if (b.onlyFileName != null && b.onlyFileName.StartsWith(prefix))
				{
					AStar.Net net = LoadNetPath(rawWorldReaderData, b.fileName);
					net.netType = netType;
					list.AddLast(net);
				}
			}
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

	//puts the node objects left at the top (Light, Display...) under the World node, so the world is one tree
	public void CleanupHierarchy()
	{
		ZNode worldNode = null;
		foreach (ZNode n in nodes.Values)
		{
			if (n.nodeType == ZNode.NodeType.World && n.unityOb != null)
			{
				worldNode = n;
				break;
			}
		}
		if (worldNode != null)
		{
			foreach (ZNode n in nodes.Values)
			{
				if (n != worldNode && n.unityOb != null && n.unityOb.transform.parent == null)
				{
					n.unityOb.transform.SetParent(worldNode.unityOb.transform, true);
				}
			}
		}
	}
	#endregion
}

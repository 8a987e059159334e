using SimpleJSON;
using System.Collections.Generic;
using System.Linq;

//mechlib models as JSON, cached by name, and their meshes
public class JsonZmesh
{
	private static Dictionary<string, JSONNode> _cache = new Dictionary<string, JSONNode>();

	public static JSONNode FromID(string id)
	{
		JSONNode ret = null;
		if (id != null)
		{
			_cache.TryGetValue(id, out ret);
		}
		return ret;
	}

	public static void Register(JSONNode model, string id)
	{
		if (id != null && model != null)
		{
			_cache[id] = model;
		}
	}

	//the baked meshes of a model's "meshes", at their index in it
	public static ZMesh[] Meshes(JSONNode model)
	{
		JSONNode jMeshes = model["meshes"];
		if (jMeshes == null)
		{
			return new ZMesh[0];
		}

		Dictionary<int, ZMesh> read = Main.RawJsonZMeshes(jMeshes);
		ZMesh[] ret = new ZMesh[jMeshes.Count];
		foreach (KeyValuePair<int, ZMesh> m in read)
		{
			if (m.Value.polygons == null)
			{
				m.Value.polygons = new ZPolygon[0];
			}
			ret[m.Key] = m.Value;
		}

		ZMesh[] found = read.Values.ToArray();
		Main.CleanupRawMeshes(found);
		Main.BakeMeshes(found);
		return ret;
	}
}

/*
 * Turns a node's flag data into named booleans. An object sets each key whose value reads true,
 * and an array sets each listed name. A null node or any other JSON kind leaves every flag false.
 */
using SimpleJSON;
using System;
using System.Reflection;

[Serializable]
public class ZNodeBitFlags
{
	public bool active;
	public bool altitude_surface;
	public bool intersect_surface;
	public bool intersect_bbox;
	public bool proximity;
	public bool landmark;
	public bool unk08;
	public bool has_mesh;
	public bool unk10;
	public bool terrain;
	public bool can_modify;
	public bool clip_to;
	public bool tree_valid;
	public bool id_zone_check;
	public bool unk25;
	public bool unk28;

	//reads {"flag_name": true, ...} or ["FLAG_NAME", ...]
	public static ZNodeBitFlags FromJSONNode(JSONNode node)
	{
		ZNodeBitFlags ret = new ZNodeBitFlags();
		if (node != null)
		{
			if (node.Tag == JSONNodeType.Object)
			{
				foreach (string key in node.Keys)
				{
					if (node[key].AsBool)
					{
						ret.Set(key);
					}
				}
			}
			else if (node.Tag == JSONNodeType.Array)
			{
				foreach (JSONNode name in node)
				{
					ret.Set(name);
				}
			}
		}
		return ret;
	}

	private void Set(string flagName)
	{
		if (!string.IsNullOrEmpty(flagName))
		{
			// Lowercasing lets "HAS_MESH" find has_mesh. A name with no matching bool field is
			// skipped without error.
			FieldInfo field = typeof(ZNodeBitFlags).GetField(flagName.ToLowerInvariant(), BindingFlags.Public | BindingFlags.Instance);
			if (field != null && field.FieldType == typeof(bool))
			{
				field.SetValue(this, true);
			}
		}
	}
}

using SimpleJSON;
using UnityEngine;

public class ZNode
{
	//names as the node data's keys
	public enum NodeType
	{
		Empty,
		Object3d,
		Display,
		Light,
		Lod,
		World,
		Camera,
		Window
	}

	public NodeType abstractNodeType;
	//ZEmpty, ZObject3D, ZDisplay, ZLight, ZLod, ZWorld, or the JSONNode of another kind
	public object obj;
	public int realIndex;
	public GameObject unityOb;

	public NodeType nodeType
	{
		get { return abstractNodeType; }
	}

	public ZEmpty empty
	{
		get { return obj as ZEmpty; }
	}

	public ZObject3D object3D
	{
		get { return obj as ZObject3D; }
	}

	public ZDisplay display
	{
		get { return obj as ZDisplay; }
	}

	public ZLight light
	{
		get { return obj as ZLight; }
	}

	public ZWorld zWorld
	{
		get { return obj as ZWorld; }
	}

	//the node's own name, else its kind
	public string name
	{
		get
		{
			string ret = null;
			if (obj is ZEmpty)
			{
				ret = empty.name;
			}
			else if (obj is ZObject3D)
			{
				ret = object3D.name;
			}
			else if (obj is ZLod)
			{
				ret = (obj as ZLod).name;
			}
			else if (obj is ZWorld)
			{
				ret = zWorld.name;
			}
			else if (obj is JSONNode && (obj as JSONNode)["name"] != null)
			{
				ret = (obj as JSONNode)["name"];
			}

			if (ret == null)
			{
				ret = abstractNodeType.ToString();
			}
			return ret;
		}
	}

	//index of the parent node, -1 for none
	public int parent
	{
		get
		{
			if (obj is ZEmpty)
			{
				return empty.parent;
			}
			if (obj is ZObject3D)
			{
				return object3D.parent;
			}
			if (obj is ZLod)
			{
				return (obj as ZLod).parent;
			}
			if (obj is JSONNode && (obj as JSONNode)["parent"] != null)
			{
				return (obj as JSONNode)["parent"];
			}
			return -1;
		}
	}
}

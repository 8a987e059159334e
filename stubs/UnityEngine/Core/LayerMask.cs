// Stand-in for the Unity engine: LayerMask and the project's named layers.
namespace UnityEngine
{
	public struct LayerMask
	{
		// The project's layers (Tags and Layers settings).
		internal static readonly string[] layerNames = new string[32];
		static LayerMask()
		{
			layerNames[0] = "Default"; layerNames[1] = "TransparentFX"; layerNames[2] = "Ignore Raycast";
			layerNames[4] = "Water"; layerNames[5] = "UI";
			layerNames[8] = "NonWalkable"; layerNames[9] = "Mech"; layerNames[10] = "DamageCollider";
		}

		int m_Mask;
		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? layerNames[layer] ?? "" : ""; }
		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < 32; i++) if (layerNames[i] == layerName) return i;
			return -1;
		}
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (var n in layerNames)
			{
				int l = NameToLayer(n);
				if (l != -1) mask |= 1 << l;
			}
			return mask;
		}
	}
}

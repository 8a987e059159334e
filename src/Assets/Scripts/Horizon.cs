/*
 * Finds the "horscroll" child, turns off mesh colliders, and gives the materials of "horscroll"
 * and its sibling meshes sky or horizon shaders. Each LateUpdate it recenters on the main camera
 * at scale 2, so the sky globe follows the view, in edit mode too.
 */
using UnityEngine;
using Mech3DotNet;


/// <summary>
/// A backup/conjunction system for the sky and horizon.
/// </summary>
[ExecuteInEditMode]
public class Horizon : MonoBehaviour
{
	public Horizon()
	{
	}
	
	void Start()
	{
		Transform horscroll = Main.FindByName(this.transform, "horscroll");
		Main.DisableAllMeshColliders(this.transform);
		
		if (horscroll)
		{
			// Looping over the parent covers "horscroll" and every sibling mesh beside it.
			foreach(Transform tr in horscroll.parent)
			{
				MeshRenderer meshRenderer = tr.gameObject.GetComponent<MeshRenderer>();
				if (meshRenderer)
				{
				Material[] mats = meshRenderer.materials;
				if (mats != null)
				{
					int ind = 0;
					foreach(Material mtl in mats)
					{
					switch (tr.gameObject.name)
					{
						case "horscroll":
							mtl.shader = Shader.Find("UnMech3/Effects/Mech3_Sky");
							break;
						default:
							//the terrain's horizon.
							//unlighted, untextured. mostly.
							if (ind > 0)
							{
								mtl.shader = Shader.Find("UnMech3/Effects/UnlitScroll");
							}
							else
							{
								mtl.shader = Shader.Find("UnMech3/Effects/Mech3_SkyHorizon");
							}
							break;
					}
						// Render queue 0 draws these materials before the rest of the scene, so
						// the sky stays behind it.
						mtl.renderQueue = 0;
						ind++;
					}
				}
				meshRenderer.materials = mats;
				}
			}
		}
	}
	
	void Update()
	{
	}
	
	void LateUpdate()
	{
		Camera cam = Camera.main;
		
		if (cam)
		{
			//move the horizon globe to the camera each time.
			this.transform.position = cam.transform.position;
			this.transform.localScale = Vector3.one * 2;
		}
	}
}

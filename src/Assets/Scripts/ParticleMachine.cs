/*
 * Builds and hands out the game's visual and audio effects: bullets, sparks, fire, smoke,
 * explosions, shockwaves and missile trails, plus a few hit sounds. Most effects follow one
 * pattern: a static field caches a hidden, inactive template, built on first read from a Resources
 * prefab or a primitive. That template gets a material textured from the world manifest in
 * Main.reader, and each later read clones it and activates the clone. The Quick methods wrap these
 * clones, set lifetimes with timed Destroy calls, and stack extra effects as children when
 * fullGraphics is true. All state is static, so the world's textures must be loaded before the
 * first read.
 */
using UnityEngine;
using System.Collections.Generic;


public class ParticleMachine 
{
	//this is for reusing already created bullets
	private static List<GameObject> _bulletPool;
	
	/// <summary>
	/// Created empty on first read, so it never returns null; newBullet takes items from index 0
	/// and hands them out again instead of making new clones.
	/// </summary>
	public static List<GameObject> bulletPool {
			
			get {
					if(_bulletPool==null)
						{
							_bulletPool = new List<GameObject>();
						}
					return _bulletPool;
			}
	}
	
	//needed for any shaders.
	public static string m3shader_Add = "UnMech3/Particles/Additive";
	//This is used for tracer particle effects.
	public static string m3shader_AddBillboard = "UnMech3/Particles/Additive";
	
	private static Material _mat_bullet;
	public static Material mat_bullet
	{
		
		get
		{
			if(_mat_bullet==null)
			{
				_mat_bullet = new Material(Shader.Find(m3shader_AddBillboard));
				ZTexture sparkTexture = null;
				// TryGetValue leaves sparkTexture null on a miss, so a missing texture skips the
				// SetTexture calls instead of failing, but the untextured material is still cached
				// and the lookup is not tried again.
				Main.reader.world.manifestTextures.TryGetValue("spark_part",out sparkTexture);
				if(sparkTexture!=null)
				{
					_mat_bullet.SetTexture("_MainTex", sparkTexture.texture);
					_mat_bullet.SetColor("_TintColor",Color.white);
				}
			}
			return _mat_bullet;
		}
	}
	private static GameObject _bullet;
	/// <summary>
	/// Template bullet: a sphere without a collider that carries the spark material, with two
	/// stretched spheres as a crossed trail. It is deactivated once built, so it never renders
	/// itself and only serves as the source for newBullet clones.
	/// </summary>
	public static GameObject bullet
	{
		get
		{
			if(_bullet==null)
			{
				//we use a auto created sphere for the bullet and its trail.
				_bullet = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				// The collider is removed at once with DestroyImmediate so the visual sphere takes
				// no part in physics.
				GameObject.DestroyImmediate(_bullet.GetComponent<SphereCollider>());
				_bullet.GetComponent<MeshRenderer>().material = mat_bullet; //this is our impact spark particle.
				Material trailMaterial = new Material(Shader.Find(m3shader_Add));
				ZTexture trailTexture = null;
				Main.reader.world.manifestTextures.TryGetValue("red_starburst",out trailTexture);
				if(trailTexture!=null)
				{
					// Repeat wrap is set on the texture object held by the manifest, so it also
					// applies to every other user of red_starburst.
					trailTexture.texture.wrapMode = TextureWrapMode.Repeat;
					trailMaterial.SetTexture("_MainTex", trailTexture.texture);
					trailMaterial.SetColor("_TintColor",Color.white);
				}
				GameObject trail = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				GameObject.DestroyImmediate(trail.GetComponent<SphereCollider>());
				trail.GetComponent<MeshRenderer>().material = trailMaterial;
				trail.transform.SetParent(_bullet.transform);
				// A unit sphere scaled to 6 by 0.75 by 0.75 becomes a long thin ellipsoid; moved 3
				// along z and then turned -90 about y, its long axis lies on the parent's z axis
				// and spans z = 0 to z = 6.
				trail.transform.localScale = new Vector3(6,0.75f,0.75f);
				trail.transform.Translate(0,0,3);
				trail.transform.Rotate(0,-90,0);
				
				GameObject crossTrail = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				GameObject.DestroyImmediate(crossTrail.GetComponent<SphereCollider>());
				crossTrail.GetComponent<MeshRenderer>().material = trailMaterial;
				crossTrail.transform.SetParent(_bullet.transform);
				crossTrail.transform.localScale = new Vector3(6,0.75f,0.75f);
				crossTrail.transform.Translate(0,0,3);
				crossTrail.transform.Rotate(0,-90,0);
				// Same shape and placement as trail, then spun 90 degrees about its own long axis,
				// so the two stretched spheres cross each other.
				crossTrail.transform.Rotate(90,0,0,Space.Self);
				_bullet.SetActive(false);
			}
			return _bullet;
		}
	}
	
	/// <summary>
	/// Reuses the first pooled object when there is one, otherwise clones the bullet template. A
	/// pooled entry that was destroyed compares equal to null under Unity's overloaded ==, so it is
	/// dropped from the pool and a fresh clone is made instead. The result is activated on both
	/// paths, since the template is inactive and its clones copy that state.
	/// </summary>
	public static GameObject newBullet
	{
		get
		{
			GameObject g = null;
			if(bulletPool.Count>0) {
				g = bulletPool[0];
				bulletPool.RemoveAt(0);
			}
			if(g==null) {
				g = GameObject.Instantiate(bullet);
			}
			g.SetActive(true);
			return g;
		}
	}
	
	private static ZSound _snd_limbLoss;
	/// <summary>
	/// Loaded on first read and cached; if the load yields null, the next read tries again.
	/// </summary>
	public static ZSound snd_limbLoss
	{
		get
		{
			if(_snd_limbLoss==null)
			{
				_snd_limbLoss = ZSound.FromFile("mech_losslimb");
			}
			return _snd_limbLoss;
		}
	}
	
	private static ZSound _snd_ppcHit;
	/// <summary>
	/// Same lazy caching as snd_limbLoss, but loaded through Mech.QuickSoundLoad with a set folder
	/// rather than through ZSound.FromFile.
	/// </summary>
	public static ZSound snd_ppcHit
	{
		get
		{
			if(_snd_ppcHit==null)
			{
				_snd_ppcHit = Mech.QuickSoundLoad("snd_ppc_hit", "SETS/common");
			}
			return _snd_ppcHit;
		}
	}
	
	private static ZSound _snd_lrmHit;
	public static ZSound snd_lrmHit
	{
		get
		{
			if(_snd_lrmHit==null)
			{
				_snd_lrmHit = ZSound.FromFile("wep_lrm_hit");
			}
			return _snd_lrmHit;
		}
	}
	
	/// <summary>
	/// Filled together with the mesh below; the shockwave1 template reads it when it builds its
	/// material.
	/// </summary>
	private static Texture2D _shockwave1Texture;
	private static Mesh _shockwave1Mesh;
	public static Mesh shockwave1Mesh
	{
		get
		{
			// Stays null until the world is loaded and has a shockwave01.flt root node with a
			// built Unity object; nothing is cached on a miss, so each read repeats the lookup
			// until it succeeds.
			if(_shockwave1Mesh == null && reader != null && reader.world !=null)
			{
				ZNode n = null;
				reader.world.rootNodes.TryGetValue("shockwave01.flt",out n);
				if(n!=null && n.unityOb!=null)
				{
					// The mesh and texture come from the node's first child: its shared mesh and
					// the main texture of its shared material.
					Transform t = n.unityOb.transform.GetChild(0);
					if (t !=null)
					{
						_shockwave1Mesh = t.gameObject.GetComponent<MeshFilter>().sharedMesh;
						_shockwave1Texture = (Texture2D)t.gameObject.GetComponent<MeshRenderer>().sharedMaterial.mainTexture;
					}
				}
			}
			return _shockwave1Mesh;
		}
	}
	
	private static Texture2D _shockwave2Texture;
	private static Mesh _shockwave2Mesh;
	/// <summary>
	/// Same lookup and caching as shockwave1Mesh, against the shockwave02.flt node.
	/// </summary>
	public static Mesh shockwave2Mesh
	{
		get
		{
			if(_shockwave2Mesh == null && reader != null && reader.world !=null)
			{
				ZNode n = null;
				reader.world.rootNodes.TryGetValue("shockwave02.flt",out n);
				if(n!=null && n.unityOb!=null)
				{
					Transform t = n.unityOb.transform.GetChild(0);
					if (t !=null)
					{
						_shockwave2Mesh = t.gameObject.GetComponent<MeshFilter>().sharedMesh;
						_shockwave2Texture = (Texture2D)t.gameObject.GetComponent<MeshRenderer>().sharedMaterial.mainTexture;
					}
				}
			}
			return _shockwave2Mesh;
		}
	}
	
	private static GameObject _mtrailsmoke;
	/// <summary>
	/// As with the particle accessors that follow, the first read builds an inactive template from
	/// the prefab with a new material, and every read returns a fresh active clone that persists
	/// until something destroys it. Here the wsmok1 texture is drawn alpha-blended.
	/// </summary>
	public static GameObject mtrailsmoke {
		
		 get
		 {
			if(_mtrailsmoke==null)
			{
				_mtrailsmoke = GameObject.Instantiate(Resources.Load("Prefabs/Particles/mtrailsmoke") as GameObject);
				ParticleSystemRenderer pr = _mtrailsmoke.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Alpha Blended"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["wsmok1"].texture);
				pr.material = m;
				_mtrailsmoke.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_mtrailsmoke);
			
			g.name = "mtrailsmoke";
			g.SetActive(true);
			return g;
		}
	}
	
	private static GameObject _mtrailfire;
	/// <summary>
	/// Uses the same wsmok1 texture as mtrailsmoke but with the additive shader, so the puffs add
	/// light rather than blending over what is behind them.
	/// </summary>
	public static GameObject mtrailfire {
		
		 get
		 {
			if(_mtrailfire==null)
			{
				_mtrailfire = GameObject.Instantiate(Resources.Load("Prefabs/Particles/mtrailfire") as GameObject);
				ParticleSystemRenderer pr = _mtrailfire.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Additive"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["wsmok1"].texture);
				pr.material = m;
				_mtrailfire.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_mtrailfire);
			
			g.name = "mtrailfire";
			g.SetActive(true);
			return g;
		}
	}
	
	private static GameObject _shockwave1;
	public static GameObject shockwave1 {
		
		 get
		 {
			// When the shockwave mesh is not available yet, an empty GameObject is returned
			// instead, so callers still get an object to place and destroy.
			if(shockwave1Mesh != null)
				{
				if(_shockwave1==null)
				{
					_shockwave1 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/shockwave1") as GameObject);
					ParticleSystemRenderer pr = _shockwave1.GetComponent<ParticleSystemRenderer>();
					Material m = new Material( Shader.Find("Particles/Additive"));
					// Mesh render mode makes each particle draw the shockwave mesh instead of a
					// flat billboard.
					pr.renderMode = ParticleSystemRenderMode.Mesh;
					pr.mesh = shockwave1Mesh;
					pr.material = m;
					m.SetTexture("_MainTex", _shockwave1Texture);
					_shockwave1.SetActive(false);
				}
				GameObject g = GameObject.Instantiate(_shockwave1);
				
				g.name = "sWave1";
				g.SetActive(true);
				return g;
			}
				else
				{
					return new GameObject();	
				}
		}
	}
	
	private static GameObject _shockwave2;
	public static GameObject shockwave2 {
		
		 get
		 {

			// Same fallback to an empty GameObject as shockwave1 while shockwave02.flt is not
			// loaded.
			if(shockwave2Mesh != null)
			{
				if(_shockwave2==null)
				{
					_shockwave2 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/shockwave2") as GameObject);
					ParticleSystemRenderer pr = _shockwave2.GetComponent<ParticleSystemRenderer>();
					Material m = new Material( Shader.Find("Particles/Additive"));
					pr.renderMode = ParticleSystemRenderMode.Mesh;
					pr.mesh = shockwave2Mesh;
					pr.material = m;
					m.SetTexture("_MainTex", _shockwave2Texture);
					_shockwave2.SetActive(false);
				}
				GameObject g = GameObject.Instantiate(_shockwave2);

				g.name = "sWave2";
				g.SetActive(true);
				return g;
			}
			else
			{
				return new GameObject();	
			}
		}
	}
	
	private static GameObject _sparks1;
	public static GameObject sparks1
	{
		get
		{
			if(_sparks1==null)
			{
				_sparks1 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
				ParticleSystemRenderer pr = _sparks1.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Additive"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part"].texture);
				pr.material = m;
				_sparks1.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_sparks1);
			
			g.name = "sparks1";
			g.SetActive(true);
			return g;
		}
	}
	
	private static GameObject _sparks2;
	/// <summary>
	/// sparks2 to sparks5 clone the same sparks1 prefab; only the manifest texture differs.
	/// </summary>
	public static GameObject sparks2
	{
		get
		{
			if(_sparks2==null)
			{
				_sparks2 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
				ParticleSystemRenderer pr = _sparks2.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Additive"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part2"].texture);
				pr.material = m;
				_sparks2.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_sparks2);
			
			g.name = "sparks2";
			g.SetActive(true);
			return g;
		}
	}
	
	private static GameObject _sparks3;
	public static GameObject sparks3
	{
		get
		{
			if(_sparks3==null)
			{
				_sparks3 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
				ParticleSystemRenderer pr = _sparks3.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Additive"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part3"].texture);
				pr.material = m;
				_sparks3.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_sparks3);
			
			g.name = "sparks3";
			g.SetActive(true);
			return g;
		}
	}
	
	private static GameObject _sparks4;
	public static GameObject sparks4
	{
		get
		{
			if(_sparks4==null)
			{
				_sparks4 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
				ParticleSystemRenderer pr = _sparks4.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Additive"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part4"].texture);
				pr.material = m;
				_sparks4.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_sparks4);
			
			g.name = "sparks4";
			g.SetActive(true);
			return g;
		}
	}
	
	private static GameObject _sparks5;
	public static GameObject sparks5
	{
		get
		{
			if(_sparks5==null)
			{
				_sparks5 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
				ParticleSystemRenderer pr = _sparks5.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Additive"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part5"].texture);
				pr.material = m;
				_sparks5.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_sparks5);
			
			g.name = "sparks5";
			g.SetActive(true);
			return g;
		}
	}
	
	
	
	private static GameObject _explosion1;
	/// <summary>
	/// Smoke-textured, alpha-blended layer that QuickExplosion adds on top of explosion2 at full
	/// graphics.
	/// </summary>
	public static GameObject explosion1 {
		
		 get
		 {
			if(_explosion1==null)
			{
				_explosion1 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/explosion1") as GameObject);
				ParticleSystemRenderer pr = _explosion1.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Alpha Blended"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["wsmok1"].texture);
				pr.material = m;
				_explosion1.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_explosion1);
			
			g.name = "expl1";
			g.SetActive(true);
			return g;
		}
	}
	
	private static GameObject _explosion2;
	/// <summary>
	/// Additive fire_f09 layer that both QuickExplosion and QuickFireExplosion start from.
	/// </summary>
	public static GameObject explosion2 {
		
		 get
		 {
			if(_explosion2==null)
			{
				_explosion2 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/explosion2") as GameObject);
				ParticleSystemRenderer pr = _explosion2.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Additive"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["fire_f09"].texture);
				pr.material = m;
				_explosion2.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_explosion2);
			
			g.name = "expl2";
			g.SetActive(true);
			return g;
		}
	}
	
	private static GameObject _missileBurst;
	public static GameObject missileBurst {
		
		 get
		 {
			if(_missileBurst==null)
			{
				_missileBurst = GameObject.Instantiate(Resources.Load("Prefabs/Particles/missileburst") as GameObject);
				ParticleSystemRenderer pr = _missileBurst.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Additive"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["point_flare"].texture);
				pr.material = m;
				// The same material is used for the particles and for their trails.
				pr.trailMaterial = m;
				_missileBurst.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_missileBurst);
			
			g.name = "mBurst";
			g.SetActive(true);
			return g;
		}
	}
	
	private static GameObject _sizzle1;
	public static GameObject sizzle1 {
		
		 get
		 {
			if(_sizzle1==null)
			{
				_sizzle1 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/sizzle1") as GameObject);
				ParticleSystemRenderer pr = _sizzle1.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Additive"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part3"].texture);
				pr.material = m;
				pr.trailMaterial = m;
				_sizzle1.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_sizzle1);
			
			g.name = "sizzle1";
			g.SetActive(true);
			return g;
		}
	}
	
	private static GameObject _fireTemplate;
	public static GameObject fireTemplate {
		
		 get
		 {
			if(_fireTemplate==null)
			{
				_fireTemplate = GameObject.Instantiate(Resources.Load("Prefabs/Particles/Fire1") as GameObject);
				ParticleSystemRenderer pr = _fireTemplate.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Additive"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["fire_f09"].texture);
				pr.material = m;
				_fireTemplate.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_fireTemplate);
			
			g.name = "fire1";
			g.SetActive(true);
			return g;
		}
	}
	
	private static GameObject _flamerTemplate;
	public static GameObject flamerTemplate {
		
		 get
		 {
			if(_flamerTemplate==null)
			{
				_flamerTemplate = GameObject.Instantiate(Resources.Load("Prefabs/Particles/flamerFire") as GameObject);
				ParticleSystemRenderer pr = _flamerTemplate.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Additive"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["wtsmoke1"].texture);
				pr.material = m;
				_flamerTemplate.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_flamerTemplate);
			
			g.name = "fire1";
			g.SetActive(true);
			return g;
		}
	}
	
	private static GameObject _ppcSparkTrailTemplate;
	public static GameObject ppcSparkTrailTemplate {
		
		 get
		 {
			if(_ppcSparkTrailTemplate==null)
			{
				_ppcSparkTrailTemplate = GameObject.Instantiate(Resources.Load("Prefabs/Particles/ppcsparks") as GameObject);
				ParticleSystemRenderer pr = _ppcSparkTrailTemplate.GetComponent<ParticleSystemRenderer>();
				Material m = new Material( Shader.Find("Particles/Additive"));
				m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part3"].texture);
				pr.material = m;
				_ppcSparkTrailTemplate.SetActive(false);
			}
			GameObject g = GameObject.Instantiate(_ppcSparkTrailTemplate);
			
			g.name = "fire1";
			g.SetActive(true);
			return g;
		}
	}
	
	/// <summary>
	/// Returns a new fire clone. With the default infinite life it keeps looping, since loop is
	/// only changed for finite values. A finite life turns looping off and schedules destruction 10
	/// seconds after that life: for example, life 5 plays one 5 second cycle and the object is
	/// removed at 15 seconds, after the last particles have had time to finish.
	/// </summary>
	public static GameObject QuickFire(float life = float.PositiveInfinity) //for infinite.
	{
		GameObject g = fireTemplate;
		ParticleSystem ps = g.GetComponent<ParticleSystem>();
		// Unity does not allow changing duration while a particle system is playing, so the system
		// is stopped before main.duration is set.
		if(ps.isPlaying)
			{
				ps.Stop();
			}
		ParticleSystem.MainModule pm = ps.main;
		pm.duration = life;
		if(life < float.PositiveInfinity) {
			pm.loop = false;
			GameObject.Destroy(g,life + 10);
		}
		ps.Play();
		return g;
	}
	
	/// <summary>
	/// Same life and destruction rules as QuickFire, applied to a flamer clone.
	/// </summary>
	public static GameObject QuickFlamer(Color color, float life = float.PositiveInfinity) //for infinite.
	{
		GameObject g = flamerTemplate;

		ParticleSystem ps = g.GetComponent<ParticleSystem>();
		if(ps.isPlaying)
			{
				ps.Stop();
			ParticleSystem.MainModule pm = ps.main;
			pm.startColor = color;
			}
		ParticleSystem.MainModule pm2 = ps.main;
		pm2.duration = life;
		if(life < float.PositiveInfinity) {
			pm2.loop = false;
			GameObject.Destroy(g,life + 10);
		}
		ps.Play();
		return g;
	}
	
	public static GameObject QuickPPCTrailSparks()
	{
		return ppcSparkTrailTemplate;
	}
	
	public static GameObject QuickMissileBurst()
	{
		return missileBurst;
	}
	
	public static GameObject QuickSizzle()
	{
		return sizzle1;
	}

	/// <summary>
	/// explosion2 is the base effect; at full graphics an explosion1 clone is made its child, so
	/// the timed 2 second Destroy of the parent removes both. With autoDel false the caller has to
	/// destroy it.
	/// </summary>
	public static GameObject QuickExplosion(bool autoDel=true)
	{
		GameObject g = explosion2;
		if(fullGraphics)
			explosion1.transform.SetParent(g.transform);
		if(autoDel)
			GameObject.Destroy(g,2.0f);
		return g;
	}
	
	/// <summary>
	/// Three sparks3 clones at full graphics, one otherwise. The two children get no timers of
	/// their own and are destroyed with the parent after its 4 seconds.
	/// </summary>
	public static GameObject QuickPPCHit()
	{
		GameObject g = QuickSparks(3);
		if(fullGraphics)
		{
			GameObject g2 = QuickSparks(3,false);
			GameObject g3 = QuickSparks(3,false);
			g2.transform.SetParent(g.transform);
			g3.transform.SetParent(g.transform);
		}
		return g;
	}
	
	/// <summary>
	/// choose picks sparks1 to sparks5; any other value, such as 0 or 6, falls back to sparks1.
	/// </summary>
	public static GameObject QuickSparks(int choose = 1, bool autoDel=true)
	{
		GameObject g = null;
		switch (choose) {
		case 1:
			g = sparks1;
			break;
		case 2:
			g = sparks2;
			break;	
		case 3:
			g = sparks3;
			break;
		case 4:
			g = sparks4;
			break;
		case 5:
			g = sparks5;
			break;
		default:
			g = sparks1;
			break;
			
		}
		if(autoDel)
			GameObject.Destroy(g,4.0f);
		return g;
	}
	
	/// <summary>
	/// Same as QuickExplosion without the extra explosion1 layer.
	/// </summary>
	public static GameObject QuickFireExplosion(bool autoDel=true)
	{
		GameObject g = explosion2;
		if(autoDel)
			GameObject.Destroy(g,2.0f);
		return g;
	
	}
	
	/// <summary>
	/// The 0.75 second timer also applies to the empty fallback object returned while the mesh is
	/// missing.
	/// </summary>
	public static GameObject QuickShockwave1(bool autoDel=true)
	{
		GameObject g = shockwave1;
		if(autoDel)
			GameObject.Destroy(g,0.75f);
		return g;
	}
	
	public static GameObject QuickShockwave2(bool autoDel=true)
	{
		GameObject g = shockwave2;
		if(autoDel)
			GameObject.Destroy(g,0.75f);
		return g;
	}
	
	/// <summary>
	/// Returns a fire trail clone; at full graphics a smoke trail is centred on it as a child, and
	/// a point light is added to one trail in four.
	/// </summary>
	public static GameObject QuickMissileTrail()
	{
		GameObject g = mtrailfire;
		if(fullGraphics)
		{
			GameObject g2 = mtrailsmoke;
			g2.transform.SetParent(g.transform);
			g2.transform.localPosition = Vector3.zero;
			// missileLightLimiter counts the trails left before the next light: call 1 finds 0,
			// adds a light and sets 3; calls 2, 3 and 4 lower it to 2, 1 and 0; call 5 adds the
			// next light.
			if(missileLightLimiter==0)
			{
				UnityEngine.Light l = g.AddComponent<UnityEngine.Light>();
				l.type = LightType.Point; //we want point.
				l.range = 30;
				l.color = Color.white;
				missileLightLimiter = 3;
			} else {
				missileLightLimiter--;
			}

		}
		
		return g;
	}
	
	/// <summary>
	/// True only at quality level index 1; every other level, higher ones included, counts as
	/// reduced graphics.
	/// </summary>
	public static bool fullGraphics {
			get {
					return QualitySettings.GetQualityLevel()==1;
			}
	}
	
	/// <summary>
	/// Shared by all callers and only changed when fullGraphics is true, so lower quality levels
	/// leave the count where it was.
	/// </summary>
	public static int missileLightLimiter = 0;
	
	/// <summary>
	/// Shortcut to Main.reader; the shockwave mesh lookups check it for null, while the other
	/// accessors read Main.reader directly.
	/// </summary>
	public static Main reader {
		
		get {
				return Main.reader;
		}
	}
}

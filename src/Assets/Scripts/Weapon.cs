/*
 * Holds one mounted weapon. Its stats come through properties that prefer the loaded ammo's
 * blueprint over the weapon definition. Each frame, Update advances recharge, the recharge sound,
 * every live projectile and burst task, and the muzzle light. Fire checks readiness and ammo, then
 * queues a BurstFireTask for salvo and beam weapons or calls ProjectileDef.Shoot directly. Shots
 * and tasks flag themselves on the deletion lists while being iterated, and Update removes them
 * once both loops finish. Lights, sounds, materials and lists are created on first access and
 * reused.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class Weapon{
	private Light _muzzleLight;
	public Light muzzleLight{
		get{
			// Built on first use, parented at the fire point and starting dark. Firing code raises
			// the intensity and Update fades it back.
			if(_muzzleLight == null && firePoint != null)
			{
				GameObject lightObj = new GameObject("Muzzle Light");
				_muzzleLight = lightObj.AddComponent<Light>();

				_muzzleLight.type = LightType.Point;
				_muzzleLight.range = 120;
				_muzzleLight.color = new Color(1f, 0.82f, 0.25f, 1f);
				_muzzleLight.intensity = 0f;
				lightObj.transform.SetParent(firePoint.transform);
				lightObj.transform.localPosition = Vector3.zero;
			}
			return _muzzleLight;
		}
	}

	public float fireDelta{
		get{
			if(ammoDef!=null)
				return ammoDef.ammoFireDelta;
			else
				return 0f;
		}
	}

	/// <summary>
	/// Rounds of ballistic ammo are sized by per-shell damage through Main.Remap, with input 0.4 to
	/// 20 and output 0.25 to 1.5, and floored at 0.01. Everything else is size 1. MainSound picks
	/// the autocannon sound from this size.
	/// </summary>
	float bulletSize{
		get{
			float bSize = 1f;
			if(crit.usingAmmo!=null)
			{
				if(crit.usingAmmo.blueprint.specificType == CriticalBlueprint.SpecificType.BallisticAmmo)
				{
					float minRemap = 0.4f;
					float maxRemap = 20f;
					bSize = Main.Remap((ammoDef.blueprint.ammoDamage / (float)shellCount), minRemap , maxRemap , 0.25f , 1.5f);
					bSize = Mathf.Clamp(bSize , 0.01f , float.PositiveInfinity);
				}
			}
			return bSize;
		}
	}

	/// <summary>
	/// Predicts the mech's heat after the next shot. Ammo weapons pass shellCount to vHeat, and the
	/// others pass 1.
	/// </summary>
	public float heatIfFired{
		get{
			if(ammoDef!=null)
				return mechOwner.heat + def.vHeat(shellCount);
			else
				return mechOwner.heat + def.vHeat(1);
		}
	}

	/// <summary>
	/// The barrel points along its local -Z, so this is the angle between -Z and the aim point in
	/// the gun's local space.
	/// </summary>
	public bool GunCentered(float threshold = 5){
		if(mechOwner != null && firePoint != null)
		{
			Vector3 targetDir = firePoint.gun.InverseTransformPoint(mechOwner.aimPoint.position);
			if(Vector3.Angle(-Vector3.forward , targetDir) <= threshold)
				return true;
			else
				return false;
		}
		return false;
	}

	/// <summary>
	/// Limits a point to within threshold degrees of the barrel's -Z axis while keeping its
	/// distance from the gun. The gun transform is turned to compute this and restored before
	/// returning. A point 100 units away and 30 degrees off-axis, with threshold 5, comes back 100
	/// units away and 5 degrees off-axis.
	/// </summary>
	public Vector3 ClampFinalPoint(Vector3 inputCoordinate , float threshold = 5){
		if(firePoint!=null)
		{
			Quaternion barrelInitialQuaternion = firePoint.gun.rotation;
			firePoint.gun.forward = -firePoint.gun.forward;
			Quaternion reversedRotation = firePoint.gun.rotation;
			firePoint.gun.LookAt(inputCoordinate , firePoint.gun.up);
			Quaternion aimRotation = firePoint.gun.rotation;
			firePoint.gun.rotation = Quaternion.RotateTowards(reversedRotation , aimRotation , threshold);

			Vector3 localSpace = firePoint.gun.InverseTransformPoint(inputCoordinate);
			float dist = localSpace.magnitude;
			localSpace.x = 0;
			localSpace.y = 0;
			localSpace = localSpace.normalized * dist;
			localSpace = firePoint.gun.TransformPoint(localSpace);
			
			firePoint.gun.rotation = barrelInitialQuaternion;
			
			return localSpace;
			
		}
		return inputCoordinate;
	}
	
	public static Material material_gaussTrail = null;
	
	public static Material material_ppcTrail = null;
	
	public static Material material_plasmaTrail = null;
	
	private static Gradient _gradient_ppcTrail;
	/// <summary>
	/// Shared trail gradient: white throughout. Alpha rises from 0 to 1 over the first 1% of the
	/// trail, stays opaque until 75%, then falls to 0 at the end.
	/// </summary>
	public static Gradient gradient_ppcTrail{
		get{
			if(_gradient_ppcTrail == null)
			{
				_gradient_ppcTrail = new Gradient();
				GradientColorKey[] colorKeys = new GradientColorKey[2];
				GradientAlphaKey[] alphaKeys = new GradientAlphaKey[4];
				
				colorKeys[0].color = Color.white;
				colorKeys[0].time = 0f;
				colorKeys[1].color = Color.white;
				colorKeys[1].time = 1f;
				
				alphaKeys[0].alpha = 0;
				alphaKeys[0].time = 0;
				
				alphaKeys[1].alpha = 1;
				alphaKeys[1].time = 0.01f;
				
				alphaKeys[2].alpha = 1;
				alphaKeys[2].time = 0.75f;
				
				alphaKeys[3].alpha = 0;
				alphaKeys[3].time = 1;
				
				_gradient_ppcTrail.SetKeys(colorKeys , alphaKeys);
			}
			return _gradient_ppcTrail;
		}
	}
}

public partial class Weapon{
	public Critical crit;
	Critical _ammoDef;
	public Firepoint firePoint;
	float burstDelta = 0;
	public float recharge;
	public bool waitForFullRecharge = false;

	AudioSource audStream;
	public ZSound audStreamSingle;
	
	static ZSound _snd_mgun;
	static ZSound _snd_ac2;
	static ZSound _snd_ac5;
	static ZSound _snd_ac10;
	static ZSound _snd_ac20;
	static ZSound _snd_mortar;
	static ZSound _snd_flamer;

	AudioSource _recycleSound;

	public ProjectileDef soloBeam;
	LinkedList <ProjectileDef> _projectiles;
	LinkedList <ProjectileDef> _projectileDeletionPool;
	LinkedList <BurstFireTask> _burstFireTasks;
	LinkedList <BurstFireTask> _burstFireTaskDel;


	Mech _mechOwner;

	/// <summary>
	/// Returns null for a null critical. A new weapon starts with recharge 1, so it can fire at
	/// once.
	/// </summary>
	public static Weapon Mount(Critical wcrit , Firepoint nfirePoint){
		Weapon wep = null;
		if(wcrit!=null)
		{
			wep = new Weapon();
			wep.crit = wcrit;
			wep.firePoint = nfirePoint;
			wep.recharge = 1;
		}
		return wep;
	}

	public ZBallistic def{
		get{
			if(crit!=null)
			{
				return crit.blueprint.weaponDfn;
			}
			return null;
		}
	}

	/// <summary>
	/// Null for unlimited-ammo weapons even when ammo is loaded, which sends every ammo-dependent
	/// property back to the weapon definition.
	/// </summary>
	public Critical ammoDef{
		get{
			if(!crit.unlimitedAmmo)
			{
				return crit.usingAmmo;
			}
			return null;
		}
	}

	/// <summary>
	/// Ammo recoil and impact force are shared among projectiles, divided by projectilesPerShot
	/// with a floor of 1: recoil 12 with 4 projectiles gives 3.
	/// </summary>
	public float recoil{
		get{
			if(ammoDef != null)
				return ammoDef.blueprint.recoil / Mathf.Max(1 , ammoDef.blueprint.projectilesPerShot);
			else
				return def.recoil;
		}
	}

	public float impactForce{
		get{
			if(ammoDef != null)
				return ammoDef.blueprint.impactForce / Mathf.Max(1 , ammoDef.blueprint.projectilesPerShot);
			else
				return def.impact_force;
		}
	}

	/// <summary>
	/// Missile ammo overrides velocity and acceleration with its blueprint's customFloat6 and
	/// customFloat7.
	/// </summary>
	public float velocity{
		get{
			if(def != null)
			{
				if(ammoDef!=null)
				{
					if(ammoDef.blueprint.specificType == CriticalBlueprint.SpecificType.MissileAmmo)
					{
						return ammoDef.blueprint.customFloat6;
					}
				}
				return def.velocity;
			}
			return 0f;
		}
	}

	public float acceleration{
		get{
			if(def != null)
			{
				if(ammoDef!=null)
				{
					if(ammoDef.blueprint.specificType == CriticalBlueprint.SpecificType.MissileAmmo)
					{
						return ammoDef.blueprint.customFloat7;
					}
				}
				return def.acceleration;
			}
			return 0f;
		}
	}

	/// <summary>
	/// Shells per trigger pull: from the ammo for Gauss and bullet cannons, from the launcher for
	/// missile launchers, and 0 for all other types. BurstFireTask fires this many.
	/// </summary>
	public int shellCount{
		get{
			switch(crit.blueprint.specificType)
			{
				case CriticalBlueprint.SpecificType.GaussCannon:
				case CriticalBlueprint.SpecificType.BulletCannon:					
					if(ammoDef!=null)
						return ammoDef.blueprint.projectilesPerShot;
					else
						return 0;
				case CriticalBlueprint.SpecificType.MissileLauncher:
					return crit.blueprint.projectilesPerShot;
			}
			return 0;
		}
	}
	
	public object owner{
		get{
			if(crit!=null)
			{
				return crit.owner;
			}
			return null;
		}
	}

	/// <summary>
	/// Recharge gained per second. Beams refill in u_recharge_time seconds, so 4 s gives 0.25 per
	/// second; other weapons use recycleRate directly.
	/// </summary>
	public float recycleSpeed{
		get{
			if(def.beam != null)
			{
				return 1f / def.u_recharge_time;
			}
			return  def.recycleRate;
		}
	}

	public float laserFireTime{
		get{
			if(def.beam != null)
			{
				return def.u_fire_time;
			}
			return 1;
		}
	}

	public void Fire(){
		// Does nothing unless the critical works, recharge is full and there is a fire point.
		// Salvo and beam weapons without an active beam spend one round, unless ammo is unlimited,
		// and start a burst. While a beam is active, further calls only set laserFiring on the
		// tasks and keep the stream sound going.
		if(crit.functional && recharge >= 1 && firePoint!=null)
		{
			if(def.salvo != null || def.beam != null)
			{
				if(soloBeam == null)
				{
					if(!waitForFullRecharge)
					{
						bool haveAmmo = false;
						if(crit.unlimitedAmmo == true)
						{
							haveAmmo = true;
						}else if(crit.unlimitedAmmo == false && crit.usingAmmo!=null && crit.usingAmmo.ammoRounds > 0){
							crit.usingAmmo.ammoRounds--;
							haveAmmo = true;
						}
						if(haveAmmo == true)
						{
							BurstFireTask.BurstFire(this);
							MainSound();
						}
					}

				}else{
					foreach(BurstFireTask bft in burstFireTasks)
					{
						bft.laserFiring = true;
						StreamSound();
					}
				}
			}else{
				// Other weapons spend a round only when they use ammo. Recharge is reset even when
				// no round was available.
				bool haveAmmo = true;
				if(ammoDef!=null)
				{
					if(crit.usingAmmo!=null)
					{
						if(crit.usingAmmo.ammoRounds > 0)
						{
							crit.usingAmmo.ammoRounds--;
							haveAmmo = true;
						}else{
							haveAmmo = false;
						}
					}else{
						haveAmmo = false;
					}
				}

				if(haveAmmo)
				{
					ProjectileDef.Shoot(this);
					MainSound();
				}
				recharge = 0;
			}
		}
	}

	/// <summary>
	/// Plays the definition's fire sound from a temporary AudioSource on the gun, destroyed half a
	/// second after the clip ends. Without one, bullet cannons pick a sound by bulletSize bucket
	/// (0.25, 0.5, 0.75, 1, 1.5; larger sizes get none), and plasma cannons play the flamer sound.
	/// </summary>
	void MainSound(){
		bool customSoundSet = false;
		if(def.fire != null)
		{
			if(def.fire.soundCached != null)
			{
				if(firePoint != null)
				{
					GameObject audPointObj = new GameObject("oneshotAudio");
					AudioSource aud = audPointObj.AddComponent<AudioSource>();
					aud.rolloffMode = AudioRolloffMode.Logarithmic;
					aud.dopplerLevel = 0;
					aud.spatialBlend = 1f;
					aud.clip = def.fire.soundCached.clip;
					audPointObj.transform.position = firePoint.transform.position;
					audPointObj.transform.SetParent(firePoint.gun);
					aud.volume = 1;
					AudioTool.AddNew(aud, AudioTool.Feature.BeginningEndClickRemove);
					aud.Play();
					Object.Destroy(audPointObj, aud.clip.length + 0.5f);
					customSoundSet = true;
				}
			}
		}
		if(customSoundSet==false)
		{
			if(ammoDef!=null)
			{
				switch(crit.blueprint.specificType)
				{
					case CriticalBlueprint.SpecificType.BulletCannon:
						float bulletShellSize = bulletSize;
						ZSound newSound = null;
						if(bulletShellSize <= 0.25)
						{
							newSound = snd_mgun;
						}else if(bulletShellSize <= 0.50)
						{
							newSound = snd_ac2;
						}else if(bulletShellSize <= 0.75){
							newSound = snd_ac5;
						}else if(bulletShellSize <= 1f){
							newSound = snd_ac10;
						}else if(bulletShellSize <= 1.5f){
							newSound = snd_ac20;
						}
						if(newSound!=null)
						{
							GameObject shootSound = new GameObject("oneshotAudio");
							AudioSource aud = shootSound.AddComponent<AudioSource>();
							aud.rolloffMode = AudioRolloffMode.Logarithmic;
							aud.dopplerLevel = 0;
							aud.spatialBlend = 1f;
							aud.clip = newSound.clip;
							shootSound.transform.position = firePoint.transform.position;
							shootSound.transform.SetParent(firePoint.gun);
							aud.volume = 1;
							AudioTool.AddNew(aud, AudioTool.Feature.BeginningEndClickRemove);

							aud.Play();
							Object.Destroy(shootSound, aud.clip.length + 0.5f);
							// Shoot replays this remembered sound at each bullet cannon shell.
							audStreamSingle = newSound;
						}
						break;	
					case CriticalBlueprint.SpecificType.PlasmaCannon:
						FlamerSoundSetup();
						break;
				}
			}else{
				if(crit.blueprint.specificType == CriticalBlueprint.SpecificType.PlasmaCannon)
				{
					FlamerSoundSetup();
				}
			}
		}
	}

	void FlamerSoundSetup(){
		GameObject shootSound = new GameObject("oneshotAudio");
		AudioSource aud = shootSound.AddComponent<AudioSource>();
		aud.rolloffMode = AudioRolloffMode.Logarithmic;
		aud.dopplerLevel = 0;
		aud.spatialBlend = 1f;
		aud.clip = snd_flamer.clip;
		shootSound.transform.position = firePoint.transform.position;
		shootSound.transform.SetParent(firePoint.gun);
		aud.volume = 1;
		AudioTool.AddNew(aud, AudioTool.Feature.BeginningEndClickRemove);
		aud.Play();
		Object.Destroy(shootSound, aud.clip.length + 0.5f);
		audStreamSingle = snd_flamer;
	}

	public static ZSound snd_flamer{
		get{
			if(_snd_flamer == null)
			{
				_snd_flamer = Mech.QuickSoundLoad("wep_flame_fire_beg" , "SETS/common");
			}
			return _snd_flamer;
		}
	}

	public static ZSound snd_mgun{
		get{
			if(_snd_mgun==null)
			{
				_snd_mgun = Mech.QuickSoundLoad("wep_mgun_fire" , "SETS/common");
			}
			return _snd_mgun;
		}
	}
	
	public static ZSound snd_ac2{
		get{
			if(_snd_ac2 == null)
			{
				_snd_ac2 = Mech.QuickSoundLoad("wep_ac2_fire" , "SETS/common");
			}
			return _snd_ac2;
		}
	}
	
	public static ZSound snd_ac5{
		get{
			if(_snd_ac5 == null)
			{
				_snd_ac5 = Mech.QuickSoundLoad("wep_ac5_fire" , "SETS/common");
			}
			return _snd_ac5;
		}
	}
	
	public static ZSound snd_ac10{
		get{
			if(_snd_ac10 == null)
			{
				_snd_ac10 = Mech.QuickSoundLoad("wep_ac10_fire" , "SETS/common");
			}
			return _snd_ac10;
		}
	}
	
	public static ZSound snd_ac20{
		get{
			if(_snd_ac20 == null)
			{
				_snd_ac20 = Mech.QuickSoundLoad("wep_ac20_fire" , "SETS/common");
			}
			return _snd_ac20;
		}
	}

	public static ZSound snd_mortar{
		get{
			if(_snd_mortar == null)
			{
				_snd_mortar = Mech.QuickSoundLoad("wep_mort_fire" , "SETS/common");
			}
			return _snd_mortar;
		}
	}

	/// <summary>
	/// The stream AudioSource is added to the fire point once and restarted only when it is not
	/// already playing.
	/// </summary>
	void StreamSound(){
		if(def.flyout != null)
		{
			if(def.flyout.soundCached != null)
			{
				if(audStream == null)
				{
					audStream = firePoint.gameObject.AddComponent<AudioSource>();
					audStream.clip = def.flyout.soundCached.clip;
					audStream.dopplerLevel = 0;
					audStream.spatialBlend = 1f;
					audStream.volume = 1;
				}
				if(!audStream.isPlaying)
				{
					audStream.Play();
				}
			}
		}
	}

	/// <summary>
	/// Created on first use only when the definition has a recharge sound; otherwise it stays null
	/// and Update skips the recharge audio.
	/// </summary>
	AudioSource recycleSound{
		get{
			if(_recycleSound == null)
			{
				if(def.u_recharge_sndCached!=null)
				{
					_recycleSound = firePoint.gameObject.AddComponent<AudioSource>();
					_recycleSound.clip = def.u_recharge_sndCached.clip;
					_recycleSound.loop = true;
					_recycleSound.volume = 0.25f;
				}
			}
			return _recycleSound;
		}
	}

	public void Update(){
		// With recycleSpeed 0.25, recharge goes from 0 to 1 in 4 s, and MoveTowards stops at
		// exactly 1.
		recharge = Mathf.MoveTowards(recharge , 1f , Time.deltaTime * recycleSpeed);

		// The recharge hum is only for the player's mech. It plays while recharge is below 1 and
		// stops once full.
		if(mechOwner != null && mechOwner.controlMode == Mech.ControlMode.Player && recycleSound!=null)
		{
			if(recharge < 1f)
			{
				if(!recycleSound.isPlaying)
				{
					recycleSound.Play();
					recycleSound.volume = 0.5f;
				}
			}else{
				if(recycleSound.isPlaying)
				{
					recycleSound.Stop();
				}
			}
		}

		// Lifts the beam's full-recharge lock once recharge reaches 1.
		if(waitForFullRecharge){
			waitForFullRecharge = !(recharge>=1f);
		}
		foreach(ProjectileDef pdef in projectiles)
		{
			pdef.Update();
		}
		foreach(BurstFireTask bst in burstFireTasks)
		{
			bst.Update();
		}

		// Disposal waits until both loops have finished, because changing a LinkedList during
		// foreach over it throws. PPC and plasma objects are destroyed after 5 s, bullets go back
		// to the shared pool deactivated, and everything else is destroyed at once.
		if(projectileDeletionPool.Count > 0)
		{
			foreach(ProjectileDef pdef in projectileDeletionPool)
			{
				projectiles.Remove(pdef);
				switch(pdef.owner.crit.blueprint.specificType)
				{
					case CriticalBlueprint.SpecificType.ParticleCannon:
					case CriticalBlueprint.SpecificType.PlasmaCannon:
						Object.Destroy(pdef.bullet.gameObject , 5f);
						break;
					case CriticalBlueprint.SpecificType.BulletCannon:
						ParticleMachine.bulletPool.Add(pdef.bullet.gameObject);
						pdef.bullet.gameObject.SetActive(false);
						break;
					default:
						Object.Destroy(pdef.bullet.gameObject);
						break;
				}
			}
			projectileDeletionPool.Clear();
		}

		if(burstFireTasksDel.Count > 0)
		{
			foreach(BurstFireTask bst in burstFireTasksDel)
			{
				burstFireTasks.Remove(bst);
			}
			burstFireTasksDel.Clear();
		}

		// Laser and bullet-cannon muzzle lights fade from 1 to 0 in 1/8 s, and missile launchers
		// in 1 s. Other types keep the light as set.
		float lightFadeRate = -1f;
		switch(crit.blueprint.specificType)
		{
			case CriticalBlueprint.SpecificType.Laser:
			case CriticalBlueprint.SpecificType.BulletCannon:
				lightFadeRate = 8f;
				break;
			case CriticalBlueprint.SpecificType.MissileLauncher:
				lightFadeRate = 1f;
				break;
		}
		if(lightFadeRate > 0 && muzzleLight!=null)
		{
			muzzleLight.intensity = Mathf.MoveTowards(muzzleLight.intensity , 0f , Time.deltaTime * lightFadeRate);
		}
	}

	public LinkedList <ProjectileDef> projectiles{
		get{
			if(_projectiles == null)
			{
				_projectiles = new LinkedList<ProjectileDef>();
			}
			return _projectiles;
		}
	}

	public LinkedList <ProjectileDef> projectileDeletionPool{
		get{
			if(_projectileDeletionPool == null)
			{
				_projectileDeletionPool = new LinkedList<ProjectileDef>();
			}
			return _projectileDeletionPool;
		}
	}

	public LinkedList <BurstFireTask> burstFireTasks{
		get{
			if(_burstFireTasks == null)
			{
				_burstFireTasks = new LinkedList<BurstFireTask>();
			}
			return _burstFireTasks;
		}
	}

	public LinkedList <BurstFireTask> burstFireTasksDel{
		get{
			if(_burstFireTaskDel == null)
			{
				_burstFireTaskDel = new LinkedList<BurstFireTask>();
			}
			return _burstFireTaskDel;
		}
	}

	/// <summary>
	/// Resolved from the critical's owner when that owner is a Variant, and cached. For any other
	/// owner it stays null, and the aiming, heat and hit code that checks it is skipped.
	/// </summary>
	public Mech mechOwner{
		get{
			if(_mechOwner == null && owner!=null)
			{
				if(owner is Variant)
				{
					_mechOwner = (owner as Variant).mechUser;
				}
			}
			return _mechOwner;
		}
	}
	
}

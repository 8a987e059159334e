/*
 * Models one fired shot, either a beam or a moving projectile, and the hit handling both share.
 * Shoot builds the shot's scene object from the weapon definition. Projectiles are added to the
 * weapon's projectiles list, while beams are only returned, and the burst task keeps them as
 * soloBeam. Each frame, Update either re-aims and stretches the beam, dealing damage scaled by
 * frame time, or moves the projectile along its local -Z and raycasts ahead. Collide damages a
 * mech part, or else animated scene objects, climbing the hierarchy until a node takes the hit.
 * Laser material pairs are pooled and reused.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class Weapon{
	public class ProjectileDef{
		/// <summary>
		/// The shader property IDs are looked up once so that the per-frame SetFloat and SetColor
		/// calls below can pass ints.
		/// </summary>
		public static int shaderParameter_LaserThickness = Shader.PropertyToID("_Thickness");
		public static int shaderParameter_LaserExtinction = Shader.PropertyToID("_Extinct");
		public static int shaderParameter_LaserColor = Shader.PropertyToID("_TintColor");

		public static Material[] _defaultlaserMaterials;
		/// <summary>
		/// Lazily builds the template pair: index 0 is the beam body and index 1 the impact spark,
		/// on one shader with thickness and extinction 1. The spark is cloned from the beam before
		/// both are set, so the two differ only in name and texture.
		/// </summary>
		public static Material[] defaultLaserMaterials{
			get{
				if(_defaultlaserMaterials == null)
				{
					_defaultlaserMaterials = new Material[2];
					_defaultlaserMaterials[0] = new Material(Shader.Find("UnMech3/Effects/Lasers"));
					_defaultlaserMaterials[1] = Object.Instantiate(_defaultlaserMaterials[0]);
					_defaultlaserMaterials[0].name = "Beam";
					_defaultlaserMaterials[1].name = "Spark";
					_defaultlaserMaterials[0].SetFloat(shaderParameter_LaserThickness , 1);
					_defaultlaserMaterials[0].SetFloat(shaderParameter_LaserExtinction , 1);
					_defaultlaserMaterials[1].SetFloat(shaderParameter_LaserThickness , 1);
					_defaultlaserMaterials[1].SetFloat(shaderParameter_LaserExtinction , 1);
					_defaultlaserMaterials[0].SetTexture("_MainTex" , ZTexture.GetTexture(Main.reader.world.manifestTextures , "BEAMRED"));
					_defaultlaserMaterials[1].SetTexture("_MainTex" , ZTexture.GetTexture(Main.reader.world.manifestTextures , "laser_impact_red"));
				}
				return _defaultlaserMaterials;
			}
		}

		private static LinkedList <Material[]> _cachedLaserMaterials;
		/// <summary>
		/// Holds material pairs given back by finished beams. A pair is removed when it is handed
		/// out again, so a pair in use is not in the pool.
		/// </summary>
		public static LinkedList <Material[]> cachedLaserMaterials{
			get{
				if(_cachedLaserMaterials == null)
				{
					_cachedLaserMaterials = new LinkedList<Material[]>();
				}
				return _cachedLaserMaterials;
			}
		}

		/// <summary>
		/// Returns a material pair for a new beam: the first pooled pair if any, otherwise fresh
		/// copies of the two templates. Each beam therefore sets its own thickness, extinction and
		/// color without altering the shared templates.
		/// </summary>
		public static Material[] DefaultLaserMaterials_InstantCopy(){
			Material[] defaultMaterial = null;
			if(cachedLaserMaterials.Count > 0)
			{
				defaultMaterial = cachedLaserMaterials.First.Value;
				cachedLaserMaterials.RemoveFirst();
				return defaultMaterial;
			}

			// Only indexes 0 and 1 are filled, matching the two-element template.
			defaultMaterial = new Material[defaultLaserMaterials.Length];
			defaultMaterial[0] = Object.Instantiate(defaultLaserMaterials[0]);
			defaultMaterial[1] = Object.Instantiate(defaultLaserMaterials[1]);
			
			return defaultMaterial;
		}
		public Material[] myLaserMaterials;

		MeshRenderer _laserBeamMesh;
		public MeshRenderer laserBeamMesh{
			get{
				return _laserBeamMesh;
			}
			set{
				_laserBeamMesh = value;
			}
		}

		public Weapon owner;
		public Transform bullet;
		public Transform trackedTarget;
		public float turnSuspendTime;
		public float life = 1;
		Vector3 speed;
		float traveled;
		/// <summary>
		/// Set once the shot has been queued for removal.
		/// </summary>
		public bool deleted;

		public Mech mechOwner{
			get{
				return owner.mechOwner;
			}
		}

		public void Update(){
			if(owner.def.beam!=null)
			{
				if(mechOwner != null && bullet != null)
				{
					// The beam end is the aim point, held within the blueprint's customFloat4 of
					// the muzzle and then bent to within 90 degrees of the barrel by
					// ClampFinalPoint. With the aim point 500 units away and customFloat4 of 300,
					// the end lies 300 units out along that line.
					Vector3 finalPoint = owner.firePoint.gun.position + Vector3.ClampMagnitude(mechOwner.aimPoint.position - owner.firePoint.gun.position , owner.crit.blueprint.customFloat4);
					finalPoint = owner.ClampFinalPoint(finalPoint , 90f);
					RaycastHit hit;
					// The ray reaches one unit past the clamped end, so a surface lying right at
					// that point is still found.
					bool rayHit = Physics.Raycast(owner.firePoint.gun.position , (finalPoint-owner.firePoint.gun.position).normalized , out hit , (finalPoint - owner.firePoint.gun.position).magnitude+1 , Main.layer_WeaponCollidees);
					if(rayHit)
					{

						finalPoint = hit.point;
						// Beam damage is a rate: def.damage divided by laserFireTime and
						// multiplied by the frame time. With damage 10 over 2 s, a target held for
						// the whole beam takes 5 per second and about 10 in total.
						Collide ( hit.collider.gameObject , 
						         owner.def.damage / owner.laserFireTime * Time.deltaTime ,
						         owner.crit.blueprint.customFloat3,
						         owner.impactForce,
						         hit.point,
						         mechOwner,
						         owner);
					}

					// The muzzle pose is copied every frame, so the beam follows the gun as it
					// moves.
					bullet.position = owner.firePoint.gun.position;
					bullet.rotation = owner.firePoint.gun.rotation;

					// After LookAt, the 180 degree turn leaves the object's -Z toward the end
					// point, the same axis projectiles treat as forward. The Z scale equals the
					// muzzle-to-end distance.
					bullet.LookAt(finalPoint);
					bullet.Rotate(0,180,0,Space.Self);
					bullet.localScale = new Vector3(1f, 1f, Vector3.Distance(bullet.position , finalPoint));
					
					if(myLaserMaterials!=null)
					{
						// Thickness follows weapon damage through Main.Remap, with input range 2
						// to 16 and output range 0.25 to 1.75. Extinction is re-randomised every
						// frame on both materials.
						float damageRemap = Main.Remap(owner.def.damage , 2f , 16f , 0.25f , 1.75f);
						myLaserMaterials[0].SetFloat(shaderParameter_LaserThickness , damageRemap);
						myLaserMaterials[0].SetFloat(shaderParameter_LaserExtinction , Random.Range(0.5f , 1f));
						myLaserMaterials[0].SetColor(shaderParameter_LaserColor , owner.crit.blueprint.weaponColor);
						
						myLaserMaterials[1].SetFloat(shaderParameter_LaserThickness , damageRemap);
						myLaserMaterials[1].SetFloat(shaderParameter_LaserExtinction , Random.Range(0.75f , 1.5f));
						myLaserMaterials[1].SetColor(shaderParameter_LaserColor , owner.crit.blueprint.weaponColor);
					}
				}

			}else{
				// Speed lives only in z. With acceleration it ramps from 0, set in Shoot, toward
				// the weapon velocity; otherwise it jumps straight there. With velocity 200 and
				// acceleration 400, full speed comes after 0.5 s.
				if(owner.acceleration!=0)
				{
					speed.z = Mathf.MoveTowards(speed.z , owner.velocity , Time.deltaTime * owner.acceleration);
				}else{
					speed.z = owner.velocity;
				}

				if(trackedTarget!=null)
				{
					// Homing strength grows with distance flown. The traveled distance is remapped
					// from 15 to 45 onto 0 to 1 and clamped, and this factor scales each turn step
					// below.
					float turnRamp = Mathf.Clamp01(Main.Remap(traveled , 15 , 45 , 0 , 1));
					if(owner.ammoDef!=null)
					{
						if(owner.ammoDef.turn_rate > 0)
						{
							// Steering takes two passes. This pass drops the target's local y to
							// turn sideways, and the next drops local x to turn up or down. Each
							// LookAt is followed by a 180 degree turn so -Z stays the travel axis.
							// RotateTowards caps each pass at turn_rate*60 degrees per second
							// times the ramp.
							Quaternion startRotation = bullet.rotation;
							Vector3 lookPoint = bullet.InverseTransformPoint(trackedTarget.position);
							lookPoint.y = 0;
							lookPoint = bullet.TransformPoint(lookPoint.normalized);
							bullet.LookAt(lookPoint , bullet.up);
							bullet.Rotate(0, 180 , 0 , Space.Self);
							bullet.rotation = Quaternion.RotateTowards(startRotation , bullet.rotation , owner.ammoDef.turn_rate * 60 * Time.deltaTime * turnRamp);
						}

						if(owner.ammoDef.turn_rate > 0)
						{
							Quaternion startRotation = bullet.rotation;
							Vector3 lookPoint = bullet.InverseTransformPoint(trackedTarget.position);
							lookPoint.x = 0;
							lookPoint = bullet.TransformPoint(lookPoint.normalized);
							bullet.LookAt(lookPoint , bullet.up);
							bullet.Rotate(0 , - 180 , 0 , Space.Self);
							bullet.rotation = Quaternion.RotateTowards(startRotation , bullet.rotation , owner.ammoDef.turn_rate * 60 * Time.deltaTime * turnRamp);
						}
					}
				}

				// traveled sums the distance flown and is compared with the range limit below.
				traveled += speed.magnitude * Time.deltaTime;

				// The move is along local -Z. The ray below looks one unit beyond this frame's
				// step, so a hit is found before the step is taken.
				Vector3 moveDist = -speed * Time.deltaTime;
				bool collided = false;
				GameObject otherObj = null;
				Vector3 hitPos = bullet.position;
				// The range limit is the weapon's range, or for missile ammo the ammo blueprint's
				// customFloat4.
				float projDist = owner.def.range;
				if(owner.ammoDef!=null)
				{
					if(owner.ammoDef.blueprint.specificType == CriticalBlueprint.SpecificType.MissileAmmo)
					{
						projDist = owner.ammoDef.blueprint.customFloat4;
					}
				}

				// Only shots with an owning mech test for hits; a shot without one flies until it
				// reaches its range.
				if(mechOwner != null)
				{
					RaycastHit hit;
					bool rayHit = Physics.Raycast(bullet.position , -bullet.forward , out hit , moveDist.magnitude+1 , Main.layer_WeaponCollidees);
					
					Debug.DrawRay(bullet.position , -bullet.forward * moveDist.magnitude , Color.red);
					if(rayHit)
					{
						bool hitsOwnMech = false;
						
						GameObject checkObj = hit.collider.gameObject;
						// A layer-10 collider carrying a UnitColliderPart of the firing mech is
						// ignored, so the shot cannot damage its own mech and keeps moving this
						// frame.
						if(checkObj.layer == 10)
						{
							UnitColliderPart ucp = checkObj.GetComponent<UnitColliderPart>();
							if(ucp!=null)
							{
								if(ucp.mechOwner == mechOwner)
								{
									hitsOwnMech = true;
								}
							}
						}
						
						if(!hitsOwnMech)
						{
							collided = true;
							otherObj = hit.collider.gameObject;
							hitPos = hit.point;
							// The shot is snapped to the hit point, so the impact effects below
							// appear where it struck.
							bullet.transform.position = hit.point;
							float dmg = owner.def.damage;
							float heat = owner.crit.blueprint.customFloat3;
							// With ammo, damage and heat come from the ammo blueprint. A
							// BulletCannon splits them evenly over its shells: ammoDamage 20 with
							// 4 shells per shot gives 5 per shell.
							if(owner.ammoDef!=null)
							{
								switch(owner.crit.blueprint.specificType)
								{
									case CriticalBlueprint.SpecificType.BulletCannon:
										dmg = owner.ammoDef.blueprint.ammoDamage / owner.shellCount;
										heat = owner.ammoDef.blueprint.customFloat3/owner.shellCount;
										break;
									default:
										dmg = owner.ammoDef.blueprint.ammoDamage;
										heat = owner.ammoDef.blueprint.customFloat3;
										break;
								}
							}
							Collide ( hit.collider.gameObject , 
							         dmg,
							         heat,
							         owner.impactForce,
							         hit.point,
							         mechOwner,
							         owner);
						}
					}
				}

				if(!collided)
				{
					bullet.Translate(moveDist , Space.Self);
				}

				// A shot ends on a hit or on reaching its range. It is queued on
				// projectileDeletionPool, because the weapon is iterating projectiles during this
				// call, and the weapon's Update disposes of it afterward.
				if(traveled >= projDist || collided)
				{
					if(collided)
					{
						GameObject hitEffect = null;
						switch(owner.crit.blueprint.specificType)
						{
							case CriticalBlueprint.SpecificType.MissileLauncher:
								hitEffect = ParticleMachine.QuickExplosion(true);
								AudioSource.PlayClipAtPoint(ParticleMachine.snd_lrmHit.clip , bullet.position);
								break;
							case CriticalBlueprint.SpecificType.ParticleCannon:
								hitEffect = ParticleMachine.QuickPPCHit();
								AudioSource.PlayClipAtPoint(ParticleMachine.snd_ppcHit.clip , bullet.position);
								if(otherObj!=null)
								{
									if(ParticleMachine.fullGraphics)
									{
										// The lingering sizzle is skipped when the hit is within 5
										// units of the main camera. Otherwise it is parented to
										// the struck object so it moves with it, and it is
										// destroyed after 20 s.
										bool tooClose = false;
										if(Vector3.Distance(Camera.main.transform.position , hitPos)<5)
										{
											tooClose = true;
										}
										if(!tooClose)
										{
											GameObject plasma = ParticleMachine.QuickSizzle();
											plasma.transform.position = hitPos;
											plasma.transform.SetParent(otherObj.transform);
											Object.Destroy(plasma , 20);
										}
									}
								}
								break;
						}
						if(hitEffect!=null)
						{
							hitEffect.transform.position = bullet.position;
						}
					}

					owner.projectileDeletionPool.AddLast(this);
					deleted = true;
				}
			}
		}

		//Normal weapon collision
		public static void Collide (GameObject otherObject , 
		                            float damage , 
		                            float heat , 
		                            float knockback , 
		                            Vector3 collisionPoint , 
		                            Mech owner , 
		                            Weapon fromWeapon = null){
			// Applies a hit to otherObject, and shots from a networked mech deal nothing here. A
			// UnitColliderPart with a mech takes the damage, the struck mech records threat from
			// the shooter, and the call ends there. Otherwise, animated components whose
			// activation includes weapon or collide hits lose health, and the hit may pass to an
			// ancestor.
			if(otherObject!=null)
			{
				bool dealOutDamage = true;
				if(owner!=null)
				{
					if(owner.controlMode == Mech.ControlMode.Networked){
						dealOutDamage = false;
					}
				}
				if(dealOutDamage)
				{
					UnitColliderPart ucPart = otherObject.GetComponent<UnitColliderPart>();
					if(ucPart!=null)
					{
						if(ucPart.mechOwner!=null)
						{
							Vector3 localHitPos = ucPart.transform.InverseTransformPoint(collisionPoint);
							
							ucPart.Damage(
							fromWeapon , 
							damage , 
							heat , 
							knockback , 
							ucPart.part , 
							localHitPos , true , true);
							// A player shooter totals damage per weapon, and every hit resets the
							// dump timer to 1.
							ucPart.mechOwner.Threat( fromWeapon.mechOwner , damage );
							
							if(owner.controlMode == Mech.ControlMode.Player)
							{
								if(owner.accumulatedDamage.ContainsKey(fromWeapon))
								{
									owner.accumulatedDamage[fromWeapon] += damage;
								}else{
									owner.accumulatedDamage.Add(fromWeapon , damage);
								}
								owner.accumulatedDamageDumpTimer = 1f;
							}
							
							return;
						}
					}
					
					ZAnimDefInstance[] zAnimDefInstance = otherObject.GetComponents<ZAnimDefInstance>();
					
					if(zAnimDefInstance !=null)
					{
						foreach(ZAnimDefInstance z in zAnimDefInstance)
						{
							if(z.def!=null)
							{
								switch(z.def.activation)
								{
									case AnimDef.AnimActivation.WeaponOrCollideHit:
									case AnimDef.AnimActivation.WeaponHit:
									case AnimDef.AnimActivation.CollideHit:
										if(z.def.health > 0)
										{
											// MoveTowards never takes health below 0. On reaching
											// 0 the Initial events run once, and the health > 0
											// check keeps the component out of later hits.
											z.def.health = Mathf.MoveTowards(z.def.health , 0 , damage);
											if(z.def.health<=0)
											{
												z.def.CallAllEventsOfType(AnimDef.SeqActivation.Initial);
											}
										}
										break;							
								}
							}
						}				
					}
					
					//look up to find a parent object
					ZAnimDefRefNode[] zAnimDefRef = otherObject.GetComponents<ZAnimDefRefNode>();
					bool isZAnimDefRef = false;
					if(zAnimDefRef!=null)
					{
						if(zAnimDefRef.Length>0)
						{
							isZAnimDefRef = true;
						}
					}
					
					// successHit is set only by the parent-node loop below, so only that loop
					// decides whether the hit moves on to an ancestor.
					bool successHit = false;
					if(isZAnimDefRef)
					{
						foreach(ZAnimDefRefNode z in zAnimDefRef)
						{
							if(z.parentAnimDef!=null)
							{
								switch(z.parentAnimDef.activation)
								{
									case AnimDef.AnimActivation.WeaponHit:
									case AnimDef.AnimActivation.WeaponOrCollideHit:
									case AnimDef.AnimActivation.CollideHit:
										if(z.parentAnimDef.health > 0)
										{
											z.parentAnimDef.health = Mathf.MoveTowards(z.parentAnimDef.health , 0 , damage);
											if(z.parentAnimDef.health<=0)
											{
												z.parentAnimDef.CallAllEventsOfType(AnimDef.SeqActivation.Initial);
											}
											successHit = true;
											
										}
										break;
								}
							}
						}
					}
					if(!successHit)
					{
						// RecAnimUp starts from the parent, so this object is not visited again.
						// The climb ends when it returns null, which the null check at the top
						// treats as no target.
						Collide(RecAnimUp(otherObject.transform.parent) , 
						        damage , 
						        heat , 
						        knockback , 
						        collisionPoint , 
						        owner , 
						        fromWeapon);
					}
				}
			}
		}

		public static void Collide (GameObject otherObject , 
		                            float damage , 
		                            AnimDef.AnimActivation triggerType , 
		                            out ZAnimDefInstance zDef)
		{
			// zDef is cleared here, and the recursive call below clears it again, so it reports
			// only an instance on the last object visited whose health reached 0 in that call.
			zDef = null;
			if(otherObject!=null)
			{
				
				ZAnimDefInstance[] zAnimDefInstance = otherObject.GetComponents<ZAnimDefInstance>();
				
				if(zAnimDefInstance !=null)
				{
					foreach(ZAnimDefInstance z in zAnimDefInstance)
					{
						
						if(z.def!=null)
						{
							if(z.def.activation == triggerType)
							{
								if(z.def.health > 0)
								{
									z.def.health = Mathf.MoveTowards(z.def.health , 0 , damage);
									if(z.def.health<=0)
									{
										zDef = z;
										z.def.CallAllEventsOfType(AnimDef.SeqActivation.Initial);
									}
								}
							}
							
						}
					}				
				}
				
				//look up to find a parent object
				ZAnimDefRefNode[] zAnimDefRef = otherObject.GetComponents<ZAnimDefRefNode>();
				bool isZAnimDefRef = false;
				if(zAnimDefRef!=null)
				{
					if(zAnimDefRef.Length>0)
					{
						isZAnimDefRef = true;
					}
				}
				
				bool successHit = false;
				if(isZAnimDefRef)
				{
					foreach(ZAnimDefRefNode z in zAnimDefRef)
					{
						if(z.parentAnimDef!=null)
						{
							if(z.parentAnimDef.activation == triggerType)
							{
								if(z.parentAnimDef.health > 0)
								{
									z.parentAnimDef.health = Mathf.MoveTowards(z.parentAnimDef.health , 0 , damage);
									if(z.parentAnimDef.health<=0)
									{
										z.parentAnimDef.CallAllEventsOfType(AnimDef.SeqActivation.Initial);
									}
									successHit = true;
								}
							}
						}
					}
				}
				if(!successHit)
				{
					Collide(RecAnimUp(otherObject.transform.parent) , 
					        damage , 
					        triggerType ,
					        out zDef);
				}
			}
		}
		
		/// <summary>
		/// Walks up from tr and returns the first GameObject carrying a ZAnimDefRefNode, tr itself
		/// included. It returns null once it passes the hierarchy root.
		/// </summary>
		public static GameObject RecAnimUp(Transform tr){
			GameObject animObject = null;
			if(tr!=null)
			{
				ZAnimDefRefNode[] zAnimDefRef = tr.gameObject.GetComponents<ZAnimDefRefNode>();
				if(zAnimDefRef!=null)
				{
					if(zAnimDefRef.Length>0)
					{
						 animObject = tr.gameObject;
					}
				}
				if(animObject==null)
				{
					animObject = RecAnimUp(tr.parent);
				}
			}
			return animObject;
		}

		/// <summary>
		/// Returns null when there is no weapon or no fire point. ParticleCannon, PlasmaCannon and
		/// GaussCannon ignore the flyout model and build their look in code below. Other types use
		/// the definition's flyout model when it has one.
		/// </summary>
		public static ProjectileDef Shoot(Weapon weapon){
			ProjectileDef pDef = null;
			if(weapon!=null)
			{
				Mech ownerMech = weapon.mechOwner;
				if(weapon.firePoint == null)
				{
					return null;
				}
				pDef = new ProjectileDef();
				pDef.owner = weapon;

				GameObject flyoutModel = null;
				GameObject flyoutTrail = null;
				
				if(pDef.owner.def.flyout!=null)
				{					
					switch(pDef.owner.crit.blueprint.specificType)
					{
						case CriticalBlueprint.SpecificType.ParticleCannon:
						case CriticalBlueprint.SpecificType.PlasmaCannon:
						case CriticalBlueprint.SpecificType.GaussCannon:

							break;
						default:
							flyoutModel = pDef.owner.def.flyout.mainModel;
							flyoutTrail = pDef.owner.def.flyout.trail;
							break;
					}					
				}

				if(pDef.mechOwner!=null)
				{
					// The homing target is read once, at launch.
					pDef.trackedTarget = pDef.mechOwner.targetMainBody;
				}

				if(weapon.def.beam!=null)
				{
					// Without a flyout model the beam is a plain cube with its collider removed
					// and no laser materials. With a model, the renderer on its first child
					// receives a pooled or freshly copied material pair.
					if(flyoutModel == null)
					{
						pDef.bullet = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
						Object.Destroy(pDef.bullet.gameObject.GetComponent<BoxCollider>());
					}else{
						pDef.bullet = Object.Instantiate(flyoutModel).transform;
						pDef.laserBeamMesh = pDef.bullet.GetChild(0).GetComponent<MeshRenderer>();

						pDef.myLaserMaterials = DefaultLaserMaterials_InstantCopy();
						
						pDef.laserBeamMesh.materials = pDef.myLaserMaterials;
					}
					pDef.bullet.position = pDef.owner.firePoint.gun.position;
					pDef.bullet.rotation = pDef.owner.firePoint.gun.rotation;
					Main.SetLayerRecursively(pDef.bullet.gameObject , 2);
					if(ownerMech!=null)
					{
						// The beam starts aimed at the owner's aim point, held within 90 degrees
						// of the barrel.
						pDef.bullet.LookAt(weapon.ClampFinalPoint(ownerMech.aimPoint.position , 90f));
					}
					if(weapon.muzzleLight!=null)
					{
						weapon.muzzleLight.color = weapon.crit.blueprint.weaponColor;
						weapon.muzzleLight.intensity = 1f;
					}
				}else{
					if(flyoutModel == null)
					{
						switch(pDef.owner.crit.blueprint.specificType)
						{
							case CriticalBlueprint.SpecificType.ParticleCannon:
							case CriticalBlueprint.SpecificType.PlasmaCannon:
							case CriticalBlueprint.SpecificType.GaussCannon:
								// This object has no mesh of its own; it carries only the effects
								// attached below.
								pDef.bullet = new GameObject("ShinyProjectile").transform;
								break;
							default:
								// Bullets come from ParticleMachine.newBullet and are scaled by
								// bulletSize, so heavier shells look larger.
								pDef.bullet = ParticleMachine.newBullet.transform;
								pDef.bullet.localScale = Vector3.one * weapon.bulletSize;
								break;
						}
						
					}else{
						pDef.bullet = Object.Instantiate(flyoutModel).transform;
					}
					pDef.bullet.position = pDef.owner.firePoint.gun.position;
					pDef.bullet.rotation = pDef.owner.firePoint.gun.rotation;

					switch(pDef.owner.crit.blueprint.specificType)
					{
						case CriticalBlueprint.SpecificType.PlasmaCannon:
							// The flamer takes its color from the loaded ammo when there is one,
							// else from the weapon. It is a child of the shot, so it goes when the
							// shot is destroyed.
							Color plasmaColor = weapon.crit.blueprint.weaponColor;
							if(weapon.ammoDef!=null)
							{
								plasmaColor = weapon.ammoDef.blueprint.weaponColor;
							}
							GameObject flamer = ParticleMachine.QuickFlamer(plasmaColor , Mathf.Infinity);
							flamer.transform.SetParent(pDef.bullet);
							flamer.transform.localRotation = Quaternion.identity;
							flamer.transform.localPosition = Vector3.zero;
							break;
						case CriticalBlueprint.SpecificType.GaussCannon:
							GameObject gaussTrailFab = new GameObject();
							gaussTrailFab.transform.SetParent(pDef.bullet);
							gaussTrailFab.transform.localRotation = Quaternion.identity;
							gaussTrailFab.transform.localPosition = Vector3.zero;
							TrailRenderer trail = gaussTrailFab.AddComponent<TrailRenderer>();
							trail.startWidth = 2;
							trail.endWidth = 0;
							trail.time = 0.5f;

							trail.textureMode = LineTextureMode.Tile;
							trail.alignment = LineAlignment.View;

							if(material_gaussTrail == null)
							{
								// Trail materials are built once and shared by every later shot
								// through the static fields. A missing texture leaves the material
								// untextured.
								material_gaussTrail = new Material(Shader.Find("Particles/Additive"));
								ZTexture ztext = null;
								Main.reader.world.manifestTextures.TryGetValue("gaustrail" , out ztext);
								if(ztext!=null)
								{
									material_gaussTrail.SetTexture("_MainTex" , ztext.texture);
								}
								material_gaussTrail.SetTextureScale("_MainTex" , new Vector2(32f / 1024f , 1));
								material_gaussTrail.SetColor("_TintColor" , Color.white);
							}
							trail.material = material_gaussTrail;
							trail.colorGradient = gradient_ppcTrail;
							break;
						case CriticalBlueprint.SpecificType.ParticleCannon:
							GameObject sizzle = ParticleMachine.QuickPPCTrailSparks();
							sizzle.transform.SetParent(pDef.bullet);
							sizzle.transform.localPosition = Vector3.zero;

							
							GameObject trailFab = new GameObject();
							trailFab.transform.SetParent(pDef.bullet);
							trailFab.transform.localRotation = Quaternion.identity;
							trailFab.transform.localPosition = Vector3.zero;
							trailFab.transform.localScale = Vector3.one;
							trailFab.transform.Rotate(0,90,0 , Space.Self);
							trail = trailFab.AddComponent<TrailRenderer>();
							trail.startWidth = 2;
							trail.endWidth = 0.5f;
							trail.time = 0.25f;
							
							trail.textureMode = LineTextureMode.Tile;
							trail.alignment = LineAlignment.TransformZ;
							
							if(material_ppcTrail == null)
							{
								material_ppcTrail = new Material(Shader.Find("Particles/Additive"));
								ZTexture ztext = null;
								Main.reader.world.manifestTextures.TryGetValue("ppc_trail" , out ztext);
								if(ztext!=null)
								{
									material_ppcTrail.SetTexture("_MainTex" , ztext.texture);
								}
								material_ppcTrail.SetTextureScale("_MainTex" , new Vector2(32f / 1024f , 1));
								material_ppcTrail.SetColor("_TintColor" , Color.white);
							}
							trail.material = material_ppcTrail;
							trail.colorGradient = gradient_ppcTrail;

							// The cross trail copies the first trail, turned a further 90 degrees
							// about X, giving two perpendicular ribbons. Clear drops any trail
							// points copied with it.
							GameObject crossTrailFab = GameObject.Instantiate(trailFab);
							crossTrailFab.transform.SetParent(pDef.bullet);
							crossTrailFab.transform.localRotation = Quaternion.identity;
							crossTrailFab.transform.localPosition = Vector3.zero;
							crossTrailFab.transform.localScale = Vector3.one;
							crossTrailFab.transform.Rotate(0,90,0 , Space.Self);
							crossTrailFab.transform.Rotate(90,0,0 , Space.Self);
							crossTrailFab.GetComponent<TrailRenderer>().Clear();
							
							// The light is added after the copy, so only the first trail carries
							// it.
							Light pLight = trailFab.AddComponent<Light>();
							pLight.color = Color.blue;
							pLight.range = 30;
							pLight.intensity = 10;
								
							break;
					}

					Main.SetLayerRecursively(pDef.bullet.gameObject , 2);
					if(ownerMech!=null)
					{
						pDef.bullet.LookAt(weapon.ClampFinalPoint(ownerMech.aimPoint.position , 90f));

						pDef.bullet.transform.Rotate(0,180,0 , Space.Self);
						if(pDef.trackedTarget!=null)
						{
							// Rolls the shot about its travel axis so its up vector lies
							// perpendicular to both the barrel and the target direction. The
							// homing passes in Update steer in this local frame.
							Vector3 barrelDirection = -pDef.owner.firePoint.gun.forward;
							Vector3 upDirection = Vector3.Cross(barrelDirection , pDef.trackedTarget.position - pDef.bullet.position);
							pDef.bullet.rotation = Quaternion.LookRotation(pDef.bullet.forward , upDirection);
						}

						if(pDef.owner.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
						{
							// Missile launchers with no per-shell delay get a random offset of up
							// to one unit on local x and y.
							if(pDef.owner.fireDelta <= 0)
							{
								pDef.bullet.transform.Translate(Random.Range(-1f , 1f) , Random.Range(-1f , 1f) , 0 , Space.Self);
							}
						}

						ownerMech.TorsoTwistRecoil(pDef.owner.firePoint.gun.position , pDef.owner.recoil , true , false);
						ownerMech.heat += pDef.owner.def.vHeat(pDef.owner.shellCount);
					}
					switch(weapon.crit.blueprint.specificType)
					{
						case CriticalBlueprint.SpecificType.MissileLauncher:
							// Missiles get a Projectile component that points back at this shot,
							// and their life comes from the loaded ammo's customFloat11.
							Projectile proj = pDef.bullet.gameObject.AddComponent<Projectile>();
							proj.pdef = pDef;
							if(weapon.crit.usingAmmo!=null)
							{
								pDef.life = weapon.crit.usingAmmo.blueprint.customFloat11;
							}

							GameObject lrmTrail = ParticleMachine.QuickMissileTrail();
							lrmTrail.transform.SetParent(pDef.bullet.transform);
							lrmTrail.transform.localPosition = Vector3.zero;

							if(weapon.muzzleLight!=null)
							{
								weapon.muzzleLight.intensity = 1f;
							}
							break;
						case CriticalBlueprint.SpecificType.BulletCannon:
							if(weapon.audStreamSingle!=null)
							{
								AudioSource.PlayClipAtPoint(weapon.audStreamSingle.clip , pDef.bullet.position);
							}
							if(weapon.muzzleLight!=null)
							{
								weapon.muzzleLight.intensity = 1f;
							}
							break;
					}

					pDef.owner.projectiles.AddLast(pDef);
					// Speed starts at zero, and Update ramps it or sets it to the weapon velocity
					// on the first frame.
					pDef.speed = new Vector3();
				}
			}
			return pDef;
		}
	}
}

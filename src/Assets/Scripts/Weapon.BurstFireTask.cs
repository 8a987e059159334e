/*
 * Runs one trigger pull over several frames. BurstFire queues a task on the weapon, and the
 * weapon's Update calls each task's Update every frame. Salvo weapons fire one shell at a time,
 * spaced by fireDelta. Beam weapons keep a single beam object alive for laserFireTime and then
 * tear it down. A finished task puts itself on burstFireTasksDel instead of leaving
 * burstFireTasks, because the weapon is iterating that list when Update runs.
 */
using UnityEngine;

public partial class Weapon{
	public class BurstFireTask{
		public bool laserFiring;
		public float timer;
		public float subtimer;
		public int shellsLeft;

		public Weapon weap;

		public ZBallistic.Salvo salvo{
			get{
				return weap.def.salvo;
			}
		}

		public static void BurstFire(Weapon w){
			if(w!=null)
			{
				BurstFireTask bfTask = new BurstFireTask();
				bfTask.weap = w;
				if(w.def.salvo!=null)
				{
					bfTask.shellsLeft = w.shellCount;
					// Salvo weapons reset recharge as soon as the burst starts; beams reset it
					// only when the beam ends.
					w.recharge = 0;
				}else if(w.def.beam!=null)
				{
					bfTask.timer = w.laserFireTime;
					bfTask.laserFiring = true;
				}
				w.burstFireTasks.AddLast(bfTask);
			}
		}

		public void Update(){
			if(weap.def.salvo!=null)
			{
				// The countdown runs at twice real time, so a fireDelta of 0.5 spaces shells about
				// 0.25 s apart.
				timer = Mathf.MoveTowards(timer , 0 , Time.deltaTime * 2);
				if(timer<=0 && shellsLeft>0)
				{
					Weapon.ProjectileDef.Shoot(weap);
					timer = weap.fireDelta;
					shellsLeft--;
					weap.mechOwner.skipCoolingThisCycle = true;
				}
				
				//check if shots are complete
				if(shellsLeft<=0)
				{
					weap.burstFireTasksDel.AddLast(this);
				}
			}else if(weap.def.beam!=null)
			{
				if(laserFiring)
				{
					timer = Mathf.MoveTowards(timer , 0 , Time.deltaTime);
					if(timer>0)
					{
						if(weap.soloBeam == null)
						{
							weap.soloBeam = Weapon.ProjectileDef.Shoot(weap);
						}
						// Spreads one shot's heat over the fire time: vHeat(1) of 6 with
						// laserFireTime 2 adds 3 heat per second.
						weap.mechOwner.heat += weap.def.vHeat(1) / weap.laserFireTime * Time.deltaTime;
						weap.mechOwner.skipCoolingThisCycle = true;
						weap.soloBeam.bullet.gameObject.SetActive(true);
						weap.soloBeam.Update();
					}
					// MoveTowards stops at exactly 0, so this test succeeds on the frame the beam
					// runs out.
					if(timer==0)
					{
						if(weap.soloBeam!=null)
						{
							if(weap.soloBeam.laserBeamMesh!=null)
							{
								if(weap.soloBeam.myLaserMaterials!=null)
								{
									Weapon.ProjectileDef.cachedLaserMaterials.AddLast(weap.soloBeam.myLaserMaterials);
								}
							}
							Object.Destroy(weap.soloBeam.bullet.gameObject);
							weap.soloBeam.bullet = null;
							weap.soloBeam = null;
							weap.waitForFullRecharge = true;
							weap.recharge = 0;
						}
						weap.burstFireTasksDel.AddLast(this);
					}
					if(weap.muzzleLight!=null)
					{
						weap.muzzleLight.color = weap.crit.blueprint.weaponColor;
						weap.muzzleLight.intensity = 1f;
					}
				}else if(weap.soloBeam!=null)
				{
					weap.soloBeam.bullet.gameObject.SetActive(false);
				}
			}
		}
	}
}

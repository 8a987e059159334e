/*
 * Receives weapon hits on one mech collider piece and turns them into armor damage, heat, recoil
 * and instability on the owning mech. For networked mechs it also batches the hits to send later.
 * Damage resolves each hit to an armor location and records it in accumulatedHits, keyed by weapon
 * and location. FixedUpdate periodically sends each batched entry through the mech's network
 * methods and then empties the batch. The left, center and right bounds are used only for torso
 * hits, and the manager sets them in the piece's local space.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitColliderPart : MonoBehaviour {
	public Transform referencedTransform;
	public UnitColliderManager owner;
	public Critical.MechPart part;

	public Bounds left;
	public Bounds center;
	public Bounds right;

	public class WeaponHitInfo {
		public Weapon weapon;
		public Critical.ArmorPointLocation part;
		public float damage;
		public float heatInflicted;
		public float knockBack;
		public Vector3 localizedPoint;
	}
	/// <summary>
	/// Hits batched since the last network send, one entry per weapon and armor location.
	/// </summary>
	Dictionary<Weapon, Dictionary<Critical.ArmorPointLocation, WeaponHitInfo>> _accumulatedHits;
	public Dictionary<Weapon, Dictionary<Critical.ArmorPointLocation, WeaponHitInfo>> accumulatedHits {
		get {
			if (_accumulatedHits == null) {
				_accumulatedHits = new Dictionary<Weapon, Dictionary<Critical.ArmorPointLocation, WeaponHitInfo>>();
			}
			return _accumulatedHits;
		}
	}

	int netTimer = 0;

	public Mech mechOwner {
		get {
			if (owner != null) {
				return owner.mechOwner;
			} else {
				return null;
			}
		}
	}

	/// <summary>
	/// Damage is scaled by Main.damageMultiplier and heat by Main.heatMultiplier at the start. The
	/// heat is applied even if the hit resolves to no location.
	/// </summary>
	public void Damage (Weapon fromWeapon, float damage, float heat, float knockback, Critical.MechPart onPart, Vector3 localizedPoint, bool broadcast = true, bool overflowToInternals = true) {
		Critical.ArmorPointLocation armorPoint = Critical.ArmorPointLocation.None;
		damage *= Main.damageMultiplier;
		mechOwner.heat += heat * Main.heatMultiplier;
		switch (onPart) {

			case Critical.MechPart.TorsoC:
				// A center torso hit is placed by which local box contains the point, checked in
				// the order left, center, right. A point in none of them leaves the location at
				// None.
				if (left.Contains(localizedPoint))  {
					armorPoint = Critical.ArmorPointLocation.TorsoL;
					mechOwner.variant.AddArmor_Damage(armorPoint, damage, overflowToInternals);
				} else if (center.Contains(localizedPoint)) {
					armorPoint = Critical.ArmorPointLocation.TorsoC;
					mechOwner.variant.AddArmor_Damage(armorPoint, damage, overflowToInternals);
				} else if (right.Contains(localizedPoint)) {
					armorPoint = Critical.ArmorPointLocation.TorsoR;
					mechOwner.variant.AddArmor_Damage(armorPoint, damage, overflowToInternals);
				}
				break;
			case Critical.MechPart.TorsoL:
				armorPoint = Critical.ArmorPointLocation.TorsoL;
				mechOwner.variant.AddArmor_Damage(armorPoint, damage, overflowToInternals);
				break;
			case Critical.MechPart.TorsoR:
				armorPoint = Critical.ArmorPointLocation.TorsoR;
				mechOwner.variant.AddArmor_Damage(armorPoint, damage, overflowToInternals);
				break;
			case Critical.MechPart.LegL:
				armorPoint = Critical.ArmorPointLocation.LegL;
				mechOwner.variant.AddArmor_Damage(armorPoint, damage, overflowToInternals);
				break;
			case Critical.MechPart.LegR:
				armorPoint = Critical.ArmorPointLocation.LegR;
				mechOwner.variant.AddArmor_Damage(armorPoint, damage, overflowToInternals);
				break;
			case Critical.MechPart.ArmL:
				armorPoint = Critical.ArmorPointLocation.ArmL;
				mechOwner.variant.AddArmor_Damage(armorPoint, damage, overflowToInternals);
				break;
			case Critical.MechPart.ArmR:
				armorPoint = Critical.ArmorPointLocation.ArmR;
				mechOwner.variant.AddArmor_Damage(armorPoint, damage, overflowToInternals);
				break;
			case Critical.MechPart.Head:
				armorPoint = Critical.ArmorPointLocation.Head;
				mechOwner.variant.AddArmor_Damage(armorPoint, damage, overflowToInternals);
				break;
		}
		// Recoil, instability and batching happen only for a resolved location. Recoil needs a
		// world point, so the local hit point is transformed back to world space. Instability
		// grows by half the knockback even for a destroyed mech.
		if (armorPoint != Critical.ArmorPointLocation.None) {
			if (mechOwner.state != Mech.State.Destroyed) {
				mechOwner.TorsoTwistRecoil(transform.TransformPoint(localizedPoint), knockback * 10);
			}
			mechOwner.instability += knockback / 2;
			// Hits are batched only on mechs in Networked control mode, and only when broadcast is
			// set.
			if (broadcast && mechOwner.controlMode == Mech.ControlMode.Networked) {
				Dictionary<Critical.ArmorPointLocation, WeaponHitInfo> weaponHits = null;
				accumulatedHits.TryGetValue(fromWeapon, out weaponHits);
				if (weaponHits == null) {
					weaponHits = new Dictionary<Critical.ArmorPointLocation, WeaponHitInfo>();
					weaponHits.Add(armorPoint, new WeaponHitInfo() {
						part = armorPoint,
						damage = damage,
						heatInflicted = heat,
						knockBack = knockback,
						localizedPoint = localizedPoint,
						weapon = fromWeapon
					});
					accumulatedHits.Add(fromWeapon, weaponHits);
				} else {
					WeaponHitInfo hit = null;
					weaponHits.TryGetValue(armorPoint, out hit);
					if (hit == null) {
						hit = new WeaponHitInfo() {
							part = armorPoint,
							damage = damage,
							heatInflicted = heat,
							knockBack = knockback,
							localizedPoint = localizedPoint,
							weapon = fromWeapon
						};
						weaponHits.Add(armorPoint, hit);
					} else {
						// Repeated hits add up, and the stored point moves halfway toward each new
						// point. The stored damage has already been multiplied, while the heat is
						// the raw value passed in.
						hit.damage += damage;
						hit.heatInflicted += heat;
						hit.knockBack += knockback;
						hit.localizedPoint = Vector3.Lerp(hit.localizedPoint, localizedPoint, 0.5f);
					}
				}
			}
		}
	}
	
	void FixedUpdate () {
		if (Main.reader != null && Main.reader.networked) {
			// netTimer counts up from 0, so the batch is sent on every ninth fixed step, once the
			// timer has reached 8.
			if (netTimer > 7) {
				foreach (Dictionary<Critical.ArmorPointLocation, WeaponHitInfo> hits in accumulatedHits.Values) {
					foreach (WeaponHitInfo hit in hits.Values) {
						// Zero totals are skipped, so a heat-only hit sends no damage message and
						// a damage-only hit sends no heat message.
						if (hit.damage != 0) {
							mechOwner.Network_DamageSend(hit.damage, hit.knockBack, hit.part, hit.localizedPoint);
						}
						if (hit.heatInflicted != 0) {
							mechOwner.Network_InflictedHeatSend(hit.heatInflicted);
						}
					}
				}
				accumulatedHits.Clear();
				netTimer = 0;
			} else {
				netTimer++;
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CriticalBlueprint{
	public enum SpecificType{
	    None, Laser, ParticleCannon, PlasmaCannon, GaussCannon, BulletCannon, MissileLauncher, Engine, Gyro, Cockpit, LifeSupport,
	    Sensor, Actuator, JumpJet, HeatSink, TargetingComputer, BAP, ECM, C3Master, C3Slave, ArtemisFCS, MASC, CASE, AMS, BallisticAmmo, MissileAmmo,
	    PlasmaAmmo, AMSAmmo, ModularInternal, ModularArmor, NARC, TAG, Special
	};
	public enum EngineFamily { Std, XL, Light, Comp, ICE, Fis, XXL, Cell, None };
	public enum GyroFamily { Std, XL, Comp, HDuty, None };
	public enum CriticalType{ Equipment, Weapon, Ammo}
	public enum EquipmentType{None, Electronic, Engine, Gyro }
	public enum PlacementType{ Free, SemiFixed, Fixed }
	public enum Tech{Sphere, Clan, Both}
	public enum WeaponType{None, Energy, Plasma, Ballistic, Missile }
	public enum AmmoType{None, Ballistic, Missile, Liquid }
	
	[Flags]
	public enum Filter{
		None=0, Energy = 1, Ballistic = 2, Missile = 4, Engine = 8, Plasma = 16, BallisticAmmo = 32, MissileAmmo = 64, Gyro = 128, Structural = 256, Equipment = 512, Armor = 1024, PlasmaAmmo = 2048
	}
	
	
	public int id = -1; // ID from the blueprint
	public SpecificType specificType; // The specific type of critical this represents. Used for mechlab placement rules
	
	// Display and storage parameters
	public string name; // The name of the critical
	private float _weight; // Weight of the equipment in tons
	private int _critsAny; // The number of critical spaces the critical requires *without* any placement constraints.
	public int critsHd; // The number of critical spaces the critical requires *in` the head
	public int critsCT; // The number of critical spaces the critical requires *in` the center torso
	public int critsLT; // The number of critical spaces the critical requires *in` the left torso
	public int critsRT; // The number of critical spaces the critical requires *in` the right torso
	public int critsLA; // The number of critical spaces the critical requires *in` the left arm
	public int critsRA; // The number of critical spaces the critical requires *in` the right arm
	public int critsLL; // The number of critical spaces the critical requires *in` the left leg
	public int critsRL; // The number of critical spaces the critical requires *in` the right leg
	public Tech tech; // Innersphere-Clan equipment
	

	// Custom parameters with specific uses
	public float customFloat1 = 0.0f; // Damage for weapons || Multiplier for Modular Armor
	/// <summary>
	/// customFloat2 is shared: heat reads it only for weapons, and coolingValue only for heatsinks.
	/// </summary>
	public float customFloat2 = 0.0f; // Heat for weapons || Cooling for heatsinks
	public float customFloat3 = 0.0f; // Heat inflicted upon using the weapon
	public float customFloat4 = 0.0f; // Range
	public float customFloat5 = 0.0f; // Recycle type
	public float customFloat6 = 0.0f; // Projectile velocity
	public float customFloat7 = 0.0f; // Projectile acceleration
	public float customFloat8 = 0.0f;
	public float customFloat9 = 0.0f;
	public float customFloat10 = 0.0f;
	public float customFloat11 = 0.0f;
	public float customFloat12 = 0.0f; // FireDelta
	public float recoil = 0.0f; // Recoil
	public float impactForce = 0.0f; //	ImpactForce
	
	
	// Custom parameters
	public string complexInt1 = ""; // List of ammoTypes the weapon can fire
	public string complexInt2 = ""; // String of the weapon color
	public string complexInt5 = "";
	public string ingameNotes = ""; // Weapon notes
	public string displayName = ""; // User defined name of this critical.
	
	// Custom values
	public int customInt1 = 0; // Engine->(int)engineFamily | Gyro->(int)gyroFamily | LifeSupport->id of the cockpit it belongs to
	public int customInt2 = 0; // Engine->(int)heatSinkCount | Weapon->ProjectilesPerShot
	public int customInt3 = 0;
	public int customInt4 = 0;
	public int customInt5 = 0;
	public int customInt6 = 0;
	public int date = 0;
	public int version = 0;
	public object data1 = null; // Object that depends on the SpecificType (i.e: the weapon definition for weapons and ammo)
	
	// Misc
	private bool _weaponColorFetched = false;
	private Color _weaponColor = Color.red;
	private LinkedList <CriticalBlueprint> _ammoTypesUsed = null;
	private bool _unlimitedAmmo = false;
	
        // Functions
        
    /// <summary>
    /// Defines which category of items can replace this critical, such as cannons can only replace other weapons; and armors can only replace other armors. Relevant only to mechlab crit replacement mechanics.
    /// </summary>
    public Filter filter{
    	get{
			Filter f = Filter.None;
			switch(specificType){
				case (SpecificType.Laser):
				case (SpecificType.ParticleCannon): f |= Filter.Energy; break;
				case (SpecificType.MissileLauncher):
				// NARC filters with missile launchers even though criticalType classes it as
				// Equipment.
				case (SpecificType.NARC): f |= Filter.Missile; break;
				case (SpecificType.MissileAmmo): f |= Filter.MissileAmmo; break;
				case (SpecificType.GaussCannon):
				case (SpecificType.BulletCannon): f |= Filter.Ballistic; break;
				case (SpecificType.BallisticAmmo):
				// AMS ammo is interchangeable with ballistic ammo for replacement purposes.
				case (SpecificType.AMSAmmo): f |= Filter.BallisticAmmo; break;
				case (SpecificType.Actuator):
				case (SpecificType.ModularInternal): f |= Filter.Structural; break;
				case(SpecificType.ModularArmor): f |= Filter.Armor;break;
				case (SpecificType.Engine): f |= Filter.Engine; break;
				case (SpecificType.Gyro): f |= Filter.Gyro; break;
				case (SpecificType.PlasmaCannon): f |= Filter.Plasma; break;
				case (SpecificType.PlasmaAmmo): f |= Filter.PlasmaAmmo; break;
				case (SpecificType.Cockpit):
				case (SpecificType.LifeSupport):
				case (SpecificType.Sensor):
				case (SpecificType.JumpJet):
				case (SpecificType.HeatSink):
				case (SpecificType.TargetingComputer):
				case (SpecificType.BAP):
				case (SpecificType.ECM):
				case (SpecificType.C3Master):
				case (SpecificType.C3Slave):
				case (SpecificType.ArtemisFCS):
				case (SpecificType.MASC):
				case (SpecificType.CASE):
				case (SpecificType.AMS):
				case (SpecificType.TAG):
				case (SpecificType.Special): f |= Filter.Equipment; break;
			}
			return f;
		}
    }
    
	/// <summary>
    /// Defines the broad category this critical belong to (such as Weapon, Ammo, Generic Equipment).
    /// </summary>
	public CriticalType criticalType{
		get{
			switch(specificType){
				case(SpecificType.Engine):				
				case(SpecificType.Gyro):
				case(SpecificType.Cockpit):	
				case(SpecificType.LifeSupport):
				case(SpecificType.Sensor):	
				case(SpecificType.Actuator):	
				case(SpecificType.JumpJet):
				case(SpecificType.HeatSink):
				case(SpecificType.TargetingComputer):
				case(SpecificType.BAP):		
				case(SpecificType.ECM):	
				case(SpecificType.C3Master):	
				case(SpecificType.C3Slave):	
				case(SpecificType.ArtemisFCS):	
				case(SpecificType.MASC):	
				case(SpecificType.CASE):	
				case(SpecificType.AMS):	
				case(SpecificType.ModularInternal):
				case(SpecificType.ModularArmor):
				case(SpecificType.NARC):	
				case(SpecificType.TAG):	
				case(SpecificType.Special):
					return CriticalType.Equipment;
				case(SpecificType.BallisticAmmo):	
				case(SpecificType.MissileAmmo):
				case(SpecificType.PlasmaAmmo):
				case(SpecificType.AMSAmmo):
					return CriticalType.Ammo;
				// SpecificType.None also lands here and counts as a Weapon, which is why
				// mechlabItemType tests for None first.
				default: return CriticalType.Weapon;
			}
		}
	}
	
	/// <summary>
    /// Vanilla only. The mechlab item type this critical belongs to.
    /// </summary>
	public MainUI.MechLab.ItemDisplayType mechlabItemType{
		get{
			if(specificType == SpecificType.None) return MainUI.MechLab.ItemDisplayType.Generic;
			switch(criticalType){
				case(CriticalType.Ammo): return MainUI.MechLab.ItemDisplayType.Ammo;
				case CriticalType.Equipment:
					switch (specificType){
						case SpecificType.ModularArmor: return MainUI.MechLab.ItemDisplayType.Armor; 
						default: return MainUI.MechLab.ItemDisplayType.Equipment;
					}
				case(CriticalType.Weapon): return MainUI.MechLab.ItemDisplayType.Weapon;
				default: return MainUI.MechLab.ItemDisplayType.Generic;
			}		
		}
	}
	
	/// <summary>
    /// Defines the specific type of weapon this is, such as Energy, Ballistic etc.
    /// </summary>
	public WeaponType weaponType{
		get{
			if(criticalType == CriticalType.Weapon){
				switch(specificType){
					case(SpecificType.Laser):
					case(SpecificType.ParticleCannon): return WeaponType.Energy;
					case(SpecificType.GaussCannon):
					case(SpecificType.BulletCannon): return WeaponType.Ballistic;
					case(SpecificType.PlasmaCannon): return WeaponType.Plasma;
					case(SpecificType.MissileLauncher): return WeaponType.Missile;
					default: return WeaponType.None;
				}
			}
			return WeaponType.None;
		}
	}
	
	/// <summary>
    /// Defines the specific type of equipment this is, such as Electronic, Engine, Gyro. Will be None if it doesnt belong to any.
    /// </summary>
	public EquipmentType equipmentType{
		get{
			switch(mechlabItemType){
				case(MainUI.MechLab.ItemDisplayType.Equipment):
					switch(specificType){
						case SpecificType.Engine: return EquipmentType.Engine;
						case SpecificType.Gyro: return EquipmentType.Gyro;
						// Every Equipment-displayed type other than engine and gyro lands here,
						// including actuators, modular internals, NARC and TAG. Modular armor
						// displays as Armor and so yields None.
						default: return EquipmentType.Electronic;
					}
				default: return EquipmentType.None;
			}
		}
	}
	
	
	/// <summary>
    /// The weight in tons. Accounts for tech: (at least when the weapon is originally not from custom equipment sheet)
    /// </summary>
	public float weight{
		// Weapons with a non-custom definition take weight from the definition for Sphere or Clan
		// tech. Tech.Both, custom definitions and non-weapons use the stored value.
		get{ 
			if(criticalType == CriticalType.Weapon){
				if(weaponDfn != null){
					if(weaponDfn.fromCustomSheet == false){
						switch(tech){
							case(Tech.Sphere): return weaponDfn.mass.sphere.ton;
							case(Tech.Clan): return weaponDfn.mass.clan.ton;
							default: return _weight;
						}
					}
				}
			}
			return _weight;
		}
		// For a weapon whose definition is not from the custom sheet, the assignment is silently
		// dropped. Because criticalType and weaponDfn derive from specificType, specificType must
		// be set before this setter.
		set{
			if(criticalType != CriticalType.Weapon)_weight = value;
			else{
				if(weaponDfn != null){
					if(weaponDfn.fromCustomSheet == true){
						_weight = value;
					}
				}else _weight = value;
			}
		}
	}	

	/// <summary>
    /// Number of critical slots it needs without placement constraints. Accounts for tech (at least when the weapon is originally not from custom equipment sheet).
    /// </summary>
	public int critsAny{
		get{
			if(criticalType == CriticalType.Weapon){
				if(weaponDfn != null){
					if(weaponDfn.fromCustomSheet == false){
						switch(tech){
							case(Tech.Sphere): return weaponDfn.mass.sphere.crits;
							case(Tech.Clan): return weaponDfn.mass.clan.crits;
							default: return _critsAny;
						}
					}
				}
			}
			return _critsAny;
		}
		// Same rule as the weight setter: values assigned to non-custom weapon definitions are
		// discarded, and specificType must be set first.
		set{
			if(criticalType != CriticalType.Weapon)_critsAny = value;
			else{
				if(weaponDfn != null){
					if(weaponDfn.fromCustomSheet == true){
						_critsAny = value;
					}
				}else _critsAny = value;
			}
		}
	}
	
	
	/// <summary>
    /// The number of crits this critical needs on any part (head, lts, rt, leg etc.)
    /// </summary>
	public int critsTotal{
		get{
			switch(placementType){
				// Fixed crits sum all eight location counts. Free and SemiFixed use critsAny only,
				// ignoring per-location counts.
				case(PlacementType.Fixed): return critsHd+critsCT+critsLT+critsRT+critsLL+critsRL+critsRA+critsLA;
				default: return critsAny;
			}
		}
	}
	
	
	/// <summary>
    /// Returns true if this critical can be *potentially* placed in the given mech part. Without a mech only the general restrictions are checked (such as not putting jump jets in the head). If a mech is provided it also includes mech specific checks (such as only one gyro per mech). Finding placement is not accounted (not enough total criticals and such).
    /// </summary>
	public bool AllowedInPart(Critical.MechPart p, Variant m = null){
		bool allow = true;
		// I. Critical type restrictions (weapon and equipment restrictions)
		switch(criticalType){ // Defines criticals that cant be installed in rl/ll ever
			case(CriticalType.Weapon):
				switch(p){
					case(Critical.MechPart.LegL):
					case(Critical.MechPart.LegR): allow = false; break;
				}
			break;
		}
		switch(specificType){ // Defines specific criticals that cant be installed in the head or arms ever
				case(SpecificType.JumpJet):
					switch(p){
						case(Critical.MechPart.Head):
						case(Critical.MechPart.ArmL):
						case(Critical.MechPart.ArmR): allow = false; break;
					}
				break;
		}
		
		// II. Specific items potentially unallowed (mech specific restrictions)
		if(m != null){ // If a mech is provided we do include mech specific restrictions
           switch(specificType){
				// Cockpit and life support pair through customInt1, which must hold the cockpit
				// blueprint id. Either may be placed while its partner is absent.
				case(SpecificType.LifeSupport): if((m.cockpit != null) && (m.cockpit.blueprint.id != customInt1))allow = false; break; // Life support is only installable if it matches the cockpit contained by the mech
				case (SpecificType.Cockpit): if ((m.lifeSupport != null) && (m.lifeSupport.blueprint.customInt1 != id))allow = false; break;// Same as above, but for cockpit
				// Any non-null list forbids the actuator, even an empty one.
				case(SpecificType.Actuator): var actuators = m.GetActuatorListFromBP(this); if(actuators != null) allow = false; break;// Not installable if the same kind already exists
				case(SpecificType.MASC): allow = (m.masc == null);break; // Just one MASC per mech
				case(SpecificType.BAP): allow = (m.activeProbe == null);break;// Just one active probe per mech		
				case(SpecificType.Gyro): allow = (m.gyro == null);break;// Just one gyro per mech
			}
		}
		
		// III. Default and special restrictions to adhere.  
		if (allow) switch(placementType){
				case(PlacementType.Fixed):  // Fixed items must respect their crit locations	
					// With no mech passed, the size-dependent types fall back to the fixed
					// per-part counts or the special-case defaults of CriticalsNeeded.
					allow = CriticalsNeeded(p, null) > 0; // 0 crits in a space means the part is forbidden
			 		if(allow&& m!=null){ // If the mech is defined also check for duplicate required crits
			 			switch(specificType){
			 				case(SpecificType.Actuator): foreach(Critical other in m.criticals){if(other.blueprint == this && other.mechPart == p){allow = false;break;}} break;// Can only be installed once per location
			 				// This checks by specificType across the whole mech, not by blueprint.
			 				// Any second cockpit, life support or sensor is refused.
			 				case(SpecificType.Cockpit): case(SpecificType.LifeSupport): case(SpecificType.Sensor): foreach(Critical other in m.criticals){if(other.blueprint.specificType == specificType){allow = false;break;}} break;// Can only be installed once per mech
			 			}
			 		}break;
				default:  allow = true; break;// Not fixed crits are allowed anywhere
			}
		return allow;
	}
	
	/// <summary>
    /// Return the number of crits needed in the given limb (even when its a fixed critical of some kind). Optionally you can pass a mech to determine number of crits for more dynamic  criticals, such as TargetingComputers and MASCs (where the tonnage is relevant). Account for tech.
    /// </summary>
	public int CriticalsNeeded(Critical.MechPart p, Variant mech){
		switch (specificType){
			// The required slots are the applicable weapon tonnage divided by 4 (Inner Sphere) or
			// 5 (Clan), rounded up. For example, 18 tons gives ceil(4.5) = 5 for Sphere and
			// ceil(3.6) = 4 for Clan. With no mech or no counted weapons this returns 1.
			case(SpecificType.TargetingComputer): // The number of crits needed is dependant on the mech weapon inventory
				if(mech != null){
					float mass = 0;
					foreach(Critical c in mech.criticals){// First, calculate the total tonnage of all *applicable* weapons
						switch (c.blueprint.specificType){
							case(SpecificType.Laser): mass += c.weight; break; // Lasers always count
							case(SpecificType.MissileLauncher): break; // Missile launchers *never* count for targeting computer requirements.
							case(SpecificType.ParticleCannon):
							case(SpecificType.PlasmaCannon):
							case(SpecificType.GaussCannon):if(c.blueprint.customFloat4 > 120)mass += c.weight; break; // Only counts with a range above 120
							case(SpecificType.BulletCannon):if(c.blueprint.customFloat4 > 120)mass += c.weight; break;  // Only counts with a range above 120
						}
					}
					if(mass >0){ // If there are applicable weapons at all
						if(tech == Tech.Clan)mass /=5f; else mass /= 4f; // Divide by 5 for clan, and 4 for inner sphere
						mass = Mathf.Ceil(mass);// Round to the next largest integer
						return Mathf.RoundToInt(mass);// return the rounded value
					} else return 1;
				}else return 1;
			case(SpecificType.MASC): // MASCs use the mech tonnage to provide the number of critical slots
				if(mech != null){
					// Tonnage is rounded to an int and matched exactly. Any tonnage not listed,
					// including values that are not multiples of 5, falls to the default of 5
					// slots for Sphere or 4 for Clan.
					int mass = Mathf.RoundToInt((float)mech.tonnage);
					switch(tech){// First, we check what technology it has
						case(Tech.Sphere):
							switch(mass){
								case(10):
								case(15):
								case(20): return 1;
								case(25):
								case(30):
								case(35):
								case(40): return 2;
								case(45):
								case(50):
								case(55):
								case(60): return 3;
								case(65):
								case(70):
								case(75):
								case(80): return 4;
								default: return 5;
							}
						case(Tech.Clan):
							switch(mass){
								case(10):
								case(15):
								case(20):
								case(25): return 1;
								case(30):
								case(35):
								case(40):
								case(45):
								case(50): return 2;
								case(55):
								case(60):
								case(65):
								case(70):
								case(75): return 3;
								default: return 4;
							}						
						// Tech.Both reaches this branch, as does any other value not handled
						// above.
						default: return 1000;// Placeholder for errors
					}
				}else return 0;
			default: // Any other regular crit
				switch(placementType){
					case(PlacementType.Fixed): // For fixed type criticals, we return the number of criticals for the specific location
						switch(p){
							case(Critical.MechPart.Head): return critsHd;
							case(Critical.MechPart.TorsoC): return critsCT;
							case(Critical.MechPart.TorsoL): return critsLT;
							case(Critical.MechPart.TorsoR): return critsRT;
							case(Critical.MechPart.ArmL): return critsLA;
							case(Critical.MechPart.ArmR): return critsRA;
							case(Critical.MechPart.LegL): return critsLL;
							case(Critical.MechPart.LegR): return critsRL;
							// A Fixed crit asked about an unlisted part falls back to critsAny.
							default: return critsAny;
						}
					default: return critsAny;// Everything else returns the critsAny
				}
		}
	}
	
	
	/// <summary>
    /// Defines what placement type this critical has. It can be free, semifixed or fixed type (i.e: cockpit, actuators...)
    /// </summary>
	public PlacementType placementType{
		// Fixed means no free-slot count (critsAny <= 0) but some per-location counts, for example
		// critsAny 0 and critsHd 1. SemiFixed means both are positive. Free covers everything
		// else, including all zeros.
		get{// Determines according to critsAny and the sum of the location crits
			PlacementType p = PlacementType.Free;
			var locationCrits = critsHd+critsCT+critsLT+critsRT+critsLA+critsRA+critsLL+critsRL;
			if(critsAny <= 0 && locationCrits > 0)p = PlacementType.Fixed; 
			else if(critsAny > 0 && locationCrits>0)p = PlacementType.SemiFixed;
			return p;
		}
	}
	
	
	/// <summary>
    /// Delta of the visible projectile at time of launch of a somewhat direct-fire kind of weapon (such as lasers).
    /// </summary>
	public float fireDelta{
		get{return customFloat12;}
	}
	
	/// <summary>
    /// Velocity in meters per second of a projectile (if any) the weapon has.
    /// </summary>
	public float velocity{
		get{ return customFloat6;}
		set{customFloat6 = value;}
	}
	
	/// <summary>
    /// Acceleration in meters per second squared of a projectile (if any) the weapon has.
    /// </summary>
	public float acceleration{
		get{ return customFloat7;}
		set{customFloat7 = value;}
	}
	
	/// <summary>
    /// The recycle type value of the weapon.
    /// </summary>
	public float projectileBasedRecycleType{
		get{return customFloat5;}
	}

	/// <summary>
    /// The number of projectiles the weapon fires per shot/cluster.
    /// </summary>
	public int projectilesPerShot{
		get{return customInt2;}
	}
	
	
	/// <summary>
    /// Returns a different option for each broad category of ammo (ballistic, missile, liquid).
    /// </summary>
	public AmmoType ammoType{ // Can be ballistic, missile or liquid based on which SpecificType of crit it represents
		get{
			switch(specificType){
				case(SpecificType.BallisticAmmo): return AmmoType.Ballistic;
				case(SpecificType.MissileAmmo): return AmmoType.Missile;
				case(SpecificType.PlasmaAmmo): return AmmoType.Liquid;
				default: return AmmoType.None;
			}	
		}
	}
	
	
	/// <summary>
    /// Returns the potential damage of the ammo.
    /// </summary>
	public float ammoDamage{
		get{
			return customFloat1;
		}
	}
	
	/// <summary>
    /// The list of ammo types that a weapon uses. Returns null if there are none. The list is implemented as a linked list. Used primarily by the mechlab.
    /// </summary>
	public LinkedList <CriticalBlueprint> ammoTypesUsed{
		get{
			if(canSometimesUseAmmo){
				// The parse result is cached. A later change to complexInt1 is never re-read once
				// _ammoTypesUsed or _unlimitedAmmo is set.
				if(_ammoTypesUsed == null && _unlimitedAmmo == false){
					if(complexInt1 != null && complexInt1 != string.Empty){ // Skip the parsing for an empty list
						SortedList<int,CriticalBlueprint> ammoList = null;
						var ids = complexInt1.Split(';');
						if(ids.Length >0){// For each id in the array..
							foreach(var idText in ids){
								// Ids that fail to parse, or that parse to 0, are skipped. Ids
								// resolving to anything other than one of the four ammo types are
								// also dropped.
								int ammoId = 0;int.TryParse(idText, out ammoId);
								if(ammoId != 0){ // If the id could be parsed
									var ammo = Main.vault.GetFromID(ammoId);
									if(ammo != null){
										switch(ammo.specificType){
											case(SpecificType.BallisticAmmo):
											case(SpecificType.MissileAmmo):
											case(SpecificType.PlasmaAmmo):
											case SpecificType.AMSAmmo:
												// The SortedList keys on the ammo id, so the final
												// order is ascending by id whatever order the string
												// used. For example, "12;5;12" yields [5, 12].
												if(ammoList==null)ammoList = new SortedList<int,CriticalBlueprint>();// If it is an actual ammo type, we create the list and add it
												try{ammoList.Add(ammo.id, ammo);}catch{} // Duplicates are ignored
											break;
										}
									}
								}
							}
						}
						// Turn the (non duplicated) list into a linked list
						if(ammoList != null){
							_ammoTypesUsed = new LinkedList<CriticalBlueprint>();
							foreach(var pair in ammoList)_ammoTypesUsed.AddLast(pair.Value);
						}
					}
					// This also covers a non-empty string where no id resolved to ammo, so the
					// getter returns null from then on.
					if(_ammoTypesUsed == null)_unlimitedAmmo = true;// If no ammo type was found, we set _unlimitedAmmo to true, to avoid parsing the string again
				}
			}else{// If the crit doesnt support ammo types we null ammoTypesUsed
				// Only the cache is cleared here. _unlimitedAmmo keeps its value.
				if(_ammoTypesUsed != null)_ammoTypesUsed = null;
			}
			return _ammoTypesUsed;
		}
	}
	
	/// <summary>
    /// Returns wether this crit can use different ammos.
    /// </summary>
	public bool canSometimesUseAmmo{
		get{
			switch(specificType){
				case(SpecificType.PlasmaCannon):
				case(SpecificType.GaussCannon):
				case(SpecificType.BulletCannon):
				case(SpecificType.MissileLauncher):
				case(SpecificType.AMS): return true;
				default: return false;
			}
		}
	}
	
	/// <summary>
    /// Returns a color for the weapon asset as defined in the weapon spec.
    /// </summary>
	public Color weaponColor{
		get{// Get for specific criticals the color defined in complexInt2
			switch (specificType){
				case(SpecificType.Laser):
				case(SpecificType.PlasmaCannon):
				case(SpecificType.PlasmaAmmo):
					// The color is cached even when parsing fails. A failed parse leaves red, and
					// later edits to complexInt2 are ignored.
					if(_weaponColorFetched == false){ // The color is only parsed once
						Color parsed;
						// complexInt2 holds the hex value without the leading '#'.
						if(ColorUtility.TryParseHtmlString("#" + complexInt2, out parsed))_weaponColor = parsed;
						_weaponColorFetched = true;
					}
					return _weaponColor;
				default: return Color.red;
			}
		}
	}
	
	/// <summary>
    /// Returns how much damage the weapon applies to the target.
    /// </summary>
	public float damage{
		get{if(criticalType == CriticalType.Weapon)return customFloat1; else return 0f;}
		set{if(criticalType == CriticalType.Weapon)customFloat1 = value;}
	}
	
	/// <summary>
    /// Returns how much heat the user generates for using this weapon.
    /// </summary>
	public float heat{
		get{if(criticalType == CriticalType.Weapon)return customFloat2; else return 0f;}
		set{if(criticalType == CriticalType.Weapon)customFloat2 = value;}
	}

	/// <summary>
    /// Returns how much heat the weapon inflics to it's target.
    /// </summary>
	public float heatInflict{
		get{if(criticalType == CriticalType.Weapon)return customFloat3; else return 0f;}
		set{if(criticalType == CriticalType.Weapon)customFloat3 = value;}
	}
	
	/// <summary>
    /// The weapon definition stored in data1. Only defined for ammo or weapon critical types.
    /// </summary>
	public ZBallistic weaponDfn{ 
	             get { switch (criticalType) { 
	                     case (CriticalType.Ammo):case (CriticalType.Weapon):  
	                         return data1 as ZBallistic;  
	                     default: return null; 
	                 } 
	             } 
	             // Assignment is ignored unless specificType makes this Ammo or a Weapon, so set
	             // specificType before assigning a definition.
	             set { switch (criticalType) { 
	                     case (CriticalType.Ammo):case (CriticalType.Weapon): data1 = value;break;  
	                     default:break;
	                 } 
	             }  
	         } 

	/// <summary>
    /// When there is a weapon defintion available, uses its codename in parsed, vanilla-like form as the name for this blueprint.
    /// </summary>
	public void NameFromWeaponDefCodename(){
		if(weaponDfn != null){
			name = weaponDfn.codename;
    		// The size suffixes must be replaced before the generic underscore replacement.
    		// Otherwise "Laser_Large" would become "Laser Large" instead of "Laser (L)".
    		name = name.Replace("_Large", " (L)");
    		name = name.Replace("_Medium", " (M)");
    		name = name.Replace("_Small", " (S)");
    		name = name.Replace("_", " ");
		}
	}

	/// <summary>
    /// The ending cooling value of a heatsink.
    /// </summary>
	public float coolingValue{
		get{if(specificType == SpecificType.HeatSink)return customFloat2;else return 0;}
		set{if(specificType == SpecificType.HeatSink)customFloat2 = value;}
	}
	
	/// <summary>
    /// The specific family of engine the critical belongs to. Returns EngineFamily.None if not an engine.
    /// </summary>
	public EngineFamily engineFamily{ 
		// Values outside the EngineFamily range are cast through unchanged rather than mapped to
		// None.
		get{return (specificType == SpecificType.Engine)?((EngineFamily)customInt1):EngineFamily.None;}
		set{ if(specificType == SpecificType.Engine)customInt1 = (int)value;}
	}
	
	/// <summary>
    /// If it's an engine, how many free heatsinks it already provides. Otherwise returns 0.
    /// </summary>
	public int engineHeatsinkCount{ 
		get{return specificType == SpecificType.Engine?(customInt2):0;}
	}
	
	
	/// <summary>
    ///  The specific type of gyro the critical belongs to. Returns GyroFamily.None if not a gyro.
    /// </summary>
	public GyroFamily gyroFamily{ 
		get{ return specificType == SpecificType.Gyro?((GyroFamily)customInt1):GyroFamily.None;}
		set{ if(specificType == SpecificType.Gyro)customInt1 = (int)value;}
	}
	
	/// <summary>
    /// Returns if a modular armor or structure is customizable, which is the case when it has a free placement type.
    /// </summary>
	public bool isSplitModularCustomizable{
		get{switch(specificType){
			case(SpecificType.ModularArmor): 
			// Only a Free modular crit is customizable. Any per-location crit count makes it
			// SemiFixed or Fixed.
			case(SpecificType.ModularInternal): if(placementType == PlacementType.Free)return true; else return false; 
			default:return false;
			} 
		}
	}
	
	/// <summary>
    /// Returns the tonnage multiplier a modular armor has.
    /// </summary>
	public float armorTonMultiplier{ 
		get{return (specificType == SpecificType.ModularArmor)?(customFloat1):0;}
	}
}

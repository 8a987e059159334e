/*
 * Holds one mech's loadout and combat state: a linked list of installed criticals, armor points
 * per location and internal structure per part, with weight, slot-space, jump-jet and heat-sink
 * figures worked out from them on each read. The constructor sets default internals from the
 * chassis tonnage and, when asked, installs a set of vault criticals, 8 armor tons and an
 * automatic armor spread. Internals have to exist first because they cap every armor location.
 * Armor points are tons times the installed armor blueprint's multiplier; they start in an
 * unassigned None pool and are moved out to locations from there. In combat, AddArmor_Damage lets
 * armor absorb a hit, pushes the overflow into internals or neighboring locations, rolls 2d6 for
 * critical hits and strips destroyed parts, which blows off limbs through the attached mechUser.
 */
using System.Collections.Generic;
using UnityEngine;

public class Variant
{
    // Labeling
    public string name;
    public bool readOnly;

    // Factory Blowoffs
    public bool armLblownOff;
    /// <summary>
    /// The four limb flags are set only by PartBlowOff, and only while a mechUser is attached.
    /// PartBlownOff reads them, and once a flag is set, later blow-off calls for that limb do
    /// nothing.
    /// </summary>
    public bool armRblownOff;
    public bool legRblownOff;
    public bool legLblownOff;

    /// <summary>
    /// Written only through the mechUser setter, which keeps the first non-null value it receives.
    /// </summary>
    private Mech _mechUser;
    public ZMechDFN mechDefinition;
    public Mech.Chassis chassis;
    /// <summary>
    /// Cached results of FetchBasics. Each getter drops its cache when that critical's ownerVariant
    /// is no longer this variant.
    /// </summary>
    private Critical _lifeSupport;
    private Critical _sensors;
    private Critical _cockpit;
    private Critical _activeProbe;
    private Critical _engine;
    public Critical gyro; // For weight/crit purposes.
    public Critical masc; // Just like the gyro.
    /// <summary>
    /// Per-limb actuator tables keyed by blueprint id. Their properties create them empty on first
    /// use, and ActuatorsReset discards and rebuilds them.
    /// </summary>
    private Dictionary<int, Critical> _actuatorsLA;
    private Dictionary<int, Critical> _actuatorsRA;
    private Dictionary<int, Critical> _actuatorsLL;
    private Dictionary<int, Critical> _actuatorsRL;

    private Dictionary<int, Weapon> _weapons;
    private Weapon _currentWeapon;
    /// <summary>
    /// Cached rounded tonnage. _tonnageSet becomes true only once a definition was available to
    /// compute it.
    /// </summary>
    private int _tonnage;
    private bool _tonnageSet;

    // Armor
    private float _armorTons;
    private Dictionary<Critical.ArmorPointLocation, FloatPair> _armor;

    // Internals
    private Dictionary<int, Critical> _orderedCriticals;
    private Dictionary<Critical.MechPart, IntergerPair> _internals;

    // Crits, both used and empty
    private LinkedList<Critical> _criticals;

    /// <summary>
    /// While true, FetchBasics scans the critical list. A scan clears it only when a mechUser is
    /// attached. The mechUser setter sets it again, and so do the basic getters when a cached
    /// critical has changed owner.
    /// </summary>
    bool _fetchBasics = true;

    /// <summary>
    /// With autoVitalCriticals false, only the chassis, the definition and the default internals
    /// are set, leaving no criticals, no engine and no armor.
    /// </summary>
    public Variant(Mech.Chassis chas, bool autoVitalCriticals = true)
    {
        chassis = chas;
        // Must come before the first tonnage read below, because tonnage is computed from this
        // definition. Without a definition, tonnage stays 0 and every part's defaults are computed
        // for 0 tons.
        mechDefinition = Mech.GetMechDFN(chassis);

        if (autoVitalCriticals)
        {
            Critical.Add(this, Main.vault.GetFromID(611), Critical.MechPart.TorsoC, true);
        }

        Critical.MechPart part = Critical.MechPart.Head;
        // Internals are filled before any armor work because MaxAllowedArmorPoints caps each
        // location at a multiple of these totals. SetInternals_Total keeps any damage already
        // recorded for the part.
        SetInternals_Total(part, Mech.Internals_Defaults(tonnage, part));
        part = Critical.MechPart.TorsoC;
        SetInternals_Total(part, Mech.Internals_Defaults(tonnage, part));
        part = Critical.MechPart.TorsoL;
        SetInternals_Total(part, Mech.Internals_Defaults(tonnage, part));
        part = Critical.MechPart.TorsoR;
        SetInternals_Total(part, Mech.Internals_Defaults(tonnage, part));
        part = Critical.MechPart.ArmL;
        SetInternals_Total(part, Mech.Internals_Defaults(tonnage, part));
        part = Critical.MechPart.ArmR;
        SetInternals_Total(part, Mech.Internals_Defaults(tonnage, part));
        part = Critical.MechPart.LegL;
        SetInternals_Total(part, Mech.Internals_Defaults(tonnage, part));
        part = Critical.MechPart.LegR;
        SetInternals_Total(part, Mech.Internals_Defaults(tonnage, part));

        if (autoVitalCriticals)
        {
            Critical.Add(this, Main.vault.GetFromID(513), Critical.MechPart.AutoFixed, true);
            Critical.Add(this, Main.vault.GetFromID(507), Critical.MechPart.AutoFixed, true);
            // Relies on one of the two Add calls above having set engine. The engine getter only
            // returns the stored field and never searches the critical list.
            engine.engineRate = 250;

            // Walks ids 522 through 537 and skips 528 and 529, so fourteen more vault entries are
            // installed here.
            for (int i = 522; i < 538; i++)
            {
                switch (i)
                {
                    case 528:
                    case 529:
                        break;
                    default:
                        Critical.Add(this, Main.vault.GetFromID(i), Critical.MechPart.AutoFixed, true);
                        break;
                }
            }

            Critical.Add(this, Main.vault.GetFromID(517), Critical.MechPart.AutoFixed, true);
            Critical.Add(this, Main.vault.GetFromID(518), Critical.MechPart.AutoFixed, true);
            Critical.Add(this, Main.vault.GetFromID(519), Critical.MechPart.AutoFixed, true);
            Critical.ArmorInternalCriticalInstall(Main.vault.GetFromID(602), this);

            // The armorTons setter stores a value only when a ModularArmor critical is already
            // installed, so it must follow the armor install above. With none installed, armorTons
            // stays 0 and the distribution below has no points to place.
            armorTons = 8f;
            AutoDistributeArmorPoints();
        }
    }

    #region Weight Metrics
    /// <summary>
    /// Tonnage minus usedWeight. It goes negative when the loadout is over weight: 50 tons with
    /// 52.5 used gives -2.5.
    /// </summary>
    public float availWeight
    {
        get
        {
            float used = usedWeight;
            float total = tonnage;
            return total - used;
        }
    }

    /// <summary>
    /// Adds critical weights plus armorTons. ModularArmor criticals add nothing because armor is
    /// charged through armorTons. Only the first ModularInternal critical found is weighed, however
    /// many are installed. Heat sinks stored in the engine or flagged unstoredEngineHeatsink are
    /// also left out.
    /// </summary>
    public float usedWeight
    {
        get
        {
            float useWeight = 0;
            bool internals = false;

            foreach (Critical cr in criticals)
            {
                switch (cr.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.ModularInternal:
                        if (!internals)
                        {
                            useWeight += cr.weight;
                            internals = true;
                        }
                        break;
                    case CriticalBlueprint.SpecificType.ModularArmor:
                        break;
                    default:
                        if (!cr.engineStoredHeatsink && !cr.unstoredEngineHeatsink)
                        {
                            useWeight += cr.weight;
                        }
                        break;
                }

            }


            useWeight += armorTons;
            return useWeight;
        }
    }
    #endregion

    #region Part Related Issues

    /// <summary>
    /// Only the four limbs have flags, so head and torso parts always report false.
    /// </summary>
    public bool PartBlownOff(Critical.MechPart p)
    {
        switch (p)
        {
            case Critical.MechPart.ArmL:
                return armLblownOff;
            case Critical.MechPart.ArmR:
                return armRblownOff;
            case Critical.MechPart.LegL:
                return legLblownOff;
            case Critical.MechPart.LegR:
                return legRblownOff;
        }

        return false;
    }

    /// <summary>
    /// Does nothing without a mechUser, and each limb is handled once. Arms get a shockwave, a
    /// limb-loss sound, collider removal and a hidden model, then a reliable LimbLoss packet if
    /// this mech is the networked local player. Legs only set their flag, with no effect and no
    /// packet.
    /// </summary>
    public void PartBlowOff(Critical.MechPart p)
    {
        if (mechUser != null)
        {
            bool sendLimbLoss = false;

            switch (p)
            {
                case Critical.MechPart.ArmL:
                    if (armLblownOff == false)
                    {
                        var shockwave = ParticleMachine.QuickShockwave1(true);
                        shockwave.transform.position = mechUser.larm.position;

                        AudioSource.PlayClipAtPoint(ParticleMachine.snd_limbLoss.clip, shockwave.transform.position);

                        mechUser.unitColliderManager.RemovePart(p);

                        mechUser.larm.gameObject.SetActive(false);
                        sendLimbLoss = true;
                        armLblownOff = true;
                    }
                    break;
                case Critical.MechPart.ArmR:
                    if (armRblownOff == false)
                    {
                        var shockwave = ParticleMachine.QuickShockwave1(true);
                        shockwave.transform.position = mechUser.rarm.position;

                        AudioSource.PlayClipAtPoint(ParticleMachine.snd_limbLoss.clip, shockwave.transform.position);

                        mechUser.unitColliderManager.RemovePart(p);

                        mechUser.rarm.gameObject.SetActive(false);
                        sendLimbLoss = true;
                        armRblownOff = true;
                    }
                    break;
                case Critical.MechPart.LegL:
                    if (legLblownOff == false)
                    {
                        legLblownOff = true;
                    }
                    break;
                case Critical.MechPart.LegR:
                    if (legRblownOff == false)
                    {
                        legRblownOff = true;
                    }
                    break;
            }

            if (sendLimbLoss && mechUser.networkedLocalPlayer)
            {
                // The lost part is sent as its integer enum value.
                NetBenchPacket packet = mechUser.Network_IntPacket(NetWrapper.DataType.LimbLoss, (int)p, -2);
                mechUser.netBench.SendReliableFile(packet, 1);
            }
        }
    }
    #endregion


    /// <summary>
    /// Any change of value flags FetchBasics to rescan. The field itself is written only while it
    /// is still null, so once a mech is attached, later assignments leave it in place, including an
    /// assignment of null.
    /// </summary>
    public Mech mechUser
    {
        get
        {
            return _mechUser;
        }
        set
        {
            if (value != _mechUser)
            {
                _fetchBasics = true;

                if (_mechUser == null)
                {
                    _mechUser = value;
                }
            }
        }
    }

    /// <summary>
    /// Instead of referring to the referencing the mechUser directly, we can just use the definition's stored tonnage.
    /// </summary>
    public float mechWeight
    {
        // A Puma returns a fixed 35 tons whatever its definition says; every other chassis uses
        // max_mass. Without a definition it logs an error and returns 0.
        get
        {
            if (mechDefinition != null)
            {
                if (chassis == Mech.Chassis.Puma)
                {
                    return 35f;
                }

                return mechDefinition.max_mass;
            }

            Debug.LogError("ERROR: Attempting to get mech tonnage without assiging a mech definition.");
            return 0;
        }
    }

    /// <summary>
    /// Calculated by the mech's definition + the engine's rating.
    /// </summary>
    public int maxAllowedJumpJets
    {
        get
        {
            if (engine != null)
            {
                // Float division, then floor. A 250 rating on a 35-ton mech gives 7.14, so 7; on a
                // 50-ton mech it gives exactly 5. With no engine the limit is 0.
                return Mathf.FloorToInt(engine.engineRate / mechWeight);
            }
            return 0;
        }
    }

    /// <summary>
    /// Returns the amount of working jumpjets on the mech.
    /// </summary>
    public int jumpjetCount
    {
        get
        {
            int total = 0;

            // Jump jets that are not functional are left out of the count.
            foreach (Critical crit in criticals)
            {
                if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet && crit.functional)
                {
                    total++;
                }
            }

            return total;
        }
    }




    /// <summary>
    /// If the cached critical now belongs to another variant, the getter clears it, sets the flag
    /// and rescans. If the cache was already null while the flag is cleared, FetchBasics returns
    /// without scanning, so a missing life support stays null.
    /// </summary>
    public Critical lifeSupport
    {
        get
        {
            if (_lifeSupport != null && _lifeSupport.ownerVariant != this)
            {
                _lifeSupport = null;
                _fetchBasics = true;
            }
            if (_lifeSupport == null)
            {
                FetchBasics();
            }
            return _lifeSupport;
        }
        set
        {
            // Assigned as given, with no ownership check. The getter drops it later if its
            // ownerVariant is not this variant.
            if (_lifeSupport != value)
            {
                _lifeSupport = value;
            }
        }
    }

    /// <summary>
    /// Same cached lookup as lifeSupport, with no setter.
    /// </summary>
    public Critical sensors
    {
        get
        {
            if (_sensors != null && _sensors.ownerVariant != this)
            {
                _sensors = null;
                _fetchBasics = true;
            }
            if (_sensors == null)
            {
                FetchBasics();
            }
            return _sensors;
        }
    }

    /// <summary>
    /// Same cached lookup as lifeSupport, with no setter.
    /// </summary>
    public Critical cockpit
    {
        get
        {
            if (_cockpit != null && _cockpit.ownerVariant != this)
            {
                _cockpit = null;
                _fetchBasics = true;
            }
            if (_cockpit == null)
            {
                FetchBasics();
            }
            return _cockpit;
        }
    }

    /// <summary>
    /// Finds the life support, sensors, active probe and cockpit among the criticals owned by this variant.
    /// </summary>
    private void FetchBasics()
    {
        // One pass fills all four caches from criticals owned by this variant. If several share a
        // type, the last one in list order wins. A type with no match keeps whatever the field
        // held before, because nothing is cleared ahead of the scan.
        if (_fetchBasics)
        {
            foreach (Critical crit in criticals)
            {
                if (crit.ownerVariant == this)
                {
                    switch (crit.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.LifeSupport:
                            _lifeSupport = crit;
                            break;
                        case CriticalBlueprint.SpecificType.Sensor:
                            _sensors = crit;
                            break;
                        case CriticalBlueprint.SpecificType.BAP:
                            _activeProbe = crit;
                            break;
                        case CriticalBlueprint.SpecificType.Cockpit:
                            _cockpit = crit;
                            break;
                    }
                }
            }

            // If mechUser is null, run the command again over and over until it is not.
            if (mechUser != null)
            {
                _fetchBasics = false;
            }
        }
    }

    /// <summary>
    /// Works just like the others. Gets the active probe if null.
    /// </summary>
    public Critical activeProbe
    {
        // Unlike the other basics, a miss always forces a fresh scan by setting the flag first. A
        // mech with no probe therefore scans its whole critical list on every read.
        get
        {
            if (_activeProbe != null && _activeProbe.ownerVariant != this)
            {
                _activeProbe = null;
            }
            if (_activeProbe == null)
            {
                _fetchBasics = true;
                FetchBasics();
            }
            return _activeProbe;
        }
    }

    public Critical engine
    {
        get
        {
            // Only invalidates. Nothing here searches for a replacement, so a new engine has to
            // come in through the setter.
            if (_engine != null && _engine.ownerVariant != this)
            {
                _engine = null;
            }
            return _engine;
        }
        set
        {
            if (_engine != value)
            {
                _engine = value;
            }
        }
    }
    #region Leg Actuators
    /// <summary>
    /// Discards all four tables and refills them from the current critical list. The table getters
    /// recreate empty dictionaries as AddActuatorToLists asks for them.
    /// </summary>
    public void ActuatorsReset()
    {
        _actuatorsLA = null;
        _actuatorsRA = null;
        _actuatorsLL = null;
        _actuatorsRL = null;
        foreach (var crit in criticals)
        {
            if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator)
            {
                AddActuatorToLists(crit);
            }
        }
    }

    /// <summary>
    /// Removes an actuator from the given dictionary.
    /// </summary>
    /// <param name="crit"></param>
    /// <param name="dict"></param>
    public static void RemoveFromDictionary(Critical crit, Dictionary<int, Critical> dict)
    {
        if (dict != null)
        {
            if (crit != null)
            {
                // Removes by blueprint id, so any entry with that id goes, even one holding a
                // different Critical instance than crit. Null arguments are ignored.
                if (dict.ContainsKey(crit.blueprint.id))
                {
                    dict.Remove(crit.blueprint.id);
                }
            }
        }
    }

    /// <summary>
    /// Tries all four limb tables instead of the actuator's own part. Any table not yet made gets
    /// created empty on the way.
    /// </summary>
    public void RemoveActuatorFromLists(Critical actuator)
    {
        if (actuator != null)
        {
            if (actuator.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator)
            {
                RemoveFromDictionary(actuator, actuatorsLA);
                RemoveFromDictionary(actuator, actuatorsRA);
                RemoveFromDictionary(actuator, actuatorsLL);
                RemoveFromDictionary(actuator, actuatorsRL);
            }
        }
    }

    /// <summary>
    /// The AutoFixed bit is masked off so that fixed actuators file under their limb. A critical
    /// whose remaining part is anything other than exactly one limb, such as a torso or a combined
    /// mask, is not added. Entries are keyed by blueprint id, so a second actuator of the same
    /// blueprint on the same limb is ignored.
    /// </summary>
    public void AddActuatorToLists(Critical actuator)
    {
        if (actuator != null)
        {
            if (actuator.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator)
            {
                Dictionary<int, Critical> dict = null;

                switch (actuator.mechPart & ~Critical.MechPart.AutoFixed)
                {
                    case Critical.MechPart.ArmL:
                        dict = actuatorsLA;
                        break;
                    case Critical.MechPart.ArmR:
                        dict = actuatorsRA;
                        break;
                    case Critical.MechPart.LegL:
                        dict = actuatorsLL;
                        break;
                    case Critical.MechPart.LegR:
                        dict = actuatorsRL;

                        break;
                    default:
                        break;
                }

                if (dict != null)
                {
                    if (!dict.ContainsKey(actuator.blueprint.id))
                    {
                        dict.Add(actuator.blueprint.id, actuator);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Searches left arm, right arm, left leg, then right leg, and returns the first table holding
    /// the blueprint id. Returns null when no table holds it or cr is null.
    /// </summary>
    public Dictionary<int, Critical> GetActuatorListFromBP(CriticalBlueprint cr)
    {
        if (cr != null)
        {
            Critical found = null;
            actuatorsLA.TryGetValue(cr.id, out found);
            if (found != null)
            {
                return actuatorsLA;
            }
            // TryGetValue resets found to null on a miss, so a hit in an earlier table cannot leak
            // into this check.
            actuatorsRA.TryGetValue(cr.id, out found);
            if (found != null)
            {
                return actuatorsRA;
            }
            actuatorsLL.TryGetValue(cr.id, out found);
            if (found != null)
            {
                return actuatorsLL;
            }
            actuatorsRL.TryGetValue(cr.id, out found);
            if (found != null)
            {
                return actuatorsRL;
            }
            return null;
        }
        return null;
    }

    /// <summary>
    /// Actuators' weight strongly depends on what part they're on.
    /// Creating this dictionary will help vastly speed up things.
    /// </summary>
    public Dictionary<int, Critical> actuatorsLA
    {
        get
        {
            if (_actuatorsLA == null)
            {
                _actuatorsLA = new Dictionary<int, Critical>();
            }
            return _actuatorsLA;
        }
    }
    public Dictionary<int, Critical> actuatorsRA
    {
        get
        {
            if (_actuatorsRA == null)
            {
                _actuatorsRA = new Dictionary<int, Critical>();
            }
            return _actuatorsRA;
        }
    }
    public Dictionary<int, Critical> actuatorsLL
    {
        get
        {
            if (_actuatorsLL == null)
            {
                _actuatorsLL = new Dictionary<int, Critical>();
            }
            return _actuatorsLL;
        }
    }
    public Dictionary<int, Critical> actuatorsRL
    {
        get
        {
            if (_actuatorsRL == null)
            {
                _actuatorsRL = new Dictionary<int, Critical>();
            }
            return _actuatorsRL;
        }
    }

    /// <summary>
    /// Only counts the legs.
    /// </summary>
    /// <param name="part"></param>
    /// <returns></returns>
    public int WorkingLegActuators(Critical.MechPart part)
    {
        // Any part other than LegL or LegR leaves actuators null and returns 0. Otherwise it
        // counts functional entries in that leg's table, which holds only actuators added through
        // AddActuatorToLists.
        Dictionary<int, Critical> actuators = null;
        switch (part)
        {
            case Critical.MechPart.LegL:
                actuators = actuatorsLL;
                break;
            case Critical.MechPart.LegR:
                actuators = actuatorsRL;
                break;
        }

        if (actuators != null)
        {
            int total = 0;

            foreach (var actuator in actuators.Values)
            {
                if (actuator.functional)
                {
                    total++;
                }
            }

            return total;
        }

        return 0;
    }
    #endregion

    /// <summary>
    /// Each ModularInternal critical adds min(1, critsAny). A blueprint taking 14 slots counts as 1
    /// and one taking 0 counts as 0, so this counts slot-taking criticals, not slots.
    /// </summary>
    public int internalCriticalCount
    {
        get
        {
            int total = 0;

            foreach (Critical crit in criticals)
            {
                if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.ModularInternal)
                {
                    total += Mathf.Min(1, crit.blueprint.critsAny);
                }
            }

            return total;
        }
    }

    /// <summary>
    /// Same rule as internalCriticalCount, applied to ModularArmor criticals.
    /// </summary>
    public int armorCriticalCount
    {
        get
        {
            int total = 0;

            foreach (Critical crit in criticals)
            {
                if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor)
                {
                    total += Mathf.Min(1, crit.blueprint.critsAny);
                }
            }

            return total;
        }
    }

    /// <summary>
    /// Check to see if a player is trying to fit crits in places they don't mean to fit in.
    /// </summary>
    public bool irregularCriticals
    {
        get
        {
            // Starts each part at its default slot count and charges every critical against each
            // part bit it carries, so a critical spanning two parts is charged on both. It returns
            // true as soon as any part drops below zero. Example: with 6 head slots, criticals
            // using 4 and then 3 reach -1 on the second.
            int head = Critical.DefaultCriticalSpace(Critical.MechPart.Head);
            int torsoC = Critical.DefaultCriticalSpace(Critical.MechPart.TorsoC);
            int torsoL = Critical.DefaultCriticalSpace(Critical.MechPart.TorsoL);
            int torsoR = Critical.DefaultCriticalSpace(Critical.MechPart.TorsoR);
            int armR = Critical.DefaultCriticalSpace(Critical.MechPart.ArmR);
            int armL = Critical.DefaultCriticalSpace(Critical.MechPart.ArmL);
            int legL = Critical.DefaultCriticalSpace(Critical.MechPart.LegL);
            int legR = Critical.DefaultCriticalSpace(Critical.MechPart.LegR);

            foreach (Critical crit in criticals)
            {
                if ((crit.mechPart & Critical.MechPart.Head) > 0)
                {
                    head -= crit.CriticalsUsedOnPart(Critical.MechPart.Head);
                    if (head < 0)
                    {
                        return true;
                    }
                }

                if ((crit.mechPart & Critical.MechPart.TorsoC) > 0)
                {
                    torsoC -= crit.CriticalsUsedOnPart(Critical.MechPart.TorsoC);
                    if (torsoC < 0)
                    {
                        return true;
                    }
                }

                if ((crit.mechPart & Critical.MechPart.TorsoL) > 0)
                {
                    torsoL -= crit.CriticalsUsedOnPart(Critical.MechPart.TorsoL);
                    if (torsoL < 0)
                    {
                        return true;
                    }
                }

                if ((crit.mechPart & Critical.MechPart.TorsoR) > 0)
                {
                    torsoR -= crit.CriticalsUsedOnPart(Critical.MechPart.TorsoR);
                    if (torsoR < 0)
                    {
                        return true;
                    }
                }

                if ((crit.mechPart & Critical.MechPart.ArmR) > 0)
                {
                    armR -= crit.CriticalsUsedOnPart(Critical.MechPart.ArmR);
                    if (armR < 0)
                    {
                        return true;
                    }
                }

                if ((crit.mechPart & Critical.MechPart.ArmL) > 0)
                {
                    armL -= crit.CriticalsUsedOnPart(Critical.MechPart.ArmL);
                    if (armL < 0)
                    {
                        return true;
                    }
                }

                if ((crit.mechPart & Critical.MechPart.LegL) > 0)
                {
                    legL -= crit.CriticalsUsedOnPart(Critical.MechPart.LegL);
                    if (legL < 0)
                    {
                        return true;
                    }
                }

                if ((crit.mechPart & Critical.MechPart.LegR) > 0)
                {
                    legR -= crit.CriticalsUsedOnPart(Critical.MechPart.LegR);
                    if (legR < 0)
                    {
                        return true;
                    }
                }

            }

            if (head < 0)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Similar to the above prop Irregular Critical, but this calculation adds up the allocation on how many crits can be used throughout the mech
    /// </summary>
    public int freeCriticalSpace
    {
        get
        {
            int space = 0;

            // Adds up what AvailableCriticalSpaceOnPart reports for all eight parts. Unlike
            // irregularCriticals, an overfull part does not stop the sum; its value goes in as
            // returned.
            space += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.Head);
            space += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.TorsoC);
            space += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.TorsoR);
            space += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.TorsoL);
            space += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.ArmL);
            space += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.ArmR);
            space += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.LegL);
            space += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.LegR);

            return space;
        }
    }

    public int extraEngineHeatSinkSpaceAvailable
    {
        get
        {
            if (engine != null)
            {
                // Starts from the capacity given by EngineHeatsinksMax minus the blueprint's
                // built-in count, then subtracts one for each heat sink flagged
                // extraEngineHeatsink. Example: max 12 and built-in 10 give 2, and three flagged
                // sinks bring that to -1. A starting difference of 0 or less is returned unchanged
                // without counting, and no engine gives 0.
                int freeSlots = (Critical.EngineHeatsinksMax(engine.engineRate, engine.blueprint.engineHeatsinkCount) - engine.blueprint.engineHeatsinkCount);

                if (freeSlots > 0)
                {

                    foreach (Critical crit in criticals)
                    {
                        if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
                        {
                            if (crit.extraEngineHeatsink)
                            {
                                freeSlots--;
                            }
                        }
                    }
                }
                return freeSlots;
            }

            return 0;
        }
    }

    #region Weapons
    /// <summary>
    /// Weapons are a separate element from the critical dictionary.
    /// Its uses vary from firing to keeping things in one place.
    /// </summary>
    public Dictionary<int, Weapon> weapons
    {
        // Created empty on first read, so callers never see null.
        get
        {
            if (_weapons == null)
            {
                _weapons = new Dictionary<int, Weapon>();
            }
            return _weapons;
        }
    }

    /// <summary>
    /// Primarily used for player mechs.
    /// </summary>
    public Weapon currentWeapon
    {
        get
        {
            // When nothing is selected, it falls back to the weapon stored under key 0, if any
            // weapons exist, and caches that choice. weapons is never null here because its getter
            // creates it.
            if (_currentWeapon == null)
            {
                if (weapons != null)
                {
                    if (weapons.Count > 0)
                    {
                        _currentWeapon = weapons[0];
                    }
                }
            }

            return _currentWeapon;
        }
        set
        {
            _currentWeapon = value;
        }
    }
    #endregion

    /// <summary>
    /// Get the tons on the variant from the mech definition
    /// </summary>
    public int tonnage
    {
        get
        {
            // Computed once from TonnageFromDFN and rounded, so 47.6 becomes 48. Without a
            // definition it returns 0 and tries again on the next read.
            if (!_tonnageSet)
            {
                if (mechDefinition != null)
                {
                    _tonnage = Mathf.RoundToInt(Mech.TonnageFromDFN(chassis, mechDefinition));
                    _tonnageSet = true;
                }
            }

            return _tonnage;
        }
    }

    #region Armor Allocation

    /// <summary>
    /// Maps each torso location to its opposite face and back; every non-torso location gives None.
    /// </summary>
    public static Critical.ArmorPointLocation WhichRearFrontTorso(Critical.ArmorPointLocation torso)
    {
        switch (torso)
        {
            case Critical.ArmorPointLocation.TorsoC:
                return Critical.ArmorPointLocation.TorsoC_B;
            case Critical.ArmorPointLocation.TorsoC_B:
                return Critical.ArmorPointLocation.TorsoC;
            case Critical.ArmorPointLocation.TorsoR:
                return Critical.ArmorPointLocation.TorsoR_B;
            case Critical.ArmorPointLocation.TorsoR_B:
                return Critical.ArmorPointLocation.TorsoR;
            case Critical.ArmorPointLocation.TorsoL:
                return Critical.ArmorPointLocation.TorsoL_B;
            case Critical.ArmorPointLocation.TorsoL_B:
                return Critical.ArmorPointLocation.TorsoL;
        }

        return Critical.ArmorPointLocation.None;
    }

    public void ResetArmorPoints()
    {
        // Zeroes every location while keeping any stored damage, then puts the whole armorPoints
        // budget into the None pool. Locations without an entry get one here.
        SetArmor_Total(Critical.ArmorPointLocation.Head, 0);
        SetArmor_Total(Critical.ArmorPointLocation.TorsoC, 0);
        SetArmor_Total(Critical.ArmorPointLocation.TorsoC_B, 0);
        SetArmor_Total(Critical.ArmorPointLocation.TorsoL, 0);
        SetArmor_Total(Critical.ArmorPointLocation.TorsoL_B, 0);
        SetArmor_Total(Critical.ArmorPointLocation.TorsoR, 0);
        SetArmor_Total(Critical.ArmorPointLocation.TorsoR_B, 0);
        SetArmor_Total(Critical.ArmorPointLocation.ArmL, 0);
        SetArmor_Total(Critical.ArmorPointLocation.ArmR, 0);
        SetArmor_Total(Critical.ArmorPointLocation.LegL, 0);
        SetArmor_Total(Critical.ArmorPointLocation.LegR, 0);
        // None is capped at int.MaxValue, so the full budget is always accepted.
        SetArmor_Total(Critical.ArmorPointLocation.None, armorPoints);
    }

    /// <summary>
    /// Will distribute all points where available only. Stops when the max is reached in all parts or there are no more points to distribute.
    /// </summary>
    public void AutoDistributeArmorPoints()
    {
        // Round robin: each pass gives one point to every front location still below its cap, in
        // the dictionary's enumeration order. It stops when a pass places nothing or the pool runs
        // out, and rear faces are never filled. Example: 10 points and eight front locations with
        // room give each one point, then a second point to the first two visited.
        ResetArmorPoints();

        // Read after the reset, so this is the full armorPoints budget.
        float pointsLeft = armor[Critical.ArmorPointLocation.None].total;

        bool assignedPoint = true;

        while (true)
        {
            assignedPoint = false;

            foreach (var pair in armor)
            {
                switch (pair.Key)
                {
                    case Critical.ArmorPointLocation.None:
                        break;
                    case Critical.ArmorPointLocation.TorsoL_B:
                        break;
                    case Critical.ArmorPointLocation.TorsoC_B:
                        break;
                    case Critical.ArmorPointLocation.TorsoR_B:
                        break;
                    default:
                        if (pointsLeft > 0)
                        {
                            if (MaxAllowedArmorPoints(pair.Key) > pair.Value.total)
                            {
                                pair.Value.total += 1;
                                pointsLeft -= 1;

                                assignedPoint = true;
                            }
                        }
                        break;
                }
            }

            if (!assignedPoint || pointsLeft <= 0)
            {
                // Whatever could not be placed goes back into the None pool.
                SetArmor_Total(Critical.ArmorPointLocation.None, pointsLeft);
                break;
            }
        }
    }

    /// <summary>
    /// Armor points are obtained by tons
    /// </summary>
    public int armorPoints
    {
        // floor(2 × tons × multiplier), using the first armor blueprint found. With 8 tons and a
        // multiplier of 16 that is 256 points; with no ModularArmor critical it is 0.
        get
        {
            CriticalBlueprint currentArmor = CurrentArmorType();
            if (currentArmor != null)
            {
                float multi = currentArmor.armorTonMultiplier;

                return Mathf.FloorToInt((2 * armorTons) * multi); // 2x because front and aft
            }
            return 0;
        }
    }

    /// <summary>
    /// If the armor tons are changed they need to adjust points realtime. We can assume all points will be available to all sectors or assign them all on None.
    /// This will result withthe blank ones being filled before others, but we can account for this in the armor editor.
    /// </summary>
    public float armorTons
    {
        get
        {
            return _armorTons;
        }
        set
        {
            // Ignores unchanged and negative values. When no armor critical is installed, the new
            // tons are not stored at all.
            if (value != _armorTons)
            {
                if (value >= 0f)
                {
                    CriticalBlueprint currentArmor = CurrentArmorType();
                    if (currentArmor != null)
                    {
                        float multi = currentArmor.armorTonMultiplier;

                        // We have to multiply the tons by 2 because of front and rear.
                        int wantAmount = Mathf.FloorToInt((2 * value) * multi);
                        int currentAmount = Mathf.FloorToInt((2 * _armorTons) * multi);

                        if (value > _armorTons) // If the amount we're trying to set will cause an armor point increase it's easy.
                        {
                            // Growth only adds the point difference to the None pool. With a
                            // multiplier of 16, going from 8 to 9 tons gives 288 minus 256, so 32
                            // new unassigned points.
                            SetArmor_Total(Critical.ArmorPointLocation.None, GetArmor_Total(Critical.ArmorPointLocation.None) + (wantAmount - currentAmount));
                        }
                        else // otherwise we have to sort out where we're taking the points from.
                        {
                            // Shrinking removes refund points one per location per pass. While
                            // None holds points, only None loses a point each pass. Once None is
                            // empty, each pass takes one from every location that still has
                            // points, rear faces included, until the refund is met or nothing is
                            // left.
                            int refund = currentAmount - wantAmount;

                            while (true)
                            {
                                if (refund > 0)
                                {
                                    float unassigned = GetArmor_Total(Critical.ArmorPointLocation.None);
                                    bool changedSomething = false;

                                    foreach (var pair in armor)
                                    {
                                        // && binds tighter than ||, so this reads: (None has
                                        // points and this entry is None) or None is empty.
                                        // unassigned is read once per pass, not once per entry.
                                        if (unassigned > 0f && pair.Key == Critical.ArmorPointLocation.None || unassigned <= 0f)
                                        {
                                            if (refund > 0 && pair.Value.total > 0f)
                                            {
                                                pair.Value.total -= 1f;
                                                refund -= 1;

                                                changedSomething = true;
                                            }
                                        }
                                    }

                                    if (!changedSomething)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }

                        // Stored only after the point adjustment, because both amounts above were
                        // computed from the old _armorTons.
                        _armorTons = value;

                        // Refreshes the mech lab's armor sliders when that UI exists.
                        if (MainUI.mainUI != null && MainUI.mainUI.mechLab != null)
                        {
                            if (MainUI.mainUI.mechLab.armorUI != null)
                            {
                                MainUI.mainUI.mechLab.armorUI.RefreshPointsSliders();
                            }
                        }
                    }
                }
            }


        }
    }

    /// <summary>
    /// let go through crits and find armor
    /// </summary>
    /// <returns></returns>
    public CriticalBlueprint CurrentArmorType()
    {
        // The first ModularArmor critical in list order decides the multiplier. It returns null
        // when none is installed, which makes armorPoints 0 and blocks the armorTons setter.
        foreach (Critical cri in criticals)
        {
            if (cri.blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor)
            {
                return cri.blueprint;
            }
        }
        return null;
    }

    /// <summary>
    /// There can only be a certain amount of points on any given armor location
    /// Each location should have a point count based on their relative tonnage to a maximum of 2x.
    /// Exceptions are head, head has a maximum of 3x+ the amount.
    /// 
    /// FloatPair(TOTAL, DAMAGE)
    /// 
    /// </summary>
    public Dictionary<Critical.ArmorPointLocation, FloatPair> armor
    {
        get
        {
            if (_armor == null)
            {
                _armor = new Dictionary<Critical.ArmorPointLocation, FloatPair>();
            }
            return _armor;
        }
    }

    public void SetArmor_Total(Critical.ArmorPointLocation part, float amount)
    {
        // Amounts above MaxAllowedArmorPoints are dropped silently and the old value stays. When a
        // total changes, the stored damage is kept.
        if (MaxAllowedArmorPoints(part) >= amount)
        {
            if (armor.ContainsKey(part) == false)
            {
                armor.Add(part, new FloatPair(amount, 0f));
            }
            else
            {
                armor[part].Set(amount, armor[part].damage);
            }
        }
    }

    public float GetArmor_Total(Critical.ArmorPointLocation part)
    {
        // Reading a missing location adds a zero entry, so this getter changes the dictionary.
        if (armor.ContainsKey(part) == false)
        {
            armor.Add(part, new FloatPair(0f, 0f));
        }

        return armor[part].total;
    }

    public float GetDamage_Total(Critical.ArmorPointLocation part)
    {
        // Like GetArmor_Total, a missing location gets a zero entry before its damage is read.
        if (armor.ContainsKey(part) == false)
        {
            armor.Add(part, new FloatPair(0f, 0f));
        }

        return armor[part].damage;
    }

    public void SetArmor_Damage(Critical.ArmorPointLocation part, float amount)
    {
        // Writes only to existing locations, and does not clamp the amount to the total.
        if (armor.ContainsKey(part))
        {
            armor[part].Set(armor[part].total, amount);
        }
    }

    /// <summary>
    /// Damage that overflows the armor is passed onto the respective part's internals
    /// </summary>
    /// <param name="part"></param>
    /// <param name="amount"></param>
    public void AddArmor_Damage(Critical.ArmorPointLocation part, float amount, bool overflowToInternals = true)
    {
        // host decides who rolls criticals and strips parts. It is true offline or without a
        // mechUser; otherwise only the networked local player counts.
        bool host = true;

        if (mechUser != null)
        {
            if (Main.reader.networked)
            {
                host = mechUser.networkedLocalPlayer;
            }
        }

        if (armor.ContainsKey(part))
        {
            FloatPair a = armor[part];
            float damageBefore = a.damage;

            // Armor absorbs up to what it has left. Once damage equals the total, the whole amount
            // overflows.
            if (a.damage < a.total)
            {
                a.damage += amount;
                a.damage = Mathf.Clamp(a.damage, 0f, a.total);
            }

            // overflow is what armor could not take. With total 20, damage 15 and amount 8, damage
            // becomes 20, 5 is absorbed and 3 is left over.
            float overflow = a.damage - damageBefore;
            overflow = amount - overflow;

            if (overflow > 0f)
            {
                bool subtractInternals = false;
                Critical.MechPart internalPart = ArmorPointToMechpart(part);

                if (overflowToInternals)
                {
                    // Overflow is rounded and clamped to the remaining internal points. Internals
                    // of 10 with 8 damage and an overflow of 3 take 2, and the extra point is not
                    // passed on.
                    if (GetInternals_Damage(internalPart) < GetInternals_Total(internalPart))
                    {
                        int damageInt = Mathf.RoundToInt(overflow);
                        int maxSubtract = Mathf.Clamp(damageInt, 0, internals[internalPart].total - internals[internalPart].damage);
                        internals[internalPart].damage += maxSubtract;

                        // When internals reach their total, the host strips the part with critical
                        // hits. A lost side torso also strips its arm, without hits.
                        if (GetInternals_Damage(internalPart) >= GetInternals_Total(internalPart))
                        {
                            //We lost this part, strip crits.
                            if (host)
                            {
                                PartCriticalStrip(internalPart, true);
                                if (internalPart == Critical.MechPart.TorsoR)
                                {
                                    PartCriticalStrip(Critical.MechPart.ArmR, false);
                                }
                                else
                                    if (internalPart == Critical.MechPart.TorsoL)
                                    {
                                        PartCriticalStrip(Critical.MechPart.ArmL, false);
                                    }
                            }
                        }
                    }
                    else
                    {
                        // The part's internals are already gone, so the overflow cascades to a
                        // neighboring location.
                        subtractInternals = true;
                    }
                }
                else
                {
                    // With overflowToInternals false, overflow cascades unless a CASE critical
                    // sits on the part. In that case it stops here and the method moves on to the
                    // critical roll.
                    subtractInternals = true;

                    foreach (Critical cri in criticals)
                    {
                        if ((cri.mechPart & internalPart) != 0)
                        {
                            if (cri.blueprint.specificType == CriticalBlueprint.SpecificType.CASE)
                            {
                                subtractInternals = false;
                                break;
                            }
                        }
                    }
                }

                if (subtractInternals)
                {
                    // Side torsos pass overflow to the center torso and arms to their side torso.
                    // Head and legs have no target and fall through to the critical roll.
                    Critical.ArmorPointLocation cascadeBack = Critical.ArmorPointLocation.None;
                    switch (internalPart)
                    {
                        case Critical.MechPart.TorsoL:
                        case Critical.MechPart.TorsoR:
                            //Just subtract back to C
                            cascadeBack = Critical.ArmorPointLocation.TorsoC;
                            break;
                        case Critical.MechPart.TorsoC:
                            
                            // The center torso splits overflow into five equal shares for the
                            // head, both side torsos and both legs, each only if that location
                            // still has armor. An overflow of 10 gives 2 each. The method then
                            // returns without a critical roll.
                            float newDamage = overflow / 5f;

                            //Subtract from Head, L, R, then legs

                            cascadeBack = Critical.ArmorPointLocation.Head;
                            if (armor[cascadeBack].damage < armor[cascadeBack].total)
                            {
                                AddArmor_Damage(cascadeBack, newDamage, overflowToInternals);
                            }

                            cascadeBack = Critical.ArmorPointLocation.TorsoL;
                            if (armor[cascadeBack].damage < armor[cascadeBack].total)
                            {
                                AddArmor_Damage(cascadeBack, newDamage, overflowToInternals);
                            }

                            cascadeBack = Critical.ArmorPointLocation.TorsoR;
                            if (armor[cascadeBack].damage < armor[cascadeBack].total)
                            {
                                AddArmor_Damage(cascadeBack, newDamage, overflowToInternals);
                            }

                            cascadeBack = Critical.ArmorPointLocation.LegL;
                            if (armor[cascadeBack].damage < armor[cascadeBack].total)
                            {
                                AddArmor_Damage(cascadeBack, newDamage, overflowToInternals);
                            }

                            cascadeBack = Critical.ArmorPointLocation.LegR;
                            if (armor[cascadeBack].damage < armor[cascadeBack].total)
                            {
                                AddArmor_Damage(cascadeBack, newDamage, overflowToInternals);
                            }

                            return;
                        case Critical.MechPart.ArmL:
                            cascadeBack = Critical.ArmorPointLocation.TorsoL;
                            break;
                        case Critical.MechPart.ArmR:
                            cascadeBack = Critical.ArmorPointLocation.TorsoR;
                            break;
                        case Critical.MechPart.LegL:
                            break;
                        case Critical.MechPart.LegR:
                            break;
                    }

                    // Any cascade target ends the method here, even when the target's armor is
                    // already full and nothing is passed on. No critical roll happens for this
                    // hit.
                    if (cascadeBack != Critical.ArmorPointLocation.None)
                    {
                        if (armor[cascadeBack].damage < armor[cascadeBack].total)
                        {
                            AddArmor_Damage(cascadeBack, overflow, overflowToInternals);
                        }

                        return;
                    }
                }
            }



            // Rolls only when this hit added armor damage or the armor was already full, so a zero
            // hit on intact armor rolls nothing.
            if ((a.damage > damageBefore) && (damageBefore < a.total) || damageBefore >= a.total)
            {
                if (host)
                {
                    // Random.Range with int bounds excludes the upper bound, so each die is 1 to 6
                    // and their sum is 2d6.
                    int randInt1 = UnityEngine.Random.Range(1, 7);
                    int randInt2 = UnityEngine.Random.Range(1, 7);

                    // Armor still standing: only a roll of 2, one chance in 36, gives one
                    // critical.
                    if (a.damage < a.total)
                    {
                        if (randInt1 + randInt2 == 2) // crit roll 2, no crits on unreached armor
                        {
                            CriticalHit_Random(part, amount);
                        }
                    }
                    else
                    {
                        // Armor breached, including breached by this hit. A roll of 8 or 9 (9 in
                        // 36) gives one critical and 10 or 11 (5 in 36) gives two. A 12 (1 in 36)
                        // strips an arm or gives three criticals elsewhere, and 7 or less gives
                        // nothing.
                        switch (randInt1 + randInt2)
                        {
                            case 8: //only 1 crit is done
                            case 9:
                                CriticalHit_Random(part, amount);
                                break;
                            case 10:
                            case 11:
                                CriticalHit_Random(part, amount); //two crits
                                CriticalHit_Random(part, amount);
                                break;
                            case 12:
                                {
                                    switch (part)
                                    {
                                        case Critical.ArmorPointLocation.ArmL:
                                        case Critical.ArmorPointLocation.ArmR:
                                            // The arm is stripped without doCriticalHits, so hits
                                            // on its criticals are not raised.
                                            PartCriticalStrip(ArmorPointToMechpart(part));
                                            break;
                                        default:
                                            CriticalHit_Random(part, amount); // three crits
                                            CriticalHit_Random(part, amount);
                                            CriticalHit_Random(part, amount);
                                            break;
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every critical touching part is marked blownOff, and with doCriticalHits its hits are raised
    /// to at least criticalHitMultiplier. PartBlowOff is called while the part is not yet flagged;
    /// for limbs the first call sets the flag, for other parts it does nothing. A part with no
    /// criticals never reaches PartBlowOff, so its limb model stays visible.
    /// </summary>
    public void PartCriticalStrip(Critical.MechPart part, bool doCriticalHits = false)
    {
        foreach (Critical cr in criticals)
        {
            if ((cr.mechPart & part) != 0)
            {
                if (doCriticalHits)
                {
                    cr.hits = Mathf.Max((float)Critical.criticalHitMultiplier, cr.hits);
                }

                cr.blownOff = true;

                if (!PartBlownOff(part))
                {
                    PartBlowOff(part);
                }

            }
        }
    }

    /// <summary>
    /// The criticals indexed by their order in the critical list.
    /// </summary>
    public Dictionary<int, Critical> orderedCriticals
    {
        get
        {
            // Built once, on the first read with a non-empty list, numbering criticals 0, 1, 2 in
            // list order. Later changes to criticals do not update it, and it stays null until it
            // is first built.
            if (criticals != null)
            {
                if (criticals.Count > 0)
                {
                    if (_orderedCriticals == null)
                    {
                        _orderedCriticals = new Dictionary<int, Critical>();

                        int index = 0;

                        foreach (Critical cr in criticals)
                        {
                            _orderedCriticals.Add(index, cr);
                            index++;
                        }
                    }
                }
            }

            return _orderedCriticals;
        }
    }

    /// <summary>
    /// Adds the damage as hits to a random functional critical at the location
    /// </summary>
    /// <param name="part"></param>
    /// <param name="damage"></param>
    public void CriticalHit_Random(Critical.ArmorPointLocation part, float damage)
    {
        List<KeyValuePair<int, Critical>> availList = null;

        // Collects functional criticals overlapping the location's part, with rear faces mapping
        // to the same part. It picks one uniformly and adds ceil(damage) hits, so damage 2.3 adds
        // 3. Nothing happens when no critical qualifies.
        foreach (KeyValuePair<int, Critical> pair in orderedCriticals)
        {
            Critical crit = pair.Value;
            if ((crit.mechPart & ArmorPointToMechpart(part)) > 0)
            {
                if (crit.functional)
                {
                    if (availList == null)
                    {
                        availList = new List<KeyValuePair<int, Critical>>();
                    }
                    availList.Add(pair);
                }
            }
        }

        if (availList != null)
        {
            // The exclusive upper bound keeps the index within the list.
            int randInt = UnityEngine.Random.Range(0, availList.Count);

            KeyValuePair<int, Critical> picked = availList[randInt];

            Critical target = picked.Value;

            if (target != null)
            {
                target.hits += Mathf.CeilToInt(damage);
            }
        }
    }

    public int MaxAllowedArmorPoints(Critical.ArmorPointLocation part)
    {
        // Caps follow the internals of the mapped part: 3x for the head and 2x for every other
        // location, with front and rear faces capped separately. Side torso internals of 10 allow
        // 20 front and 20 rear points. None is unlimited.
        switch (part)
        {
            case Critical.ArmorPointLocation.None:
                // Excess Points, inf.
                return int.MaxValue;
            case Critical.ArmorPointLocation.Head:
                return GetInternals_Total(ArmorPointToMechpart(part)) * 3;
            default:
                return GetInternals_Total(ArmorPointToMechpart(part)) * 2;
        }
    }

    public static Critical.MechPart ArmorPointToMechpart(Critical.ArmorPointLocation part)
    {
        // Both faces of a torso map to the same part. None, Head and any unlisted value fall to
        // the final return and give Head.
        switch (part)
        {
            case Critical.ArmorPointLocation.None:
                break;
            case Critical.ArmorPointLocation.TorsoC:
            case Critical.ArmorPointLocation.TorsoC_B:
                return Critical.MechPart.TorsoC;
            case Critical.ArmorPointLocation.TorsoL:
            case Critical.ArmorPointLocation.TorsoL_B:
                return Critical.MechPart.TorsoL;

            case Critical.ArmorPointLocation.TorsoR:
            case Critical.ArmorPointLocation.TorsoR_B:
                return Critical.MechPart.TorsoR;
            case Critical.ArmorPointLocation.ArmL:
                return Critical.MechPart.ArmL;
            case Critical.ArmorPointLocation.ArmR:
                return Critical.MechPart.ArmR;
            case Critical.ArmorPointLocation.LegL:
                return Critical.MechPart.LegL;
            case Critical.ArmorPointLocation.LegR:
                return Critical.MechPart.LegR;
        }
        return Critical.MechPart.Head;
    }

    #endregion

    #region Indexable Values & Calcs
    /// <summary>
    /// Internals retain track of criticals on a mech, destruction of these will blow off a mech's parts.
    /// </summary>
    public Dictionary<Critical.MechPart, IntergerPair> internals
    {
        get
        {
            if (_internals == null)
            {
                _internals = new Dictionary<Critical.MechPart, IntergerPair>();
            }
            return _internals;
        }
    }

    /// <summary>
    /// The intergerpair order is Total, Damage.
    /// </summary>
    /// <param name="part"></param>
    /// <param name="amount"></param>
    public void SetInternals_Total(Critical.MechPart part, int amount)
    {
        // Changing a total keeps the part's recorded damage.
        if (internals.ContainsKey(part) == false)
        {
            internals.Add(part, new IntergerPair(amount, 0));
        }
        else
        {
            internals[part].Set(amount, internals[part].damage);
        }
    }

    public int GetInternals_Total(Critical.MechPart part)
    {
        // A missing part gets a zero entry, so an unset part caps its armor at 0 points.
        if (internals.ContainsKey(part) == false)
        {
            internals.Add(part, new IntergerPair(0, 0));
        }

        return internals[part].total;
    }

    public int GetInternals_Damage(Critical.MechPart part)
    {
        if (internals.ContainsKey(part) == false)
        {
            internals.Add(part, new IntergerPair(0, 0));
        }

        return internals[part].damage;
    }

    public void SetInternals_Damage(Critical.MechPart part, int amount)
    {
        // Writes only to existing parts, without clamping. AddArmor_Damage raises internal damage
        // on the pair directly instead of calling this.
        if (internals.ContainsKey(part))
        {
            internals[part].Set(internals[part].total, amount);
        }
    }


    /// <summary>
    /// Each critical holds key information that tells it what its parent is. A variant can grab all of thoses.
    /// </summary>
    public LinkedList<Critical> criticals
    {
        get
        {
            // Created empty on first read. Its order is the order FetchBasics, CurrentArmorType
            // and orderedCriticals rely on.
            if (_criticals == null)
            {
                _criticals = new LinkedList<Critical>();
            }
            return _criticals;
        }
    }
    #endregion

    #region Communication
    /// <summary>
    /// A null variant converts to null. Each critical goes through the CriticalMini conversion in
    /// list order, and the twelve armor pairs are copied by name. Internals, weapons and blow-off
    /// flags are not carried over.
    /// </summary>
    public static implicit operator VariantMini(Variant v)
    {
        if (v != null)
        {
            VariantMini mini = new VariantMini();

            mini.criticals = new CriticalMini[v.criticals.Count];

            mini.chassis = v.chassis;

            int index = 0;

            foreach (Critical cr in v.criticals)
            {
                mini.criticals[index] = cr;
                index++;
            }

            mini.armorTons = v.armorTons;
            // The indexer needs every location to be present. ResetArmorPoints creates all twelve,
            // and a missing one throws KeyNotFoundException.
            mini.armorNone = v.armor[Critical.ArmorPointLocation.None].Copy();
            mini.armorHead = v.armor[Critical.ArmorPointLocation.Head].Copy();
            mini.armorTorsoC = v.armor[Critical.ArmorPointLocation.TorsoC].Copy();
            mini.armorTorsoC_B = v.armor[Critical.ArmorPointLocation.TorsoC_B].Copy();
            mini.armorTorsoL = v.armor[Critical.ArmorPointLocation.TorsoL].Copy();
            mini.armorTorsoL_B = v.armor[Critical.ArmorPointLocation.TorsoL_B].Copy();
            mini.armorTorsoR = v.armor[Critical.ArmorPointLocation.TorsoR].Copy();
            mini.armorTorsoR_B  = v.armor[Critical.ArmorPointLocation.TorsoR_B].Copy();
            mini.armorArmL = v.armor[Critical.ArmorPointLocation.ArmL].Copy(); ;
            mini.armorLegL =v.armor[Critical.ArmorPointLocation.LegL].Copy(); ;
            mini.armorArmR =v.armor[Critical.ArmorPointLocation.ArmR].Copy(); ;
            mini.armorLegR = v.armor[Critical.ArmorPointLocation.LegR].Copy(); ;

            return mini;
        }

        return null;
    }
    #endregion
}

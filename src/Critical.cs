/*
 * Models one installed component of a mech variant: its blueprint, the part or mask of parts it
 * sits on, the damage it has taken, and type-specific state kept in generic flag, int and float
 * fields. Static helpers such as Add, CriticalDistribute and ArmorInternalCriticalInstall decide
 * whether and where a blueprint fits, build the critical, and assign owner last. The owner setter
 * then links the critical into the Variant's lists, its engine, gyro or MASC slot, its heat sinks,
 * its weapons and the mech lab diagram. Engine rate, gyro weight and engine heat sinks depend on
 * one another, so a new engine rate reruns gyro weighting and heat-sink setup. Damage arrives
 * through the hits setter, which compares functional before and after the change to fire
 * destruction effects, while weapons find their ammo through the cached bin list in usingAmmo.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;


public class Critical
{

    #region Nested

    /// <summary>
    /// No member of this class reads it; TorsoL, TorsoC and TorsoR each have a second _B entry,
    /// while head, arms and legs have one entry each.
    /// </summary>
    public enum ArmorPointLocation
    {
        None,

        Head,

        TorsoL,
        TorsoL_B,

        TorsoC,
        TorsoC_B,

        TorsoR,
        TorsoR_B,

        ArmL,

        ArmR,

        LegL,

        LegR
    }
    
    /// <summary>
    /// Bit values let one critical span several parts: Add ORs every part a fixed or semi-fixed
    /// blueprint occupies into mechPart, and AvailableCriticalSpaceOnPart tests overlap with &amp;.
    /// Example: AutoFixed | TorsoC | TorsoL is 256 + 4 + 2 = 262. The hits setter strips AutoFixed
    /// with &amp; ~AutoFixed before matching a single leg or arm.
    /// </summary>
    [Flags]
    public enum MechPart
    {
        /// <summary> For criticals if not placed on a part. Does not store criticals. </summary>
        None = 0,

        Head = 1,

        TorsoL = 2,
        TorsoC = 4,
        TorsoR = 8,

        ArmL = 16,
        ArmR = 32,

        LegL = 64,
        LegR = 128,

        /// <summary>
        /// Has no slots of its own: AvailableCriticalSpaceOnPart returns 0 for it, and Add creates
        /// no Free-placement critical aimed at it.
        /// </summary>
        AutoFixed = 256
    }

    /// <summary>
    /// Values are powers of two like MechPart, though the enum has no [Flags] attribute;
    /// MountIfWeapon moves None to Group1, and the CriticalMini conversion copies the value.
    /// </summary>
    public enum Group {
        None = 0,
        Group1 = 1,
        Group2 = 2,
        Group3 = 4,
        Group4 = 8,
        Group5 = 16
    }

    #endregion


    // Multi-purpose variables.

    /// <summary>
    /// If this is a heat sink, this is the tied-to-engine status.
    /// </summary>
    public bool customFlag1 = false;

    /// <summary>
    /// If this is a heat sink, this is the stored-in-engine status.
    /// </summary>
    public bool customFlag2 = false;

    /// <summary>
    /// Heat sinks only. Tells if this is one of the extra engine heatsinks.
    /// </summary>
    public bool customFlag3 = false;

    /// <summary>
    /// Handles the current rate of engines.
    /// </summary>
    public int customInt1 = 0;

    /// <summary>
    /// This class reads it only when copying into CriticalMini; the weight property uses the
    /// blueprint's customFloat1, not this field.
    /// </summary>
    public float customFloat1 = 0f;

    /// <summary>
    /// Recorded engine/gyro weight.
    /// </summary>
    public float customFloat2 = 0f;

    /// <summary>
    /// Damage taken by this critical.
    /// </summary>
    private float _hits = 0f;

    /// <summary>
    /// When set, functional returns false whatever hits holds.
    /// </summary>
    public bool blownOff;

    /// <summary>
    /// Backing state for mascEngaged. Read it through that property, which returns false for
    /// criticals that are not a MASC and for ones that are not functional.
    /// </summary>
    public bool runtimeBoolean1;

    /// <summary>
    /// Weapon group, moved from None to Group1 by MountIfWeapon.
    /// </summary>
    public Group group;

    /// <summary>
    /// A single part for Free placement, or a mask built on AutoFixed for fixed and semi-fixed
    /// placement, as Add builds it.
    /// </summary>
    private MechPart _mechPart;

    /// <summary>
    /// Set once ammoRounds has copied the blueprint's starting count, so that load happens on the
    /// first read only.
    /// </summary>
    private bool _ammoFetched;

    private int _ammoRounds;

    /// <summary>
    /// Candidate ammo criticals for a weapon, built by usingAmmo. It is null until the first lookup
    /// and again after RefetchAmmo.
    /// </summary>
    private List<Critical> _ammoBins;

    /// <summary>
    /// Becomes true only when a usingAmmo lookup ends with no bin. While it is false, losing the
    /// current bin makes usingAmmo rebuild the list from the variant.
    /// </summary>
    private bool _ammoAlreadyFetched;

    /// <summary>
    /// Set by usingAmmo for blueprints that list no ammo types.
    /// </summary>
    private bool _unlimitedAmmo;

    /// <summary>
    /// The bin currently drawn from; usingAmmo drops it once it is destroyed or empty.
    /// </summary>
    private Critical _usingAmmo;

    /// <summary>
    /// A new value is applied in stages: it is sent over the network for the local player's mech,
    /// then destruction consequences, effects and a log entry run, and then voice lines play.
    /// Assigning the value already held does nothing. The destruction steps run only on the change
    /// from functional to non-functional, so further hits on a dead critical add no effects.
    /// </summary>
    public float hits
    {
        get { return _hits; }
        set
        {
            // For event detection...
            if (value != _hits)
            {
                // Initial criticality
                bool wasFunctional = functional;

                // Set...
                _hits = value;

                // The key is found by scanning orderedCriticals for this exact instance, and a
                // message is sent for every key mapped to it.
                if (ownerMech != null && ownerMech.networkedLocalPlayer)
                {
                    foreach (KeyValuePair<int, Critical> pair in ownerVariant.orderedCriticals)
                    {
                        if (pair.Value == this)
                        {
                            ownerMech.Network_CriticalHitInfo(pair.Key, value, -2);
                        }
                    }
                }

                // wasFunctional holds the state from before _hits changed, so this block runs only
                // for the hit that crosses the threshold. Example with criticalHitMultiplier 15: a
                // normal critical going from 10 to 16 hits enters here, while one going from 16 to
                // 20 does not.
                if (wasFunctional && !functional)
                {

                    switch (blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.Actuator:

                            // Actuators can carry the AutoFixed bit, so it is masked off before
                            // matching a single leg. Losing a leg actuator adds 3 to the mech's
                            // instability.
                            switch (mechPart & ~MechPart.AutoFixed)
                            {
                                case MechPart.LegL:
                                case MechPart.LegR:

                                    if (ownerMech != null)
                                        ownerMech.instability += 3f;

                                    break;
                            }

                            break;

                        case CriticalBlueprint.SpecificType.MissileAmmo:
                        case CriticalBlueprint.SpecificType.BallisticAmmo:

                            if (ownerMech != null)
                            {

                                // Ammo detonation deals blueprint.ammoDamage times the rounds
                                // still loaded, for example 10 per round with 20 rounds gives 200.
                                // The target is the first collider in list order whose part equals
                                // mechPart, or that is the centre torso when this critical is in a
                                // side torso. The break stops the loop after one collider is hit
                                // and the explosion is placed.
                                foreach (UnitColliderPart p in ownerMech.unitColliderManager.parts)
                                {
                                    if (p.part == mechPart || (p.part == MechPart.TorsoC &&
                                        (mechPart == MechPart.TorsoL || mechPart == MechPart.TorsoR)))
                                    {
                                        p.Damage(null, blueprint.ammoDamage * ammoRounds, 0f, 1f, mechPart,
                                            Vector3.zero, false, false);

                                        // Make explosion.
                                        GameObject shockwave = ParticleMachine.QuickShockwave1(true);
                                        shockwave.transform.position = ownerMech.torsoPolygons.position;

                                        GameObject explosion = ParticleMachine.QuickExplosion(true);
                                        explosion.transform.position = ownerMech.torsoPolygons.position;
                                        
                                        break;
                                    }
                                }
                            }

                            break;
                    }

                }


                // Effects only. Engines and gyros put a shockwave at the torso; weapons and
                // ballistic ammo put a QuickShockwave2 at the limb holding them; actuators put one
                // at the limb found after masking.
                if (wasFunctional && !functional && ownerMech != null)
                {
                    // ...and also this, because it's related.
                    switch (blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.Engine:
                        case CriticalBlueprint.SpecificType.Gyro:

                            GameObject coreShockwave = ParticleMachine.QuickShockwave1(true);
                            coreShockwave.transform.position = ownerMech.torsoPolygons.position;

                            AudioSource.PlayClipAtPoint(ParticleMachine.snd_limbLoss.clip, coreShockwave.transform.position);



                            break;

                        case CriticalBlueprint.SpecificType.MissileLauncher:
                        case CriticalBlueprint.SpecificType.ParticleCannon:
                        case CriticalBlueprint.SpecificType.BallisticAmmo:

                            GameObject partShockwave = ParticleMachine.QuickShockwave2(true);
                            Vector3 attachPoint;

                            // This switch does not mask mechPart, so a weapon whose part carries
                            // extra bits, such as an AutoFixed mask, uses the torso position.
                            switch (mechPart)
                            {
                                case MechPart.ArmL:
                                    attachPoint = ownerMech.larm.position;
                                    break;
                                case MechPart.ArmR:
                                    attachPoint = ownerMech.rarm.position;
                                    break;
                                case MechPart.LegL:
                                    attachPoint = ownerMech.lCalf.position;
                                    break;
                                case MechPart.LegR:
                                    attachPoint = ownerMech.rCalf.position;
                                    break;
                                default:
                                    attachPoint = ownerMech.torsoPolygons.position;
                                    break;
                            }

                            partShockwave.transform.position = attachPoint;

                            break;

                        case CriticalBlueprint.SpecificType.Actuator:

                            if (ownerMech != null)
                            {

                                // The effect starts at the torso and moves to a limb only when the
                                // masked part is one arm or leg; actuators anywhere else keep the
                                // torso position.
                                GameObject limbShockwave = ParticleMachine.QuickShockwave1(true);
                                limbShockwave.transform.position = ownerMech.torsoPolygons.position;

                                switch (mechPart & ~MechPart.AutoFixed)
                                {
                                    case MechPart.LegL:
                                        limbShockwave.transform.position = ownerMech.lCalf.position;
                                        break;
                                    case MechPart.LegR:
                                        limbShockwave.transform.position = ownerMech.rCalf.position;
                                        break;
                                    case MechPart.ArmL:
                                        limbShockwave.transform.position = ownerMech.larm.position;
                                        break;
                                    case MechPart.ArmR:
                                        limbShockwave.transform.position = ownerMech.rarm.position;
                                        break;
                                }


                                AudioSource.PlayClipAtPoint(ParticleMachine.snd_limbLoss.clip, limbShockwave.transform.position);
                            }

                            break;
                    }

                    // This part is for random text.
                    if (ownerMech != null && ownerMech.controlMode == Mech.ControlMode.Player)
                        HDock.AddEntry(blueprint.name + " destroyed.", 0f);
                }

                // Okay I suppose these sound parts that don't have anything to do with explosions, and these are handled below.
                // Mech is alive and betty is working. Avoid playing audio while dead.
                if (ownerMech != null && ownerMech.controlMode == Mech.ControlMode.Player && ownerMech.betty != null)
                {
                    // This part will play sound ONLY IF a part is totally destroyed.
                    if (wasFunctional && !functional)
                    {
                        // playLimb starts true, and only Sensor, AMS, AMSAmmo and JumpJet leave it
                        // set. Those are the only types that follow their own clips with
                        // snd_destroyed; every other case clears it.
                        bool playLimb = true;

                        switch (blueprint.specificType)
                        {
                            case CriticalBlueprint.SpecificType.Sensor:

                                ownerMech.betty.Play(ownerMech.betty.snd_criticalHit);
                                ownerMech.betty.Play(ownerMech.betty.snd_sensorsHit);

                                break;

                            case CriticalBlueprint.SpecificType.HeatSink:

                                ownerMech.betty.Play(ownerMech.betty.snd_hsinkHit);

                                playLimb = false;

                                break;

                            case CriticalBlueprint.SpecificType.AMS:
                            case CriticalBlueprint.SpecificType.AMSAmmo:

                                ownerMech.betty.Play(ownerMech.betty.snd_amsHit);

                                break;

                            case CriticalBlueprint.SpecificType.JumpJet:

                                ownerMech.betty.Play(ownerMech.betty.snd_criticalHit);
                                ownerMech.betty.Play(ownerMech.betty.snd_jumpJetHit);

                                break;

                            case CriticalBlueprint.SpecificType.BallisticAmmo:
                            case CriticalBlueprint.SpecificType.MissileAmmo:

                                ownerMech.betty.Play(ownerMech.betty.snd_ammoExpl);

                                playLimb = false;

                                break;

                            // Default: generic
                            case CriticalBlueprint.SpecificType.Engine:
                            case CriticalBlueprint.SpecificType.Gyro:
                            case CriticalBlueprint.SpecificType.LifeSupport:
                            case CriticalBlueprint.SpecificType.Actuator:

                                ownerMech.betty.Play(ownerMech.betty.snd_criticalHit);

                                playLimb = false;

                                break;

                            default:

                                playLimb = false;

                                break;
                        }

                        if (playLimb)
                            ownerMech.betty.Play(ownerMech.betty.snd_destroyed);

                    }
                }
            }
        }
    }

    /// <summary>
    /// Engines last for three times criticalHitMultiplier hits, gyros and life support for twice,
    /// and everything else for once. With the default of 15, that means under 45, under 30 and
    /// under 15. Because hits is a float, an engine at 44.9 hits still works.
    /// </summary>
    public bool functional
    {
        get
        {
            if (!blownOff)
            {
                // Engines, gyros and life support take more hits than other components.
                switch (blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.Engine:

                        return hits < criticalHitMultiplier * 3;

                    case CriticalBlueprint.SpecificType.Gyro:
                    case CriticalBlueprint.SpecificType.LifeSupport:

                        return hits < criticalHitMultiplier * 2;

                    default:
                        return hits < criticalHitMultiplier;
                }
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    ///  False if this isn't a MASC. Accessing/setting the MASC status this way rather than by runtimeBoolean1 is safer
    ///  in the aspect that it doesn't return a status if it doesn't belong to a MASC.
    /// </summary>
    public bool mascEngaged {
        // Returns runtimeBoolean1 only for a MASC that has an owner variant, and then only while
        // it is functional, because comparing functional with the local true value equals
        // functional itself.
        get {
            bool blueprintAllowed = true;

            if (this.blueprint.specificType == CriticalBlueprint.SpecificType.MASC) {
                if (ownerVariant != null) {
                    return runtimeBoolean1 && functional == blueprintAllowed;
                } else {
                    return false;
                }
            } else {
                return false;
            }
        }
        // The write is ignored unless the value changes and this is a MASC. Any write that gets
        // through sets the flag false when there is no owner variant or the critical is no longer
        // functional.
        set {
            if (value != runtimeBoolean1 && this.blueprint.specificType == CriticalBlueprint.SpecificType.MASC) {

                if (ownerVariant != null && functional) {
                    runtimeBoolean1 = value;
                } else {
                    runtimeBoolean1 = false;
                }

            }
        }
    }

    private object _owner;

    /// <summary>
    /// Owner of this critical. Only Variants are handled as owners.
    /// </summary>
    public object owner
    {
        get { return _owner; }
        // Assigning the current owner only rewrites _owner. On a change, cleanup runs against the
        // old owner while _owner still points at it, the new owner is linked, _owner is switched,
        // and only then does setup read ownerVariant, which now means the new owner. ownerForced
        // changes the reference without any of these steps.
        set
        {


            bool mechlabRearrange = false;
            bool setupStuff = false;

            if (_owner != value)
            {
                setupStuff = true;

                // The critical is first detached from the old variant: it leaves the criticals
                // list, and any engine, gyro or MASC slot pointing at it is cleared.
                if (ownerVariant != null)
                {
                    // Just in case...
                    ownerVariant.criticals.Remove(this);

                    // For faster setting
                    if (ownerVariant.engine == this)
                        ownerVariant.engine = null;
                    else if (ownerVariant.gyro == this)
                        ownerVariant.gyro = null;
                    else if (ownerVariant.masc == this)
                        ownerVariant.masc = null;

                    switch (blueprint.criticalType)
                    {
                        case CriticalBlueprint.CriticalType.Weapon:

                            // Keys are collected first because removing entries from
                            // ownerVariant.weapons while enumerating it would throw. Every Weapon
                            // whose crit is this critical is removed, and the selected weapon is
                            // cleared if it is one of them.
                            LinkedList<int> remove = null;

                            foreach (KeyValuePair<int, Weapon> pair in ownerVariant.weapons)
                            {
                                if (pair.Value.crit == this)
                                {
                                    if (remove == null)
                                        remove = new LinkedList<int>();

                                    remove.AddLast(pair.Key);

                                    if (ownerVariant.currentWeapon == pair.Value)
                                        ownerVariant.currentWeapon = null;
                                }
                            }

                            if (remove != null)
                            {
                                foreach (int i in remove)
                                {
                                    ownerVariant.weapons.Remove(i);
                                }
                            }

                            // Update weapon UI when weapon is removed.
                            if (MainUI.mainUI != null && MainUI.mainUI.weapons != null &&
                                MainUI.mainUI.weapons.owner.variant == ownerVariant)
                                MainUI.mainUI.weapons.Destroy();

                            break;
                    }
                }

                if (value != null)
                {
                    // SpecificItemSetup_OnAddToVariant runs before _owner changes, so the new
                    // variant already lists this critical, and holds it in its engine, gyro or
                    // MASC slot, by the time the setup phase below runs.
                    if (value is Variant)
                    {
                        Variant v = value as Variant;

                        // Gyro/engine related stuff.
                        SpecificItemSetup_OnAddToVariant(v);

                        // The eight-part rearrangement at the end runs only when the mech lab is
                        // currently showing the new variant.
                        if (mechLab != null && mechLab.diagram != null && mechLab.diagram.subject == v)
                        {
                            mechlabRearrange = true;
                        }
                    }
                }
                else
                {
                    // The removal path runs only when the new owner is null; ownerVariant is still
                    // the old variant here.
                    if (ownerVariant != null)
                    {
                        switch (blueprint.specificType)
                        {
                            case CriticalBlueprint.SpecificType.Actuator:
                                ownerVariant.RemoveActuatorFromLists(this);
                                break;

                            case CriticalBlueprint.SpecificType.Gyro:
                                ownerVariant.gyro = null;
                                break;

                            // The engine slot cleared above is pointed back at this critical.
                            // Every heat sink tied to the engine or marked as an extra engine heat
                            // sink then loses its owner too.
                            case CriticalBlueprint.SpecificType.Engine:
                                // Never set ownerVariant.engine to blank. We should never have a variant WITHOUT an engine once it works, to be safe.
                                ownerVariant.engine = this;

                                // When an engine is removed, find any heatsinks that should be removed for it and remove them.
                                LinkedList<Critical> removeSinks = null;

                                // Sinks are collected first and unowned afterwards because setting
                                // owner to null removes each one from ownerVariant.criticals,
                                // which would break the enumeration.
                                foreach (Critical c in ownerVariant.criticals)
                                {
                                    if (c.engineHeatsink || c.extraEngineHeatsink)
                                    {
                                        if (removeSinks == null)
                                            removeSinks = new LinkedList<Critical>();

                                        removeSinks.AddLast(c);
                                    }
                                }

                                if (removeSinks != null)
                                {
                                    foreach (Critical c in removeSinks)
                                    {
                                        c.owner = null;
                                    }
                                }

                                break;
                        }

                        // For the same enumeration reason, matching diagram items are removed in a
                        // second pass, and each gets a MechlabItemRemoval component attached.
                        if (mechLab != null && mechLab.diagram != null && mechLab.diagram.subject == ownerVariant)
                        {

                            LinkedList<MainUI.CriticalLabItem> removal = null;

                            foreach (MainUI.CriticalLabItem item in mechLab.diagram.items)
                            {
                                if (item.critical == this)
                                {
                                    if (removal == null)
                                        removal = new LinkedList<MainUI.CriticalLabItem>();

                                    removal.AddLast(item);
                                }
                            }

                            if (removal != null)
                            {
                                foreach (MainUI.CriticalLabItem item in removal)
                                {
                                    mechLab.diagram.items.Remove(item);

                                    // Play disappear effect.
                                    item.main.gameObject.AddComponent<MechlabItemRemoval>();
                                }
                            }
                        }
                    }
                }
            }

            // From here on, ownerVariant and ownerMech refer to the new owner.
            _owner = value;

            if (setupStuff)
            {
                // Setup for the new variant: actuators go into its lists, an engine gets a
                // starting rate of twice the tonnage rounded to an int (50 tons gives 100), and
                // weapons are mounted on a free firepoint.
                if (ownerVariant != null)
                {
                    // Actuator handling up there
                    if (blueprint.specificType == CriticalBlueprint.SpecificType.Actuator)
                    {
                        ownerVariant.AddActuatorToLists(this);
                    }

                    // The rate assignment refreshes gyro weight and heat sinks by itself only when
                    // the rate changed and the engine table had a row for it. The explicit calls
                    // here cover the cases where it did not.
                    if (ownerVariant.engine == this)
                    {
                        ownerVariant.engine.engineRate = Mathf.RoundToInt(ownerVariant.tonnage * 2);

                        EngineHeatsinks_Setup(ownerVariant);

                        if (ownerVariant.gyro != null)
                            ownerVariant.gyro.UpdateGyroWeight();
                    }

                    // ALSO! If this is a weapon, mount it on a free firepoint...
                    MountIfWeapon();

                }

                // Remeasure and rearrange everything... could be optimized, to handle more stuff "manually" so to speak, but this will do.
                if (mechlabRearrange)
                {
                    // Every one of the eight body parts is rearranged because a critical,
                    // especially a fixed one, can span several of them.
                    mechLab.diagram.ArrangeCriticals(MechPart.Head, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.TorsoC, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.TorsoL, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.TorsoR, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.ArmL, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.ArmR, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.LegL, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.LegR, this);
                }
            }
        }
    }

    /// <summary>
    /// The Contains check keeps the criticals list free of duplicates when the same critical is
    /// added twice. Only Gyro, Engine and MASC claim a slot, and a new one replaces whatever the
    /// variant held there.
    /// </summary>
    public void SpecificItemSetup_OnAddToVariant(Variant v)
    {
        if (v != null)
        {
            // Add criticals.
            if (!v.criticals.Contains(this))
                v.criticals.AddLast(this);

            // Set gyro / engine?
            switch (blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.Gyro:

                    v.gyro = this;

                    break;

                case CriticalBlueprint.SpecificType.Engine:

                    v.engine = this;
                    
                    break;

                case CriticalBlueprint.SpecificType.MASC:

                    v.masc = this;

                    break;
            }
        }
    }

    /// <summary>
    /// Called if you would like to set an owner EVEN if it's already set.
    /// </summary>
    public object ownerForced
    {
        get { return _owner; }
        // This skips every side effect of owner: list membership, slots, weapons, heat sinks and
        // the mech lab are all left untouched, so the caller has to keep the variant consistent.
        set
        {
            _owner = value;
        }
    }

    // Mounts a weapon on the next available firepoint of this critical's mech part.
    public void MountIfWeapon()
    {
        // The weapon is keyed by the current count, so with three mounted the new one gets key 3.
        // When no firepoint is free, nothing is mounted, yet a weapon still in Group.None is moved
        // to Group1. The player's weapon UI is destroyed whenever a weapon is mounted on the mech
        // that UI shows.
        switch (blueprint.criticalType)
        {
            case CriticalBlueprint.CriticalType.Weapon:

                if (blueprint.weaponDfn != null && ownerMech != null)
                {
                    Firepoint newFp = ownerMech.NextAvailFirepoint(mechPart);

                    if (newFp != null)
                    {
                        ownerMech.weapons.Add(ownerMech.weapons.Count, Weapon.Mount(this, newFp));

                        // And update UI.
                        if (ownerMech.controlMode == Mech.ControlMode.Player &&
                            MainUI.mainUI != null && MainUI.mainUI.weapons != null &&
                            MainUI.mainUI.weapons.owner == ownerMech)
                            MainUI.mainUI.weapons.Destroy();
                    }
                }

                // Group weapons into Group 1 once they're first mounted.
                if (group == Group.None)
                    group = Group.Group1;

                break;
        }
    }

    /// <summary>
    /// Null whenever MainUI.mainUI is null, so callers check it before reaching its diagram.
    /// </summary>
    public MainUI.MechLab mechLab
    {
        get
        {
            if (MainUI.mainUI != null)
                return MainUI.mainUI.mechLab;
            else
                return null;
        }
    }

    /// <summary>
    /// This will only return if an owner's set... and if it's a Variant.
    /// <para />
    /// NOTE: This is 'ownerVariant', 'ownerMech' isn't needed for most operations, but you can always get a mech if you need to from a variant in inventory.
    /// </summary>
    public Variant ownerVariant
    {
        // Any owner that is not a Variant reads as null here, so the Variant-based logic
        // throughout the class skips such owners.
        get
        {
            if (owner != null)
            {
                if (owner is Variant)
                {
                    return owner as Variant;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// This will trace back to ownerVariant, so if you can call this, leave it as is.
    /// </summary>
    public Mech ownerMech
    {
        // Null when there is no Variant owner or the variant has no mechUser; the effects in hits
        // check for this before touching the mech.
        get
        {
            if (ownerVariant != null)
            {
                return ownerVariant.mechUser;
            }
            else
            {
                return null;
            }
        }
    }


    /// <summary>
    /// This depends on its own blueprint.
    /// </summary>
    public int CriticalsUsedOnPart(MechPart part)
    {

        // Stored engine heat sinks and extra engine heat sinks count 0 slots. A split modular
        // critical counts at most 1: that is 1 when the blueprint needs 14 on the part and 0 when
        // it needs 0. AvailableCriticalSpaceOnPart sums this value over every critical that
        // overlaps a part.
        int used = 0;

        if (!engineStoredHeatsink && !extraEngineHeatsink)
        {

            // Split modular criticals use at most one slot each.
            if (!blueprint.isSplitModularCustomizable)
                used = blueprint.CriticalsNeeded(part, ownerVariant);
            else
                used = Mathf.Min(1, blueprint.CriticalsNeeded(part, ownerVariant));
        }

        return used;
        
    }


    /// <summary>
    /// Holder for the actual blueprint dependency that this critical has made.
    /// </summary>
    private CriticalBlueprint _blueprint;

    /// <summary>
    /// Updates and returns reference to the stockpiled (or what have you) blueprint that this critical's based on.
    /// </summary>
    public CriticalBlueprint blueprint
    {
        get { return _blueprint; }
        // On a change, every mech lab item whose blueprint equals the new one gets its label, slot
        // count and tonnage text refreshed, including items for other criticals that share it.
        // CriticalAllowed relies on this when it retypes engine heat sinks.
        set
        {
            if (_blueprint != value)
            {
                _blueprint = value;

                if (MainUI.mainUI != null)
                {
                    MainUI.MechLab ml = MainUI.mainUI.mechLab;

                    if (ml != null && ml.diagram != null)
                    {
                        foreach (MainUI.CriticalLabItem item in ml.diagram.items)
                        {
                            if (item.blueprint == _blueprint)
                            {
                                // Build engine text
                                string prefix = string.Empty;

                                if (item.critical.engineHeatsink)
                                    prefix = "Engine ";

                                item.label.text = prefix + item.blueprint.name;
                                item.crt.text = item.crits.ToString();
                                item.ton.text = item.weight.ToString();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Static that returns each weapon's part's weapon's adjacent part (left/right).
    /// </summary>
    public static MechPart AdjacentPart_Outward(MechPart fromPart)
    {
        // Walks the eight parts in a fixed cycle: Head, TorsoC, TorsoL, ArmL, LegL, TorsoR, ArmR,
        // LegR, then back to Head. From any start, eight calls return to that start. None,
        // AutoFixed and any combined mask give None.
        switch (fromPart)
        {
            case MechPart.Head:
                return MechPart.TorsoC;

            case MechPart.TorsoC:
                return MechPart.TorsoL;

            case MechPart.TorsoL:
                return MechPart.ArmL;

            case MechPart.ArmL:
                return MechPart.LegL;

            case MechPart.LegL:
                return MechPart.TorsoR;

            case MechPart.TorsoR:
                return MechPart.ArmR;

            case MechPart.ArmR:
                return MechPart.LegR;

            case MechPart.LegR:
                return MechPart.Head;
        }

        return MechPart.None;
    }

    /// <summary>
    /// The part that this critical is meant for, usually.
    /// </summary>
    public MechPart mechPart
    {
        get { return _mechPart; }
        set { if (value != _mechPart) { _mechPart = value; } }
    }

    /// <summary>
    /// Just calls the blueprint's weight value... but, this assuming it's unaltered.
    /// </summary>
    public float weight
    {
        get
        {
            // ModularInternal rounds tonnage times the blueprint factor up to the next half ton:
            // 50 tons at 0.075 gives 3.75, doubled 7.5, ceiled 8, halved 4.0. TargetingComputer
            // and MASC weigh the number of slots they need. Engines and gyros read customFloat2,
            // which engineRate and UpdateGyroWeight fill.
            switch (blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.ModularInternal:

                    return Mathf.CeilToInt(ownerVariant.tonnage * blueprint.customFloat1 * 2f) * 1f / 2f;

                case CriticalBlueprint.SpecificType.TargetingComputer:
                case CriticalBlueprint.SpecificType.MASC:

                    return blueprint.CriticalsNeeded(mechPart, ownerVariant);

                case CriticalBlueprint.SpecificType.Engine:
                case CriticalBlueprint.SpecificType.Gyro:

                    return customFloat2;
            }

            return blueprint.weight;
        }
        // Writes for any other type are dropped; an engine's weight is written straight into
        // customFloat2 by the engineRate setter.
        set
        {
            switch (blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.Gyro: // Only gyros store a weight set this way.

                    customFloat2 = value;

                    break;
            }
        }
    }

    /// <summary>
    /// Number of critical slots this critical takes up.
    /// </summary>
    public int criticals
    {
        get
        {
            // Stored and extra engine heat sinks take no slots, while a tied but unstored one
            // still takes the blueprint's count. Split modular types report min(1, critsAny)
            // whatever the part, so a critsAny of 14 gives 1 and 0 gives 0.
            switch (blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.HeatSink:

                    if (engineStoredHeatsink || extraEngineHeatsink)
                    {
                        return 0;
                    }
                    else
                    {
                        return blueprint.CriticalsNeeded(mechPart, ownerVariant);
                    }

                case CriticalBlueprint.SpecificType.ModularInternal:
                case CriticalBlueprint.SpecificType.ModularArmor:

                    if (blueprint.isSplitModularCustomizable)
                    {
                        return Mathf.Min(1, blueprint.critsAny);
                    }
                    else
                    {
                        return blueprint.CriticalsNeeded(mechPart, ownerVariant);
                    }

                default:

                    return blueprint.CriticalsNeeded(mechPart, ownerVariant);
            }
        }
    }

    /// <summary>
    /// Adjacency is symmetric. It covers the centre torso's links to the head, the side torsos and
    /// the legs, plus each side torso's link to its own arm; arms are not adjacent to legs. Equal
    /// inputs, including two None values or two identical masks, return true, and any other mask
    /// returns false.
    /// </summary>
    public static bool SameOrAdjacentPart(MechPart thisPart, MechPart otherPart)
    {
        if (thisPart == otherPart)
            return true;

        switch (thisPart)
        {
            case MechPart.Head:
            case MechPart.LegL:
            case MechPart.LegR:

                switch (otherPart)
                {
                    case MechPart.TorsoC:

                        return true;

                    default:

                        return false;
                }

            case MechPart.TorsoC:

                switch (otherPart)
                {
                    case MechPart.Head:
                    case MechPart.TorsoL:
                    case MechPart.TorsoR:
                    case MechPart.LegL:
                    case MechPart.LegR:

                        return true;

                    default:

                        return false;
                }

            case MechPart.TorsoL:

                switch (otherPart)
                {
                    case MechPart.TorsoC:
                    case MechPart.ArmL:

                        return true;

                    default:

                        return false;
                }

            case MechPart.TorsoR:

                switch (otherPart)
                {
                    case MechPart.TorsoC:
                    case MechPart.ArmR:

                        return true;

                    default:

                        return false;
                }

            case MechPart.ArmL:

                if (otherPart == MechPart.TorsoL)
                    return true;
                else
                    return false;

            case MechPart.ArmR:

                if (otherPart == MechPart.TorsoR)
                    return true;
                else
                    return false;
        }

        return false;
    }

    /// <summary>
    /// Installs a modular armor or internal structure critical, replacing the current type if there's space for it.
    /// </summary>
    public static Critical ArmorInternalCriticalInstall(CriticalBlueprint bp, Variant ownerVariant)
    {
        // Space includes the slots already held by the current structure or armor of the same
        // kind, since Add flushes those before placing the new type. Example: 5 free slots plus 14
        // held by the old internal type gives 19, enough for a type needing 14. Returns the first
        // critical placed, or null for other blueprint types or when space is short.
        if (bp != null)
        {
            switch (bp.specificType)
            {
                case CriticalBlueprint.SpecificType.ModularArmor:
                case CriticalBlueprint.SpecificType.ModularInternal:

                    Critical installed = null;

                    int needed = bp.CriticalsNeeded(MechPart.AutoFixed, ownerVariant);

                    // Free space, plus the space the current type of the same kind gives back.
                    int space = ownerVariant.freeCriticalSpace;

                    if (bp.specificType == CriticalBlueprint.SpecificType.ModularInternal)
                        space += ownerVariant.internalCriticalCount;
                    else
                        space += ownerVariant.armorCriticalCount;

                    if (space >= needed)
                    {
                        // Armor tonnage is zeroed during the swap and written back once a critical
                        // has been installed.
                        float armorTons = ownerVariant.armorTons;

                        if (bp.specificType == CriticalBlueprint.SpecificType.ModularArmor)
                            ownerVariant.armorTons = 0f;

                        // A split blueprint is placed as needed separate one-slot pieces. Each
                        // CriticalDistribute pass from TorsoC places at most one piece per part,
                        // eight in all, so the loop repeats until the bundle empties. The counter
                        // ends it after 100 passes, for example when no part has room left.
                        if (bp.isSplitModularCustomizable)
                        {
                            LinkedList<CriticalBlueprint> bundle = new LinkedList<CriticalBlueprint>();

                            for (int i = 0; i < needed; i += 1)
                            {
                                bundle.AddLast(bp);
                            }

                            if (bundle.Count > 0)
                            {
                                int tries = 0;

                                while (bundle.Count > 0)
                                {
                                    tries += 1;

                                    Critical placed = CriticalDistribute(bundle, ownerVariant, MechPart.TorsoC);

                                    if (installed == null && placed != null)
                                        installed = placed;

                                    if (tries > 100)
                                    {
                                        Debug.LogError("Stack overflow!");
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // needed was zero or less here, so one critical is added on TorsoC
                                // without a space check.
                                installed = Add(ownerVariant, bp, MechPart.TorsoC, false);
                            }
                        }
                        else
                        {
                            // Non-split types go through Add with a space check, where fixed
                            // placement builds the part mask from the blueprint's per-part counts.
                            installed = Add(ownerVariant, bp, MechPart.AutoFixed, true);
                        }

                        if (bp.specificType == CriticalBlueprint.SpecificType.ModularArmor && installed != null)
                        {
                            ownerVariant.armorTons = armorTons;

                            MainUI.MechLab ml = MainUI.mainUI != null ? MainUI.mainUI.mechLab : null;

                            // The message shows once, guarded by armorChangeWarning, and only when
                            // the lab shows this variant with the armor filter active.
                            if (ml != null && ml.diagram != null && !ml.armorChangeWarning &&
                                ml.diagram.subject == ownerVariant &&
                                ml.stockpileUI.filters == CriticalBlueprint.Filter.Armor)
                            {
                                ml.armorChangeWarning = true;
                                MessageBox.QuickMessageBox("Armor points have been reset\nafter type change.");
                            }
                        }
                    }

                    return installed;

                default:

                    return null;
            }
        }

        return null;
    }

    public float turn_rate
    {
        get { return blueprint.customFloat8; }
    }

    public float ammoFireDelta
    {
        get { return blueprint.customFloat12; }
    }

    /// <summary>
    /// Rounds left in this critical. Ammo criticals start with their blueprint's round count.
    /// </summary>
    public int ammoRounds
    {
        get
        {
            // The first read on an Ammo critical loads blueprint.customInt4 and marks it loaded,
            // replacing any value assigned before that read; read it once before setting it. Other
            // criticals return whatever was assigned, 0 by default.
            if (!_ammoFetched && blueprint.criticalType == CriticalBlueprint.CriticalType.Ammo)
            {
                _ammoRounds = blueprint.customInt4;
                _ammoFetched = true;
            }

            return _ammoRounds;
        }
        set { _ammoRounds = value; }
    }

    /// <summary>
    /// Null until usingAmmo runs a lookup for a blueprint that uses ammo; NextAmmo reads it only
    /// after usingAmmo has returned a bin.
    /// </summary>
    public List<Critical> ammoBins
    {
        get { return _ammoBins; }
    }

    /// <summary>
    /// Forgets the ammo bins so they are looked up again on next use.
    /// </summary>
    public void RefetchAmmo()
    {
        // The next usingAmmo read rebuilds the bin list from the variant. _unlimitedAmmo keeps its
        // value.
        _ammoBins = null;
        _ammoAlreadyFetched = false;
        _usingAmmo = null;
    }

    /// <summary>
    /// Only a usingAmmo read sets this, so it stays false until the first read.
    /// </summary>
    public bool unlimitedAmmo
    {
        get { return _unlimitedAmmo; }
    }

    public int totalAmmo
    {
        get
        {
            // Counts only the functional bins in the cached list. It returns 0 until usingAmmo has
            // built that list, and bins added to the variant afterwards are not counted until a
            // rebuild.
            if (_ammoBins != null)
            {
                int total = 0;

                foreach (Critical bin in _ammoBins)
                {
                    if (bin.functional)
                        total += bin.ammoRounds;
                }

                return total;
            }

            return 0;
        }
    }

    /// <summary>
    /// The ammo critical this weapon currently draws from. Destroyed or empty bins are dropped.
    /// </summary>
    public Critical usingAmmo
    {
        get
        {
            // A destroyed or emptied current bin is dropped from the list, so the lookup below can
            // pick the next one.
            if (_usingAmmo != null && !_usingAmmo.functional)
            {
                _ammoBins.Remove(_usingAmmo);
                _usingAmmo = null;
            }

            if (_usingAmmo != null && _usingAmmo.ammoRounds <= 0)
            {
                _ammoBins.Remove(_usingAmmo);
                _usingAmmo = null;
            }

            if (blueprint.canSometimesUseAmmo)
            {
                if (blueprint.ammoTypesUsed != null)
                {
                    if (_usingAmmo == null)
                    {
                        // The list is rebuilt only while no lookup has come up empty. Its order
                        // follows ammoTypesUsed first and the variant's criticals second, and the
                        // first entry is used. Example: types [A, B] with bins B1, A1, A2 in
                        // criticals gives [A1, A2, B1], and A1 is chosen.
                        if (!_ammoAlreadyFetched)
                        {
                            _ammoBins = new List<Critical>();

                            foreach (CriticalBlueprint ammoType in blueprint.ammoTypesUsed)
                            {
                                foreach (Critical c in ownerVariant.criticals)
                                {
                                    if (c != this && c.functional && c.blueprint == ammoType && c.ammoRounds > 0)
                                        _ammoBins.Add(c);
                                }
                            }
                        }

                        if (_ammoBins.Count > 0)
                            _usingAmmo = _ammoBins[0];
                    }
                }
                else if (_usingAmmo != null)
                {
                    _usingAmmo = null;
                }
            }
            else if (_usingAmmo != null)
            {
                _usingAmmo = null;
            }

            // Reaching here with no bin marks the lookup as finished, so later reads stop
            // rebuilding. A blueprint that lists no ammo types is then flagged unlimited.
            if (_usingAmmo == null && !_ammoAlreadyFetched)
            {
                _ammoAlreadyFetched = true;

                // No ammo types at all means this weapon never runs dry.
                if (blueprint.ammoTypesUsed == null && !_unlimitedAmmo)
                    _unlimitedAmmo = true;
            }

            return _usingAmmo;
        }
    }

    /// <summary>
    /// Switches to the next ammo bin that holds a different ammo type, if there is one.
    /// </summary>
    public void NextAmmo()
    {
        // Steps forward through ammoBins, wrapping at the end, until it meets a bin of a different
        // blueprint or returns to the current one. Example: with [A1, A2, B1] and A1 in use, A2 is
        // skipped and B1 is chosen; from B1 it wraps to A1. If every bin shares one type, nothing
        // changes.
        if (usingAmmo != null)
        {
            CriticalBlueprint currentType = usingAmmo.blueprint;
            Critical next = null;

            if (ammoBins.Count > 1)
            {
                int index = ammoBins.IndexOf(usingAmmo);

                while (true)
                {
                    if (index != ammoBins.Count - 1)
                        next = ammoBins[index + 1];
                    else
                        next = ammoBins[0];

                    // Went all the way around.
                    if (next == usingAmmo)
                        break;

                    if (next.blueprint != currentType)
                    {
                        _usingAmmo = next;
                        break;
                    }

                    index = ammoBins.IndexOf(next);
                }
            }
        }
    }

    /// <summary>
    /// Looks up the gyro weight for the owner's engine rate, then updates the mech's speed.
    /// </summary>
    public void UpdateGyroWeight()
    {
        // The gyro weight comes from the engine table row for the variant's engine rate, in the
        // column for this gyro's family, and is stored through the weight setter. With no engine,
        // no row or an unlisted family, the weight stays as it was. The mech's engine speed is
        // refreshed for any owned critical, whether it is a gyro or not.
        if (ownerVariant != null)
        {
            switch (blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.Gyro:

                    if (ownerVariant.engine != null)
                    {
                        EnginesReader.Row row = Main.engines.Find_Rate(ownerVariant.engine.engineRate);

                        if (row != null)
                        {
                            switch (blueprint.gyroFamily)
                            {
                                case CriticalBlueprint.GyroFamily.Std:
                                    weight = row.Gyro;
                                    break;
                                case CriticalBlueprint.GyroFamily.Comp:
                                    weight = row.CompactGyro;
                                    break;
                                case CriticalBlueprint.GyroFamily.XL:
                                    weight = row.XLGyro;
                                    break;
                                case CriticalBlueprint.GyroFamily.HDuty:
                                    weight = row.HDGyro;
                                    break;
                            }
                        }
                    }

                    break;
            }

            if (ownerVariant.mechUser != null)
                ownerVariant.mechUser.UpdateEngineSpeed();
        }
    }

    /// <summary>
    /// Engine rate, engines only. Setting it looks up the engine weight and updates gyro and heat sinks.
    /// </summary>
    public int engineRate
    {
        get
        {
            if (blueprint.specificType == CriticalBlueprint.SpecificType.Engine)
                return customInt1;

            return 0;
        }
        set
        {
            // The weight is looked up only when the rate changes and a table row exists, but
            // customInt1 takes the new rate either way, so a rate with no row keeps the previous
            // weight. customInt1 is written before the gyro update because UpdateGyroWeight reads
            // the rate back through ownerVariant.engine.
            if (blueprint.specificType == CriticalBlueprint.SpecificType.Engine)
            {
                bool weightChanged = false;

                if (value != customInt1)
                {
                    EnginesReader.Row row = Main.engines.Find_Rate(value);

                    if (row != null)
                    {
                        switch (blueprint.engineFamily)
                        {
                            case CriticalBlueprint.EngineFamily.Std:
                                customFloat2 = row.Std;
                                weightChanged = true;
                                break;
                            case CriticalBlueprint.EngineFamily.XL:
                                customFloat2 = row.XL;
                                weightChanged = true;
                                break;
                            case CriticalBlueprint.EngineFamily.Cell:
                                customFloat2 = row.Cell;
                                weightChanged = true;
                                break;
                            case CriticalBlueprint.EngineFamily.Light:
                                customFloat2 = row.Light;
                                weightChanged = true;
                                break;
                            case CriticalBlueprint.EngineFamily.Comp:
                                customFloat2 = row.Compact;
                                weightChanged = true;
                                break;
                            case CriticalBlueprint.EngineFamily.ICE:
                                customFloat2 = row.ICE;
                                weightChanged = true;
                                break;
                            case CriticalBlueprint.EngineFamily.Fis:
                                customFloat2 = row.Fission;
                                weightChanged = true;
                                break;
                            case CriticalBlueprint.EngineFamily.XXL:
                                customFloat2 = row.XXL;
                                weightChanged = true;
                                break;
                        }
                    }
                }

                customInt1 = value;

                if (weightChanged && ownerVariant != null)
                {
                    if (ownerVariant.gyro != null)
                        ownerVariant.gyro.UpdateGyroWeight();

                    EngineHeatsinks_Setup(ownerVariant);
                }
            }
        }
    }

    /// <summary>
    /// Heat sinks only. Tells if this heat sink is tied to the engine.
    /// </summary>
    public bool engineHeatsink
    {
        get
        {
            if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
                return customFlag1;

            return false;
        }
        set
        {
            // Clearing this flag also clears the stored flag, so no heat sink stays stored once it
            // is untied. Criticals that are not heat sinks ignore the write.
            if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
            {
                if (!value)
                    engineStoredHeatsink = false;

                customFlag1 = value;
            }
        }
    }

    /// <summary>
    /// Heat sinks only. Tells if this heat sink is stored inside the engine (center torso, no slots used).
    /// </summary>
    public bool engineStoredHeatsink
    {
        get
        {
            if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
                return customFlag2;

            return false;
        }
        set
        {
            // Storing a heat sink ties it to the engine and moves it to TorsoC. If the mech lab
            // shows its variant, its diagram items are removed and TorsoC is rearranged. Unstoring
            // only clears the flag and leaves the sink tied and in place.
            if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
            {
                if (value)
                {
                    engineHeatsink = true;

                    if (mechPart != MechPart.TorsoC)
                    {
                        mechPart = MechPart.TorsoC;

                        // Move it in the mech lab, too.
                        if (mechLab != null && mechLab.diagram != null && mechLab.diagram.subject == ownerVariant && ownerVariant != null)
                        {
                            LinkedList<MainUI.CriticalLabItem> removal = null;

                            foreach (MainUI.CriticalLabItem item in mechLab.diagram.items)
                            {
                                if (item.critical == this)
                                {
                                    if (removal == null)
                                        removal = new LinkedList<MainUI.CriticalLabItem>();

                                    removal.AddLast(item);
                                }
                            }

                            if (removal != null)
                            {
                                foreach (MainUI.CriticalLabItem item in removal)
                                {
                                    mechLab.diagram.items.Remove(item);

                                    // Play disappear effect.
                                    item.main.gameObject.AddComponent<MechlabItemRemoval>();
                                }
                            }

                            mechLab.diagram.ArrangeCriticals(mechPart, this);
                        }
                    }
                }

                customFlag2 = value;
            }
        }
    }

    /// <summary>
    /// True for engine heat sinks that come with the engine but do not fit inside it; these still
    /// take slots through criticals.
    /// </summary>
    public bool unstoredEngineHeatsink
    {
        get { return engineHeatsink && !engineStoredHeatsink; }
    }

    /// <summary>
    /// Tells if this is one of the extra engine heat sinks. Never true for a heat sink tied to the engine.
    /// </summary>
    public bool extraEngineHeatsink
    {
        // Reading clears the flag on a heat sink tied to the engine, and the setter refuses to set
        // it on one, so these accessors never report a sink as both tied and extra.
        get
        {
            if (engineHeatsink && customFlag3)
                customFlag3 = false;

            return customFlag3;
        }
        set
        {
            if (!engineHeatsink && value != customFlag3)
                customFlag3 = value;
        }
    }

    /// <summary>
    /// Number of heat sinks an engine of the given rate can hold inside it.
    /// </summary>
    public static int EngineHeatsinksMax(int rate, int comesWithEngine = 10)
    {
        // Both branches reduce to floor(rate / 25), whatever comesWithEngine is. Example: rate 200
        // gives a difference of -(10 - 8) = -2 and a result of 8; rate 300 gives 12 - 10 = 2 and a
        // result of 12.
        int difference = 0;

        if (rate < 250)
            difference = -(comesWithEngine - Mathf.FloorToInt(rate / 25f));
        else
            difference = Mathf.FloorToInt(rate / 25f) - comesWithEngine;

        return comesWithEngine + difference;
    }

    /// <summary>
    /// Removes the extra engine heat sinks, then gives the engine the heat sinks it comes with, storing inside it as many as its rate allows.
    /// </summary>
    public static void EngineHeatsinks_SetupInternal(Variant v)
    {
        // Extra engine heat sinks are unflagged and unowned first. The remaining tied sinks are
        // then reused before new ones are created on TorsoC. The variant's first heat sink sets
        // the type, and with none, the chassis selects one of two vault IDs.
        if (v != null && v.engine != null)
        {
            LinkedList<Critical> removeExtra = null;

            foreach (Critical c in v.criticals)
            {
                if (c.extraEngineHeatsink)
                {
                    if (removeExtra == null)
                        removeExtra = new LinkedList<Critical>();

                    removeExtra.AddLast(c);
                    // The flag is cleared during enumeration, but owner is set to null only
                    // afterwards, since that removes the sink from v.criticals.
                    c.extraEngineHeatsink = false;
                }
            }

            if (removeExtra != null)
            {
                foreach (Critical c in removeExtra)
                {
                    c.owner = null;
                }
            }

            // Heat sinks already tied to the engine get reused.
            LinkedList<Critical> engineSinks = null;

            foreach (Critical c in v.criticals)
            {
                if (c.engineHeatsink)
                {
                    if (engineSinks == null)
                        engineSinks = new LinkedList<Critical>();

                    engineSinks.AddLast(c);
                }
            }

            int comesWithEngine = v.engine.blueprint.engineHeatsinkCount;
            int max = EngineHeatsinksMax(v.engine.engineRate, comesWithEngine);

            CriticalBlueprint hsType = CurrentHeatsinkType(v);

            if (hsType == null)
            {
                switch (v.chassis)
                {
                    case Mech.Chassis.Madcat:
                    case Mech.Chassis.Puma:
                    case Mech.Chassis.Shadowcat:
                    case Mech.Chassis.Supernova:
                    case Mech.Chassis.Thor:
                    case Mech.Chassis.Vulture:
                        hsType = Main.vault.GetFromID(502);
                        break;

                    default:
                        hsType = Main.vault.GetFromID(500);
                        break;
                }
            }

            if (hsType != null)
            {
                // All engine heat sinks are stored when the engine's rate holds at least as many
                // as it comes with. Otherwise the surplus is tied but unstored and takes slots:
                // rate 200 holds 8, so with 10 coming, 2 are unstored and 8 are stored.
                int stored = comesWithEngine;

                if (max < comesWithEngine)
                {
                    stored = Mathf.Abs(max);

                    // These come with the engine but don't fit inside it.
                    for (int i = 0; i < comesWithEngine - stored; i += 1)
                    {
                        Critical hs = null;

                        // Existing tied sinks are taken from the front of engineSinks before Add
                        // creates new ones without a space check.
                        if (engineSinks != null)
                        {
                            if (engineSinks.Count > 0)
                                hs = engineSinks.First.Value;

                            if (hs != null)
                                engineSinks.Remove(hs);
                        }

                        if (hs == null)
                            hs = Add(v, hsType, MechPart.TorsoC, false);

                        hs.engineHeatsink = true;
                        hs.engineStoredHeatsink = false;
                    }
                }

                for (int i = 0; i < stored; i += 1)
                {
                    Critical hs = null;

                    if (engineSinks != null)
                    {
                        if (engineSinks.Count > 0)
                            hs = engineSinks.First.Value;

                        if (hs != null)
                            engineSinks.Remove(hs);
                    }

                    if (hs == null)
                        hs = Add(v, hsType, MechPart.TorsoC, false);

                    hs.engineStoredHeatsink = true;
                }
            }
        }
    }

    /// <summary>
    /// Entry point used by owner and engineRate; the inner routine also does nothing when the
    /// variant has no engine.
    /// </summary>
    public static void EngineHeatsinks_Setup(Variant v)
    {
        if (v != null)
            EngineHeatsinks_SetupInternal(v);
    }

    /// <summary>
    /// The blueprint of the first heat sink on the variant, or null if it has none.
    /// </summary>
    public static CriticalBlueprint CurrentHeatsinkType(Variant v)
    {
        // The variant's heat sink type is whichever heat sink comes first in criticals, whether it
        // is tied to the engine or not.
        CriticalBlueprint type = null;

        if (v != null)
        {
            foreach (Critical c in v.criticals)
            {
                if (c.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
                {
                    type = c.blueprint;
                    break;
                }
            }
        }

        return type;
    }

    /// <summary>
    /// Tells if a blueprint may be added to a variant (heat sink type, single gyro, one actuator of a kind per part).
    /// </summary>
    public static bool CriticalAllowed(Variant v, CriticalBlueprint bp, MechPart part = MechPart.None)
    {
        // The heat sink case can change the variant: when every installed heat sink is tied to the
        // engine, they are all retyped to bp and bp is allowed. Otherwise a heat sink must match
        // the current type, and a variant with no heat sinks accepts any type. Only one gyro is
        // allowed, and an actuator is refused when the same blueprint already has exactly the same
        // part value. Other types are allowed; a null variant never is.
        bool allowed = true;

        if (v != null)
        {
            switch (bp.specificType)
            {
                case CriticalBlueprint.SpecificType.HeatSink:

                    CriticalBlueprint current = CurrentHeatsinkType(v);

                    if (current != null)
                    {
                        bool swapped = false;
                        bool onlyEngineHeatsinks = true;
                        LinkedList<Critical> engineSinks = null;

                        foreach (Critical c in v.criticals)
                        {
                            if (c.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
                            {
                                if (!c.engineHeatsink)
                                {
                                    onlyEngineHeatsinks = false;
                                }
                                else
                                {
                                    if (engineSinks == null)
                                        engineSinks = new LinkedList<Critical>();

                                    engineSinks.AddLast(c);
                                }
                            }
                        }

                        // If only engine heat sinks are installed, switch them over to the new type.
                        if (onlyEngineHeatsinks && engineSinks != null)
                        {
                            foreach (Critical c in engineSinks)
                            {
                                c.blueprint = bp;
                            }

                            swapped = true;
                        }

                        if (bp != current && !swapped)
                            allowed = false;
                    }

                    break;

                case CriticalBlueprint.SpecificType.Gyro:

                    if (v.gyro != null)
                        allowed = false;

                    break;

                case CriticalBlueprint.SpecificType.Actuator:

                    bool exists = false;

                    foreach (Critical c in v.criticals)
                    {
                        if (c.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator && c.mechPart == part && c.blueprint == bp)
                        {
                            exists = true;
                            break;
                        }
                    }

                    allowed = !exists;

                    break;
            }
        }
        else
        {
            allowed = false;
        }

        return allowed;
    }


    /// <summary>
    /// I really wouldn't recommend you dynamically change these on every frame but if you must, remember you will have to disable then enable the cockpit to show changes.
    /// </summary>
    public static int criticalHitMultiplier = 15;


    /// <summary>
    /// NOT the more accurate method, but, built using the easiest steps.
    /// <para />
    /// This will take the following criticals that you state and distribute them from the CT and on as best it can, you recieve the last one distributed back.
    /// </summary>
    public static Critical CriticalDistribute(LinkedList<CriticalBlueprint> criticalBundle, Variant v, MechPart startPart)
    {
        // Tries to place the bundle's first blueprint on startPart, popping it only on success,
        // then recurses outward: TorsoC visits Head, TorsoL, TorsoR and both legs, and each side
        // torso visits its arm. One call from TorsoC reaches eight parts and places at most one
        // critical on each. The return value is the last critical placed; the ?? operator keeps
        // the earlier result when a branch places nothing.
        Critical c = null;

        // As before...
        if (criticalBundle != null && v != null && criticalBundle.Count > 0)
        {
            // Get blueprint to use for the critical returned.
            CriticalBlueprint curBp = criticalBundle.First.Value;

            // Make it, save it, and remove the blueprint from the stack (bundle).
            Critical added = Add(v, curBp, startPart);

            if (added != null)
            {
                c = added;

                criticalBundle.RemoveFirst();
            }

            // Still blueprints to use? Go to adjacent parts!
            if (criticalBundle.Count > 0)
            {
                switch (startPart)
                {
                    case MechPart.TorsoC:

                        c = Critical.CriticalDistribute(criticalBundle, v, MechPart.Head) ?? c;
                        c = Critical.CriticalDistribute(criticalBundle, v, MechPart.TorsoL) ?? c;
                        c = Critical.CriticalDistribute(criticalBundle, v, MechPart.TorsoR) ?? c;
                        c = Critical.CriticalDistribute(criticalBundle, v, MechPart.LegL) ?? c;
                        c = Critical.CriticalDistribute(criticalBundle, v, MechPart.LegR) ?? c;

                        break;

                    case MechPart.TorsoL:

                        c = Critical.CriticalDistribute(criticalBundle, v, MechPart.ArmL) ?? c;

                        break;

                    case MechPart.TorsoR:

                        c = Critical.CriticalDistribute(criticalBundle, v, MechPart.ArmR) ?? c;

                        break;
                }
            }
        }

        return c;
    }

    /// <summary>
    /// Adds a random weapon from the stockpile to a part, with ammo if it uses any.
    /// </summary>
    public static void QuickRandomWeapon(Variant v, MechPart part)
    {

        if (v != null)
        {

            // Make a mini DFN... a DFN purely of WEAPONS!!!
            Dictionary<int, KeyValuePair<int, CriticalBlueprint>> miniDfn = new Dictionary<int, KeyValuePair<int, CriticalBlueprint>>();

            int count = 0;

            foreach (KeyValuePair<int, CriticalBlueprint> pair in Main.vault.stockpile)
            {
                // Sorting...
                switch (pair.Value.specificType)
                {
                    case CriticalBlueprint.SpecificType.Laser:
                    case CriticalBlueprint.SpecificType.ParticleCannon:
                    case CriticalBlueprint.SpecificType.GaussCannon:
                    case CriticalBlueprint.SpecificType.BulletCannon:
                    case CriticalBlueprint.SpecificType.MissileLauncher:

                        miniDfn.Add(count, pair);

                        count += 1;

                        break;
                }
            }

            // Choose a weapon to randomize...

            // One with ammo belts afterwards...
            int pick = UnityEngine.Random.Range(0, miniDfn.Count);

            KeyValuePair<int, CriticalBlueprint> chosen = miniDfn[pick];

            Add(v, Main.vault.stockpile[chosen.Key], part, false);


            if (chosen.Value.canSometimesUseAmmo && chosen.Value.ammoTypesUsed != null && chosen.Value.ammoTypesUsed.Count > 0)
            {
                Add(v, chosen.Value.ammoTypesUsed.First.Value, part, false);
                Add(v, chosen.Value.ammoTypesUsed.First.Value, part, false);
                Add(v, chosen.Value.ammoTypesUsed.First.Value, part, false);
            }
        }

    }

    /// <summary>
    /// Does everything a NEW CRITICAL blueprint handles, except assigned the blueprint (constructs the critical around it).
    /// <para />
    /// It's typicly ok for you to pass a Variant with no blueprints in it... yet, might not be safe in other areas.
    /// </summary>
    public static Critical Add(Variant v, CriticalBlueprint bp, MechPart part = MechPart.AutoFixed, bool spaceCheck = true)
    {
        // Checks run in order: placement type, the one-per-variant and one-per-part limits,
        // modular flushing and heat-sink space rules, then placement-specific fitting. Any check
        // that refuses leaves c null, and null is returned.
        Critical c = null;

        if (v != null && bp != null)
        {


            // Override part - if it's fixed, then it's automatically the automatically decided one!
            switch (bp.placementType)
            {
                // Fixed and semi-fixed blueprints ignore the requested part; their mask is built
                // below from their per-part counts.
                case CriticalBlueprint.PlacementType.Fixed:
                case CriticalBlueprint.PlacementType.SemiFixed:

                    part = MechPart.AutoFixed;

                    break;

            }


            // PART 1!!

            switch (bp.specificType)
            {

                // If any of these exist...
                case CriticalBlueprint.SpecificType.Engine: // innately illegalized
                case CriticalBlueprint.SpecificType.Gyro: // innately illegalized
                case CriticalBlueprint.SpecificType.Cockpit: // innately illegalized
                case CriticalBlueprint.SpecificType.LifeSupport: // innately illegalized
                case CriticalBlueprint.SpecificType.Sensor: // innately illegalized

                case CriticalBlueprint.SpecificType.TargetingComputer:
                case CriticalBlueprint.SpecificType.BAP:
                case CriticalBlueprint.SpecificType.ECM:
                case CriticalBlueprint.SpecificType.C3Master:
                case CriticalBlueprint.SpecificType.C3Slave:
                case CriticalBlueprint.SpecificType.MASC:

                    // Only one of each of these types is allowed per variant: any existing
                    // critical with the same specificType, whatever its blueprint, refuses the
                    // add.
                    foreach (Critical other in v.criticals)
                    {
                        if (other.blueprint.specificType == bp.specificType)
                        {
                            // If any of them are the same type... for singles only, heatsinks not encompassed...
                            return null;
                        }
                        // else... keep testing (statements below)
                    }

                    break;

                // Only one of these per part.
                case CriticalBlueprint.SpecificType.ArtemisFCS: // innately illegalized
                case CriticalBlueprint.SpecificType.CASE: // innately illegalized

                    foreach (Critical other in v.criticals)
                    {
                        if (other.mechPart == part && other.blueprint.specificType == bp.specificType)
                        {
                            return null;
                        }
                        // else... continue
                    }
                    break;
            }


            // PART 2!!

            // To prevent switching structure type over an overlapping part, flush existing ModularArmor and Internal criticals with the same exact ... type... before adding this one.
            switch (bp.specificType)
            {
                case CriticalBlueprint.SpecificType.ModularInternal:
                case CriticalBlueprint.SpecificType.ModularArmor:

                    LinkedList<Critical> flush = null;

                    int sameCrCount = 0;

                    // Another blueprint of the same modular kind is unowned here, so adding a new
                    // structure or armor type replaces the old one. When nothing was flushed,
                    // split copies of this same blueprint are counted, and another is refused once
                    // there are critsAny of them: with critsAny 14 and 14 present, null is
                    // returned.
                    foreach (Critical other in v.criticals)
                    {
                        if (other.blueprint.specificType == bp.specificType)
                        {

                            // If they're the same exact one, only let the owner of this blueprint keep one at least ONCE... so if criticalAny is set to 1, it'll stop going here, and return null rather than making another.
                            if (other.blueprint == bp)
                            {
                                // Only count for those that can be placed as many times as x as opposed to only once
                                if (bp.isSplitModularCustomizable)
                                    sameCrCount += 1;
                            }
                            else
                            {
                                if (flush == null)
                                    flush = new LinkedList<Critical>();

                                flush.AddLast(other);
                            }
                        }
                    }

                    if (flush != null)
                    {
                        foreach (Critical f in flush)
                        {
                            f.owner = null;
                        }
                    }
                    else
                    {
                        // If no objects discovered... we're in the same-exact-crit-already-exists check, and must do the FINAL crit itemcount test.
                        if (sameCrCount != 0 && sameCrCount >= bp.critsAny)
                        {
                            return null;
                        }
                    }

                    break;

                case CriticalBlueprint.SpecificType.HeatSink: // Extra part here-- because at this point, if it's on the exact same torso part then overlapping checks will prevent us from adding it...
                    // A Free heat sink aimed at a torso skips the slot check while the variant
                    // reports extraEngineHeatSinkSpaceAvailable above zero.
                    switch (part)
                    {
                        case MechPart.TorsoC:
                        case MechPart.TorsoL:
                        case MechPart.TorsoR:

                            if (bp.placementType == CriticalBlueprint.PlacementType.Free)
                            {

                                if (v.extraEngineHeatSinkSpaceAvailable > 0)
                                {
                                    spaceCheck = false;
                                }
                            }

                            break;
                    }

                    break;
            }




            //Doesn't matter really if it's semi-fixed or not!
            switch (bp.placementType)
            {
                case CriticalBlueprint.PlacementType.Free:

                    // Only create the critical IF it has a valid part...
                    if (part != MechPart.AutoFixed)
                    {

                        // A split modular piece needs only min(1, critsAny) slots here instead of
                        // its full count.
                        int needed = bp.CriticalsNeeded(part, v);

                        // Split modular crits need only 1 per instance.
                        if (bp.isSplitModularCustomizable)
                            needed = Mathf.Min(1, bp.critsAny);


                        // Foul space check...
                        if ((spaceCheck && needed <= AvailableCriticalSpaceOnPart(v, part)) || !spaceCheck)
                        {

                            // Variant based checks (broken by whether or not this is a weapon)...
                            bool goodBlueprint = true;

                            if (goodBlueprint)
                            {
                                switch (bp.criticalType)
                                {
                                    // Both tests use & with a leg bit, so any part value
                                    // containing either leg is refused for a Free weapon.
                                    case CriticalBlueprint.CriticalType.Weapon:

                                        // Weapons can't be placed in the legs.
                                        if ((MechPart.LegL & part) != 0)
                                        {
                                            goodBlueprint = false;
                                        }
                                        else if ((MechPart.LegR & part) != 0)
                                        {
                                            goodBlueprint = false;
                                        }

                                        break;
                                }
                            }


                            // Can place this here?
                            if (CriticalAllowed(v, bp, part) && goodBlueprint)
                            {
                                // owner is assigned last because its setter reads blueprint and
                                // mechPart to register slots and actuators and to mount weapons.
                                c = new Critical();
                                c.blueprint = bp;
                                c.mechPart = part;

                                c.owner = v;
                            }
                        }
                    }

                    break;

                case CriticalBlueprint.PlacementType.SemiFixed:
                case CriticalBlueprint.PlacementType.Fixed:

                    // OR the mech parts together into a mask.

                    // Stays true only while each part's crits fit.
                    bool fit = true;

                    // The mask starts as AutoFixed and gains each part whose count is positive and
                    // fits. Once a part fails, fit stays false and the later parts are skipped.
                    // Example: critsCT 3 and critsLT 2 with room on both give 256 | 4 | 2 = 262.
                    MechPart partMask = part;

                    if (bp.critsCT > 0)
                    {
                        fit = CanStoreCriticals(v, bp, MechPart.TorsoC);

                        if (fit)
                            partMask |= MechPart.TorsoC;
                    }

                    if (bp.critsLT > 0 && fit)
                    {
                        fit = CanStoreCriticals(v, bp, MechPart.TorsoL);

                        if (fit)
                            partMask |= MechPart.TorsoL;
                    }

                    if (bp.critsRT > 0 && fit)
                    {

                        fit = CanStoreCriticals(v, bp, MechPart.TorsoR);

                        if (fit)
                            partMask |= MechPart.TorsoR;
                    }

                    if (bp.critsLA > 0 && fit)
                    {
                        fit = CanStoreCriticals(v, bp, MechPart.ArmL);

                        if (fit)
                            partMask |= MechPart.ArmL;
                    }

                    if (bp.critsRA > 0 && fit)
                    {
                        fit = CanStoreCriticals(v, bp, MechPart.ArmR);

                        if (fit)
                            partMask |= MechPart.ArmR;
                    }

                    if (bp.critsHd > 0 && fit)
                    {
                        fit = CanStoreCriticals(v, bp, MechPart.Head);

                        if (fit)
                            partMask |= MechPart.Head;
                    }

                    if (bp.critsLL > 0 && fit)
                    {
                        fit = CanStoreCriticals(v, bp, MechPart.LegL);

                        if (fit)
                            partMask |= MechPart.LegL;
                    }

                    if (bp.critsRL > 0 && fit)
                    {
                        fit = CanStoreCriticals(v, bp, MechPart.LegR);

                        if (fit)
                            partMask |= MechPart.LegR;
                    }

                    if (fit)
                    {

                        switch (bp.criticalType)
                        {
                            case CriticalBlueprint.CriticalType.Weapon:

                                // Avoid adding to the left leg...
                                if ((MechPart.LegL & partMask) != 0)
                                {
                                    fit = false;
                                }

                                break;
                        }
                    }

                    // And did any of this pass? (additionally, check if this is a legal blueprint at all...)
                    if (fit && CriticalAllowed(v, bp, partMask))
                    {
                        // CriticalAllowed received the whole mask as the part, so its actuator
                        // check compares against the mask value.
                        c = new Critical();
                        c.blueprint = bp;
                        c.mechPart = partMask;

                        c.owner = v;
                    }

                    break;

            } // blueprint.placementType

        }

        return c;

    }

    /// <summary>
    /// Can store critical informs whether or not a given... we'll say criticals, of a given blueprint, can fit on a given part of a variant.
    /// </summary>
    public static bool CanStoreCriticals(Variant v, CriticalBlueprint bp, MechPart part)
    {
        // Compares the slots the blueprint needs on this one part with the free slots left there;
        // a null variant or blueprint gives false.
        bool can = false;

        int space = AvailableCriticalSpaceOnPart(v, part);

        if (v != null && bp != null)
        {
            can = bp.CriticalsNeeded(part, v) <= space;
        }

        return can;
    }

    static public int AvailableCriticalSpaceOnPart(Variant v, MechPart part)
    {
        // Starts from the part's default capacity and subtracts each critical whose mask overlaps
        // the part, using that critical's own count for the part. The result can go below zero.
        // Example: TorsoC has 12, and an engine using 6 plus a gyro using 4 leaves 2. AutoFixed or
        // a null variant gives 0.
        int space = 0;

        if (v != null && part != MechPart.AutoFixed)
        {

            space = DefaultCriticalSpace(part);

            foreach (Critical c in v.criticals)
            {
                // AND on PartMask... only subtract if there's a match...
                if ((c.mechPart & part) != 0)
                {
                    space -= c.CriticalsUsedOnPart(part);
                }
            }
        }

        return space;
    }

    /// <summary>
    /// Passes back the amount of critical slots (space) on... a mech part.
    /// </summary>
    public static int DefaultCriticalSpace(MechPart p)
    {
        // Any value not listed, including None, AutoFixed and combined masks, falls to the
        // default.
        switch (p)
        {
            // These guys alone have 12, the others have 6.
            case MechPart.TorsoL:
            case MechPart.TorsoC:
            case MechPart.TorsoR:
            case MechPart.ArmL:
            case MechPart.ArmR:

                return 12;

            default:

                return 6;
        }
    }

    /// <summary>
    /// Copies the blueprint id, the part as an int, the generic custom fields and the group. hits,
    /// blownOff, runtimeBoolean1 and ammo counts are not copied. A null critical converts to null.
    /// </summary>
    public static implicit operator CriticalMini(Critical c)
    {
        if (c != null)
        {
            return new CriticalMini()
            {
                id = c.blueprint.id,
                mechPart = (int)c.mechPart,
                customFlag1 = c.customFlag1,
                customFlag2 = c.customFlag2,
                customFlag3 = c.customFlag3,
                customInt1 = c.customInt1,
                customFloat1 = c.customFloat1,
                customFloat2 = c.customFloat2,
                group = c.group
            };
        }
        else
        {
            return null;
        }
    }
}

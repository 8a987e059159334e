/*
 * Drives a mech's legacy Animation component by hand. Update advances a looping phase and derives
 * fallenBlend from the owner's state. The sampling methods enable one or two AnimationStates, set
 * their phase and weights, call Sample and disable them again, so poses come only from these
 * explicit samples. The state property links animator states to the owning Mech's state: it resets
 * the timers on every change and, for falls, plays a sound and notifies the network. isMoving
 * resets the phase differently when motion starts than when it stops.
 */
using UnityEngine;

public class CustomAnimator
{
    public Mech             owner;
    public Animation        animComp;
    /// <summary>
    /// Lazily falls back to the AnimationState of the owner's walk clip. While owner or animComp is
    /// unset it stays null and is tried again on the next read; once found or assigned it is
    /// cached.
    /// </summary>
    public AnimationState   lastStateBeforeFullStop
    {
        get
        {
            if (this._lastStateBeforeFullStop == null) // UberLazy!
            {
                if (this.owner != null && this.animComp != null)
                    this._lastStateBeforeFullStop = this.animComp[this.owner.anim_Walk.name];
            }
            return this._lastStateBeforeFullStop;
        }
        set
        {
            this._lastStateBeforeFullStop = value;
        }
    }
    public float            normalizedTime;
    public float            speedMult;
    /// <summary>
    /// Phase units per second, so 1.0 loops normalizedTime once a second. Entering Motion sets it
    /// to 0.
    /// </summary>
    public float            speed = 1.0f;
    /// <summary>
    /// Update never advances this; here it is only reset or set by the state and isMoving setters,
    /// and it is read during GetUp.
    /// </summary>
    public float            customTimer;
    public float            fallenBlend;
    public bool             turnInPlace;

    private AnimationState  _lastStateBeforeFullStop;
    private bool            _isMoving;

    public enum State
    {
        Motion          = 0,
        FallenForward   = 1,
        GetUpForward    = 2,
        FallenBackward  = 3,
        GetUpBackward   = 4,
        Collapsed       = 5,
    };

    private State _state;
    public CustomAnimator()
    {

    }
    public State state
    {
        get
        {
            return this._state;
        }
        set
        {
            // Side effects run only on a real change; assigning the current state again just
            // stores it.
            if (value != this._state)
            {
                // States are reset.
                this.normalizedTime  = 0.0f;
                this.customTimer     = 0.0f;
                this.turnInPlace     = false;

                // Some states have more automation baked in.
                if (this.owner != null)
                {
                    switch (value)
                    {
                        case State.FallenForward:
                        case State.FallenBackward:
                            this.owner.Sound_Fallen();

                            // Only a mech still in Motion is moved to Fallen, so a fall reported
                            // while the mech is in another state leaves that state alone.
                            if (this.owner.state == Mech.State.Motion)
                                this.owner.state = Mech.State.Fallen;


                            // The networked local player tells others which way it fell, using a
                            // reliable trigger packet.
                            if (this.owner.networkedLocalPlayer)
                            {
                                if (value == State.FallenForward)
                                    this.owner.netBench.SendReliable(this.owner.Network_TriggerPacket(NetWrapper.DataType.FallenF, -2), 1);
                                else
                                    this.owner.netBench.SendReliable(this.owner.Network_TriggerPacket(NetWrapper.DataType.FallenB, -2), 1);
                            }
                            break;

                        case State.GetUpForward:
                        case State.GetUpBackward:
                            if (this.owner.state == Mech.State.Fallen)
                                this.owner.state = Mech.State.GetUp;
                            break;

                        case State.Motion:
                            if (this.owner.state == Mech.State.GetUp)
                                this.owner.state = Mech.State.Motion;

                            // The order matters here. If isMoving was true, clearing it sets
                            // customTimer to 1, and the next lines put both timers back to 0
                            // before speed is zeroed.
                            this.isMoving        = false;
                            
                            this.normalizedTime  = 0.0f;
                            this.customTimer     = 0.0f;
                            this.speed           = 0.0f;
                            break;
                    }
                }
            }
            this._state = value;
        }
    }
    public bool isMoving
    {
        get
        {
            return this._isMoving;
        }
        set
        {
            if (value != this._isMoving)
            {
                // Starting motion begins the cycle a quarter of the way in, at 0.25, rather than
                // at 0.
                if (value == true)
                {
                    // Motion states require the time to be reset higher.
                    this.normalizedTime  = 0.25f;
                    this.customTimer     = 0.0f;
                }
                else
                {
                    // We started, but stopped soon after.
                    this.customTimer     = 1.0f;
                }
            }
            this._isMoving = value;
        }
    }

    public void Update()
    {
        // Handle our generalized time progression and calculate our time and movement states.
        this.normalizedTime += this.speed * Time.deltaTime;
        // Wraps the phase: 0.9 plus 1.0 speed over 0.2 s gives 1.1, which becomes 0.1.
        this.normalizedTime  = Mathf.Repeat(this.normalizedTime, 1.0f);

        if (this.owner != null)
        {
            switch (this.owner.state)
            {
                case Mech.State.Fallen:
                    // Eases toward 1 at one unit per second, so a fall blends in over at most a
                    // second.
                    this.fallenBlend = Mathf.MoveTowards(this.fallenBlend, 1,
                        Time.deltaTime);
                    break;
                case Mech.State.GetUp:
                    // While getting up, the blend depends only on customTimer remapped over the
                    // 0.75 to 1.0 band, clamped to [0,1] and inverted, so a remap result of 1
                    // gives a blend of 0.
                    this.fallenBlend = 1-(Mathf.Clamp01(Main.Remap(this.customTimer, 0.75f, 1.0f, 0,1)));
                    break;
                default:
                    this.fallenBlend = 0;
                    break;
            }
        }
    }

    public void PlaySimple(AnimationState a, float normalizedTime)
    {
        // Keeps the state's current weight, whereas Simple below forces the weight to 1.
        a.normalizedTime = normalizedTime;
        a.enabled        = true;

        this.animComp.Sample();

        // Disabling right after Sample keeps the state out of later samples until it is sampled
        // again.
        a.enabled = false;
    }

    public void StraightBlend(AnimationState a, AnimationState b, float weight, float normalizedTime)
    {
        a.normalizedTime = normalizedTime;
        a.enabled        = true;
        // The weights always sum to one: a weight of 0.3 gives a 0.7 and b 0.3, both sampled at
        // the same phase.
        a.weight         = 1.0f-(weight);

        b.normalizedTime = normalizedTime;
        b.enabled        = true;
        b.weight         = weight;

        this.animComp.Sample();

        a.enabled = false;
        b.enabled = false;
    }

    /// <summary>
    /// Same blend as StraightBlend, but each state is sampled at its own phase.
    /// </summary>
    public void StraightBlend_DoubleTime(AnimationState a, AnimationState b, float weight, float normalizedTimeA, float normalizedTimeB)
    {
        a.normalizedTime = normalizedTimeA;
        a.enabled        = true;
        a.weight         = 1.0f-(weight);

        b.normalizedTime = normalizedTimeB;
        b.enabled        = true;
        b.weight         = weight;

        this.animComp.Sample();

        a.enabled = false;
        b.enabled = false;
    }

    /// <summary>
    /// Single-state form: only b is enabled, and its weight is used as given rather than paired
    /// with a complement.
    /// </summary>
    public void StraightBlend(AnimationState b, float weight, float normalizedTime)
    {
        b.normalizedTime = normalizedTime;
        b.enabled        = true;
        b.weight         = weight;

        this.animComp.Sample();

        b.enabled = false;
    }

    public void Simple(AnimationState a, float normalizedTime)
    {
        a.normalizedTime = normalizedTime;
        a.enabled        = true;
        a.weight         = 1;

        this.animComp.Sample();

        a.enabled = false;
    }

    

}

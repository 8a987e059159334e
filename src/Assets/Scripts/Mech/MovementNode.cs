/*
 * Turns and moves the node each frame from a throttle target and turn requests, then snaps it to
 * the ground or lets it fall. Speed is split into speedForward (at least 0) and speedBackward (at
 * most 0), and one is braked to 0 before the other grows. Ground motion follows slopeDir, a
 * separate object that SlopeUpdate aligns with the ground normal before moving and after the snap.
 */
using UnityEngine;

//the root a mech moves by: throttle, turning, falls and slopes
public class MovementNode : MonoBehaviour
{
	public Mech user;

	public float acceleration;
	public float deceleration;
	public float topForwardSpeed;
	public float topBackwardSpeed;
	public float turningDampenByForwardSpeedRatio;
	public float maxTurningSpeed;
	public float turningAcceleration;
	public float turningDeceleration;

	public float speedTarget;
	public float speedForward;
	//zero or less
	public float speedBackward;
	public float turningSpeed_L;
	public float turningSpeed_R;
	public float speedVertical;

	public bool constantThrottle;
	public bool leftNeed;
	public bool rightNeed;
	public bool allMovementNeed;
	public bool net_fwdTarget;
	public bool net_bwdTarget;

	public float gravity = 9.81f;
	//how far the ground may drop under a walking node before it falls
	public float stepDown = 1f;

	//the node's yaw laid on the ground's slope (forward along the slope, up the slope's normal)
	public Transform slopeDir;

	private bool _airborne;
	private Vector3 _slopeNormal = Vector3.up;

	public bool airborne
	{
		get { return _airborne; }
		set { _airborne = value; }
	}

	public float speed
	{
		get { return speedForward + speedBackward; }
	}

	public float absoluteSpeed
	{
		get { return Mathf.Abs(speed); }
	}

	public float absoluteSpeedNormalized
	{
		get
		{
			// Guards the division. Backward speed is also measured against the forward top speed.
			if (topForwardSpeed <= 0f)
			{
				return 0f;
			}
			return Mathf.Clamp01(absoluteSpeed / topForwardSpeed);
		}
	}

	public float absoluteTurningSpeed
	{
		get { return Mathf.Abs(turningSpeed_L - turningSpeed_R); }
	}

	//yaw in degrees
	public float nodeDirection
	{
		get { return transform.localEulerAngles.y; }
	}

	public Vector3 slopeNormal
	{
		get { return _slopeNormal; }
	}

	//the ground: what the mech's own snap walks on, less its own model (Ignore Raycast)
	private static int groundMask
	{
		// Layer 2 is Unity's built-in Ignore Raycast layer, and its bit is cleared from the mask.
		get { return Main.layer_noWalknoDamage & ~(1 << 2); }
	}

	private float probeHeight
	{
		get
		{
			if (user != null && user.hipStandPosition.magnitude > 0.5f)
			{
				return user.hipStandPosition.magnitude;
			}
			return 5f;
		}
	}

	private void Awake()
	{
		// slopeDir is a root object, not a child, which is why OnDestroy removes it separately.
		slopeDir = new GameObject("Slope direction").transform;
		slopeDir.position = transform.position;
		slopeDir.rotation = transform.rotation;
	}

	private void OnDestroy()
	{
		if (slopeDir != null)
		{
			Destroy(slopeDir.gameObject);
		}
	}

	public void TeleportToPosition(Vector3 position)
	{
		transform.position = position;
		if (slopeDir != null)
		{
			slopeDir.position = position;
		}
	}

	private void Update()
	{
		float dt = Time.deltaTime;
		bool powered = user == null || user.power;

		// Networked mechs take their target from the forward/backward flags unless constant
		// throttle keeps the set value.
		if (user != null && user.controlMode == Mech.ControlMode.Networked && !constantThrottle)
		{
			speedTarget = net_fwdTarget ? topForwardSpeed : net_bwdTarget ? topBackwardSpeed : 0f;
		}

		// Unpowered mechs aim at 0. While airborne, the throttle speeds do not change.
		float target = powered ? Mathf.Clamp(speedTarget, topBackwardSpeed, topForwardSpeed) : 0f;
		if (!airborne)
		{
			if (target >= 0f)
			{
				if (speedBackward < 0f)
				{
					speedBackward = Mathf.MoveTowards(speedBackward, 0f, deceleration * dt);
				}
				else
				{
					// Accelerates when below the target and decelerates otherwise: at 10 with
					// target 4, speed drops by deceleration * dt.
					speedForward = Mathf.MoveTowards(speedForward, target, (speedForward < target ? acceleration : deceleration) * dt);
				}
			}
			else if (speedForward > 0f)
			{
				// Reversing first brakes forward speed to 0, and speedBackward starts moving only
				// on a later frame.
				speedForward = Mathf.MoveTowards(speedForward, 0f, deceleration * dt);
			}
			else
			{
				// Moving past the target backward means growing more negative, so acceleration
				// applies.
				speedBackward = Mathf.MoveTowards(speedBackward, target, (speedBackward > target ? acceleration : deceleration) * dt);
			}
		}

		// Speed narrows turning: maxTurningSpeed 60 with ratio 0.5 gives 30 at top speed.
		float maxTurn = maxTurningSpeed * (1f - turningDampenByForwardSpeedRatio * absoluteSpeedNormalized);
		// Both turn requests at once cancel each other.
		bool left = leftNeed && !rightNeed && powered;
		bool right = rightNeed && !leftNeed && powered;
		turningSpeed_L = Mathf.MoveTowards(turningSpeed_L, left ? maxTurn : 0f, (left ? turningAcceleration : turningDeceleration) * dt);
		turningSpeed_R = Mathf.MoveTowards(turningSpeed_R, right ? maxTurn : 0f, (right ? turningAcceleration : turningDeceleration) * dt);
		transform.Rotate(0f, (turningSpeed_R - turningSpeed_L) * dt, 0f, Space.World);

		// Aligns slopeDir before moving, so ground motion follows the current slope.
		SlopeUpdate();
		Vector3 move = (airborne ? transform.forward : slopeDir.forward) * speed * dt;
		transform.position += move;

		float probe = probeHeight;
		RaycastHit hit;
		if (!airborne)
		{
			// The ray reaches stepDown plus one frame's travel below the node: probe 5, stepDown 1
			// and speed 12 at 1/60 s give length 6.2.
			if (Physics.Raycast(transform.position + Vector3.up * probe, Vector3.down, out hit, probe + stepDown + Mathf.Abs(speed) * dt, groundMask))
			{
				transform.position = hit.point;
				// Eases the normal toward the hit by a share of dt * 8 per frame (about 0.13 at 60
				// fps), so slopeDir does not jump.
				_slopeNormal = Vector3.Slerp(_slopeNormal, hit.normal, dt * 8f).normalized;
			}
			else
			{
				airborne = true;
				// Walking off an edge starts the fall from zero vertical speed.
				speedVertical = 0f;
			}
		}
		else
		{
			speedVertical -= gravity * dt;
			transform.position += Vector3.up * speedVertical * dt;
			// Landing is checked only while not rising, and the ray reaches no lower than the node
			// itself.
			if (speedVertical <= 0f && Physics.Raycast(transform.position + Vector3.up * probe, Vector3.down, out hit, probe, groundMask))
			{
				transform.position = hit.point;
				_slopeNormal = hit.normal;
				airborne = false;
				speedVertical = 0f;
				if (user != null)
				{
					user.Sound_Landing();
				}
			}
		}
		// Realigns slopeDir with the new position and normal.
		SlopeUpdate();
	}

	private void SlopeUpdate()
	{
		Vector3 forward = Vector3.ProjectOnPlane(transform.forward, _slopeNormal);
		// When forward lies almost along the normal its projection is near zero, so the
		// unprojected forward is used.
		if (forward.sqrMagnitude < 0.0001f)
		{
			forward = transform.forward;
		}
		slopeDir.position = transform.position;
		slopeDir.rotation = Quaternion.LookRotation(forward, _slopeNormal);
	}
}

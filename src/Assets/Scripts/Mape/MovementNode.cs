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

	//yaw of the node on the ground's slope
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

	private void Awake()
	{
		slopeDir = new GameObject("Slope direction").transform;
		slopeDir.SetParent(transform);
		slopeDir.localPosition = Vector3.zero;
		slopeDir.localRotation = Quaternion.identity;
	}

	public void TeleportToPosition(Vector3 position)
	{
		transform.position = position;
	}
}

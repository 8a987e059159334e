/*
 * Each frame, while its critical works and its mech is powered and not destroyed, it removes the
 * nearest enemy missile-launcher projectile within range, then waits the interval before the next
 * shot. It follows the mech's torso, and it destroys itself once a mech it had is gone.
 */
using UnityEngine;

//anti-missile system: shoots down missiles coming near its mech
public class AMS : MonoBehaviour
{
	public Critical critical;

	public float range = 90f;
	//seconds between two shots
	public float interval = 0.25f;

	private float _timer;
	private Mech _owner;

	private void Update()
	{
		if (critical == null)
		{
			return;
		}
		Mech owner = critical.ownerMech;
		if (owner == null)
		{
			// _owner is set only after an owner was seen, so an AMS whose critical never had a
			// mech is kept.
			if (_owner != null)
			{
				Destroy(gameObject);
			}
			return;
		}
		_owner = owner;
		if (owner.torso != null)
		{
			transform.position = owner.torso.position;
		}
		_timer = Mathf.MoveTowards(_timer, 0f, Time.deltaTime);
		if (_timer > 0f || !critical.functional || !owner.power || owner.state == Mech.State.Destroyed)
		{
			return;
		}

		Weapon.ProjectileDef nearest = null;
		// best starts at range, so only projectiles strictly closer than range (90 by default)
		// count.
		float best = range;
		foreach (Mech mech in Main.reader.mechs)
		{
			if (mech == owner || !mech.iff.IsEnemy(owner.iff))
			{
				continue;
			}
			foreach (Weapon weapon in mech.weapons.Values)
			{
				if (weapon.crit.blueprint.specificType != CriticalBlueprint.SpecificType.MissileLauncher)
				{
					continue;
				}
				foreach (Weapon.ProjectileDef projectile in weapon.projectiles)
				{
					if (projectile.deleted || projectile.bullet == null)
					{
						continue;
					}
					float distance = Vector3.Distance(projectile.bullet.position, transform.position);
					if (distance < best)
					{
						best = distance;
						nearest = projectile;
					}
				}
			}
		}
		if (nearest != null)
		{
			nearest.deleted = true;
			// Marked deleted and queued in the launcher's own deletion pool. The flag makes other
			// AMS scans skip it.
			nearest.owner.projectileDeletionPool.AddLast(nearest);
			_timer = interval;
		}
	}
}

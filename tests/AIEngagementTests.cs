// AI mechs in a launched mission: an escort takes the nearest enemy, closes on it and fires at it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AIEngagementTests
{
	[Fact]
	public void AnEscortClosesOnTheNearestEnemyAndFiresAtIt()
	{
		GameBoot.Game g = GameBoot.Boot();
		Main.lastMechlabVariant = JsonUtility.FromJson<VariantMini>(Resources.Load<TextAsset>("Variants/Shadowcat/Shadowcat Prime").text);
		GameBoot.ButtonLabelled("LAUNCH").onClick.Invoke();
		// Launch loads the mission over several frames; 900 frames bounds the wait before the
		// stage check below.
		for (int i = 0; i < 900 && MainUI.mainUI.stage != MainUI.Stage.InGame; i++)
		{
			Engine.Frame();
		}
		Assert.Equal(MainUI.Stage.InGame, MainUI.mainUI.stage);

		//one escort and its enemy, the other AI mechs gone and the player out of the way
		Mech escort = g.main.mechs.First(m => m.controlMode == Mech.ControlMode.AI && m.iff == g.main.playerMech.iff);
		Mech enemy = escort.targetMech;
		Assert.True(enemy.iff.IsEnemy(escort.iff));
		foreach (Mech m in g.main.mechs.Where(m => m.controlMode == Mech.ControlMode.AI && m != escort && m != enemy).ToList())
		{
			m.Del(true);
			g.main.mechs.Remove(m);
		}
		g.main.playerMech.mNode.TeleportToPosition(new Vector3(150, 0, -150));
		//150 m apart along the west edge of the AI net (nodes at (-150, 0, -150) and (-150, 0, 0)): too far, so by a path
		escort.mNode.TeleportToPosition(new Vector3(-150, 0, -130));
		enemy.mNode.TeleportToPosition(new Vector3(-150, 0, 20));
		// Dropped so that neither follows a path planned from where it stood before the teleport.
		escort.path = null;
		enemy.path = null;
		//cool, whatever they fired during the launch
		escort.heat = 0f;
		enemy.heat = 0f;
		//it takes the nearest enemy by itself
		escort.target = null;
		escort.task.target = null;
		// (-150, 0, -130) to (-150, 0, 20) gives 150 m at the start.
		float startDistance = Vector3.Distance(escort.mNode.transform.position, enemy.mNode.transform.position);

		//it closes in (then keeps circling behind its target) and fires at it: a weapon's recharge starts over, aimed at its torso
		float closest = startDistance;
		bool fired = false;
		Dictionary<Weapon, float> recharge = escort.weapons.Values.ToDictionary(w => w, w => w.recharge);
		// At least 10 frames so the checks at i == 9 run, then on until it has come within 90 m
		// and fired, 1200 frames at most.
		for (int i = 0; i < 1200 && (i < 10 || closest > 90f || !fired); i++)
		{
			Engine.Frame();
			closest = Mathf.Min(closest, Vector3.Distance(escort.mNode.transform.position, enemy.mNode.transform.position));
			foreach (Weapon w in escort.weapons.Values)
			{
				// A shot counts only when a recharge value drops while the aim point is within 2 m
				// of the enemy's torso.
				fired |= w.recharge < recharge[w] && Vector3.Distance(escort.aimPoint.position, enemy.torso.position) < 2f;
				recharge[w] = w.recharge;
			}
			if (i == 9)
			{
				//a target of its own, by a path over the AI net
				Assert.True(escort.power, "power");
				Assert.Same(enemy, escort.targetMech);
				Assert.Equal(Mech.Task.TaskType.FullEngage, escort.task.taskType);
				Assert.NotNull(escort.path);
				// currentPath.Last is the next node to walk to.
				Assert.Equal(new Vector3(-150, 0, 0), escort.path.currentPath.Last.Value.position);
			}
		}
		Assert.True(fired, "fired");
		Assert.True(closest <= 90f, "closest " + closest);
		Assert.Same(enemy, escort.targetMech);
	}
}

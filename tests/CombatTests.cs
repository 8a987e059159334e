// Weapons, damage, heat and destruction in a launched mission: the player's mech against an enemy mech.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class CombatTests
{
	[Fact]
	public void Probe()
	{
		GameBoot.Game g = GameBoot.Boot();
		GameBoot.ButtonLabelled("LAUNCH").onClick.Invoke();
		for (int i = 0; i < 1200 && !(MainUI.mainUI.stage == MainUI.Stage.InGame && g.main.playerMech != null); i++)
			Engine.Frame();
		Console.WriteLine("stage " + MainUI.mainUI.stage + " player " + (g.main.playerMech != null));
	}
}

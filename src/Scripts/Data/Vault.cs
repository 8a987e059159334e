using System.Collections.Generic;

//a catalogue of critical blueprints by id: Main.vault (the criticals sheet) and Main.classicVault (weapons.zrd)
public class Vault
{
	public Dictionary<int, CriticalBlueprint> stockpile = new Dictionary<int, CriticalBlueprint>();

	public Vault()
	{
	}

	public CriticalBlueprint GetFromID(int id)
	{
		CriticalBlueprint bp = null;
		stockpile.TryGetValue(id, out bp);
		return bp;
	}

	//binds each weapon and ammo blueprint to the weapons.zrd definition of its codename (when that has the blueprint's
	//tech), then caches the definitions' sounds and flyout models again
	public void RecacheWeaponGraphics()
	{
		foreach (CriticalBlueprint bp in stockpile.Values)
		{
			ZBallistic def = bp.weaponDfn;
			if (def == null)
			{
				continue;
			}
			if (this != Main.classicVault)
			{
				ZBallistic classic = ClassicDefinition(def.codename, bp.tech);
				if (classic != null)
				{
					bp.weaponDfn = classic;
					def = classic;
				}
			}
			def.CacheGraphics();
		}
	}

	private static ZBallistic ClassicDefinition(string codename, CriticalBlueprint.Tech tech)
	{
		if (codename != null)
		{
			foreach (CriticalBlueprint c in Main.classicVault.stockpile.Values)
			{
				ZBallistic d = c.weaponDfn;
				if (d != null && d.codename == codename && d.mass != null)
				{
					switch (tech)
					{
						case CriticalBlueprint.Tech.Sphere:
							if (d.mass.sphere != null) return d;
							break;
						case CriticalBlueprint.Tech.Clan:
							if (d.mass.clan != null) return d;
							break;
						default:
							return d;
					}
				}
			}
		}
		return null;
	}
}

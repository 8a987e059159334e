using System.Collections.Generic;

//an animation definition of the world (anim.zbd), with its destructible state
public class AnimDef
{
	public enum AnimActivation
	{
		WeaponHit,
		CollideHit,
		WeaponOrCollideHit,
		OnCall,
		OnStartup
	}

	public enum SeqActivation
	{
		Initial,
		OnCall
	}

	public static void SetupWorldAnimMachine()
	{
		if (Main.reader != null && Main.reader.world != null && Main.reader.world.worldAnimation == null)
		{
			Main.reader.world.worldAnimation = new Dictionary<string, AnimDef>();
		}
	}

	public AnimActivation activation;

	public float health { get; set; }

	public void ReInit(AnimActivation newActivation, bool reset)
	{
	}

	public void CallAllEventsOfType(SeqActivation seqActivation)
	{
	}
}

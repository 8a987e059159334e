/*
 * Plays one mech's cockpit voice lines, one at a time, through a non-spatial audio source.
 * SetOwner creates the source if it is missing and loads the lines once the reader's sound
 * definitions exist. Play starts a line at once when idle or interrupting, and otherwise queues
 * it. Update starts the next queued line when the source falls silent.
 */
using System.Collections.Generic;
using UnityEngine;

//the cockpit voice of the player's mech
public class Betty : MonoBehaviour
{
	public Mech owner;
	public AudioSource source;

	public ZSound snd_firstPowerup;
	public ZSound snd_shuttingDown;
	public ZSound snd_heatLevelCritical;
	public ZSound snd_coreMeltdown;
	public ZSound snd_shutdownOverride;
	public ZSound snd_linkFire;
	public ZSound snd_singleFire;
	public ZSound snd_groupFire;
	public ZSound snd_mascEngaged;
	public ZSound snd_gyro_overload;
	public ZSound snd_criticalHit;
	public ZSound snd_sensorsHit;
	public ZSound snd_hsinkHit;
	public ZSound snd_amsHit;
	public ZSound snd_jumpJetHit;
	public ZSound snd_ammoExpl;
	public ZSound snd_destroyed;

	private LinkedList<ZSound> _queue = new LinkedList<ZSound>();

	public void SetOwner(Mech newOwner)
	{
		owner = newOwner;
		if (source == null)
		{
			// No effects, no Doppler and spatial blend 0 make the voice sound the same wherever
			// the listener is.
			source = gameObject.AddComponent<AudioSource>();
			source.bypassEffects = true;
			source.dopplerLevel = 0f;
			source.spatialBlend = 0f;
		}
		// Without sound definitions, the sound fields keep whatever they already held.
		if (Main.reader != null && Main.reader.mainReaderSoundDefs != null)
		{
			LoadVoice();
		}
	}

	//the voice lines by their names in the mech sound set
	private void LoadVoice()
	{
		snd_firstPowerup = Mech.QuickSoundLoad("betty_powerup", "SETS/mech");
		snd_shuttingDown = Mech.QuickSoundLoad("mech_shutdown", "SETS/mech");
		snd_heatLevelCritical = Mech.QuickSoundLoad("betty_heat_critical", "SETS/mech");
		snd_coreMeltdown = Mech.QuickSoundLoad("mech_shutdown_warning", "SETS/mech");
		snd_shutdownOverride = Mech.QuickSoundLoad("mech_shutdown_off", "SETS/mech");
		snd_linkFire = Mech.QuickSoundLoad("betty_link_fire", "SETS/mech");
		snd_singleFire = Mech.QuickSoundLoad("betty_single_fire", "SETS/mech");
		snd_groupFire = Mech.QuickSoundLoad("betty_group_fire", "SETS/mech");
		snd_mascEngaged = Mech.QuickSoundLoad("masc_engaged", "SETS/mech");
		snd_gyro_overload = Mech.QuickSoundLoad("snd_gyro_overload", "SETS/mech");
		snd_criticalHit = Mech.QuickSoundLoad("mech_chit_main", "SETS/mech");
		snd_sensorsHit = Mech.QuickSoundLoad("betty_sensors_hit", "SETS/mech");
		snd_hsinkHit = Mech.QuickSoundLoad("betty_hsink_hit", "SETS/mech");
		snd_amsHit = Mech.QuickSoundLoad("betty_ams_hit", "SETS/mech");
		snd_jumpJetHit = Mech.QuickSoundLoad("betty_jumpjet_hit", "SETS/mech");
		snd_ammoExpl = Mech.QuickSoundLoad("betty_ammo_explosion", "SETS/mech");
		snd_destroyed = Mech.QuickSoundLoad("betty_destroyed", "SETS/mech");
	}

	//plays now when idle or when interrupting, else after what is playing
	public void Play(ZSound sound, ulong delay = 0, bool interrupt = false)
	{
		// A missing clip, or no source before SetOwner, makes Play do nothing.
		if (sound == null || sound.clip == null || source == null)
		{
			return;
		}

		if (interrupt || !source.isPlaying)
		{
			// Interrupting drops everything queued, so only the new line plays.
			_queue.Clear();
			source.Stop();
			source.clip = sound.clip;
			source.loop = false;
			source.Play(delay);
		}
		else if (!_queue.Contains(sound))
		{
			// The same line is queued at most once. The delay applies only to lines that start at
			// once.
			_queue.AddLast(sound);
		}
	}

	private void Update()
	{
		// Starts at most one queued line per frame, oldest first and with no delay.
		if (source != null && !source.isPlaying && _queue.Count > 0)
		{
			ZSound next = _queue.First.Value;
			_queue.RemoveFirst();
			source.clip = next.clip;
			source.loop = false;
			source.Play();
		}
	}
}

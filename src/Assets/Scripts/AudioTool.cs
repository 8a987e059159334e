/*
 * Fades the first and last few milliseconds of an AudioSource's clip so its ends do not click.
 * Each clip is changed at most once, because it goes into the static set shared by every caller
 * before its samples are read.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AudioTool
{
	public enum Feature
	{
		BeginningEndClickRemove
	}

	//milliseconds faded in at the start and out at the end of a clip
	private const float fadeMilliseconds = 5f;

	private static HashSet<AudioClip> _declicked = new HashSet<AudioClip>();

	public static void AddNew(AudioSource source, Feature feature)
	{
		if (source == null || source.clip == null)
		{
			return;
		}

		switch (feature)
		{
			case Feature.BeginningEndClickRemove:
				RemoveEndClicks(source.clip);
				break;
		}
	}

	//fades the ends of the clip's samples once
	private static void RemoveEndClicks(AudioClip clip)
	{
		if (_declicked.Contains(clip) || clip.samples <= 0 || clip.channels <= 0)
		{
			return;
		}
		_declicked.Add(clip);

		int channels = clip.channels;
		int frames = clip.samples;
		float[] data = new float[frames * channels];
		if (!clip.GetData(data, 0))
		{
			return;
		}

		// Gives the ramp length in frames. At 44100 Hz, 44100 * 5 / 1000 = 220.5, which rounds up
		// to 221. It is capped at half the frames so the two ramps never overlap.
		int fade = Mathf.Min(Mathf.CeilToInt(clip.frequency * fadeMilliseconds / 1000f), frames / 2);
		for (int f = 0; f < fade; f++)
		{
			float gain = (float)f / fade;
			for (int c = 0; c < channels; c++)
			{
				data[f * channels + c] *= gain;
				data[(frames - 1 - f) * channels + c] *= gain;
			}
		}

		clip.SetData(data, 0);
	}
}

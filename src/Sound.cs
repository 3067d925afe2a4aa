using UnityEngine;

/// <summary>
/// Plays sound effects on one AudioSource of a hidden "Sound" object. Clips are loaded from
/// Resources "Sounds/&lt;name&gt;"; an empty or unknown name plays nothing.
/// </summary>
public static class Sound
{
	static AudioSource source;

	public static void play(string soundName)
	{
		if (string.IsNullOrEmpty(soundName))
		{
			return;
		}
		play(Resources.Load("Sounds/" + soundName) as AudioClip);
	}

	public static void play(SoundData data)
	{
		if (data == null)
		{
			return;
		}
		var variant = data.getClip();
		if (variant != null)
		{
			play(variant.clip);
		}
	}

	static void play(AudioClip clip)
	{
		if (clip == null)
		{
			return;
		}
		// Made on first use, and again if the object was destroyed.
		if (source == null)
		{
			GameObject go = new GameObject("Sound");
			source = go.AddComponent<AudioSource>();
		}
		source.clip = clip;
		source.Play();
	}
}

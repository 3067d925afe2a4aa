using UnityEngine;

/// <summary>
/// A sound with variants; each play picks one at random.
/// </summary>
[CreateAssetMenu(menuName="Selmerix/Sound Data")]
public class SoundData : ScriptableObject
{
	public SoundClip[] clips;

	public static SoundData find(string name)
	{
		return Resources.Load("Sound Data/" + name) as SoundData;
	}

	/// <summary>
	/// A random variant, or null when there is none.
	/// </summary>
	public SoundClip getClip()
	{
		if (clips == null || clips.Length == 0)
		{
			return null;
		}
		return clips[Random.Range(0, clips.Length)];
	}
}

using UnityEngine;

/// <summary>
/// One variant of a SoundData.
/// </summary>
[System.Serializable]
public class SoundClip
{
	public AudioClip clip;
}

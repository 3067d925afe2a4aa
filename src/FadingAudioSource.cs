using UnityEngine;

/// <summary>
/// Plays one clip at a time and cross-fades to a new one over a second, using two AudioSources it
/// adds to its object. Asking for the clip already playing changes nothing.
/// </summary>
public class FadingAudioSource : MonoBehaviour
{
	const float FADE_TIME = 1f;

	private AudioSource current;
	private AudioSource previous;
	private float targetVolume;
	private float previousVolume;
	private float elapsed = FADE_TIME;

	public void Fade(AudioClip clip, float volume, bool loop)
	{
		if (current == null)
		{
			current = gameObject.AddComponent<AudioSource>();
			previous = gameObject.AddComponent<AudioSource>();
		}
		if (clip == current.clip)
		{
			return;
		}
		AudioSource next = previous;
		previous = current;
		current = next;
		previousVolume = previous.volume;
		targetVolume = volume;
		current.clip = clip;
		current.loop = loop;
		current.volume = 0;
		current.Play();
		elapsed = 0;
	}

	void Update()
	{
		if (elapsed >= FADE_TIME)
		{
			return;
		}
		elapsed += Time.deltaTime;
		float t = Mathf.Clamp01(elapsed / FADE_TIME);
		current.volume = t * targetVolume;
		previous.volume = (1 - t) * previousVolume;
		if (t >= 1)
		{
			previous.Stop();
		}
	}
}

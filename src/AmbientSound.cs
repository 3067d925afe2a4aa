/*
 * Lets any code change the ambient track through the static play call, which fades the shared
 * FadingAudioSource to the clip.
 */
using UnityEngine;

	public class AmbientSound : MonoBehaviour
	{
		public static AmbientSound instance = null;

		public FadingAudioSource fadingAudioSource;
		public AudioClip ambience;
		public AudioClip ambienceNight;
		public AudioClip ambienceRain;
		
		public static void play(AudioClip clip)
		{
			instance.fadingAudioSource.Fade(clip, 1f, true);
		}

		void Awake()
		{
			instance = this;
		}
	}

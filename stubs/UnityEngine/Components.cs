// Stand-in for the Unity engine (UnityEngine components: Renderer, SpriteRenderer, Camera, AudioSource,
// ParticleSystem, Animator, Collider2D, BoxCollider2D, CanvasGroup) and UnityException: plain data that
// remembers what was set; nothing is rendered, played or simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Components keep what is set as plain properties, and the particle modules write into their
	/// system.
	/// </summary>
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }
		/// <summary>
		/// Returns the shared material itself, unlike Unity, where reading material gives the
		/// renderer its own copy, so changes here reach every renderer sharing it.
		/// </summary>
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public Color backgroundColor { get; set; } = Color.black;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }

	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }

		/// <summary>
		/// isPlaying stays true until Stop, even with no clip, while Unity clears it when a
		/// non-looping clip ends.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class ParticleSystem : Component
	{
		float rateOverTime = 10f;
		bool emissionEnabled = true;
		Vector3 shapeScale = Vector3.one;

		public bool isPlaying { get; private set; }
		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Emit(int count) { }
		public bool IsAlive() => isPlaying;

		public struct MinMaxCurve
		{
			public float constant { get; set; }
			public MinMaxCurve(float constant) { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		/// <summary>Writes through to its particle system, like Unity's modules.</summary>
		public struct EmissionModule
		{
			readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) { this.system = system; }
			public MinMaxCurve rateOverTime { get { return system.rateOverTime; } set { system.rateOverTime = value.constant; } }
			public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
		}

		/// <summary>Writes through to its particle system, like Unity's modules.</summary>
		public struct ShapeModule
		{
			readonly ParticleSystem system;
			internal ShapeModule(ParticleSystem system) { this.system = system; }
			public Vector3 box { get { return system.shapeScale; } set { system.shapeScale = value; } }
			public Vector3 scale { get { return system.shapeScale; } set { system.shapeScale = value; } }
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, int> integers = new Dictionary<string, int>();

		public void SetInteger(string name, int value) { integers[name] = value; }
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool blocksRaycasts { get; set; } = true;
		public bool interactable { get; set; } = true;
	}
}

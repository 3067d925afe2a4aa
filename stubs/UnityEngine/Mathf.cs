// Stand-in for the Unity engine (UnityEngine.Mathf, Time, Space): float math as Unity rounds it, and the
// player loop's virtual clock.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float Deg2Rad = MathF.PI / 180f;
		public const float Rad2Deg = 180f / MathF.PI;

		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int i) => Math.Abs(i);
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => Clamp(v, 0f, 1f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0f;
		public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static float Sqrt(float f) => MathF.Sqrt(f);
		public static float Sin(float f) => MathF.Sin(f);
		public static float Atan2(float y, float x) => MathF.Atan2(y, x);

		public static bool Approximately(float a, float b) => Abs(b - a) < Max(1e-6f * Max(Abs(a), Abs(b)), float.Epsilon * 8f);
	}

	public class Time
	{
		internal static double now;

		public static float time => (float)now;
		/// <summary>
		/// This reads the same virtual clock as time. In Unity it is wall-clock time since startup
		/// and does not depend on timeScale.
		/// </summary>
		public static float realtimeSinceStartup => (float)now;
		/// <summary>
		/// This is always 1/60 second here. Unity measures the length of each frame.
		/// </summary>
		public static float deltaTime => 1f / 60f;
		public static int frameCount { get; internal set; }
	}

	public enum Space { World, Self }
}

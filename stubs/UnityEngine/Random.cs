// Stand-in for the Unity engine (UnityEngine.Random): Unity's calls over a seedable System.Random.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random generator = new System.Random();

		public static void InitState(int seed) { generator = new System.Random(seed); }

		/// <summary>Integer range: max is exclusive (min when max is not above min).</summary>
		public static int Range(int min, int max) => max > min ? generator.Next(min, max) : min;

		/// <summary>Float range: both ends inclusive.</summary>
		public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);

		public static float value => (float)generator.NextDouble();
	}
}

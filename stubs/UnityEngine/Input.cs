// Stand-in for the Unity engine (UnityEngine.Input, Touch, TouchPhase): touches and mouse position
// as the player loop or a test sets them.
namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static Touch[] current = new Touch[0];

		public static int touchCount => current.Length;
		public static Touch[] touches => (Touch[])current.Clone();
		public static Vector3 mousePosition { get; set; }

		/// <summary>Stand-in only: the touches of the coming frames.</summary>
		public static void SetTouches(params Touch[] touches) { current = touches ?? new Touch[0]; }

		internal static void Reset()
		{
			current = new Touch[0];
			mousePosition = Vector3.zero;
		}
	}
}

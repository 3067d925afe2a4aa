// Stand-in for the Unity engine (UnityEngine.Application, NetworkReachability, RuntimePlatform):
// an Android phone on Wi-Fi; the version is set by the start.
namespace UnityEngine
{
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static string version { get; set; } = "2.6";
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool isPlaying => true;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		/// <summary>Forgets every logMessageReceived handler (EngineLoop.Reset).</summary>
		internal static void Reset() { logMessageReceived = null; }
	}
}

// Stand-in for the Unity engine (UnityEngine.SystemInfo, Screen): settable plain values of a phone.
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string operatingSystem { get; set; } = "Android OS 10 / API-29";
		public static string deviceModel { get; set; } = "Phone";
		public static int systemMemorySize { get; set; } = 3000;
		public static int graphicsMemorySize { get; set; } = 1024;
		public static int processorCount { get; set; } = 8;
	}

	public static class Screen
	{
		public static int width { get; set; } = 1334;
		public static int height { get; set; } = 750;
		public static float dpi { get; set; } = 326f;
	}
}

// Stand-in for the Unity engine (UnityEngine.Resources): assets that the start registers under a path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		// Stand-in only: makes asset loadable under path (e.g. "Dialog Prefabs/Generic").
		public static void Register(string path, Object asset) => assets[path] = asset;

		public static Object Load(string path) => assets.TryGetValue(path, out Object asset) && asset != null ? asset : null;
		public static T Load<T>(string path) where T : Object => Load(path) as T;

		// Every asset of type T registered as "path/<name>".
		public static T[] LoadAll<T>(string path) where T : Object =>
			assets.Where(a => a.Key.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase) && a.Key.IndexOf('/', path.Length + 1) < 0)
				.Select(a => a.Value as T).Where(a => a != null).ToArray();

		internal static void Clear() => assets.Clear();
	}
}

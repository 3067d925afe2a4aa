// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): keys kept in memory; Save writes them
// to the JSON file at filePath when one is set.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		static string path;

		/// <summary>Stand-in only: the JSON file behind the keys (null = memory only). Setting it
		/// loads the file if it exists.</summary>
		public static string filePath
		{
			get { return path; }
			set
			{
				path = value;
				if (path == null || !File.Exists(path))
				{
					return;
				}
				values.Clear();
				using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
				{
					foreach (JsonProperty property in document.RootElement.EnumerateObject())
					{
						values[property.Name] = property.Value.ValueKind == JsonValueKind.Number ? (object)property.Value.GetInt32() : property.Value.GetString();
					}
				}
			}
		}

		public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static void SetString(string key, string value) { values[key] = value; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static bool HasKey(string key) => values.ContainsKey(key);
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }

		public static void Save()
		{
			if (path != null)
			{
				File.WriteAllText(path, JsonSerializer.Serialize(values));
			}
		}

		/// <summary>Forgets every key and the file (EngineLoop.Reset).</summary>
		internal static void Reset()
		{
			values.Clear();
			path = null;
		}
	}
}

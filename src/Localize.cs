using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// English only. Keys are the English texts themselves, except id-like keys ("win_message",
/// "&lt;productId&gt;_description") whose texts come from the strings file (Data/strings.json).
/// </summary>
public static class Localize
{
	static Dictionary<string, string> strings;

	public static string language
	{
		get { return "en"; }
	}

	/// <summary>
	/// Loads the strings file registered as the TextAsset "Localization/strings".
	/// </summary>
	public static void init()
	{
		strings = new Dictionary<string, string>();
		TextAsset asset = Resources.Load("Localization/strings") as TextAsset;
		if (asset == null)
		{
			Debug.LogWarning("Localize: no Localization/strings file.");
			return;
		}
		strings = JsonSerializer.Deserialize<Dictionary<string, string>>(asset.text);
	}

	/// <summary>
	/// The text for key (the key itself unless it is an id), formatted with args when there are any.
	/// </summary>
	public static string text(string key, params object[] args)
	{
		if (key == null)
		{
			return string.Empty;
		}
		if (strings == null)
		{
			init();
		}
		string english;
		if (!strings.TryGetValue(key, out english))
		{
			english = key;
		}
		if (args == null || args.Length == 0)
		{
			return english;
		}
		try
		{
			return string.Format(english, args);
		}
		catch (FormatException)
		{
			return english;
		}
	}
}

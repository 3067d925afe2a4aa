using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

/// <summary>
/// One parsed JSON value. Keys may be dotted paths that walk nested objects ("system.timestamp").
/// A missing key or a null value gives the default; numbers and booleans stored as strings are
/// read too (saves write SaveVersion as the version text).
/// </summary>
public class JSON
{
	/// <summary>
	/// Escapes only what JSON requires, so stored texts stay readable.
	/// </summary>
	static readonly JsonSerializerOptions writeOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	JsonElement value;

	/// <summary>
	/// True when the value is a JSON object.
	/// </summary>
	public bool isValid { get; private set; }

	/// <summary>
	/// The text this value was parsed from.
	/// </summary>
	public string jsonString { get; private set; }

	/// <summary>
	/// Never throws: bad or empty text gives isValid false.
	/// </summary>
	public JSON(string jsonText)
	{
		jsonString = jsonText;
		try
		{
			value = JsonSerializer.Deserialize<JsonElement>(jsonText);
			isValid = value.ValueKind == JsonValueKind.Object;
		}
		catch (Exception)
		{
			isValid = false;
		}
	}

	JSON(JsonElement element)
	{
		value = element;
		jsonString = element.GetRawText();
		isValid = element.ValueKind == JsonValueKind.Object;
	}

	/// <summary>
	/// Serializes dictionaries, lists, arrays and primitives to JSON text.
	/// </summary>
	public static string createJsonString(object data)
	{
		return JsonSerializer.Serialize(data, writeOptions);
	}

	/// <summary>
	/// The "name":value fragment without braces; the caller wraps it in an object.
	/// </summary>
	public static string createJsonString(object data, string name)
	{
		return createJsonString(name) + ":" + createJsonString(data);
	}

	bool find(string key, out JsonElement found)
	{
		found = value;
		foreach (string part in key.Split('.'))
		{
			JsonElement child;
			if (found.ValueKind != JsonValueKind.Object || !found.TryGetProperty(part, out child))
			{
				return false;
			}
			found = child;
		}
		return found.ValueKind != JsonValueKind.Null;
	}

	static string asString(JsonElement element)
	{
		return element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
	}

	static double asNumber(JsonElement element, double defaultValue)
	{
		double number;
		switch (element.ValueKind)
		{
			case JsonValueKind.Number: return element.GetDouble();
			case JsonValueKind.True: return 1;
			case JsonValueKind.False: return 0;
			case JsonValueKind.String:
				return double.TryParse(element.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : defaultValue;
		}
		return defaultValue;
	}

	double getNumber(string key, double defaultValue)
	{
		JsonElement found;
		return find(key, out found) ? asNumber(found, defaultValue) : defaultValue;
	}

	public bool hasKey(string key)
	{
		JsonElement found;
		return find(key, out found);
	}

	/// <summary>
	/// With allowEmpty false an empty text gives the default too. Other values give their JSON text.
	/// </summary>
	public string getString(string key, string defaultValue, bool allowEmpty = true)
	{
		JsonElement found;
		if (!find(key, out found))
		{
			return defaultValue;
		}
		string text = asString(found);
		return text == string.Empty && !allowEmpty ? defaultValue : text;
	}

	public int getInt(string key, int defaultValue = 0)
	{
		return (int)getNumber(key, defaultValue);
	}

	public long getLong(string key, long defaultValue)
	{
		return (long)getNumber(key, defaultValue);
	}

	public float getFloat(string key, float defaultValue)
	{
		return (float)getNumber(key, defaultValue);
	}

	public bool getBool(string key, bool defaultValue)
	{
		JsonElement found;
		if (!find(key, out found))
		{
			return defaultValue;
		}
		bool parsed;
		if (found.ValueKind == JsonValueKind.String && bool.TryParse(found.GetString(), out parsed))
		{
			return parsed;
		}
		double number = asNumber(found, double.NaN);
		return double.IsNaN(number) ? defaultValue : number != 0;
	}

	/// <summary>
	/// Null when missing.
	/// </summary>
	public JSON getJSON(string key)
	{
		JsonElement found;
		return find(key, out found) ? new JSON(found) : null;
	}

	List<JsonElement> getArray(string key)
	{
		List<JsonElement> list = new List<JsonElement>();
		JsonElement found;
		if (find(key, out found) && found.ValueKind == JsonValueKind.Array)
		{
			list.AddRange(found.EnumerateArray());
		}
		return list;
	}

	/// <summary>
	/// The array helpers give an empty array, never null, when the key is missing.
	/// </summary>
	public JSON[] getJsonArray(string key)
	{
		return getArray(key).ConvertAll(element => new JSON(element)).ToArray();
	}

	public string[] getStringArray(string key)
	{
		return getArray(key).ConvertAll(asString).ToArray();
	}

	public int[] getIntArray(string key)
	{
		return getArray(key).ConvertAll(element => (int)asNumber(element, 0)).ToArray();
	}

	/// <summary>
	/// Each member of the whole object.
	/// </summary>
	public Dictionary<string, JSON> getStringJSONDict()
	{
		Dictionary<string, JSON> dict = new Dictionary<string, JSON>();
		if (isValid)
		{
			foreach (JsonProperty property in value.EnumerateObject())
			{
				dict[property.Name] = new JSON(property.Value);
			}
		}
		return dict;
	}

	/// <summary>
	/// Each member of the object at key; empty when missing.
	/// </summary>
	public Dictionary<string, JSON> getStringJSONDict(string key)
	{
		JSON child = getJSON(key);
		return child != null ? child.getStringJSONDict() : new Dictionary<string, JSON>();
	}

	public Dictionary<string, string> getStringStringDict(string key)
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		foreach (KeyValuePair<string, JSON> pair in getStringJSONDict(key))
		{
			dict[pair.Key] = asString(pair.Value.value);
		}
		return dict;
	}

	/// <summary>
	/// The value as JSON text.
	/// </summary>
	public override string ToString()
	{
		return jsonString;
	}
}

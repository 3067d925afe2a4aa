/*
 * Sends named commands to a web API as form POSTs and hands the parsed result to a callback. call
 * starts the makeAPICall coroutine on the single instance, so Awake must have run first: it sets
 * that instance and apiUrl. The form body is a JSON object made of the command and key/value
 * pairs, and the hex MD5 of that body with SALT appended goes into the query string as hash.
 * activeCallCommands lists calls in flight, which isBusy and waitToFinish read and cancelAll
 * empties. Every outcome, including offline, timeout and server errors, reaches the callback as
 * (request JSON, response object or null, success flag).
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using System;

public class APIManager : MonoBehaviour
{
	const string SALT = "API_SALT_PLACEHOLDER";
	const int API_VERSION = 1;

	/// <summary>
	/// Holds one entry per in-flight call. A command called twice is listed twice, and each
	/// finished call removes one entry.
	/// </summary>
	public static List<string> activeCallCommands = new List<string>();

	static APIManager instance = null;
	static string apiUrl = string.Empty;

	void Awake()
	{
		instance = this;

		string baseApiUrl = GameEnv.getBaseApiUrl();
		string apiVersion = API_VERSION.ToString();
		// For example, a base of "B" and version 1 give "B/1/code/api.php".
		apiUrl = string.Format("{0}/{1}/code/api.php", baseApiUrl, apiVersion);
	}

	public static bool isBusy
	{
		get { return activeCallCommands.Count > 0; }
	}

	public static IEnumerator waitToFinish()
	{
		// Yields once per frame until the list empties, so it also waits for calls started during
		// the wait.
		while (isBusy)
		{
			yield return null;
		}
	}

	/// <summary>
	/// args alternate key and value. Callback may be null.
	/// </summary>
	public static void call(string command, Action<JSON, JSON, bool> callback, params string[] args)
	{
		instance.StartCoroutine(makeAPICall(command, args, callback));
	}

	static IEnumerator makeAPICall(string command, string[] args, Action<JSON, JSON, bool> callback)
	{
		string data = buildCommandJson(command, args);

		// This check comes before the command is added to activeCallCommands, so an offline
		// failure never makes isBusy true. The callback then gets a null response and false.
		if (!GameEnv.isLocal && Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.LogError("Not connected to the internet. Check Wi-Fi connection.");
			if (callback != null)
			{
				callback(getRequestJSON(data), null, false);
			}
			yield break;
		}

		activeCallCommands.Add(command);

		// The hash covers exactly the data string sent in the form, so data must not change after
		// this line.
		string hash = md5(data + SALT);
		WWWForm form = new WWWForm();
		form.AddField("data", data);
		string url = apiUrl + "?hash="+hash;

		WWWWrapper wrapper = new WWWWrapper(url, form);
		yield return instance.StartCoroutine(wrapper.waitToFinish());
		WWW www = wrapper.www;

		string jsonText = string.Empty;
		// A null www means the wrapper timed out. Timeouts and transport errors are turned into an
		// error JSON so they go through the same parsing as a server reply.
		if (www == null)
		{
			jsonText = "{\"error\":\"Timeout after " + WWWWrapper.TIMEOUT_SECONDS + "\"}";
		}
		else if (!string.IsNullOrEmpty(www.error))
		{
			jsonText = "{\"error\":\"www.error: " + www.error + "\"}";
		}
		else
		{
			jsonText = www.text;
		}

		string error = string.Empty;

		JSON json = new JSON(jsonText);

		JSON responseJson = null;
		if (json.isValid)
		{
			// Any non-empty "error" field means failure, and the response stays null.
			error = json.getString("error", string.Empty, true);
			if (error != string.Empty)
			{
				json = null;
			}
			else
			{
				// If getJSON gives null, error stays empty, so the callback reports success with a
				// null response.
				responseJson = json.getJSON("response");
				if (responseJson != null && !responseJson.isValid)
				{
					error = string.Format("Invalid JSON string in API response.response data: {0}", responseJson.jsonString);
					responseJson = null;
				}
			}
		}
		else
		{
			error = string.Format("Invalid JSON string in API response data: {0}", jsonText);
			json = null;
		}

		if (error != string.Empty)
		{
			Debug.LogErrorFormat("API command {0} error: {1}", command, error);
		}

		if (callback != null)
		{
			// Success is exactly "no error was found". The request JSON is parsed again from data
			// for the callback.
			callback(getRequestJSON(data), responseJson, error == string.Empty);
		}

		// Removed only after the callback, so isBusy is still true while the callback runs.
		activeCallCommands.Remove(command);
	}

	private static JSON getRequestJSON(string data)
	{
		JSON dataJson = new JSON(data);
		if (!dataJson.isValid)
		{
			Debug.LogErrorFormat("Invalid JSON string in API request data: {0}", data);
			dataJson = null;
		}
		return dataJson;
	}

	static string buildCommandJson(string command, params string[] args)
	{
		// For example, ("game", "swap", "playerId") has length 3, which gives an empty string, and
		// that empty string is still sent as data.
		if (args.Length % 2 != 0)
		{
			Debug.LogError("buildCommandJson needs an even number of args for key/value pairing.");
			return string.Empty;
		}
		
		Dictionary<string, string> data = new Dictionary<string, string>();
		// "command" is added first, so an args key named "command", or any repeated key, makes
		// Dictionary.Add throw.
		data.Add("command", command);

		for (int i = 0; i < args.Length; i += 2)
		{
			data.Add(args[i], args[i + 1]);
		}

		return JSON.createJsonString(data);
	}

	static string md5(string strToEncrypt)
	{
		UTF8Encoding ue = new UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);

		// hash bytes
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);

		// Convert the hash bytes to a hex string
		string hashString = string.Empty;
		for (int i = 0; i < hashBytes.Length; i++)
		{
			// Each byte becomes two lowercase hex digits, for example 0x0A gives "a" and then
			// "0a". The 16 MD5 bytes give 32 characters.
			hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}

		return hashString.PadLeft(32, '0');
	}

	public static void cancelAll()
	{
		// Stops every coroutine on this component, so calls in flight never reach their callbacks.
		instance.StopAllCoroutines();
		activeCallCommands.Clear();
	}
}

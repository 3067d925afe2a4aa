/*
 * Stores each save slot in PlayerPrefs as JSON strings, one key per table and slot, plus a "-sync"
 * int that is 1 once the server holds that table. saveTable writes a table and clears its flag.
 * syncToServer sends every unflagged table of complete, loadable slots in one request, and
 * saveCallback then flags the keys it sent and may queue more syncs. Data downloaded from the
 * server is written straight into PlayerPrefs and flagged as synced. Older keys that contain
 * spaces are moved to the new key on first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class SaveDB
{
	public const string GAME = "swap";

	public static string[] tableNames = {
		"Globals",
		"Map",
		"Animal",
		"Unseen",
		"Item Obstacle",
		"Item NonObstacle",
	};
	
	/// <summary>
	/// Example: "Item Obstacle" in slot 2 reads "Item_Obstacle_2" and, if that key is missing,
	/// moves "Item Obstacle_2" into it. When neither key exists it returns an empty string.
	/// </summary>
	private static string getData(string tableName, int slotNo)
	{
		string key = getKey(tableName, slotNo);
		if (!PlayerPrefs.HasKey(key)) {
			// key doesn't exist, check for legacy version
			string keyLegacy = getKeyLegacy(tableName, slotNo);
			if (PlayerPrefs.HasKey(keyLegacy)) {
				// grab data from legacy key and save it to new key
				PlayerPrefs.SetString(key, PlayerPrefs.GetString(keyLegacy, string.Empty));
				PlayerPrefs.DeleteKey(keyLegacy);
				PlayerPrefs.Save();
			}
		}
		return PlayerPrefs.GetString(key, string.Empty);
	}

	/// <summary>
	/// Returns the rows of the table.
	/// </summary>
	/// <returns>The table.</returns>
	/// <param name="tableName">Table name.</param>
	public static List<JSON> getTable(string tableName, int slotNo)
	{
		string data = getData(tableName, slotNo);
		// Missing, invalid or row-less data all give an empty list, so callers never get null.
		if (data != string.Empty) {
			JSON json = new JSON(data);
			if (json.isValid) {
				return new List<JSON>(json.getJsonArray("rows"));
			}
		}

		return new List<JSON>();
	}

	/// <summary>
	/// Creates a table entry at the specified tableName if it doesn't already exist.
	/// Overwrites an existing table entry with the data given.
	/// </summary>
	/// <returns>true if succeeded, false if failed.</returns>
	/// <param name="tableName">Table name.</param>
	/// <param name="data">Table data.</param>
	public static bool saveTable(string tableName, int slotNo, object data)
	{
		// Parsing the serialized string again checks it before anything stored is overwritten.
		string jsonString = JSON.createJsonString(data);
		JSON json = new JSON(jsonString);
		if (!json.isValid) {
			Debug.LogErrorFormat("SaveDB.saveTable - Bad data: {0}", jsonString);
			return false;
		}

		string key = getKey(tableName, slotNo);
		PlayerPrefs.SetString(key, jsonString);
		// A flag of 0 marks the table as not yet on the server, so the next syncToServer sends it.
		PlayerPrefs.SetInt(getSyncKey(tableName, slotNo), 0);
		PlayerPrefs.Save();
		Debug.LogFormat("Saved Data As {0}, size={1}: {2}", tableName, jsonString.Length, jsonString);
		return true;
	}

	public static string getKey(string tableName, int slotNo)
	{
		// Example: "Item NonObstacle" in slot 1 gives "Item_NonObstacle_1".
		return string.Format("{0}_{1}", tableName, slotNo).Replace(' ', '_');
	}

	public static string getKeyLegacy(string tableName, int slotNo)
	{
		return string.Format("{0}_{1}", tableName, slotNo);
	}

	public static string getSyncKey(string tableName, int slotNo)
	{
		return getSyncKey(getKey(tableName, slotNo));
	}

	/// <summary>
	/// Takes a full storage key, which lets saveCallback flag keys straight from the sent payload.
	/// </summary>
	public static string getSyncKey(string key)
	{
		return string.Format("{0}-sync", key);
	}

	public static void syncToServer(bool doForce=false)
	{
		if (!PlayerData.verifyPlayerId()) {
			return;
		}
		Dictionary<string, string> data = new Dictionary<string, string>();
		for (int i=0; i<SaveSlotScreen.MAX_SAVE_SLOTS; i++) {
			// Slots with any table missing are skipped, and validateSaveData also wipes their
			// keys.
			if (!validateSaveData(i)) {
				continue;
			}

			// load only if the player has been playing the save. don't want to override the
			// backup save on server with data from a new game.
			GameGlobals globals = GameGlobals.load(i);
			if (globals != null) {
				foreach (string tableName in SaveDB.tableNames) {
					string syncKey = SaveDB.getSyncKey(tableName, i);
					// A forced sync clears every flag first, so all tables of the slot are sent
					// again.
					if (doForce) {
						PlayerPrefs.SetInt(syncKey, 0);
					}
					if (PlayerPrefs.GetInt(syncKey, 0) == 1) {
						continue;
					}
					string content = SaveDB.getData(tableName, i);
					if (content != string.Empty) {
						data.Add(SaveDB.getKey(tableName, i), content);
					}
				}
			}
		}
		if (data.Count > 0) {
			// Values are inserted as raw JSON, not quoted, e.g. {"Map_0":{...},"Globals_0":{...}}.
			string dataStr = "{";
			bool isFirst = true;
			foreach (KeyValuePair<string, string> kvp in data) {
				if (!isFirst) {
					dataStr += ",";
				}
				isFirst = false;
				dataStr += string.Format("\"{0}\":{1}", kvp.Key, kvp.Value);
			}
			dataStr += "}";

			APIManager.call("saveGame", saveCallback,
				"playerId", PlayerData.playerId, 
				"fbId", PlayerData.fbId,
				"game", GAME, 
				"data", dataStr);
		}
		PlayerPrefs.Save();
		// A timestamp of 0 means the server time is not yet known, so it is requested.
		if (ServerTime.getTimestamp() == 0) {
			ServerTime.getTimestampFromServer();
		}
	}

	/// <summary>
	/// A slot counts as valid only when every table in tableNames has data. Otherwise all of its
	/// table keys are deleted, but its sync flags are left in place.
	/// </summary>
	public static bool validateSaveData(int slotNo)
	{
		bool doesExist = true;
		foreach (string tableName in tableNames) {
			string data = getData(tableName, slotNo);
			if (data == string.Empty) {
				doesExist = false;
				break;
			}
		}
		if (!doesExist) {
			foreach (string tableName in tableNames) {
				string key = getKey(tableName, slotNo);
				PlayerPrefs.DeleteKey(key);
			}
			PlayerPrefs.Save();
		}
		return doesExist;
	}

	private static void saveCallback(JSON requestData, JSON responseData, bool isSuccessful)
	{
		// The sent payload is parsed again with backslashes stripped, so that on success exactly
		// the keys that were sent get flagged 1.
		string dataStr = requestData.getString("data", string.Empty, true).Replace("\\", string.Empty);
		JSON dataJson = new JSON(dataStr);
		Dictionary<string, JSON> data = dataJson.getStringJSONDict();
		if (isSuccessful) {
			foreach (KeyValuePair<string, JSON> kvp in data) {
				PlayerPrefs.SetInt(SaveDB.getSyncKey(kvp.Key), 1);
			}
			if (responseData != null) {
				if (responseData.getBool("disconnectFB", false)) {
					PlayerData.disconnectFacebook();
				}
				// Slots the server asks for have their flags cleared, and the syncToServer call
				// below then sends them in full.
				foreach (int slot in responseData.getIntArray("needsFullSync")) {
					Debug.LogFormat("Doing followup full sync on slot {0}", slot);
					SaveDB.forceSlotSync(slot);
				}
				SaveDB.syncToServer();
			}
		}
		PlayerPrefs.Save();
	}

	public static void forceSlotSync(int slotNo, bool doImmediately=false)
	{
		// Only slots 0 to 4 are accepted.
		if (slotNo < 0 || slotNo > 4) {
			Debug.LogWarningFormat("SaveDB.forceSlotSync: slotNo is out of range: {0}", slotNo);
			return;
		}
		foreach (string tableName in SaveDB.tableNames) {
			PlayerPrefs.SetInt(SaveDB.getSyncKey(tableName, slotNo), 0);
		}
		if (doImmediately) {
			SaveDB.syncToServer();
		}
	}

	/// <summary>
	/// Columns must already be "key":value text. Example: "\"a\":1" and "\"b\":2" give
	/// {"a":1,"b":2}.
	/// </summary>
	public static string createRow(params string[] columns)
	{
		return "{" + string.Join(",", columns) + "}";
	}

	public static IEnumerator loadFromServer()
	{
		float startTime = Time.realtimeSinceStartup;
		PleaseWaitDialog.showDialog(Localize.text("Loading your save games from the server..."));
		SaveDB.getDataFromServer();
		yield return Game.instance.StartCoroutine(APIManager.waitToFinish());

		// Keeps the wait dialog up for at least 2 seconds of real time, even when loading is
		// faster.
		while (Time.realtimeSinceStartup - startTime < 2) {
			yield return null;
		}
		Dialogs.instance.close(null);
	}

	public static void getDataFromServer()
	{
		if (!PlayerData.verifyPlayerId()) {
			return;
		}
		APIManager.call("getGame", getDataCallback,
			"playerId", PlayerData.playerId, 
			"game", GAME);
	}

	private static void getDataCallback(JSON requestData, JSON responseData, bool isSuccessful)
	{
		if (responseData == null || !responseData.hasKey("data")) {
			return;
		}
		// Each entry of "data" is a dictionary that maps storage keys to table JSON.
		SaveDB.saveGameDataFromServer(responseData.getStringJSONDict("data"));
	}

	public static void saveGameDataFromServer(Dictionary<string, JSON> allData)
	{
		foreach (KeyValuePair<string, JSON> kvp in allData) {
			JSON slotData = kvp.Value;
			if (slotData == null) {
				continue;
			}
			Dictionary<string, JSON> data = slotData.getStringJSONDict();
			if (!Common.assert(data != null, "slotData")) {
				continue;
			}

			foreach(KeyValuePair<string, JSON> gameKvp in data)
			{
				if (!Common.assert(gameKvp.Value != null, "gameKvp.Value")) {
					continue;
				}
				string key = gameKvp.Key;
				string value = gameKvp.Value.ToString();

				PlayerPrefs.SetString(key, value);
				// The stored copy matches the server, so it is flagged as synced and not sent
				// back.
				PlayerPrefs.SetInt(SaveDB.getSyncKey(key), 1);
			}
		}

		PlayerPrefs.Save();
	}

	/// <summary>
	/// Returns the highest day across the slots that load, or 0 when none do.
	/// </summary>
	public static int getMaxGameDays()
	{
		int maxDay = 0;
		for (int i=0; i<SaveSlotScreen.MAX_SAVE_SLOTS; i++) {
			GameGlobals globals = GameGlobals.load(i);
			if (globals != null) {
				maxDay = Mathf.Max(maxDay, globals.day);
			}
		}
		return maxDay;
	}
}

/*
 * Unit tests pin down the rules of the game's helper classes: JSON lookups with defaults, version
 * comparison, loading saved globals, per-slot save tables and their sync flags, the server
 * timestamp, the dialog queue and stack, deferred purchase grants and message-of-the-day filters.
 * Classes deriving from GameTest use its run, errors and newGame helpers. PlayerPrefs is shared
 * state: the code under test writes it and the assertions read it back directly. Tests that depend
 * on a request or an animation call run("wait 1") before checking the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using Xunit;

// The rules and error paths that the menu, save and server jobs rest on, one class per game class.

public class JSONTests
{
	[Fact]
	public void dottedPathsAndDefaults()
	{
		// One document holds a nested object, an explicit null, an array of objects and an empty
		// string, so a single parse covers dotted lookup, null handling and array reads.
		JSON json = new JSON("{\"system\":{\"timestamp\":1797181193,\"latest\":\"2.6\",\"none\":null},\"products\":[{\"id\":\"a\"}],\"empty\":\"\"}");
		Assert.True(json.isValid);
		Assert.Equal(1797181193, json.getInt("system.timestamp", 0));
		// A number reads back through getString as its decimal text.
		Assert.Equal("1797181193", json.getString("system.timestamp", ""));
		Assert.Equal("2.6", json.getString("system.latest", ""));
		Assert.Equal("d", json.getString("system.missing", "d"));
		// A path that runs past a scalar (timestamp has no child "deeper") gives the default
		// rather than throwing.
		Assert.Equal("d", json.getString("system.timestamp.deeper", "d"));
		// An explicit JSON null counts as missing: getInt returns the default and hasKey reports
		// false, while hasKey is true for a key that holds an object.
		Assert.Equal(-1, json.getInt("system.none", -1));
		Assert.False(json.hasKey("system.none"));
		Assert.True(json.hasKey("system"));
		Assert.Null(json.getJSON("player"));
		Assert.Equal("", json.getString("empty", "d"));
		// An empty string is returned as stored by default; with false as the third argument it
		// falls back to the default, "d".
		Assert.Equal("d", json.getString("empty", "d", false));
		Assert.Equal("a", json.getJsonArray("products")[0].getString("id", ""));
		// Collection getters return empty collections, never null, for a missing key or, as with
		// getIntArray on "system", for a key that holds an object.
		Assert.Empty(json.getJsonArray("missing"));
		Assert.Empty(json.getIntArray("system"));
		Assert.Empty(json.getStringJSONDict("missing"));
		// getStringJSONDict keeps keys in document order, including the null-valued "none".
		Assert.Equal(new[] { "timestamp", "latest", "none" }, json.getStringJSONDict("system").Keys);
	}

	[Fact]
	public void badOrEmptyTextIsInvalid()
	{
		// Empty text, null, non-JSON and truncated text all count as invalid, and so does valid
		// JSON whose root is not an object (an array or a string).
		foreach (string text in new[] { "", null, "not json", "{\"a\":", "[1,2]", "\"text\"" })
		{
			JSON json = new JSON(text);
			Assert.False(json.isValid, text);
			// An invalid JSON still answers every getter with its default or an empty collection
			// instead of throwing.
			Assert.Equal(7, json.getInt("a", 7));
			Assert.False(json.hasKey("a"));
			Assert.Empty(json.getStringJSONDict());
			Assert.Empty(json.getStringArray("a"));
		}
		// APIManager rejects a response that is not an object.
		Assert.False(new JSON("{\"response\":[1]}").getJSON("response").isValid);
	}

	[Fact]
	public void numbersAndFlagsStoredAsStrings()
	{
		// Numbers and flags appear both as strings and as JSON numbers, and each typed getter must
		// accept either form.
		JSON json = new JSON("{\"SaveVersion\":\"2.6\",\"n\":\"12\",\"big\":\"1797181193000\",\"t\":\"true\",\"one\":\"1\",\"zero\":0,\"bad\":\"x\",\"f\":2.5,\"ids\":[\"1\",2,\"x\"]}");
		Assert.Equal(2.6f, json.getFloat("SaveVersion", 0f));
		Assert.Equal(12, json.getInt("n", 0));
		// getLong covers values past int range: 1797181193000 exceeds Int32.MaxValue, 2147483647.
		Assert.Equal(1797181193000L, json.getLong("big", 0));
		// getBool reads "true" and "1" as true and the number 0 as false; text it cannot read,
		// "x", returns the default, true here.
		Assert.True(json.getBool("t", false));
		Assert.True(json.getBool("one", false));
		Assert.False(json.getBool("zero", true));
		Assert.True(json.getBool("bad", true));
		Assert.Equal(7, json.getInt("bad", 7));
		// A fractional number read with getInt gives 2 for 2.5.
		Assert.Equal(2, json.getInt("f", 0));
		// Each element is parsed on its own: "1" and 2 read as 1 and 2, and the unreadable "x"
		// becomes 0 instead of being dropped, so the array keeps all three entries.
		Assert.Equal(new[] { 1, 2, 0 }, json.getIntArray("ids"));
	}

	[Fact]
	public void createJsonStringRoundTrips()
	{
		// The row mixes int, string, float and bool values, a string array with embedded quotes
		// and a non-ASCII character, and a list of dictionaries.
		var row = new Dictionary<string, object>
		{
			{ "Timestamp", 1797181193 }, { "SaveVersion", "2.6" }, { "StormLevel", 0.5f }, { "StormReceding", true },
			{ "SeenTutorials", new[] { "say \"hi\"", "é" } }, { "Tasks", new List<Dictionary<string, int>> { new Dictionary<string, int> { { "itemTypeId", 3 } } } },
		};
		// createJsonString accepts nested dictionaries, arrays and lists and produces text that
		// the JSON constructor reads back.
		string text = JSON.createJsonString(new Dictionary<string, object> { { "rows", new List<object> { row } } });
		JSON back = new JSON(text).getJsonArray("rows")[0];
		Assert.Equal(1797181193, back.getInt("Timestamp", 0));
		Assert.Equal(2.6f, back.getFloat("SaveVersion", 0f));
		Assert.Equal(0.5f, back.getFloat("StormLevel", 0f));
		Assert.True(back.getBool("StormReceding", false));
		// Escaping must survive the round trip: the embedded quotes and é come back unchanged.
		Assert.Equal(new[] { "say \"hi\"", "é" }, back.getStringArray("SeenTutorials"));
		Assert.Equal(3, back.getJsonArray("Tasks")[0].getInt("itemTypeId", 0));
		// A value's text parses again to the same value (server tables are stored this way).
		Assert.Equal(text, "{\"rows\":[" + new JSON(back.ToString()).ToString() + "]}");

		// IAP wraps the "name":value fragment in braces.
		string fragment = JSON.createJsonString(new List<string> { "a", "b" }, "deferred_grants");
		// With a name, the result is the quoted name and a colon followed by the value, not a
		// whole object, so the test adds the braces itself.
		Assert.StartsWith("\"deferred_grants\":", fragment);
		Assert.Equal(new[] { "a", "b" }, new JSON("{" + fragment + "}").getStringArray("deferred_grants"));
	}
}

/// <summary>
/// Versions compare as one number made by keeping the first dot as the decimal point and dropping
/// later dots, so "3.2.4" and "3.24" are equal and "2.6.1" differs from "2.6".
/// </summary>
public class VersionNumberTests
{
	static VersionNumber v(string text)
	{
		return new VersionNumber(text);
	}

	[Fact]
	public void comparesVersionsCollapsedToOneNumber()
	{
		Assert.True(v("2.6") == v("2.6.0"));
		Assert.True(v("3.2.4") == v("3.24"));
		Assert.True(v("2.6") < v("2.7") && v("2.7") > v("2.6"));
		// A bare major version compares as a whole number: 2 is below 2.5 and 3 is above 2.6.
		Assert.True(v("2") < v("2.5") && v("3") > v("2.6"));
		Assert.True(v("2.6") >= v("2.6") && v("2.6") <= v("2.6") && !(v("2.6") < v("2.6")) && !(v("2.6") > v("2.6")));
		Assert.True(v("2.6") != v("2.6.1"));
		// Unparsable text counts as 0; IAPProduct's minVersion is a float's text, float.MaxValue when missing.
		Assert.True(v("abc") == v("0") && v("") == v("0"));
		// 1f.ToString() gives "1", below 2.6, and the text of float.MaxValue must still read as
		// greater than 2.6.
		Assert.True(v(1f.ToString()) < v("2.6") && v(float.MaxValue.ToString()) > v("2.6"));
		// ToString returns the text as given, with every dot, not the collapsed number.
		Assert.Equal("2.6.0", v("2.6.0").ToString());
		// A device whose culture writes a decimal comma and a dot between thousands reads them the same.
		CultureInfo culture = CultureInfo.CurrentCulture;
		// Cloning InvariantCulture gives a writable copy whose separators can be changed, because
		// the invariant instance itself is read-only.
		CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		// CurrentCulture affects culture-sensitive parsing on this thread, so the finally block
		// must restore it or later tests would parse under the comma culture.
		CultureInfo.CurrentCulture = comma;
		try
		{
			// These bounds fail if "2.6" were read with this culture, where the dot is a group
			// separator and the comma is the decimal mark.
			Assert.True(v("2.6") < v("3") && v("2.6") > v("2"));
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void nullOnEitherSide()
	{
		VersionNumber none = null;
		Assert.True(none == null);
		Assert.True(v("2.6") != null && !(v("2.6") == null));
		// Every ordering against null is false, including >= and <=, so null is neither above nor
		// below a version.
		Assert.False(v("2.6") < none || v("2.6") > none || v("2.6") >= none || v("2.6") <= none);
		// Equals(null) returns false rather than throwing.
		Assert.False(v("2.6").Equals(null));
	}
}

public class GameGlobalsTests : GameTest
{
	/// <summary>
	/// Stores the row as slot 3's Globals table under "Globals_3", wrapped in a rows array, then
	/// loads slot 3.
	/// </summary>
	static GameGlobals load(string row)
	{
		PlayerPrefs.SetString("Globals_3", "{\"rows\":[" + row + "]}");
		return GameGlobals.load(3);
	}

	[Fact]
	public void missingFieldsGiveNewGameDefaults()
	{
		// load returns null, not defaults, when the key is absent, when the text is not JSON, or
		// when the rows array is empty.
		Assert.Null(GameGlobals.load(3));
		PlayerPrefs.SetString("Globals_3", "oops");
		Assert.Null(GameGlobals.load(3));
		Assert.Null(load(""));

		// An empty row gives new-game values: tile (30, 30), moveDir 1, hunger, thirst and health
		// at 100, day 0, and -1 for the item being created and for its tile.
		GameGlobals globals = load("{}");
		Assert.Equal(new[] { 30, 30, 1, 100, 100, 100, 0, -1, -1, -1 },
			new[] { globals.tile.x, globals.tile.y, globals.moveDir, globals.hunger, globals.thirst, globals.health, globals.day, globals.creatingItemId, globals.creatingTile.x, globals.creatingTile.y });
		Assert.Empty(globals.tasks);
		Assert.Empty(globals.seenTutorials);
		Assert.False(globals.isTutorialsEnabled);

		// A 0 in either coordinate counts as no position: a new game's values.
		globals = load("{\"TileX\":12,\"TileY\":0,\"Hunger\":40}");
		// Hunger 40 is dropped to 100 as well, so a row without a position is read as a whole new
		// game, not as a partial one.
		Assert.Equal(new[] { 30, 30, 100 }, new[] { globals.tile.x, globals.tile.y, globals.hunger });
		globals = load("{\"TileX\":12,\"TileY\":40,\"Hunger\":40,\"AvatarId\":1}");
		Assert.Equal(new[] { 12, 40, 40 }, new[] { globals.tile.x, globals.tile.y, globals.hunger });
		// AvatarId 1 selects the avatar type named "Alex".
		Assert.Equal("Alex", globals.avatarType.name);
	}

	[Fact]
	public void savesBefore2_5KeepTimeInTenths()
	{
		// A SaveVersion below 2.5, given here as a number, means times are stored in tenths, and
		// each is multiplied by ten: 144.5 becomes 1445, 1.5 becomes 15, 288 becomes 2880 and 0.5
		// becomes 5. The day comes from game time: 1445 is past one day of 1440 units, so it is
		// day 2.
		GameGlobals old = load("{\"SaveVersion\":2.4,\"GameTime\":144.5,\"StormTime\":1.5,\"NextStormTime\":288,\"EnergyBarTime\":0.5}");
		Assert.Equal(new[] { 1445, 2, 15, 2880, 5 }, new[] { old.gameTime, old.day, old.stormTime, old.nextStormTime, old.energyBarTime });
		// A missing SaveVersion also counts as old: GameTime 10 loads as 100.
		Assert.Equal(100, load("{\"GameTime\":10}").gameTime);
		// The game writes SaveVersion as the version text.
		Assert.Equal(1440, load("{\"SaveVersion\":\"2.5\",\"GameTime\":1440}").gameTime);
		// GameTime stored as text, "2881", is still read; 2881 is past two days of 1440 units, so
		// it is day 3.
		GameGlobals current = load("{\"SaveVersion\":\"2.6\",\"GameTime\":\"2881\",\"StormTime\":7}");
		Assert.Equal(new[] { 2881, 3, 7 }, new[] { current.gameTime, current.day, current.stormTime });
	}
}

public class SaveDBTests : GameTest
{
	/// <summary>
	/// A one-row table text that the tests compare character for character after it is moved or
	/// loaded.
	/// </summary>
	const string ROWS = "{\"rows\":[{\"Id\":5}]}";

	// A whole slot (every table, Globals with a position), as a game saves it: not yet synced.
	static void saveSlot(int slot)
	{
		// Globals needs a non-zero TileX and TileY, because GameGlobals reads a zero coordinate as
		// no position; every other table gets a row with Id 5.
		foreach (string table in SaveDB.tableNames)
		{
			var row = new Dictionary<string, object> { { table == "Globals" ? "TileX" : "Id", 5 }, { "TileY", 9 } };
			SaveDB.saveTable(table, slot, new Dictionary<string, object> { { "rows", new[] { row } } });
		}
	}

	// The table as the server keeps it, read back through the game.
	List<JSON> serverTable(string table, int slot)
	{
		// The local copy is deleted first, so the table read afterwards is the one that
		// getDataFromServer wrote from the server's data.
		PlayerPrefs.DeleteKey(SaveDB.getKey(table, slot));
		SaveDB.getDataFromServer();
		run("wait 1");
		return SaveDB.getTable(table, slot);
	}

	static int[] flags(int slot)
	{
		// One sync flag per table, in tableNames order, read from each table's sync key; -1 means
		// the key does not exist.
		return SaveDB.tableNames.Select(t => PlayerPrefs.GetInt(SaveDB.getSyncKey(t, slot), -1)).ToArray();
	}

	[Fact]
	public void legacyKeysWithSpacesMoveToTheNewKey()
	{
		// A table stored under the old key form, with a space in the table name, is still found by
		// getTable.
		PlayerPrefs.SetString("Item Obstacle_2", ROWS);
		Assert.Equal(5, SaveDB.getTable("Item Obstacle", 2).Single().getInt("Id", 0));
		Assert.False(PlayerPrefs.HasKey("Item Obstacle_2"));
		// Reading moves the text unchanged to the underscore key and deletes the old key.
		Assert.Equal(ROWS, PlayerPrefs.GetString("Item_Obstacle_2"));

		// The new key wins over a leftover legacy one; missing and bad tables are empty.
		PlayerPrefs.SetString("Item NonObstacle_2", ROWS);
		PlayerPrefs.SetString("Item_NonObstacle_2", "{\"rows\":[]}");
		// The new key's empty table wins over the row left under the legacy key.
		Assert.Empty(SaveDB.getTable("Item NonObstacle", 2));
		Assert.Empty(SaveDB.getTable("Map", 2));
		// Truncated JSON reads as an empty table, the same as a missing one.
		PlayerPrefs.SetString("Map_2", "{\"rows\":");
		Assert.Empty(SaveDB.getTable("Map", 2));
	}

	[Fact]
	public void partialSlotIsDiscarded()
	{
		saveSlot(2);
		Assert.True(SaveDB.validateSaveData(2));
		PlayerPrefs.DeleteKey("Animal_2");
		// Losing one table, Animal, fails validation and deletes every table of the slot, so
		// GameGlobals.load then finds nothing.
		Assert.False(SaveDB.validateSaveData(2));
		Assert.All(SaveDB.tableNames, t => Assert.False(PlayerPrefs.HasKey(SaveDB.getKey(t, 2))));
		Assert.Null(GameGlobals.load(2));
	}

	[Fact]
	public void syncUploadsOnlyTablesNotYetSynced()
	{
		saveSlot(1);
		// saveTable marks each of the six tables 0, not yet synced.
		Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, flags(1));
		SaveDB.syncToServer();
		run("wait 1");
		// A successful sync sets every flag to 1.
		Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, flags(1));

		// saveTable resets Map's flag, while writing Animal_1 straight to PlayerPrefs leaves its
		// flag at 1, so the next sync uploads Map only and the server still holds Animal's old
		// row.
		SaveDB.saveTable("Map", 1, new Dictionary<string, object> { { "rows", new object[0] } });
		PlayerPrefs.SetString("Animal_1", "{\"rows\":[]}");
		SaveDB.syncToServer();
		run("wait 1");
		Assert.Equal(1, PlayerPrefs.GetInt("Map_1-sync"));
		Assert.Empty(serverTable("Map", 1));
		Assert.Single(serverTable("Animal", 1));
		Assert.Empty(errors);
	}

	[Fact]
	public void forceSlotSyncSendsTheWholeSlot()
	{
		saveSlot(1);
		SaveDB.syncToServer();
		run("wait 1");
		PlayerPrefs.SetString("Animal_1", "{\"rows\":[]}");
		SaveDB.forceSlotSync(1);
		// Without the second argument, forceSlotSync clears all six flags at once.
		Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, flags(1));
		// With true, the whole slot is uploaded, including the Animal table emptied behind the
		// flags' back, and every flag returns to 1.
		SaveDB.forceSlotSync(1, true);
		run("wait 1");
		Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, flags(1));
		Assert.Empty(serverTable("Animal", 1));

		// Slot numbers -1 and 5 are ignored: no sync keys are created for them.
		SaveDB.forceSlotSync(-1);
		SaveDB.forceSlotSync(5);
		Assert.All(flags(-1).Concat(flags(5)), flag => Assert.Equal(-1, flag));
	}

	[Fact]
	public void serverDataIsStoredAsSynced()
	{
		string globals = "{\"rows\":[{\"TileX\":5,\"TileY\":6,\"SaveVersion\":\"2.6\",\"GameTime\":1441}]}";
		// The server payload maps each Slot_N to an object of table keys; it also contains a null
		// slot and a number in place of a slot, which the call must get past.
		SaveDB.saveGameDataFromServer(new JSON("{\"Slot_0\":null,\"Slot_1\":{\"Globals_1\":" + globals + ",\"Item_Obstacle_1\":" + ROWS
			+ "},\"Slot_2\":{\"Globals_2\":{\"rows\":[{\"SaveVersion\":\"2.6\",\"GameTime\":4321}]}},\"Slot_3\":7}").getStringJSONDict());
		Assert.Equal(globals, PlayerPrefs.GetString("Globals_1"));
		Assert.Equal(5, SaveDB.getTable("Item Obstacle", 1).Single().getInt("Id", 0));
		// Tables written from server data are marked synced, so the next sync does not send them
		// back.
		Assert.Equal(new[] { 1, 1 }, new[] { PlayerPrefs.GetInt("Globals_1-sync"), PlayerPrefs.GetInt("Item_Obstacle_1-sync") });
		GameGlobals loaded = GameGlobals.load(1);
		Assert.Equal(new[] { 5, 6, 2 }, new[] { loaded.tile.x, loaded.tile.y, loaded.day });
		// getMaxGameDays looks across slots: slot 2's 4321 units are past three days of 1440, so
		// day 4, above slot 1's day 2.
		Assert.Equal(4, SaveDB.getMaxGameDays());
	}
}

public class ServerTimeTests : GameTest
{
	/// <summary>
	/// Current Unix time in seconds, which the checks compare against with a two-second allowance.
	/// </summary>
	static long now
	{
		get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
	}

	[Fact]
	public void timestampComesFromTheServerAndIsZeroWhenUnreachable()
	{
		Assert.InRange(ServerTime.getTimestamp(), now - 2, now + 2);

		HttpMessageHandler server = WWW.messageHandler;
		// The replacement handler fails every connection, so each request errors out; the original
		// handler is kept so it can be restored.
		WWW.messageHandler = new SocketsHttpHandler { ConnectCallback = (context, token) => throw new HttpRequestException("down") };
		ServerTime.getTimestampFromServer();
		run("wait 1");
		// A failed fetch leaves the timestamp at 0 and reports an error.
		Assert.Equal(0, ServerTime.getTimestamp());
		Assert.NotEmpty(errors);

		// An unknown time is asked for again by the next sync.
		WWW.messageHandler = server;
		SaveDB.syncToServer();
		run("wait 1");
		Assert.InRange(ServerTime.getTimestamp(), now - 2, now + 2);
	}

	[Fact]
	public void clientClockChangeFetchesTheTimestampAgain()
	{
		// The device clock moving shows as the time of the last answer moving the other way.
		FieldInfo setAt = typeof(ServerTime).GetField("localTimeOfTimestampSet", BindingFlags.NonPublic | BindingFlags.Static);
		// A 20-second shift is not treated as a clock change: after a frame the timestamp still
		// reads about now + 20.
		setAt.SetValue(null, (DateTime)setAt.GetValue(null) - TimeSpan.FromSeconds(20));
		run("wait 1");
		Assert.InRange(ServerTime.getTimestamp(), now + 18, now + 22);

		// An hour's shift shows at first as now + 3600; after a frame the timestamp is fetched
		// again and returns to now.
		setAt.SetValue(null, (DateTime)setAt.GetValue(null) - TimeSpan.FromHours(1));
		Assert.InRange(ServerTime.getTimestamp(), now + 3600, now + 3630);
		run("wait 1");
		Assert.InRange(ServerTime.getTimestamp(), now - 2, now + 2);
	}
}

public class DialogsTests : GameTest
{
	/// <summary>
	/// The label text of the current dialog when it is a GenericDialog, otherwise "none".
	/// </summary>
	static string shown
	{
		get { return Dialogs.instance.currentDialog is GenericDialog dialog ? dialog.label.text : "none"; }
	}

	/// <summary>
	/// Shows a dialog with one "OK" button and no second button label; shouldAddToStack chooses
	/// stacking over queueing.
	/// </summary>
	static void show(string message, bool shouldAddToStack, DialogCallbackDelegate callback = null)
	{
		GenericDialog.showDialog(message, "OK", "", callback, null, shouldAddToStack);
	}

	[Fact]
	public void showWhileAnotherIsShowingQueuesIt()
	{
		// -2 shows that the callback has not run yet.
		int choice = -2;
		show("A", false, args => choice = (int)args["choice"]);
		// During A's opening even a stacking request waits, ahead of plain ones.
		show("C", true);
		run("wait 1");
		Assert.Equal("A", shown);
		show("B", false);
		// Asking for a dialog name that does not exist leaves the queue untouched and logs no
		// error.
		Dialogs.instance.show("No Such Dialog");
		run("wait 1");
		Assert.Equal("A", shown);

		// Clicking Button 0 passes choice 0 to A's callback; then C, queued ahead of B, opens
		// first.
		run("click \"Button 0\"");
		Assert.Equal(0, choice);
		Assert.Equal("C", shown);
		run("click \"Button 0\"");
		Assert.Equal("B", shown);
		run("click \"Button 0\"", "wait 1");
		Assert.False(Dialogs.instance.isShowing);
		// The mask is hidden once nothing is showing and the queue is empty.
		Assert.False(Dialogs.instance.mask.gameObject.activeSelf);
		Assert.Empty(errors);
	}

	[Fact]
	public void closingTheStackedDialogReturnsToTheOneBelow()
	{
		int closed = 0;
		show("A", false);
		run("wait 1");
		GenericDialog a = (GenericDialog)Dialogs.instance.currentDialog;
		show("B", true, args => closed++);
		run("wait 1");
		Assert.Equal("B", shown);
		// A stacked dialog hides the one below it but keeps the mask up.
		Assert.False(a.gameObject.activeSelf);
		Assert.True(Dialogs.instance.mask.gameObject.activeSelf);

		run("click \"Button 0\"");
		Assert.Equal(1, closed);
		// Closing B runs its callback and brings back the same A object, not a new one.
		Assert.Same(a, Dialogs.instance.currentDialog);
		Assert.True(a.gameObject.activeSelf);
		Assert.True(Dialogs.instance.mask.gameObject.activeSelf);

		// Closing the lower one by reference leaves the top one up.
		show("B", true);
		run("wait 1");
		Dialogs.instance.close(a);
		run("wait 1");
		Assert.Equal("B", shown);
		// A is destroyed, and Unity's overloaded == reports a destroyed object as equal to null,
		// while B stays current.
		Assert.True(a == null);
	}

	[Fact]
	public void killAllDialogsDropsStackAndQueue()
	{
		int closed = 0;
		show("A", false, args => closed++);
		run("wait 1");
		show("B", true, args => closed++);
		run("wait 1");
		show("C", false);
		// killAllDialogs drops the stack and the queue without running any callback, so closed
		// stays 0.
		Dialogs.instance.killAllDialogs();
		run("wait 1");
		Assert.False(Dialogs.instance.isShowing);
		Assert.Equal(0, closed);
		Assert.False(Dialogs.instance.mask.gameObject.activeSelf);
		show("D", false);
		run("wait 1");
		Assert.Equal("D", shown);
		run("click \"Button 0\"", "wait 1");
		Assert.False(Dialogs.instance.isShowing);
		// Killed during a closing slide, the next dialog still opens.
		show("E", false);
		run("wait 1");
		Dialogs.instance.close();
		Dialogs.instance.killAllDialogs();
		run("wait 1");
		show("F", false);
		run("wait 1");
		Assert.Equal("F", shown);
	}
}

public class IAPDeferredGrantTests : GameTest
{
	[Fact]
	public void itemBoughtOutsideAGameIsGrantedInTheNextOne()
	{
		// Outside a game the product id is stored under "deferred_grants" as a JSON object holding
		// one array of the same name.
		Game.instance.grantPurchase("swap_item_3_energy_bars");
		Assert.Equal(new[] { "swap_item_3_energy_bars" }, new JSON(PlayerPrefs.GetString("deferred_grants")).getStringArray("deferred_grants"));
		// As after a restart.
		IAP.deferredGrants.Clear();
		IAP.loadDeferredGrants();
		Assert.Equal(new[] { "swap_item_3_energy_bars" }, IAP.deferredGrants);

		// Starting a game grants the pending product, three energy bars, and clears both the list
		// and the stored key.
		newGame();
		Assert.Equal(3, Item.allItems.Count(item => item.type.name == "Energy Bar"));
		Assert.Empty(IAP.deferredGrants);
		Assert.False(PlayerPrefs.HasKey("deferred_grants"));

		// During a game the grant is at once.
		Game.instance.grantPurchase("swap_item_3_bandages");
		run("wait 1");
		Assert.Equal(3, Item.allItems.Count(item => item.type.name == "Bandage"));
		Assert.False(PlayerPrefs.HasKey("deferred_grants"));
		Assert.Empty(errors);
	}

	[Fact]
	public void unreadableSavedGrantsAreDropped()
	{
		// Truncated saved text leaves the list empty and deletes the key.
		PlayerPrefs.SetString("deferred_grants", "{\"deferred_grants\":");
		IAP.loadDeferredGrants();
		Assert.Empty(IAP.deferredGrants);
		Assert.False(PlayerPrefs.HasKey("deferred_grants"));
	}
}

public class MOTDInfoTests : GameTest
{
	public MOTDInfoTests()
	{
		// The "update" action is valid while a newer version exists.
		Game.instance.latestVersion = new VersionNumber("9.0");
	}

	/// <summary>
	/// A message that passes every filter; extra fields are spliced in before the closing brace,
	/// and a repeated key such as "isEnabled" overrides the earlier value.
	/// </summary>
	static string motd(string fields)
	{
		return "{\"id\":\"t\",\"message\":\"M\",\"action\":\"update\",\"isEnabled\":true" + fields + "}";
	}

	static bool shows(string fields)
	{
		return new MOTDInfo(new JSON(motd(fields))).shouldShow;
	}

	[Fact]
	public void filtersDecideWhetherItShows()
	{
		// DayOfWeek as int runs from 0 for Sunday to 6 for Saturday, so (today + 1) % 7 is always
		// a different day.
		int today = (int)DateTime.Now.DayOfWeek;
		Assert.True(shows(""));
		Assert.False(shows(",\"isEnabled\":false"));
		// A message with no id, message or isEnabled does not show.
		Assert.False(new MOTDInfo(new JSON("{\"action\":\"update\"}")).shouldShow);
		// The action must be one the game knows: an empty action and "dance" both fail.
		Assert.False(shows(",\"action\":\"\""));
		Assert.False(shows(",\"action\":\"dance\""));
		Assert.True(shows(",\"minVersion\":\"2.6\""));
		// A minVersion of 2.7 hides the message and 2.6 shows it, so the running version here is
		// at least 2.6 and below 2.7.
		Assert.False(shows(",\"minVersion\":\"2.7\""));
		Assert.False(shows(",\"expirationDateTime\":\"2000-01-01 00:00:00\""));
		Assert.True(shows(",\"expirationDateTime\":\"2099-12-31 23:59:59\""));
		Assert.True(shows(",\"daysOfWeek\":[" + today + "]"));
		Assert.False(shows(",\"daysOfWeek\":[" + (today + 1) % 7 + "]"));
		// With latestVersion no newer than 2.6, the update action has nothing to offer and the
		// message is hidden.
		Game.instance.latestVersion = new VersionNumber("2.6");
		Assert.False(shows(""));
	}

	[Fact]
	public void cooldownCountsWholeHoursSinceLastShown()
	{
		MOTDInfo info = new MOTDInfo(new JSON(motd(",\"cooldownHours\":24")));
		// markAsShown records the time under lastShownPrefKey; with a 24-hour cooldown the message
		// is then hidden.
		info.markAsShown();
		Assert.False(info.shouldShow);
		// Another message with the same id shares the cooldown.
		Assert.False(shows(",\"cooldownHours\":1"));
		PlayerPrefs.SetString(info.lastShownPrefKey, DateTime.Now.AddHours(-23.9).ToString());
		Assert.False(info.shouldShow);
		// Only whole hours count: 23.9 hours is still under 24, while 24.1 reaches it.
		PlayerPrefs.SetString(info.lastShownPrefKey, DateTime.Now.AddHours(-24.1).ToString());
		Assert.True(info.shouldShow);
		info.markAsShown();
		// clearMarkAsShown removes the record, so the message shows again at once.
		info.clearMarkAsShown();
		Assert.True(info.shouldShow);
		// Without cooldownHours it may show again at once.
		info.markAsShown();
		Assert.True(shows(""));
	}

	[Fact]
	public void lowestPriorityNumberShowsFirst()
	{
		// Message a has priority 2 and b has 1; c has 0 but is disabled, so it cannot show and b
		// opens first.
		MOTDDialog.showAtStartup(new JSON("{\"motd\":[" + motd(",\"id\":\"a\",\"message\":\"Second\",\"priority\":2") + ","
			+ motd(",\"id\":\"b\",\"message\":\"First\",\"priority\":1") + "," + motd(",\"id\":\"c\",\"isEnabled\":false,\"priority\":0") + "]}"));
		run("wait 2");
		Assert.Equal("First", ((MOTDDialog)Dialogs.instance.currentDialog).label.text);
		run("click \"Close Button\"", "wait 1");
		Assert.False(Dialogs.instance.isShowing);
		// Only the message actually shown, b, gets a key made of "motd_last_show_time_" and its
		// id.
		Assert.True(PlayerPrefs.HasKey("motd_last_show_time_b"));
		Assert.False(PlayerPrefs.HasKey("motd_last_show_time_a"));
		Assert.Empty(errors);
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// What the menu and purchase tests share: leaving a game for the main menu, coming back to the app after five
/// minutes (which fetches the startup data again) and the sync flags of a slot.
/// </summary>
public abstract class MenuTest : GameTest
{
	protected string screen()
	{
		return run("screen");
	}

	/// The mini map's Main Menu button: saves, syncs and leaves the game.
	protected void toMainMenu()
	{
		run("click \"Mini Map\"", "click \"Main Menu Button\"", "wait 1");
	}

	/// The app in the background for five minutes: coming back, the game fetches the startup data again.
	protected void comeBackAfterFiveMinutes()
	{
		EngineLoop.SendApplicationMessage("OnApplicationPause", true);
		EngineLoop.RunFor(301);
		EngineLoop.SendApplicationMessage("OnApplicationPause", false);
		run("wait 3");
	}

	protected static bool isSynced(int slot)
	{
		return SaveDB.tableNames.All(table => PlayerPrefs.GetInt(SaveDB.getSyncKey(table, slot), 0) == 1);
	}
}

public class MenuTests : MenuTest
{
	[Fact]
	public void startupStoresThePlayerAndShowsTheMenu()
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		string menu = screen();
		Assert.Contains("dialog: none", menu);
		Assert.Contains("Main Menu/Version Label: v2.6", menu);
		Assert.Contains("Main Menu/Facebook Connect Button", menu);
		Assert.Equal("1", PlayerData.playerId);
		Assert.Equal("1", PlayerPrefs.GetString("swap_player_id", ""));
		Assert.Equal("2.6", Game.instance.latestVersion.ToString());
		Assert.InRange(ServerTime.getTimestamp(), now - 5, now + 5);
		Assert.InRange(PlayerData.serverTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
		Assert.True(IAP.canMakePurchases);
		Assert.Empty(errors);
	}

	[Fact]
	public void newGameTakesSlotAvatarDifficultyAndSyncsTheIsland()
	{
		Assert.Contains("Selected Avatar Name Label: Sam", run("call MainMenu newGameClicked", "screen"));
		// The sold avatar shows its price under the lock; the free one shows neither.
		Assert.Contains("Lock Icon/Lock Price Label: $0.99", run("click \"Avatar Button(Clone)#1\"", "screen"));
		Assert.DoesNotContain("Lock Price Label", run("click \"Avatar Button(Clone)#0\"", "screen"));
		Assert.Contains("Would you like to enable the tutorial?", run("call AvatarScreen chooseButtonClicked", "screen"));
		run("click \"Button 1\"", "wait 3");
		Assert.True(game.isInProgress);
		Assert.Equal(0, game.saveSlot);
		Assert.Equal("Sam", game.player.avatarType.name);
		Assert.Equal(0, game.difficulty);
		Assert.True(Tutorial.instance.isEnabled);
		Assert.Equal(64 * 64, Tile.all.Count);
		Assert.Equal(1, game.day);
		Assert.NotNull(GameGlobals.load(0));
		Assert.True(isSynced(0));
		Assert.Empty(errors);
	}

	[Fact]
	public void resumeLoadsTheSavedGame()
	{
		newGame();
		game.jumpAheadTime(InGame.TIME_UNITS_PER_DAY);
		toMainMenu();
		Assert.False(game.isInProgress);
		string slots = run("call MainMenu resumeClicked", "screen");
		Assert.Contains("Save Slot 0/Day Label: Day 2", slots);
		Assert.Contains("Save Slot 1/Unused Label", slots);
		run("click \"Save Slot 1\"", "wait 1");
		Assert.False(game.isInProgress);
		run("click \"Save Slot 0\"", "wait 3");
		Assert.True(game.isInProgress);
		Assert.Equal(2, game.day);
		Assert.Contains("Ingame UI/Day Label: Day 2", screen());
		Assert.Empty(errors);
	}

	[Fact]
	public void newGameOnAUsedSlotAsksBeforeOverwriting()
	{
		newGame();
		game.jumpAheadTime(InGame.TIME_UNITS_PER_DAY);
		toMainMenu();
		Assert.Contains("Choose a save slot for the new game.", run("call MainMenu newGameClicked", "screen"));
		Assert.Contains("Are you sure you want to overwrite this slot with a new game?", run("click \"Save Slot 0\"", "screen"));
		run("click \"Button 0\"", "wait 1");
		Assert.False(Game.instance.avatarScreen.isShowing);
		Assert.Equal(2, GameGlobals.load(0).day);
		run("click \"Save Slot 0\"", "click \"Button 1\"", "wait 1", "call AvatarScreen chooseButtonClicked");
		// With a save the difficulty is chosen; those above a finished game's are locked.
		Assert.Contains("This difficulty level is locked", run("click \"Difficulty 1\"", "screen"));
		run("click \"Close Button\"", "wait 1", "click \"Difficulty 0\"", "click \"Button 0\"", "wait 3");
		Assert.True(game.isInProgress);
		Assert.Equal(0, game.saveSlot);
		Assert.True(GameGlobals.load(0).day < 2);
		Assert.Empty(errors);
	}

	[Fact]
	public void messageOfTheDayOffersAPurchaseOnceASaveReachesDay3()
	{
		newGame();
		game.jumpAheadTime(2 * InGame.TIME_UNITS_PER_DAY);
		toMainMenu();
		comeBackAfterFiveMinutes();
		Assert.Contains("MOTD(Clone)/Label: Meet Alex, a new survivor for the island! Unlock Alex now for $0.99.", screen());
		UnityPurchasing.ApprovePurchaseForTest("swap_avatar_alex");
		run("click Button", "wait 2");
		Assert.True(IAP.hasPurchasedProduct("swap_avatar_alex"));
		Assert.Contains("dialog: none", screen());
		// Shown and bought: not offered again.
		comeBackAfterFiveMinutes();
		Assert.Contains("dialog: none", screen());
		Assert.Empty(errors);
	}

	[Fact]
	public void ratingPromptOnDay4SendsOnlyHighRatingsToTheStore()
	{
		List<string> opened = new List<string>();
		Application.logMessageReceived += (message, stackTrace, type) =>
		{
			if (message.StartsWith("OpenURL: "))
			{
				opened.Add(message.Substring(9));
			}
		};
		newGame();
		// Day by day, as each day's banner runs its course before the next day.
		game.jumpAheadTime(2 * InGame.TIME_UNITS_PER_DAY);
		Assert.Contains("dialog: none", run("wait 6", "screen"));
		game.jumpAheadTime(InGame.TIME_UNITS_PER_DAY);
		Assert.Contains("dialog: Rating(Clone)", run("wait 6", "screen"));
		Assert.Contains("Bad Rating Content/Facebook Button", run("click \"Star 2\"", "click \"Submit Button\"", "screen"));
		run("click \"Facebook Button\"", "wait 1");
		// The next prompt (day 14) after a low rating shows; after a high one it does not.
		RatingDialog.showDialog();
		run("wait 1", "click \"Star 5\"", "click \"Submit Button\"", "click \"Close Button\"", "wait 1");
		RatingDialog.showDialog();
		Assert.Contains("dialog: none", run("wait 1", "screen"));
		Assert.Equal(new[] { "https://www.example.com/facebook", "https://www.example.com/store/rate" }, opened);
		Assert.Empty(errors);
	}

	[Fact]
	public void aboutScreenShowsThePlayerAndLoadsSavesFromTheServer()
	{
		newGame();
		toMainMenu();
		// The device loses a table of slot 0; the save slot screen then drops the whole slot.
		PlayerPrefs.DeleteKey(SaveDB.getKey("Globals", 0));
		Assert.Contains("Save Slot 0/Unused Label", run("call MainMenu resumeClicked", "screen"));
		Assert.False(PlayerPrefs.HasKey(SaveDB.getKey("Map", 0)));
		string about = run("click \"Done Button\"", "call MainMenu aboutClicked", "screen");
		Assert.Contains("About Screen(Clone)/Player Idlabel: 1", about);
		Assert.Contains("Load your save games from the server?", run("click \"Load From Server Button\"", "screen"));
		Assert.Contains("dialog: About Screen(Clone)", run("click \"Button 1\"", "wait 3", "screen"));
		Assert.True(isSynced(0));
		Assert.Contains("Save Slot 0/Day Label: Day 1", run("click \"Close Button\"", "call MainMenu resumeClicked", "screen"));
		Assert.Empty(errors);
	}

	[Fact]
	public void facebookConnectLinksOnlyALoggedInUser()
	{
		FB.SetUserForTest(null);
		run("click \"Facebook Connect Button\"", "wait 1");
		Assert.Equal("", PlayerData.fbId);
		Assert.Contains("Facebook Connect Button", screen());
		// A login whose link the server never gets keeps no link.
		FB.SetUserForTest("fb-7");
		HttpMessageHandler server = WWW.messageHandler;
		WWW.messageHandler = new SocketsHttpHandler { ConnectCallback = (context, token) => throw new HttpRequestException("down") };
		run("click \"Facebook Connect Button\"", "wait 3");
		WWW.messageHandler = server;
		Assert.Equal("", PlayerPrefs.GetString("swap_facebook_id", ""));
		Assert.Contains("Facebook Connect Button", screen());
		errors.Clear();
		run("click \"Facebook Connect Button\"", "wait 3");
		Assert.Equal("fb-7", PlayerPrefs.GetString("swap_facebook_id", ""));
		Assert.Equal("1", PlayerData.playerId);
		Assert.DoesNotContain("Facebook Connect Button", screen());
		// The server's startup data names the link, so the game keeps it.
		comeBackAfterFiveMinutes();
		Assert.Equal("fb-7", PlayerData.fbId);
		// A new device's player connects the same user: asked which save to keep, it takes the Facebook one.
		PlayerData.playerId = PlayerData.fbId = "";
		comeBackAfterFiveMinutes();
		Assert.Contains("dialog: FB Connect Choice", run("click \"Facebook Connect Button\"", "wait 1", "screen"));
		run("click \"Facebook Button\"", "wait 3");
		Assert.Equal("1", PlayerData.playerId);
		Assert.Empty(errors);
	}

	[Fact]
	public void startupDropsAFacebookLinkTheServerDoesNotHave()
	{
		// A link that this device kept after the server dropped it.
		PlayerData.fbId = "fb-stale";
		comeBackAfterFiveMinutes();
		Assert.Equal("", PlayerPrefs.GetString("swap_facebook_id", "x"));
		Assert.Contains("Facebook Connect Button", screen());
	}

	[Fact]
	public void facebookDisconnectAsksFirst()
	{
		FB.SetUserForTest("fb-7");
		run("click \"Facebook Connect Button\"", "wait 3");
		// The profile picture's button calls this.
		Assert.Contains("Would you like to disconnect from facebook?", run("call MainMenu fbProfileIconClicked", "screen"));
		run("click \"Button 0\"", "wait 1");
		Assert.Equal("fb-7", PlayerData.fbId);
		run("call MainMenu fbProfileIconClicked", "click \"Button 1\"", "wait 1");
		Assert.Equal("", PlayerPrefs.GetString("swap_facebook_id", "x"));
		Assert.Contains("Facebook Connect Button", screen());
		Assert.Empty(errors);
	}
}

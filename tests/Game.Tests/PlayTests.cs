/*
 * Drives each in-game job through the scene with the base class's text commands. Click and drag
 * name scene objects, tap names a tile by its two coordinates, wait runs the engine for that many
 * seconds, and screen dumps the shown labels and dialog for Contains checks. Most tests start with
 * newGame, put items in place with give, act, and then check both the game objects and the screen
 * text. Each test ends by asserting that nothing was logged as an error or exception.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The in-game jobs, each played through the scene's objects as the player does them.
/// </summary>
public class PlayTests : GameTest
{
	static PlayerCharacter player
	{
		get { return game.player; }
	}

	/// An item of that type made on the player's tile by the game's own code, its icon shown.
	static Item give(string name, Tile tile = null)
	{
		// With no tile the item goes on the player's current tile, so this needs a game in
		// progress; the icon refresh lets later commands that name the item find it.
		Item item = Item.create(ItemType.find(name), tile ?? player.tile);
		game.ui.refreshAllIcons();
		return item;
	}

	[Fact]
	public void tapWalksToTheTileAndPinchZooms()
	{
		newGame();
		// Tiles are named by their coordinates; three seconds is enough for the walk to end on
		// that tile.
		run("tap 29 28", "wait 3");
		Assert.Equal(Tile.getAt(29, 28), player.tile);
		// Spread to twice the distance the zoom reaches its closest camera size; pinched to half, its farthest.
		Assert.Contains("World Camera size: 250", run("pinch 2", "screen"));
		Assert.Contains("World Camera size: 600", run("pinch 0.5", "screen"));
		Assert.Empty(errors);
	}

	[Fact]
	public void itemsMoveBetweenGroundInventoryContainerAndTrash()
	{
		newGame();
		Inventory inventory = game.ui.inventory;
		Item pouch = give("Small Pouch");
		Item stick = give("Stick");
		// Clicking a ground item picks it up into the inventory, in click order, which is why the
		// expected array is pouch first, then stick.
		run("click \"Small Pouch\"", "click Stick", "click \"Inventory Button\"");
		Assert.Equal(new[] { pouch, stick }, inventory.containerItems.ToArray());
		// Dropping one item on another puts it inside; clicking the container then opens it as the
		// inventory's opened item.
		run("drag Stick \"Small Pouch\"");
		Assert.Equal(pouch, stick.inItem);
		run("click \"Small Pouch\"");
		Assert.Equal(pouch, inventory.openedItem);
		// The stick leaves the pouch for the inventory itself, then goes back in through the
		// opened pouch's background.
		run("drag Stick \"Inventory Background\"");
		Assert.Equal(inventory, stick.location);
		run("drag Stick \"Opened Item BG\"");
		Assert.Equal(pouch, stick.inItem);
		// The trash removes the item from Item.allItems altogether, and the world collider puts it
		// back on the ground under the player.
		run("drag Stick \"Trash Button\"");
		Assert.DoesNotContain(stick, Item.allItems);
		run("drag \"Small Pouch\" \"World Collider\"");
		Assert.Equal(player.tile, pouch.tile);
		Assert.Empty(errors);
	}

	[Fact]
	public void eatingDrinkingAndHealingFillTheMeters()
	{
		newGame();
		give("Berries");
		// The water is made with no tile and then placed inside the bottle, so the bottle is what
		// gets drunk.
		Item.create(ItemType.find("Fresh Water"), null).setLocation(give("Plastic Bottle"));
		give("Bandage");
		give("Energy Bar");
		run("click Berries", "click \"Plastic Bottle\"", "click Bandage", "click \"Energy Bar\"");
		// The meters are set only after the pick-ups, so each drop onto the meters has room to add
		// to them.
		player.nutrition = player.hydration = player.health = 50;
		run("click \"Inventory Button\"");
		run("drag Berries \"Status Meters Glow\"");
		// Berries add 10 nutrition and 5 hydration: 50 becomes 60 and 55.
		Assert.Equal((60, 55), (player.nutrition, player.hydration));
		run("drag \"Plastic Bottle\" \"Status Meters Glow\"");
		// 25 more, less the thirst of the drag's game minutes.
		Assert.InRange(player.hydration, 79, 80);
		run("drag Bandage \"Status Meters Glow\"");
		// The bandage adds 25 health: 50 becomes 75.
		Assert.Equal(75, player.health);
		// An energy bar gives extra energy.
		run("drag \"Energy Bar\" \"Status Meters Glow\"");
		Assert.True(player.isEnergetic);
		// At full health a healing item is refused and kept.
		player.health = 100;
		Item lotion = give("Suntan Lotion");
		run("click \"Suntan Lotion\"");
		Assert.Contains("You are not injured.", run("drag \"Suntan Lotion\" \"Status Meters Glow\"", "screen"));
		// The refused lotion stays in the inventory and is not used up.
		Assert.Equal(game.ui.inventory, lotion.location);
		Assert.Empty(errors);
	}

	[Fact]
	public void craftingRunsTheMeterForTheRecipesTime()
	{
		newGame();
		give("Stick");
		give("Rock");
		string list = run("click \"Create Button\"", "screen");
		Assert.Contains("Name Label: Arrow", list);
		int start = game.gameTime;
		// The Arrow recipe moves game time on by 10; the meter is still busy after 1.8 seconds and
		// finished by 2.2, so the craft ends between the two waits.
		run("click \"Craft Button\"", "wait 1.8");
		Assert.True(game.createMeter.isBusy);
		string done = run("wait 0.4", "screen");
		Assert.False(game.createMeter.isBusy);
		Assert.Equal(10, game.gameTime - start);
		// Single also checks that the stick and rock were used up, leaving the arrow as the only
		// inventory item.
		Assert.Equal("Arrow", game.ui.inventory.containerItems.Single().type.name);
		Assert.Contains("Arrow added to inventory.", done);
		// An obstacle made facing a boulder, with another beside it, is put down on a free neighbour of the boulder's tile.
		player.moveDir = 1;
		player.init(new Vector2int(28, 22), true);
		Tile boulder = player.lookTile;
		give("Boulder", boulder);
		give("Boulder", Tile.getAt(29, 23));
		// The three rocks are the Fire Pit's ingredients, the same three that deconstructing a pit
		// gives back.
		give("Rock");
		give("Rock");
		give("Rock");
		craft("Fire Pit", 5);
		Assert.Equal(1, boulder.hexDistanceToTile(Item.allItems.Single(i => i.type.name == "Fire Pit").tile));
		Assert.Empty(errors);
	}

	[Fact]
	public void obstacleShowsItsOptionsAndDeconstructs()
	{
		newGame();
		// Put on the tile the player faces, so a click on it opens its crafting options.
		give("Fire Pit", player.lookTile);
		give("Stick");
		give("Palm Frond");
		string options = run("click \"Fire Pit\"", "screen");
		Assert.Contains("Crafting Options For <color=yellow>Fire Pit</color>", options);
		Assert.Contains("Name Label: Small Fire", options);
		Assert.Contains("Deconstruct this <color=yellow>Fire Pit</color>", options);
		run("click \"Deconstruct Button\"");
		Assert.False(game.createList.isShowing);
		Assert.Null(player.lookTile.obstacle);
		// The rocks from the pit land on the player's own tile, not on the tile the pit stood on.
		Assert.Equal(3, player.tile.containerItems.Count(i => i.type.name == "Rock"));
		Assert.Empty(errors);
	}

	[Fact]
	public void taskableIngredientStartsATask()
	{
		newGame();
		give("Rock");
		run("click Rock", "click \"Create Button\"");
		// A second click on the rock, now with the create list open, starts a task for the Rock
		// type instead of picking it up, and the screen lists what that task needs.
		string screen = run("click Rock", "screen");
		Assert.True(game.ui.tasks.hasActiveTaskForItem(ItemType.find("Rock")));
		Assert.Contains("Items needed for | Rock:", screen);
		Assert.Empty(errors);
	}

	[Fact]
	public void hutStoresItems()
	{
		newGame();
		give("Hut", player.lookTile);
		Item stick = give("Stick");
		run("click Stick");
		Assert.Contains("dialog: Hut", run("click Hut", "screen"));
		// With the hut's storage open, clicking an inventory item moves it into the hut.
		run("click \"Storage Button\"", "click Stick");
		Assert.Equal(game.hut, stick.location);
		Assert.Empty(errors);
	}

	[Fact]
	public void sleepFromTheMiniMapPassesTheNight()
	{
		newGame();
		// Late on day 1, so that the eight hours of sleep end on day 2.
		game.jumpAheadTime(1200);
		Assert.Contains("dialog: Mini Map Large", run("click \"Mini Map\"", "screen"));
		Assert.Contains("Go to sleep now?", run("click \"Sleep Button\"", "screen"));
		int start = game.gameTime;
		// The eight hours of sleep come to 480 game time units; after 4 seconds the player is
		// asleep, and after 4.8 the player has woken.
		Assert.Contains("dialog: Sleep", run("click \"Button 1\"", "screen"));
		run("wait 4");
		Assert.True(player.isSleeping);
		run("wait 0.8");
		Assert.False(player.isSleeping);
		Assert.Equal(480, game.gameTime - start);
		Assert.Equal(2, game.day);
		Assert.Empty(errors);
	}

	[Fact]
	public void miniMapWalksToCamp()
	{
		newGame();
		Tile camp = Tile.getAt(27, 30);
		// The fire pit makes that tile the camp; the walk ends with the player facing it, not
		// standing on it.
		give("Fire Pit", camp);
		run("click \"Mini Map\"", "click \"Walk To Camp Button\"", "wait 5");
		Assert.Equal(camp, player.lookTile);
		Assert.Empty(errors);
	}

	[Fact]
	public void logReachesTheDevPanel()
	{
		// No game is needed; the dev panel's log colours messages white and warnings yellow, and
		// EndsWith skips what the startup logged before.
		Debug.Log("hello");
		Debug.LogWarning("careful");
		Assert.EndsWith("<color=#FFFFFF>hello</color>\n<color=#FFEB04>careful</color>", Game.instance.devPanel.log.label.text);
	}

	[Fact]
	public void journalShowsYesterdaysStats()
	{
		newGame();
		// The berries are eaten on day 1, and a full day later the journal reports that day.
		give("Berries").consume();
		game.jumpAheadTime(1440);
		JournalDialog.showDialog();
		string screen = run("wait 1", "screen");
		Assert.Contains("Survivor's Journal, Day 1", screen);
		Assert.Contains("CONSUMED Berries: 1", screen);
		Assert.Empty(errors);
	}

	[Fact]
	public void tutorialTipsFollowTheirChain()
	{
		// The same steps as newGame, except Button 1, which turns the tutorial on; the first tip
		// pauses the game.
		run("call MainMenu newGameClicked", "call AvatarScreen chooseButtonClicked", "click \"Button 1\"", "wait 6");
		Assert.Contains("You have washed up on a deserted island.", run("screen"));
		Assert.True(Game.instance.isPaused);
		// Each click on the mask closes the current tip, and the next tip in the chain follows it.
		Assert.Contains("Keep an eye on your nutrition", run("click \"Tutorial Mask\"", "wait 1", "screen"));
		Assert.Contains("Touch the island to walk there.", run("click \"Tutorial Mask\"", "wait 1", "screen"));
		// After the mini map tip the thought bubble suggests a fire pit, with its own tip; touching it starts that task.
		run("click \"Tutorial Mask\"", "wait 3", "click \"Tutorial Mask\"", "tap 29 28", "wait 4", "click \"Tutorial Mask\"", "tap 30 30", "wait 4");
		Assert.Contains("The mini map shows the whole island.", run("screen"));
		Assert.Contains("When you have an idea, a thought bubble appears.", run("click \"Tutorial Mask\"", "wait 3", "screen"));
		// Closing the tip and then touching the bubble starts the suggested Fire Pit task.
		Assert.Contains("Task: Fire Pit", run("click \"Tutorial Mask\"", "click \"Thought Bubble\"", "screen"));
		Assert.Empty(errors);
	}
}

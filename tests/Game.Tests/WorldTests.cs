/*
 * Tests play whole game scenarios on a fresh world: a bow shot, a new day, hunger and thirst, a
 * storm, a tool used up, a fire burning out, winning the game, and a save and load. WorldTest
 * builds the world before each test and supplies helpers to place items, give them to the player
 * and count them by type name. The save test turns tiles, globals, boars, unseen item types and
 * items into one text snapshot and compares it before and after loading.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of the in-game world tests: a new game on the seed-1 island, with the player at (30, 30) facing (30, 29).
/// </summary>
public abstract class WorldTest : GameTest
{
	/// <summary>
	/// xUnit creates a new instance for every test, so newGame runs before each one.
	/// </summary>
	protected WorldTest()
	{
		newGame();
	}

	protected static PlayerCharacter player
	{
		get { return game.player; }
	}

	/// <summary>
	/// A null tile creates an item with no place, which setLocation then puts into a container.
	/// </summary>
	protected static Item put(string name, Tile tile)
	{
		return Item.create(ItemType.find(name), tile);
	}

	/// An item made on the player's tile and picked up as a tap on its icon does.
	protected static Item give(string name)
	{
		Item item = put(name, player.tile);
		// When the inventory is full, the item stays on the player's tile.
		game.ui.dropItem(item);
		return item;
	}

	protected static int count(string name)
	{
		// Counts every item in the world of that type name, wherever it is.
		return Item.allItems.Count(i => i.type.name == name);
	}
}

public class WorldTests : WorldTest
{
	[Fact]
	public void aBowShotKillsTheTargetedBoar()
	{
		give("Bow");
		Item arrow = give("Arrow");
		Animal.create(game.boarTemplate, 28, 30, Animal.Type.BOAR);
		// bowSkill 100 makes the shot hit; at 0 a shot can miss.
		player.bowSkill = 100;
		run("tap 28 30");
		Assert.True(game.ui.shootBowButton.activeSelf);
		run("click \"Shoot Bow Button\"", "wait 1");
		Tile target = Tile.getAt(28, 30);
		Assert.Null(target.animal);
		// The three boars left are the world's others; the killed one is removed.
		Assert.Equal(3, Animal.all.Count);
		Assert.Contains(target.containerItems, i => i.type.name == "Dead Boar");
		// The arrow lands on the target with one use less; without it the bow button goes.
		Assert.Equal(target, arrow.tile);
		// The arrow starts with 3 uses.
		Assert.Equal(2, arrow.uses);
		Assert.False(game.ui.shootBowButton.activeSelf);
		Assert.Empty(errors);
	}

	[Fact]
	public void aNewDayShowsItsNumberAndRespawnsItemsAndBoars()
	{
		Animal.all[0].kill(false);
		int items = Item.allItems.Count;
		// Jumps to one unit past the end of day 1, whatever the current time.
		game.jumpAheadTime(InGame.TIME_UNITS_PER_DAY + 1 - game.gameTime);
		string screen = run("wait 1", "screen");
		Assert.Contains("Day Label: Day 2", screen);
		Assert.Contains("Day Count Label: Day 2", screen);
		Assert.True(Item.allItems.Count > items);
		// The boar killed before the jump is respawned, bringing the count back to three.
		Assert.Equal(3, Animal.all.Count);
		// The day change is already saved to slot 0.
		Assert.Equal(2, GameGlobals.load(0).day);
		Assert.Empty(errors);
	}

	[Fact]
	public void hungerAndThirstGrowWithTimeAndStarvingHurts()
	{
		game.jumpAheadTime(120);
		// 120 units take 10 from nutrition and hydration, 1 per 12 units, so the next 1080 units
		// bring both to 0.
		Assert.Equal(new[] { 90, 90, 100 }, new[] { player.nutrition, player.hydration, player.health });
		game.jumpAheadTime(1080);
		Assert.Equal(new[] { 0, 0 }, new[] { player.nutrition, player.hydration });
		int health = player.health;
		// An hour starving and parched: thirst costs 1 every half hour, hunger 1 every hour.
		game.jumpAheadTime(60);
		Assert.Equal(health - 3, player.health);
		game.jumpAheadTime(5000);
		// After 5000 more units, health stops at 1 rather than 0, and the low-health notice shows.
		Assert.Equal(1, player.health);
		Assert.True(game.ui.lowHealthNotice.activeSelf);
		Assert.Empty(errors);
	}

	[Fact]
	public void aStormFillsContainersAndGrowsPlants()
	{
		Item bottle = put("Plastic Bottle", player.tile);
		Item saltPot = put("Clay Pot", player.tile);
		// One pot holds salt water and the other fresh water, to check how the storm treats each.
		Item.create(ItemType.find("Salt Water"), null).setLocation(saltPot);
		Item freshPot = put("Clay Pot", player.tile);
		Item water = Item.create(ItemType.find("Fresh Water"), null);
		water.setLocation(freshPot);
		// Jumps to one unit past the next storm's start.
		game.jumpAheadTime(game.storm.nextTime + 1 - game.gameTime);
		Tile plant = Tile.getAt(28, 30);
		put("Berry Bush", plant);
		run("wait 5");
		Assert.Equal(1f, game.storm.level);
		Assert.True(game.storm.particles.isPlaying);
		// The empty bottle fills with two fresh waters and the salt pot with four.
		Assert.Equal(new[] { "Fresh Water", "Fresh Water" }, bottle.containerItems.Select(i => i.type.name));
		// Salt water is poured out for fresh; fresh water already in a pot stays.
		Assert.Equal(Enumerable.Repeat("Fresh Water", 4), saltPot.containerItems.Select(i => i.type.name));
		Assert.Contains(water, freshPot.containerItems);
		// A full storm quenches thirst; after six hours it recedes and ends, and the next comes three to eight days later.
		game.jumpAheadTime(360);
		// Nutrition has fallen to 0 over these hours, while hydration is held at 100.
		Assert.Equal(new[] { 0, 100 }, new[] { player.nutrition, player.hydration });
		run("wait 3");
		Assert.Equal(0f, game.storm.level);
		Assert.False(game.storm.particles.isPlaying);
		Assert.InRange(game.storm.nextTime - game.storm.time, 3 * 1440, 8 * 1440);
		// The Berry Bush placed during the storm has grown into a Ripe Berry Bush.
		Assert.Equal("Ripe Berry Bush", plant.obstacle.type.name);
		Assert.Empty(errors);
	}

	[Fact]
	public void aToolUsedUpInARecipeTurnsIntoItsDepletedForm()
	{
		Item bush = put("Ripe Berry Bush", player.lookTile);
		bush.uses = 2;
		Assert.Contains("Berries added to inventory.", craft("Berries", 3));
		Assert.Equal(1, bush.uses);
		// The second harvest starts from Button 1; after it, the bush's last use is gone and it
		// turns back into a plain Berry Bush.
		run("click \"Button 1\"", "wait 3");
		Assert.Equal("Berry Bush", player.lookTile.obstacle.type.name);
		Assert.Equal(2, count("Berries"));
		Assert.Empty(errors);
	}

	[Fact]
	public void aFireBurnsDownToAFirePit()
	{
		Tile tile = player.lookTile;
		put("Medium Fire", tile);
		// A Medium Fire lasts 720 units before it becomes a Small Fire, which lasts 480 more
		// before it becomes a Fire Pit.
		game.jumpAheadTime(719);
		Assert.Equal("Medium Fire", tile.obstacle.type.name);
		game.jumpAheadTime(1);
		Assert.Equal("Small Fire", tile.obstacle.type.name);
		game.jumpAheadTime(480);
		Assert.Equal("Fire Pit", tile.obstacle.type.name);
		Assert.Empty(errors);
	}

	[Fact]
	public void craftingThePhoneHomeWinsTheGame()
	{
		give("Phone");
		string screen = craft("Phone Home", 8);
		Assert.Contains("dialog: Win Screen", screen);
		Assert.Contains("You were rescued on day 1!", screen);
		Assert.False(game.isInProgress);
		// Winning ends the game and saves the rescue day to slot 0.
		Assert.Equal(1, GameGlobals.load(0).rescuedDay);
		Assert.Empty(errors);
	}

	[Fact]
	public void aSavedGameLoadsBackEveryTable()
	{
		Item pouch = give("Small Pouch");
		put("Rock", null).setLocation(pouch);
		Item bottle = put("Plastic Bottle", player.tile);
		put("Fresh Water", null).setLocation(bottle);
		put("Vine", null).setLocation(game.hut);
		Animal.all[0].kill(false);
		game.jumpAheadTime(300);
		game.ui.refreshAllIcons();
		game.save();
		// The snapshot is taken after saving and before leaving the game, and it is compared again
		// after loading.
		string saved = snapshot();
		game.returnToMainMenu();
		Assert.Empty(Item.allItems);
		run("call MainMenu resumeClicked", "click \"Save Slot 0\"");
		// Loading takes a varying number of frames, so frames run until the game is in progress,
		// up to 300.
		for (int i = 0; i < 300 && !game.isInProgress; i++)
		{
			EngineLoop.RunFrame();
		}
		Assert.Equal(saved, snapshot());
		Assert.Empty(errors);
	}

	// Tiles, items, boars and their respawns, the globals and the unseen item types.
	static string snapshot()
	{
		// The ocean item is left out; items are ordered by id and placed by a tile coordinate, the
		// id of the item that holds them, or their location type.
		var items = Item.allItems.Where(i => i != Item.ocean).OrderBy(i => i.id).Select(i => i.id + " " + i.type.name + " "
			+ (i.tile != null ? i.tile.tileCoord.ToString() : i.inItem != null ? "in " + i.inItem.id : i.location?.locationType.ToString())
			+ " " + i.uses + " " + i.bornTime + " " + i.isDiscovered);
		var globals = new object[] { game.gameTime, player.tilePosition, player.moveDir, player.nutrition, player.hydration, player.health,
			player.bowSkill, game.storm.nextTime, Animal.animalsKilled, string.Join(" ", Animal.spawnDays) };
		// Tile terrain values are joined into one string, followed by the globals, then the boars
		// sorted as text so that their order in Animal.all does not matter, then the unseen item
		// types and the items.
		return string.Join("\n", new[] { string.Concat(Tile.all.Select(t => (int)t.terrain)), string.Join(" ", globals) }
			.Concat(Animal.all.Select(a => a.instanceId + " " + a.tilePosition).OrderBy(a => a))
			.Concat(ItemType.getItemTypes().Where(t => t.unseen).Select(t => t.name)).Concat(items));
	}
}

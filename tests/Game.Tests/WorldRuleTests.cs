using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Xunit;

public class MapTests : GameTest
{
	// Seed 8 needs a second try for one landmass; seed 271 finds three on all three tries, and the last try's map is kept.
	[Theory]
	[InlineData(2, 1)]
	[InlineData(8, 1)]
	[InlineData(271, 3)]
	public void anIslandHasLandUnderThePlayerAndACoastAndIsMadeQuickly(int seed, int landmasses)
	{
		for (int i = 0; i < Map.MAPWIDTH * Map.MAPHEIGHT; i++)
		{
			Tile.create(i % Map.MAPWIDTH, i / Map.MAPWIDTH);
		}
		UnityEngine.Random.InitState(seed);
		// Processor time for up to three tries, so that a busy machine does not count.
		TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
		Map.createMap(game.miniMapRenderTexture, game.ui.miniMap);
		double milliseconds = (Process.GetCurrentProcess().TotalProcessorTime - cpu).TotalMilliseconds;
		Assert.True(Tile.getAt(30, 30).isWalkable);
		assertLandmassesWithACoast(landmasses);
		Assert.InRange(milliseconds, 0, 2000);
		Assert.Empty(errors);
	}

	// Walkable tiles fall into that many landmasses; deep water never touches land, and land that touches water is sand.
	static void assertLandmassesWithACoast(int landmasses)
	{
		var reached = new HashSet<Tile>();
		int count = 0;
		foreach (Tile land in Tile.all.Where(t => t.isWalkable && reached.Add(t)))
		{
			count++;
			var todo = new Stack<Tile>(new[] { land });
			while (todo.Count > 0)
			{
				foreach (Tile t in todo.Pop().allAdjacentTiles().Where(a => a.isWalkable && reached.Add(a)))
				{
					todo.Push(t);
				}
			}
		}
		Assert.Equal(landmasses, count);
		foreach (Tile water in Tile.all.Where(t => !t.isDry))
		{
			Assert.All(water.allAdjacentTiles().Where(t => t.isDry), t => Assert.Equal((TileTerrain.SHALLOW_WATER, TileTerrain.SAND), (water.terrain, t.terrain)));
		}
	}
}

public class MovePathTests : WorldTest
{
	[Fact]
	public void aPathGoesAroundObstaclesAndNeverToWaterOrAnEnclosedTile()
	{
		Tile start = player.tile;
		Tile end = Tile.getAt(30, 28);
		put("Boulder", player.lookTile);
		MovePath path = MovePath.find(start, end);
		Assert.Equal(end, path.nodes.Last().tile);
		Tile from = start;
		foreach (PathNode node in path.nodes)
		{
			Assert.Equal(1, from.hexDistanceToTile(node.tile));
			Assert.True(node.tile.getTerrainMovement(false, false) > 0);
			from = node.tile;
		}
		// On uneven ground a cheaper route to a tile already reached still wins.
		Assert.Equal(14f, MovePath.find(Tile.getAt(23, 30), Tile.getAt(16, 32)).nodes.Last().g);
		Assert.Null(MovePath.find(start, Tile.getAt(0, 0)));
		Assert.Null(MovePath.find(start, start));
		foreach (Tile t in end.allAdjacentTiles())
		{
			put("Boulder", t);
		}
		Assert.Null(MovePath.find(start, end));
		// The rings around a tile of either column parity lie that many steps away.
		foreach (Tile centre in new[] { start, Tile.getAt(29, 30) })
		{
			for (int r = 1; r <= 3; r++)
			{
				Assert.All(centre.surroundingTiles(r), t => Assert.Equal(r, Tile.hexDistanceBetweenPoints(centre.tileCoord, t.tileCoord)));
			}
		}
	}
}

public class ItemLocationTests : WorldTest
{
	[Fact]
	public void aFullInventoryFillsItsContainerThenRefuses()
	{
		Item pouch = give("Small Pouch");
		for (int i = 0; i < 5; i++)
		{
			give("Stick");
		}
		Assert.True(game.ui.inventory.isFull);
		List<Item> rocks = Enumerable.Range(0, 4).Select(i => give("Rock")).ToList();
		Assert.All(rocks, r => Assert.Equal(pouch, r.inItem));
		Item vine = give("Vine");
		Assert.Contains("Inventory is full.", run("screen"));
		Assert.Equal(player.tile, vine.tile);
		Assert.Empty(errors);
	}

	[Fact]
	public void liquidsGoOnlyIntoALiquidContainerOfTheSameLiquid()
	{
		Item water = put("Fresh Water", player.tile);
		Item salt = put("Salt Water", player.tile);
		Item bottle = give("Plastic Bottle");
		give("Small Pouch");
		give("Stick");
		run("click \"Inventory Button\"");
		Assert.Contains("Small Pouch cannot hold liquids.", run("drag \"Fresh Water\" \"Small Pouch\"", "screen"));
		run("drag \"Fresh Water\" \"Plastic Bottle\"");
		Assert.Equal(bottle, water.inItem);
		Assert.Contains("Plastic Bottle already contains Fresh Water.", run("drag \"Salt Water\" \"Plastic Bottle\"", "screen"));
		Assert.Equal(player.tile, salt.tile);
		Assert.Contains("Plastic Bottle can only hold liquids.", run("drag Stick \"Plastic Bottle\"", "screen"));
		Assert.Single(bottle.containerItems);
		Assert.Empty(errors);
	}

	[Fact]
	public void aContainerInTheHutKeepsItsContentsOverALoad()
	{
		Item vine = put("Vine", null);
		Item pouch = put("Small Pouch", null);
		pouch.setLocation(game.hut);
		vine.setLocation(pouch);
		game.save();
		game.returnToMainMenu();
		run("call MainMenu resumeClicked", "click \"Save Slot 0\"", "wait 2");
		Assert.Equal("Vine", game.hut.containerItems.Single().containerItems.Single().type.name);
		Assert.Empty(errors);
	}
}

public class RecipeTests : WorldTest
{
	[Fact]
	public void aRecipeIsReadyOnlyWithEveryIngredientInReach()
	{
		give("Rock");
		Item stick = give("Stick");
		// A stick in front of the player is out of reach, one stored in the hut is not; an axe needs a vine, never seen yet.
		stick.setLocation(player.lookTile);
		game.createList.makePossibleBOMList();
		Assert.False(game.createList.possibleItems.Single(p => p.type.name == "Arrow").isReadyToCreate);
		Assert.DoesNotContain(game.createList.possibleItems, p => p.type.name == "Axe");
		stick.setLocation(game.hut);
		Assert.Contains("Arrow added to inventory.", craft("Arrow", 3));
		Assert.Empty(game.hut.containerItems);
		Assert.Equal("Arrow", game.ui.inventory.containerItems.Single().type.name);
		Assert.Empty(errors);
	}

	[Fact]
	public void toolsLoseOnlyTheirRecipesUsesAndIngredientsTurnIntoProducts()
	{
		Item axe = give("Axe");
		Item tree = put("Tree", player.lookTile);
		put("Dead Boar", player.tile);
		game.createList.makePossibleBOMList();
		game.createMeter.createItemNow(new PossibleItem(ItemType.find("Raw Meat"), 0));
		// The product plus the two pieces that the boar turns into; the axe cuts without wear here.
		Assert.Equal(new[] { 0, 3 }, new[] { count("Dead Boar"), count("Raw Meat") });
		Assert.Equal(10, axe.uses);
		game.createMeter.createItemNow(new PossibleItem(ItemType.find("Log"), 0));
		Assert.Equal(new[] { 2, 9, 1 }, new[] { tree.uses, axe.uses, count("Log") });
		Assert.Empty(errors);
	}
}

public class HuntTests : WorldTest
{
	[Fact]
	public void aMissSaysMissedScaresTheBoarAndStillUsesTheArrow()
	{
		give("Bow");
		give("Arrow").uses = 1;
		// A boar on the shore, where many flights would start in shallow water.
		Animal.create(game.boarTemplate, 29, 24, Animal.Type.BOAR);
		Animal boar = Animal.all.Last();
		player.bowSkill = 0;
		run("tap 29 24");
		Assert.Equal(boar, player.selectedAnimal);
		Assert.Contains("Missed", run("click \"Shoot Bow Button\"", "screen"));
		Assert.Contains(boar, Animal.all);
		Assert.NotEqual(Animal.Mood.NORMAL, boar.mood);
		Assert.Equal(0, count("Arrow"));
		Assert.False(game.ui.shootBowButton.activeSelf);
		Assert.Equal(5, player.bowSkill);
		// It runs off over dry land and calms down.
		run("wait 10");
		Assert.Equal(Animal.Mood.NORMAL, boar.mood);
		Assert.NotEqual(Tile.getAt(29, 24), boar.tile);
		// One boxed in by boulders has nowhere to run and stays calm, so that it can act again.
		Animal.create(game.boarTemplate, 26, 31, Animal.Type.BOAR);
		Animal boxed = Animal.all.Last();
		foreach (Tile t in boxed.tile.allAdjacentTiles())
		{
			put("Boulder", t);
		}
		boxed.scare(false);
		Assert.Equal(Animal.Mood.NORMAL, boxed.mood);
		Assert.Empty(errors);
	}
}

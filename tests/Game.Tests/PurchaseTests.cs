using System;
using System.Linq;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTests : MenuTest
{
	/// Buys with those commands: unpaid, the store's failure dialog names the product and nothing is granted;
	/// approved by the test, the game grants it.
	void buy(string productId, string title, Func<bool> isGranted, params string[] commands)
	{
		Assert.Contains("Purchase Failed: | " + title, run(commands.Append("wait 1").Append("screen").ToArray()));
		Assert.False(isGranted());
		run("click \"Close Button\"", "wait 1");
		UnityPurchasing.ApprovePurchaseForTest(productId);
		run(commands.Append("wait 1").ToArray());
		Assert.True(isGranted());
	}

	[Fact]
	public void saveSlotPurchaseUnlocksTheSlotForTheNewGame()
	{
		newGame();
		toMainMenu();
		Assert.Contains("Save Slot 1/Price Label: $0.99", run("call MainMenu newGameClicked", "screen"));
		buy("swap_save_1", "Save Slot 2", () => IAP.hasPurchasedProduct("swap_save_1") && Game.instance.avatarScreen.isShowing, "click \"Save Slot 1\"");
		Assert.Equal(1, SaveSlotScreen.newGameSlot);
		Assert.True(PlayerData.isPurchaser);
		Assert.Empty(errors);
	}

	[Fact]
	public void avatarPurchaseUnlocksTheAvatarAndGoesOn()
	{
		Assert.Contains("Unlock | Alex", run("call MainMenu newGameClicked", "click \"Avatar Button(Clone)#1\"", "screen"));
		buy("swap_avatar_alex", "Alex", () => !AvatarType.find(AvatarTypeId.ALEX).isLocked, "call AvatarScreen chooseButtonClicked");
		Assert.Equal("Alex", game.player.avatarType.name);
		Assert.Contains("Would you like to enable the tutorial?", screen());
		Assert.Empty(errors);
	}

	[Fact]
	public void itemOfferPutsItsItemsOnThePlayersTile()
	{
		newGame();
		// The store rows come first, by name: 10 Bandages, 10 Energy Bars, 3 Bandages, 3 Energy Bars, Time Tiki.
		buy("swap_item_3_energy_bars", "3 Energy Bars", () => Item.allItems.Count(i => i.type.name == "Energy Bar" && i.location == game.player.tile) == 3,
			"click \"Create Button\"", "call CreateList togglePremiumItems True", "click \"Craft Button#3\"");
		Assert.Empty(errors);
	}
}

/*
 * Save slot picker used both to resume a game and to pick where a new game goes. show(bool)
 * validates each slot's save data, then styles all four slots from their stored globals. Used
 * slots show the day and a portrait, and empty slots are disabled in load mode. In new-game mode,
 * slots above 0 stay locked behind a per-slot store product until it is bought. chooseSlot acts on
 * the pick: it starts loading, asks before overwriting, opens the avatar screen for a free or
 * bought slot, or starts a purchase. unlockSlot repeats the click after a slot purchase that was
 * started from this screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Random = UnityEngine.Random;

public class SaveSlotScreen : GameMode
	{
		public const int MAX_SAVE_SLOTS = 4;
		public List<SaveSlot> saveSlots;
		public TextMeshProUGUI headerLabel;

		public static bool hasSaveGame;
		/// <summary>
		/// Stays -1 until a slot is picked in new-game mode.
		/// </summary>
		public static int newGameSlot = -1;
		
		private bool isLoadMode = true;

		public override void show()
		{
			show(false);
		}

		public void show(bool isLoadMode)
		{
			for (int i = 0; i < MAX_SAVE_SLOTS; i++)
			{
				SaveDB.validateSaveData(i);
			}

			headerLabel.text = Localize.text(isLoadMode ? "Choose a save slot to resume." : "Choose a save slot for the new game.");
			// Recomputed on every show from the slots found below.
			hasSaveGame = false;
			
			for (int slotNo = 0; slotNo < MAX_SAVE_SLOTS; slotNo++)
			{
				saveSlots[slotNo].lockIcon.gameObject.SetActive(false);
				saveSlots[slotNo].dayLabel.gameObject.SetActive(false);
				saveSlots[slotNo].characterIcon.gameObject.SetActive(false);
				saveSlots[slotNo].unusedLabel.SetActive(false);
				saveSlots[slotNo].button.enabled = true;
				
				GameGlobals gameGlobals = GameGlobals.load(slotNo);
				// A slot counts as used only when globals exist and day > 0, so day 0 is treated
				// as empty.
				if (gameGlobals != null && gameGlobals.day > 0)
				{
					saveSlots[slotNo].isSlotUsed = true;
					hasSaveGame = true;
					
					saveSlots[slotNo].dayLabel.gameObject.SetActive(true);
					saveSlots[slotNo].setDayLabel(gameGlobals.day, gameGlobals.rescuedDay);
					if (isLoadMode)
					{
						saveSlots[slotNo].background.color = new Color(0.5f, 1f, 1f);
					}
					else
					{
						saveSlots[slotNo].background.color = new Color(1f, 0.25f, 0.25f);
					}
					
					saveSlots[slotNo].characterIcon.sprite = gameGlobals.avatarType.portrait;
					saveSlots[slotNo].characterIcon.gameObject.SetActive(true);
				}
				else
				{
					saveSlots[slotNo].isSlotUsed = false;

					if (isLoadMode)
					{
						saveSlots[slotNo].unusedLabel.SetActive(true);
						saveSlots[slotNo].characterIcon.gameObject.SetActive(false);
						saveSlots[slotNo].dayLabel.gameObject.SetActive(false);
						
						saveSlots[slotNo].background.color = new Color(0.7f, 0.7f, 0.7f);
						saveSlots[slotNo].button.enabled = false;
					}
					else
					{
						string productId = string.Format("swap_save_{0}", slotNo);
						// Slot 0 is always free. For example, slot 2 needs "swap_save_2" to have
						// been purchased.
						if (slotNo > 0 && !IAP.hasPurchasedProduct(productId))
						{
							IAPProduct product = IAPProduct.find(productId);
							// Without a product or store access, the lock still shows but with no
							// price.
							if (product == null || !IAP.canMakePurchases)
							{
								saveSlots[slotNo].priceLabel.gameObject.SetActive(false);
							}
							else
							{
								saveSlots[slotNo].priceLabel.gameObject.SetActive(true);
								saveSlots[slotNo].priceLabel.text = product.price;
							}
							saveSlots[slotNo].background.color = new Color(0.5f, 1f, 1f);
							saveSlots[slotNo].lockIcon.gameObject.SetActive(true);
						}
						else
						{
							saveSlots[slotNo].unusedLabel.SetActive(true);
							saveSlots[slotNo].background.color = new Color(0.5f, 1f, 0.5f);
						}
					}
				}
			}
			
			// Stored after styling. chooseSlot reads this field, so it must be set before the
			// automatic pick below.
			this.isLoadMode = isLoadMode;

			// A new game with no saves skips this screen: slot 0 goes straight to the avatar
			// screen and this object is never activated.
			if (!SaveSlotScreen.hasSaveGame && !isLoadMode)
			{
				chooseSlot(0);
			}
			else
			{
				gameObject.SetActive(true);
			}
		}
		
		private void showAvatarScreen()
		{
			hide();
			Game.instance.avatarScreen.show();
		}
		
		public void doneClicked()
		{
			Sound.play("Button");
			hide();
			Game.instance.mainMenu.show();
		}
		
		public void slotClicked(SaveSlot slot)
		{
			Sound.play("Button");

			int slotNo = saveSlots.IndexOf(slot);
			chooseSlot(slotNo);
		}
		
		private void chooseSlot(int slotNo)
		{
			if (!isLoadMode)
			{
				// Recorded before any confirmation or purchase, so it holds the last slot picked
				// even if that pick is later cancelled.
				SaveSlotScreen.newGameSlot = slotNo;
			}
			string productId = string.Format("swap_save_{0}", slotNo);
			IAPProduct product = IAPProduct.find(productId);
			
			if (isLoadMode)
			{
				Game.instance.StartCoroutine(InGame.instance.loadGame(slotNo));
			}
			else if (saveSlots[slotNo].isSlotUsed)
			{
				// A used paid slot with no purchase record gets one written here, so a slot that
				// holds a save counts as bought from then on.
				if (slotNo > 0 && !IAP.hasPurchasedProduct(productId))
				{
					PlayerPrefs.SetInt(IAP.getPlayerPrefKey(productId), 1);
					PlayerPrefs.Save();
				}
				GenericDialog.showDialog(
					Localize.text("Are you sure you want to overwrite this slot with a new game?"),
					Localize.text("No"), Localize.text("Yes"),
					overwriteSlotConfirm);
			}
			else if (slotNo == 0)
			{
				showAvatarScreen();
			}
			else if (IAP.hasPurchasedProduct(productId))
			{
				showAvatarScreen();
			}
			else if (!IAP.canMakePurchases)
			{
				IAP.showUnreachableDialog();
			}
			else
			{
				product.purchase(this);
			}
		}
		
		private void overwriteSlotConfirm(Dictionary<string, object> args)
		{
			int choice = Common.getValueWithDefault(args, "choice", 0);
			
			if (choice != 1)
			{
				// Chose no to overwrite this slot.
				return;
			}
			
			showAvatarScreen();
		}

		public void unlockSlot(int slotNo)
		{
			// Reacts only when this screen started the purchase. The click is then replayed, so
			// chooseSlot runs again for that slot.
			if (IAP.purchasedFromGameMode == this)
			{
				slotClicked(saveSlots[slotNo]);
			}
		}
	}

/*
 * Runs the in-game HUD. It lays out item icons for the player's tile, follows dragged icons, and
 * resolves where a dropped item goes: trash, the status meters, the inventory, the opened
 * container or the ground. `dropItem` reads and clears `DropTarget.current`, rewrites the target
 * by container rules, checks liquid and space limits, and then calls `setLocation`. Almost every
 * path ends in `refreshAllIcons`, which rebuilds the ground icons, inventory icons and craft list
 * from current item locations. The open container is shared with `Inventory` through
 * `inventory.openedItem`, which several branches read and reset.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class IngameUI : SwitchableUI {

	/// <summary>
	/// Pixel layout for ground icons. Columns are 134 apart, and the negative Y step puts the
	/// second row below the first.
	/// </summary>
	private const int GROUND_ICON_SPACING_X = 134;
	private const	int GROUND_ICON_SPACING_Y = -190;
	private const	int GROUND_ICON_OFFSET_X = 64;
	private const	int GROUND_ICON_OFFSET_Y = -64;

	public RawImage miniMap;
	public DayNightClock dayNightClock;
	public Image playerLocationDot;
	public Transform createButton;
	public Inventory inventory;
	public GameObject inventoryButton;
	public StatusMeters statusMeters;
	public GameObject trashButton;
	public Transform groundItemIconsParent;
	public Transform draggingParent;
	public TextMeshProUGUI dayLabel;
	public GameObject shootBowButton;
	public TextMeshProUGUI bowSkillLabel;
	public GameObject lowHealthNotice;
	public TasksUI tasks;

	/// <summary>
	/// Holds the most recent walking-visibility request, so a delayed coroutine can tell whether a
	/// newer call has superseded it.
	/// </summary>
	private bool lastWalkingVisibility = true;
	private List<EdgeSlider> walkingEdgeSliders;

	public bool didPickUpItem = false;

	public bool isFullyVisible {get; private set;}

	public PlayerCharacter player { get{ return InGame.instance.player; } }

	private void Awake () {
		trashButton.SetActive(false);
		inventory.hide();
		inventory.openedItem = null;
		statusMeters.glow.SetActive(false);
		// The `true` argument includes inactive children. The slider named "Message Slider" is
		// left out, so walking never slides it.
		walkingEdgeSliders = GetComponentsInChildren<EdgeSlider>(true).Where(slider => slider.gameObject.name != "Message Slider").ToList();
		isFullyVisible = true;
	}

	private void Update () {

		// Pulses the map dot's alpha every frame.
		Common.setAlpha(playerLocationDot, (int)Common.pulsateBetween(0.5f, 1.5f, 6f));

		if (Item.touchedItem != null && Item.isDragging) {
			// While an icon is being dragged, it follows the touch point converted into
			// canvas-local UI coordinates.
			Item.touchedItem.transform.localPosition = Common.uiPositionOfScreen(TouchInput.position, Game.instance.uiCamera, InGame.instance.canvasRectTransform);
		}

		statusMeters.updateMeters();
	}

	public void checkForLowHealthNotice () {
		// The warning shows only when health is under 50, the player is not energetic and the
		// inventory is closed. `Inventory.hide` calls this after deactivating itself so that the
		// `isShowing` test sees the closed state.
		lowHealthNotice.SetActive(player.health < 50 && !player.isEnergetic && !inventory.isShowing);
	}

	public void lowHealthClicked () {
		// Adds these four types to the create list's forced entries before opening it under the
		// first-aid title.
		InGame.instance.createList.forcedPossibleItems.Add(ItemType.find("3 Energy Bars"));
		InGame.instance.createList.forcedPossibleItems.Add(ItemType.find("10 Energy Bars"));
		InGame.instance.createList.forcedPossibleItems.Add(ItemType.find("3 Bandages"));
		InGame.instance.createList.forcedPossibleItems.Add(ItemType.find("10 Bandages"));
		InGame.instance.createList.show(Localize.text("Premium First Aid"));
	}

	public void miniMapClicked () {
		MiniMapLarge.showDialog(miniMapCallback);
	}

	private void miniMapCallback(Dictionary<string, object> args){
		string choice = Common.getValueWithDefault(args,"choice",string.Empty);
		// "mainMenu" is the choice `MiniMapLarge` sets from its main-menu button. The game is
		// saved locally before syncing and leaving.
		if(choice == "mainMenu"){
			InGame.instance.save();
			SaveDB.syncToServer();
			InGame.instance.returnToMainMenu();
		}
	}

	public void updateBowVisibility (bool isAnimalSelected) {
		shootBowButton.SetActive(isAnimalSelected);
	}

	public void updateBowSkillLabel () {
		bowSkillLabel.text = string.Format("{0}%", player.bowSkill);
	}

	public void setPlayerLocationDot (Tile tile) {
		playerLocationDot.transform.localPosition = tile.getMiniMapPosition(miniMap);
	}

	public void refreshAllIcons () {
		refreshGroundIcons();
		refreshInventoryIcons();
		InGame.instance.createList.makePossibleBOMList();
	}

	public void refreshInventoryIcons () {
		inventory.refreshIcons();
		inventory.refreshOpenedItemIcons();
	}

	public void refreshGroundIcons () {
		hideGroundIcons();
		showGroundIcons();
	}

	public void hideGroundIcons () {
		var items = groundItemIconsParent.gameObject.GetComponentsInChildren<Item>();
		foreach (var item in items) {
			item.hideIcon();
		}
	}

  private void showGroundIcons () {
		// Wider screens get extra columns. For example, a small device at aspect 1.78 has extra
		// 0.28, and 0.28 / 0.2 floors to 1, so the row limit is 6 + 1 = 7 and `iconsPerRow` is 10.
		// Two rows then give `maxIcons` 20.
		float extra = MobileDevice.aspectRatio - (MobileDevice.isSmall ? 1.5f : 1.33f);
    int maxExtraColumns = Mathf.FloorToInt(extra / (MobileDevice.isSmall ? 0.2f : 0.12f));
		int defaultIconsPerRow = (MobileDevice.isSmall ? 6 : 9);
    int maxIconsPerRow = defaultIconsPerRow + maxExtraColumns;
    int extraIconsPerRow = 3;
    int iconsPerRow = maxIconsPerRow + extraIconsPerRow;
    int maxIcons = iconsPerRow * 2;
    var items = new List<Item>(player.tile.containerItems);
		// The obstacle is inserted at index 0, and then the ocean is inserted before it, so the
		// ocean comes first when both are present.
		if (player.lookTile.hasObstacle) {
			items.Insert(0, player.lookTile.obstacle);
		}
		if (!player.tile.isDry || !player.lookTile.isDry) {
			items.Insert(0, Item.ocean);
		}
		var lumpCounts = new Dictionary<ItemType, int>();
		var lumpByType = new Dictionary<ItemType, Item>();
		// Placement starts at index 1, so column 0 of the first row is never used by an item. The
		// second row starts at index `iconsPerRow` and uses column 0. With 10 per row, index 1
		// sits at x 198, y -64, and index 10 sits at x 64, y -254.
		int index = 1;
    foreach(var item in items) {
      item.canvasGroup.blocksRaycasts = true;
      // Items whose type has `containerSpace` 0 are lumped. Later copies of the same type only
      // raise the count badge on the first copy and get no icon position of their own. Containers
      // are never lumped.
      if (lumpCounts.ContainsKey(item.type)) {
				lumpCounts[item.type]++;
				var lump = lumpByType[item.type];
				lump.createScreenCount.text = lumpCounts[item.type].ToString();
				lump.createScreenCount.gameObject.SetActive(true);
			} else if (index < maxIcons) {
        int x = GROUND_ICON_OFFSET_X + GROUND_ICON_SPACING_X * (index % iconsPerRow);
        int y = GROUND_ICON_OFFSET_Y + ( (index >= iconsPerRow) ? GROUND_ICON_SPACING_Y : 0);
        item.setParent(groundItemIconsParent);
        item.transform.localPosition = new Vector3(x, y);
        item.createScreenCount.gameObject.SetActive(false);
        ++index;
				if (item.type.containerSpace == 0) {
					lumpCounts.Add(item.type, 1);
					lumpByType.Add(item.type, item);
				}
      }
    }
    float targetScale = 1f;
    // `index` ends one past the last placed icon. Above the row limit, the icons and the create
    // button shrink so the widest row fits. For example, 9 placed icons give index 10, so the
    // scale is 7 / 10 = 0.7.
    if (index > maxIconsPerRow) {
      float widestRow = index;
      if (widestRow > iconsPerRow) { widestRow = iconsPerRow; }
      targetScale = maxIconsPerRow / widestRow;
    }
    Common.set2DScale(groundItemIconsParent, targetScale);
    Common.set2DScale(createButton, targetScale);
  }

	public void startDraggingItem (Item item) {
		// The meter glow becomes a drop target only for things that can be eaten or drunk.
		if (item.type.isConsumable || item.isContainerWithLiquid) {
			statusMeters.glow.SetActive(true);
		}
		trashButton.SetActive(true);
		item.createScreenCount.gameObject.SetActive(false);
		// Reparents the icon under the drag layer so it is drawn above the slots while moving.
		item.setParent(draggingParent);
	}

	/// <summary>
	/// Returns false after trashing, consuming, dropping onto its own opened container, or failing
	/// a container or liquid check in the non-ground block. Every other path returns true.
	/// </summary>
	public bool dropItem (Item item, bool isDragging = false) {
		if (isDragging) {
			item.canvasGroup.blocksRaycasts = true;
			item.hideIcon();
		}
		bool didFly = (item.tile != null);
		// An item that belongs to a tile other than the player's is left alone.
		if (didFly && item.tile != player.tile) {
			return true;
		}
		GameObject target = DropTarget.current;
		// Clears the drop target so the next drop cannot reuse it.
		DropTarget.current = null;
		statusMeters.glow.SetActive(false);
		trashButton.SetActive(false);
		ItemLocation newLocation = null;
		Item currentContainingItem = inventory.openedItem;
		bool wasOnGround = false;
		bool wasInPlayerInventory = false;
		Item containingItem = null;
		if (target != null && target.tag == "Item Icon") {
			containingItem = target.GetComponent<Item>();
			// When dropped onto an icon, a non-container inside the inventory redirects the drop
			// to the inventory background. Outside the inventory, it redirects to the opened
			// container's panel if the icon is inside an item, or otherwise to the ground.
			if (containingItem.location is Inventory) {
				if (containingItem.type.containerSpace == 0) {
					containingItem = null;
					target = inventory.background;
				}
			} else if (containingItem.type.containerSpace == 0) {
				if (containingItem.inItem != null) {
					target = inventory.openedItemBG;
				} else {
					target = null;
				}
				containingItem = null;
			}
			// Dropping an icon onto itself cancels the drag. The item then falls through to the
			// return-to-own-area rule below.
			if (containingItem == item) {
				Debug.LogFormat("Trying to drop {0} onto itself.", item.itemNameNoBreaks);
				target = null;
				containingItem = null;
				isDragging = false;
			}
		}
		// When not dragging, the item goes back to the area it already occupies: the inventory
		// background or the opened container panel.
		if (!isDragging) {
			if (item.location is Inventory) {
				target = inventory.background;
			} else if (item.inItem != null) {
				target = inventory.openedItemBG;
			}
		}
		if (target == trashButton) {
			// Containers must be empty before trashing. The opened-container reference is cleared
			// so it does not point at a freed item.
			if (item.itemCount > 0) {
				Message.show(Localize.text("Please empty the {0} first.", item.type.localizedNameNoBreaks));
				refreshAllIcons();
				return true;
			}
			if (inventory.openedItem == item) {
				inventory.openedItem = null;
			}
			Sound.play("Trash");
			item.free();
			refreshAllIcons();
			InGame.instance.createList.makePossibleBOMList();
			return false;
		} else if (target == statusMeters.glow) {
			if (item.type.isConsumable || item.isContainerWithLiquid) {
				if (item.isContainerWithLiquid) {
					// For a liquid container, the first contained item is consumed instead, so
					// drinking empties the container rather than eating it.
					item = item.containerItems[0];
					Tutorial.show("drinkContainer");
				}
				// The first matching refusal wins. A refusal leaves `newLocation` null, which
				// makes the check after the branches return true.
				if (item.type.itemId == 102 && player.isEnergetic) {
					Message.show(Localize.text("You already have extra energy."));
				} else if (item.type.firstAid > 0 && player.health == 100) {
					Message.show(Localize.text("You are not injured."));
				} else if (item.type.filling > 0 && item.type.quenching == 0 && player.nutrition == 100) {
					Message.show(Localize.text("You are not hungry."));
				} else if (item.type.quenching > 0 && item.type.filling == 0 && player.hydration == 100) {
					Message.show(Localize.text("You are not thirsty."));
				} else {
					item.consume();
					refreshAllIcons();
					return false;
				}
			} else {
				Message.show(Localize.text("{0} is not edible.", item.type.localizedNameNoBreaks));
			}
		} else if (target == inventory.background) {
			newLocation = InGame.instance.ui.inventory;
			wasInPlayerInventory = true;
		} else if (target == inventory.openedItemBG) {
			if (item == inventory.openedItem) {
				refreshAllIcons();
				return false;
			}
			newLocation = inventory.openedItem;
		} else if (containingItem != null) {
			newLocation = containingItem;
		} else {
			target = null;
			newLocation = InGame.instance.player.tile;
			wasOnGround = true;
		}
		// A target that resolved to no location, such as a refused consume, just redraws the
		// icons.
		if (newLocation == null && target != null) {
			refreshAllIcons();
			return true;
		}
		// An item on the player's tile dropped on the ground is a pickup. It goes into the opened
		// container, or else the inventory. If the inventory is full or the item is a liquid, the
		// first carried container with room is used, provided its liquid-only flag matches the
		// item; that container is also opened.
		if (item.tile != null && wasOnGround) {
			if (inventory.openedItem != null) {
				newLocation = inventory.openedItem;
			} else {
				newLocation = InGame.instance.ui.inventory;
				wasInPlayerInventory = true;
				if (newLocation.isFull || item.type.isLiquid) {
					if (item.type.canBeInsideContainer) {
						Item container = null;
						for (int i = 0; i < newLocation.itemCount; i++) {
							container = newLocation.containerItems[i];
							if (container.type.containerSpace > 0 && !container.isFull) {
								if (container.type.containsLiquidOnly && item.type.isLiquid || !container.type.containsLiquidOnly && !item.type.isLiquid) {
									inventory.openedItem = container;
									newLocation = container;
									wasInPlayerInventory = false;
									break;
								}
							}
						}
					}
				}
			}
			// Clearing this makes the rest of the method treat the pickup as a move into a
			// container or the inventory, not a ground drop.
			wasOnGround = false;
		}
		// Moving an item to where it already is changes nothing.
		if (item.location == newLocation) {
			refreshAllIcons();
			return true;
		}
		if (!wasOnGround) {
			if (containingItem != null) {
				if (!item.type.canBeInsideContainer) {
					Message.show(Localize.text("{0} cannot be placed inside a {1}.", item.type.localizedNameNoBreaks, containingItem.type.localizedNameNoBreaks));
					refreshAllIcons();
					return false;
				}
				// Blocks putting a container inside an item it already holds.
				if (containingItem.inItem == item) {
					Debug.LogFormat("Trying to drop {0} into a container {1} it's already inside of.", item.itemNameNoBreaks, containingItem.itemNameNoBreaks);
					refreshAllIcons();
					return false;
				}
				if (item.type.isLiquid && !containingItem.type.containsLiquidOnly) {
					Message.show(Localize.text("{0} cannot hold liquids.", containingItem.type.localizedNameNoBreaks));
					refreshAllIcons();
					return false;
				}
				if (!item.type.isLiquid && containingItem.type.containsLiquidOnly) {
					Message.show(Localize.text("{0} can only hold liquids.", containingItem.type.localizedNameNoBreaks));
					refreshAllIcons();
					return false;
				}
				// A liquid container refuses a second, different liquid. The message names its
				// first content.
				if (item.type.isLiquid && !containingItem.canHoldLiquidItemType(item.type)) {
					Message.show(Localize.text("{0} already contains {1}.", containingItem.type.localizedNameNoBreaks, containingItem.containerItems[0].type.localizedNameNoBreaks));
					refreshAllIcons();
					return false;
				}
			} else if (item.type.isLiquid) {
				if (wasInPlayerInventory) {
					Message.show(Localize.text("{0} must be placed in a container.", item.type.localizedNameNoBreaks));
					refreshAllIcons();
					return false;
				}
				// Liquids dropped on the opened-container panel need a visible inventory and an
				// open liquid-only container that accepts this liquid type.
				if (!inventory.isShowing || inventory.openedItem == null) {
					Message.show(Localize.text("Drag and drop the {0} directly onto a valid container.", item.itemNameNoBreaks));
					refreshAllIcons();
					return false;
				}
				if (!inventory.openedItem.type.containsLiquidOnly) {
					Message.show(Localize.text("{0} cannot hold liquids.", inventory.openedItem.type.localizedNameNoBreaks));
					refreshAllIcons();
					return false;
				}
				if (!inventory.openedItem.canHoldLiquidItemType(item.type)) {
					Message.show(Localize.text("{0} already contains {1}.", inventory.openedItem.type.localizedNameNoBreaks, inventory.openedItem.containerItems[0].type.localizedNameNoBreaks));
					refreshAllIcons();
					return false;
				}
			} else if (!wasInPlayerInventory && inventory.openedItem.type.containsLiquidOnly) {
				Message.show(Localize.text("{0} can only hold liquids.", inventory.openedItem.type.localizedNameNoBreaks));
				refreshAllIcons();
				return false;
			}
		}
		if (wasOnGround && item.type.isLiquid) {
			Message.show(Localize.text("{0} cannot be placed directly onto the ground.", item.type.localizedNameNoBreaks));
			refreshAllIcons();
			return true;
		}
		// Full locations fall through to the messages below without moving the item.
		if (!newLocation.isFull) {
			item.setLocation(newLocation);
			// Moving the opened container itself closes it.
			if (item == inventory.openedItem) {
				inventory.openedItem = null;
			}
			if (wasOnGround) {
				Sound.play("Drop Ground");
				item.tileObject.flyToGround();
			} else {
				Sound.play("Drop Inventory");
				didPickUpItem = true;
			}
			// Closes a container that was opened automatically by the pickup scan while the
			// inventory panel is hidden.
			if (inventory.openedItem != null && !inventory.isShowing) {
				inventory.openedItem = null;
			}
			// Carried items can change hunting ability and torch light, so both are recomputed
			// after every successful move.
			player.updateCanHunt();
			player.updateTorchLight();
			refreshAllIcons();
			if (item.type == ItemType.stick) {
				Tutorial.show("axe2");
			}
			Tutorial.show("trash");
			return true;
		}
		if (newLocation == inventory) {
			Message.show(Localize.text("Inventory is full."));
		} else if (newLocation is Item) {
			var itemContainer = newLocation as Item;
			Message.show(Localize.text("{0} is full.", itemContainer.itemNameNoBreaks));
		} else {
			Message.show(Localize.text("Not enough room."));
		}
		refreshAllIcons();
		return true;
	}

	public void show () {
		gameObject.SetActive(true);
		groundItemIconsParent.gameObject.SetActive(true);
	}

	public void hide () {
		gameObject.SetActive(false);
		groundItemIconsParent.gameObject.SetActive(false);
	}

	public IEnumerator setWalkingVisibility (bool shouldShow) {
		lastWalkingVisibility = shouldShow;
		// Stays false for the whole transition. It becomes true only after a show finishes and no
		// later call has replaced it.
		isFullyVisible = false;
		if (shouldShow) {
			// Showing waits one second and gives up if a newer call arrived meanwhile. Hiding
			// starts at once.
			yield return new WaitForSeconds(1f);
			if (lastWalkingVisibility != shouldShow) {
				yield break;
			}
		}
		foreach (EdgeSlider walkingEdgeSlider in walkingEdgeSliders) {
			walkingEdgeSlider.slide(shouldShow);
		}
		if (shouldShow) {
			yield return new WaitForSeconds(0.25f);
			if (lastWalkingVisibility) {
				isFullyVisible = true;
				Tutorial.show("minimap");
			}
		}
	}

	private	void setMeterWidth (Image meter, int width) {
		Common.setWidth(meter.rectTransform, width);
		// Widths of zero or less hide the meter entirely.
		meter.gameObject.SetActive(width > 0);
	}

	public void cleanup () {
		tasks.cleanup();
		didPickUpItem = false;
	}

}

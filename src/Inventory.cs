/*
 * Acts as the player's carried-item location. Its icons fill fixed slots by index, and it tracks
 * one opened container whose contents appear in a separate panel. Assigning `openedItem` moves the
 * yellow highlight, rebuilds the panel and lights the tab over the slot that holds the opened
 * container. Hiding the inventory always clears `openedItem` first, and `IngameUI` reads
 * `isShowing` and `openedItem` when resolving drops.
 */
using UnityEngine;
using UnityEngine.UI;

public class Inventory : ItemLocation {

	public GameObject background; // inventory bg
	public GameObject[] inventorySlots; // all slots
	public GameObject openedItemParent;
	public GameObject openedItemBG; // opened item bg
	public GameObject[] openedItemSlots; // each slot
	public GameObject glow;
	public GameObject[] openedItemTabs;

	private Item _openedItem;
	public Item openedItem {
		get {
			return _openedItem;
		}
		set {
			// Restores the previous opened item's white label and icon and removes its yellow
			// frame before switching.
			if (_openedItem != null) {
				_openedItem.label.color = Color.white;
				_openedItem.icon.color = Color.white;
				_openedItem.yellowFrame.SetActive(false);
			}
			var lastItem = _openedItem;
			_openedItem = value;
			// Null closes the panel and turns off every tab.
			if (value == null) {
				hideOpenedItemIcons();
				openedItemParent.gameObject.SetActive(false);
				foreach (var tab in openedItemTabs) {
					tab.SetActive(false);
				}
			} else {
				_openedItem.label.color = SWAPColor.yellow;
				_openedItem.yellowFrame.SetActive(true);
				if (_openedItem != lastItem && lastItem != null) {
					hideOpenedItemIcons();
				}
				hideOpenedItemIcons();
				// Assigning the current item again still rebuilds its panel.
				showOpenedItemIcons();
				openedItemParent.gameObject.SetActive(true);
			}
		}
	}

	public bool isShowing { get { return gameObject.activeSelf; } }

	public void toggle () {
		if (isShowing) {
			Sound.play("Close Menu");
			hide();
		} else {
			Sound.play("Open Menu");
 			show();
		}
	}

	public void hide () {
		// Clears the opened container before hiding.
		openedItem = null;
		hideIcons();
		gameObject.SetActive(false);
		glow.SetActive(false);
		// Runs after deactivation so the low-health check sees the inventory as closed.
		InGame.instance.ui.checkForLowHealthNotice();
	}

	public void show () {
		// The low-health notice is hidden for as long as the inventory is open.
		InGame.instance.ui.lowHealthNotice.SetActive(false);
		showIcons();
		gameObject.SetActive(true);
		glow.SetActive(true);
	}

	public void refreshIcons () {
		hideIcons();
		showIcons();
	}

	private void hideIcons () {
		foreach (var item in containerItems) {
			item.hideIcon();
		}
	}

	private void showIcons () {
		// Item i goes in slot i, so the item count must not exceed the number of slots.
		for (int i = 0; i < itemCount; i++) {
			var item = containerItems[i];
			item.setParent(inventorySlots[i].transform);
			item.transform.localPosition = Vector3.zero;
			item.createScreenCount.gameObject.SetActive(false);
		}
	}

	public void refreshOpenedItemIcons () {
		if (openedItem == null) {
			return;
		}
		hideOpenedItemIcons();
		showOpenedItemIcons();
	}

	private void hideOpenedItemIcons () {
		var items = openedItemParent.GetComponentsInChildren<Item>(true);
		foreach (var item in items) {
			item.hideIcon();
		}
	}

	private void showOpenedItemIcons () {
		for (int i = 0; i < openedItemSlots.Length; i++) {
			// Only as many slots as the container's capacity are shown. Extra slots stay hidden.
			openedItemSlots[i].SetActive(i < openedItem.type.containerSpace);
			if (i < openedItem.itemCount) {
				var item = openedItem.containerItems[i];
				item.setParent(openedItemSlots[i].transform);
				item.transform.localPosition = Vector3.zero;
				item.createScreenCount.gameObject.SetActive(false);
			}
		}
		// `openedItemTabs` is indexed by inventory slot, so the two arrays must be parallel. Only
		// the tab over the slot holding the opened container is lit.
		for (int i = 0; i < inventorySlots.Length; i++) {
			bool isCurrent = false;
			if (i < InGame.instance.ui.inventory.itemCount) {
				var item = InGame.instance.ui.inventory.containerItems[i];
				isCurrent = openedItem == item;
			}
			openedItemTabs[i].SetActive(isCurrent);
		}
	}

}

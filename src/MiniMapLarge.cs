/*
 * Shows the enlarged map dialog. `init` copies the mini-map texture, places an icon for each
 * mini-map item, builds one legend entry per type with all fires merged into the fire pit, and
 * offers walk-to buttons. Its `args["choice"]` is read by the callback passed to `showDialog`;
 * "mainMenu" is the only value set here besides the empty default. The in-game HUD is hidden while
 * the dialog is open and shown again on close.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class MiniMapLarge : Dialog
{
    public RawImage texture;
    public Image avatarPortrait;
	public GameObject legendBG;
	public Transform legendGrid;
	public GameObject iconTemplate;
	public GameObject legendTemplate;
	public Image playerLocationDot;
	public GameObject darkGlow;
	public GameObject darkGlowWithLegend;
	public DeviceUISwitcher uiSwitcher;
	public GameObject walkToHutButton;
	public GameObject walkToCampButton;
	public Sprite fireIcon;
	public Sprite lemonIcon;
	public Sprite rainTikiIcon;
	public Sprite timeTikiIcon;
	public Sprite hutIcon;

	private List<ItemType> legendTypes = new List<ItemType>();

	private class ItemMapIcon
	{
		public GameObject gameObject;
		public Item item;
		public ItemMapIcon(GameObject gameObject, Item item)
		{
			this.gameObject = gameObject;
			this.item = item;
		}
	}

	public static void showDialog (DialogCallbackDelegate callback)
	{
		Dialogs.instance.show("Mini Map Large", null, callback);
	}

	public override void init ()
	{
		// Starts empty so the callback sees no choice unless the main-menu button sets one.
		args["choice"] = "";

		uiSwitcher.showCurrent();

		avatarPortrait.sprite = InGame.instance.player.avatarType.portrait;
		avatarPortrait.SetNativeSize();

    foreach (Item item in Item.miniMapItems) {
			createMapItemIcon(item);
		}

		texture.texture = InGame.instance.ui.miniMap.texture;

		var hasHut = Item.itemExists(ItemType.find(ItemTypeId.HUT));
		var hasCamp = Item.itemExists(ItemType.smallFire)
							|| Item.itemExists(ItemType.mediumFire)
							|| Item.itemExists(ItemType.largeFire)
							|| Item.itemExists(ItemType.firePit);

		walkToHutButton.SetActive(hasHut);
		// The hut button takes priority. The camp button appears only when there is no hut and at
		// least one fire exists.
		walkToCampButton.SetActive(!hasHut && hasCamp);

		legendBG.SetActive(legendTypes.Count > 0);
		darkGlow.SetActive(legendTypes.Count == 0);
		darkGlowWithLegend.SetActive(legendTypes.Count > 0);

		Sound.play ("Open Menu");

		InGame.instance.ui.hide();
	}

	void Update()
	{
		Common.setAlpha(playerLocationDot, (int)Common.pulsateBetween(0.5f, 1.5f, 6f));
		// Follows the player's tile every frame while the dialog is open.
		playerLocationDot.transform.localPosition = InGame.instance.player.tile.getMiniMapPosition(texture);
		if (isFinishedAnimatingIn) {
			Tutorial.show("sleepButton");
			Tutorial.show("mainMenu");
			if (walkToCampButton.activeSelf) {
				Tutorial.show("walkToCamp");
			}
		}
	}

	public void hide ()
	{
		hide(false);
	}

	public void hide (bool immediate = false)
	{
		// Sleeping passes this dialog to close it immediately. The normal close passes null.
		Dialogs.instance.close(immediate ? this : null);
		InGame.instance.ui.show();
	}

	public void createMapItemIcon (Item item)
	{
		ItemType itemType = item.type;
		Sprite mapSprite = null;
		switch ((ItemTypeId)itemType.itemId) {
			case ItemTypeId.SMALL_FIRE:
			case ItemTypeId.MEDIUM_FIRE:
			case ItemTypeId.LARGE_FIRE:
			case ItemTypeId.FIRE_PIT:
				// All fire sizes share the fire-pit type, so they get a single legend entry.
				itemType = ItemType.firePit;
				mapSprite = fireIcon;
				break;
			case ItemTypeId.RAIN_TIKI_ID:
        mapSprite = rainTikiIcon;
        break;
			case ItemTypeId.TIME_TIKI_ID:
        mapSprite = timeTikiIcon;
        break;
			case ItemTypeId.LEMON_TREE_ID:
        mapSprite = lemonIcon;
        break;
			case ItemTypeId.HUT:
				mapSprite = hutIcon;
				break;
			default:
				// Types without a map sprite are logged and get no icon.
				Debug.LogWarningFormat("Somehow trying to show item {0} on the minimap, but it a sprite isn't defined for it.", itemType.name);
				return;
		}

		GameObject newObject = GameObject.Instantiate(iconTemplate, texture.transform);
		newObject.SetActive(true);
		// Placed as the first child of the map so it draws behind later siblings.
		newObject.transform.SetAsFirstSibling();
		Image newIcon = newObject.GetComponent<Image>();
		newIcon.sprite = mapSprite;
		newIcon.SetNativeSize();
		if (item == null) {
			Debug.LogWarning("item is null");
		} else if (item.tile == null) {
			Debug.LogWarningFormat("item.tile is null for item {0}", item.itemNameNoBreaks);
			// An item with no tile cannot be placed on the map, so its icon is removed.
			GameObject.Destroy(newObject);
			return;
		}
		newObject.transform.localPosition = item.tile.getMiniMapPosition(texture);

		// Only the first item of each type adds a legend entry. Its first label shows the
		// localized type name.
		if (legendTypes.IndexOf(itemType) == -1) {
			legendTypes.Add(itemType);
			newObject = GameObject.Instantiate(legendTemplate, legendGrid);
			newObject.SetActive(true);
			newIcon = newObject.GetComponent<Image>();
			newIcon.sprite = mapSprite;
			newIcon.SetNativeSize();
			var labels = newObject.GetComponentsInChildren<TextMeshProUGUI>(true);
			labels[0].text = itemType.localizedNameNoBreaks;
		}
		legendBG.SetActive(true);
	}

	public void mainMenuButtonClicked ()
	{
		Sound.play("Button");
		args["choice"] = "mainMenu";
		hide();
	}

	public void sleepButtonClicked ()
	{
		Sound.play("Button");
		GenericDialog.showDialog(Localize.text("Go to sleep now?"), Localize.text("No"), Localize.text("Yes"), null, sleepConfirm);
	}

	private void sleepConfirm (Dictionary<string, object> args)
	{
		// Only choice 1 from the confirm dialog sleeps. The map is closed immediately before
		// sleeping starts.
		if (Common.getValueWithDefault(args, "choice", 0) == 1) {
			hide(true);
			InGame.instance.player.sleep(false);
		}
	}

	public void walkToHutButtonClicked ()
	{
		Sound.play("Button");
		Tile tile = null;
		int distance = int.MaxValue;
		// Picks the nearest hut. The first hut found seeds the comparison.
		foreach (Item item in Item.allIndexById.Values) {
			if (item.type.itemId == (int)ItemTypeId.HUT) {
				int newDistance = InGame.instance.player.tile.distanceToTile(item.tile);
				if (tile == null || newDistance < distance) {
					tile = item.tile;
					distance = newDistance;
				}
			}
		}
		hide();
		InGame.instance.tryMoveToTile(tile, true);
	}

	public void walkToCampButtonClicked ()
	{
		Sound.play("Button");
		Tile tile = null;
		var distance = int.MaxValue;
		var fireRank = -1;
		foreach (Item item in Item.allIndexById.Values) {
			// Prefers the highest fire rank, then the nearest fire within that rank. Types with
			// rank -1 are skipped. For example, a rank-2 fire at distance 10 beats a rank-0 fire
			// at distance 2 in either order, because a lower rank fails the `>=` test and a higher
			// rank replaces regardless of distance.
			if (item.type.fireRank > -1 && item.type.fireRank >= fireRank) {
				int newDistance = InGame.instance.player.tile.distanceToTile(item.tile);
				if (tile == null || newDistance < distance || item.type.fireRank > fireRank) {
					tile = item.tile;
					distance = newDistance;
					fireRank = item.type.fireRank;
				}
			}
		}
		hide();
		InGame.instance.tryMoveToTile(tile, true);
	}

}

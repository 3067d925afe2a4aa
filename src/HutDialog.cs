/*
 * Runs the hut screen, which has a main page with sleep, storage and deconstruct and a storage
 * page with two grids. One grid holds the hut's items. The other holds either the root inventory
 * (the player's inventory plus the items on the player's tile) or the contents of an opened
 * container. clickItem moves an item between the two sides or opens a container, and every change
 * calls refreshIcons, which rebuilds both grids from scratch. closeCleanup returns the icons to
 * their normal size and input mode before the regular inventory is redrawn.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HutDialog : Dialog
{
    public GameObject mainContent;

    public GameObject storageContent;

    public GridLayoutGroup hutListGrid;

    public GridLayoutGroup inventoryListGrid;

    public TextMeshProUGUI emptyContainerLabel;

    public TextMeshProUGUI moveToContainerLabel;

    public GameObject containerCloseButton;

    public TextMeshProUGUI inventoryHeaderLabel;

    public Image[] hutBackgrounds;

    /// <summary>
    /// The container whose contents fill the second grid, or null for the root inventory.
    /// </summary>
    private Item inContainer;

    public static HutDialog instance { get; private set; }

    /// <summary>
    /// Returns the hut's own list, not a copy, so sorting it in populateList reorders the hut's
    /// contents.
    /// </summary>
    public static List<Item> hutItems
    {
        get
        {
            return InGame.instance.hut.containerItems;
        }
    }

    public static void showDialog()
    {
        Dialogs.instance.show("Hut");
    }

    public override void init()
    {
        HutDialog.instance = this;
        InGame.instance.ui.inventory.hide();
        this.mainContent.SetActive(true);
        this.storageContent.SetActive(false);
        if (MobileDevice.isSmall)
        {
            Vector2 smallCellSize = new Vector2(114f, 114f);
            this.inventoryListGrid.cellSize = smallCellSize;
            this.hutListGrid.cellSize = smallCellSize;
        }
        this.refreshIcons();
    }

    private void Update()
    {
        foreach (Image image in this.hutBackgrounds)
        {
            image.color = InGame.instance.daylightColor;
        }
        // Tutorial prompts wait until the slide-in has finished and appear only on the main page.
        if (this.isFinishedAnimatingIn && this.mainContent.activeSelf)
        {
            Tutorial.show("hut2", false);
            Tutorial.show("hut3", false);
        }
    }

    public void sleepClicked()
    {
        Sound.play("Button");
        Dialogs.instance.close();
        InGame.instance.player.sleep(true);
    }

    public void storageClicked()
    {
        Sound.play("Button");
        this.mainContent.SetActive(false);
        this.storageContent.SetActive(true);
    }

    public void deconstructClicked()
    {
        Sound.play("Button");
        // While items are stored, only a message is shown. Otherwise a Yes/No prompt passes
        // deconstructConfirm as the pre-close callback (the fifth argument).
        if (InGame.instance.hut.itemCount > 0)
        {
            GenericDialog.showDialog(Localize.text("You must remove all items from the hut before you can deconstruct it."), string.Empty, string.Empty, null, null, true);
        }
        else
        {
            GenericDialog.showDialog(Localize.text("Are you sure you want to deconstruct the {0}?", new object[]
            {
                Localize.text("Hut")
            }), Localize.text("No"), Localize.text("Yes"), null, new DialogCallbackDelegate(this.deconstructConfirm), true);
        }
    }

    /// <summary>
    /// Runs while the Yes/No dialog is still on top, so close(this) removes the hut dialog from
    /// beneath it without a slide-out, and the prompt then closes normally.
    /// </summary>
    private void deconstructConfirm(Dictionary<string, object> args)
    {
        if (Common.getValueWithDefault<int>(args, "choice", 0) != 1)
        {
            return;
        }
        InGame.instance.player.lookTile.obstacle.deconstruct();
        InGame.instance.ui.refreshAllIcons();
        Dialogs.instance.close(this);
    }

    public void closeClicked()
    {
        Sound.play("Button");
        Dialogs.instance.close();
    }

    private void refreshIcons()
    {
        // The static list is cleared and refilled from the open container or the root inventory on
        // every refresh.
        HutDialog.inventoryItems.Clear();
        this.emptyContainerLabel.gameObject.SetActive(false);
        this.containerCloseButton.SetActive(false);
        if (this.inContainer != null)
        {
            this.containerCloseButton.SetActive(true);
            if (this.inContainer.containerItems.Count == 0)
            {
                this.emptyContainerLabel.text = Localize.text("The {0} is empty.", new object[]
                {
                    this.inContainer.type.localizedNameNoBreaks
                });
                this.moveToContainerLabel.text = Localize.text("or touch items in the hut to move into the {0}.", new object[]
                {
                    this.inContainer.type.localizedNameNoBreaks
                });
                this.emptyContainerLabel.gameObject.SetActive(true);
            }
            else
            {
                HutDialog.inventoryItems.AddRange(this.inContainer.containerItems);
            }
        }
        else
        {
            HutDialog.inventoryItems.AddRange(this.getRootInventoryItems());
        }
        // Every icon from both sides is hidden first; populateList then reveals one icon per
        // stackable type.
        List<Item> itemsToHide = new List<Item>(HutDialog.hutItems);
        itemsToHide.AddRange(HutDialog.inventoryItems);
        foreach (Item item in itemsToHide)
        {
            item.hideIcon();
        }
        this.populateList(HutDialog.hutItems, this.hutListGrid.transform);
        this.populateList(HutDialog.inventoryItems, this.inventoryListGrid.transform);
    }

    private void populateList(List<Item> itemsToShow, Transform listParent)
    {
        itemsToShow.Sort(new Comparison<Item>(Item.sortByName));
        Dictionary<ItemType, int> countByType = new Dictionary<ItemType, int>();
        Dictionary<ItemType, Item> firstIconByType = new Dictionary<ItemType, Item>();
        foreach (Item item in itemsToShow)
        {
            item.yellowFrame.SetActive(false);
            item.label.color = Color.white;
            // Example: three items of one type with containerSpace 0 show a single icon labelled
            // 3, and the count appears from the second item on. Containers never enter the
            // dictionaries, so each keeps its own icon.
            if (countByType.ContainsKey(item.type))
            {
                countByType[item.type]++;
                Item firstIcon = firstIconByType[item.type];
                firstIcon.createScreenCount.text = countByType[item.type].ToString();
                firstIcon.createScreenCount.gameObject.SetActive(true);
            }
            else
            {
                // Listed icons act as buttons here, and closeCleanup switches them back to the
                // event trigger.
                item.button.enabled = true;
                item.eventTrigger.enabled = false;
                item.setParent(listParent);
                item.createScreenCount.gameObject.SetActive(false);
                if (item.type.containerSpace == 0)
                {
                    countByType.Add(item.type, 1);
                    firstIconByType.Add(item.type, item);
                }
            }
        }
    }

    public void storageCloseClicked()
    {
        Sound.play("Close Menu");
        this.mainContent.SetActive(true);
        this.storageContent.SetActive(false);
        Tutorial.show("hut4", false);
    }

    public void moveContainerToHut()
    {
        Sound.play("Button");
        this.inContainer.setLocation(InGame.instance.hut);
        this.closeContainer();
        this.hideInventoryItems();
        this.refreshIcons();
    }

    public void closeContainer()
    {
        Sound.play("Close Menu");
        // Steps up to the item that holds the current container, or to the root inventory when
        // that is null, and retitles the list to match.
        this.inContainer = this.inContainer.inItem;
        if (this.inContainer == null)
        {
            this.inventoryHeaderLabel.text = Localize.text("Inventory", new object[0]);
        }
        else
        {
            this.inventoryHeaderLabel.text = this.inContainer.type.localizedNameNoBreaks;
        }
        this.hideInventoryItems();
        this.refreshIcons();
    }

    /// <summary>
    /// An item in the hut goes into the open container (refused with a message if it is full),
    /// otherwise into the inventory, or onto the player's tile when the inventory is full. An item
    /// outside the hut that is a non-liquid container is opened instead of moved. Any other outside
    /// item goes into the hut.
    /// </summary>
    public void clickItem(Item item)
    {
        if (item.location.locationType == ItemLocationType.HUT)
        {
            if (this.inContainer != null)
            {
                if (this.inContainer.isFull)
                {
                    GenericDialog.showDialog(Localize.text("{0} is full.", new object[]
                    {
                        this.inContainer.type.localizedNameNoBreaks
                    }), string.Empty, string.Empty, null, null, true);
                    return;
                }
                item.setLocation(this.inContainer);
            }
            else if (!InGame.instance.ui.inventory.isFull)
            {
                item.setLocation(InGame.instance.ui.inventory);
            }
            else
            {
                item.setLocation(InGame.instance.player.tile);
            }
        }
        else if (item.type.containerSpace > 0 && !item.type.containsLiquidOnly)
        {
            this.inContainer = item;
            this.inventoryHeaderLabel.text = this.inContainer.type.localizedNameNoBreaks;
            this.hideInventoryItems();
        }
        else
        {
            item.setLocation(InGame.instance.hut);
        }
        Sound.play("Drop Hut");
        this.refreshIcons();
    }

    private void hideInventoryItems()
    {
        // Hides the icons of the current list before it is replaced, so items that leave the list
        // do not stay visible.
        foreach (Item item in HutDialog.inventoryItems)
        {
            item.hideIcon();
        }
    }

    private List<Item> getRootInventoryItems()
    {
        // Builds a new list, so callers can extend it without touching the inventory's or the
        // tile's own lists.
        List<Item> list = new List<Item>(InGame.instance.ui.inventory.containerItems);
        list.AddRange(InGame.instance.player.tile.containerItems);
        return list;
    }

    public override void closeCleanup()
    {
        List<Item> allItems = new List<Item>(HutDialog.hutItems);
        allItems.AddRange(this.getRootInventoryItems());
        // Iterates a snapshot because the loop appends each item's nested contents to allItems.
        foreach (Item item in allItems.ToArray())
        {
            allItems.AddRange(Item.getItemsRecursively(item));
        }
        foreach (Item item in allItems)
        {
            item.hideIcon();
            // Restores the 128-pixel size and the non-hut input mode for every item, nested ones
            // included.
            Common.set2DSize(item.transform as RectTransform, 128f);
            item.button.enabled = false;
            item.eventTrigger.enabled = true;
        }
        InGame.instance.ui.refreshAllIcons();
    }

    /// <summary>
    /// Shared across instances and rebuilt by refreshIcons; holds what the second grid currently
    /// lists.
    /// </summary>
    public static List<Item> inventoryItems = new List<Item>();
}

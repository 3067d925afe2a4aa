/*
 * Builds and shows the crafting screen. It first collects every item the player can reach: the
 * current tile, inventory and hut contents, the obstacle being looked at, and the ocean when
 * either tile is not dry. It then walks each item type's recipe alternatives to decide which
 * entries appear and which are ready to craft, after adding purchasable products. show rebuilds
 * the list, creates one icon per entry and sets up the header, cancel-task and deconstruct
 * controls. hidePrivate destroys the icons, resets the forced filters and rebuilds, so the forced
 * fields must be set before show and are cleared on every hide.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class CreateList : GameMode
{
    public PossibleItemScript listItemPrefab;
    public ScrollRect scroller;
    public Transform listParent;
    public GameObject premiumItemsHeader;
    public GameObject uiSmallDevice;
    public GameObject uiTablet;
    public Toggle premiumToggle;
    public GameObject cancelTaskButton;
    public TextMeshProUGUI headerLabel;
    public GameObject deconstructButton;
    public TextMeshProUGUI deconstructLabel;
    /// <summary>
    /// On small non-widescreen devices these are hidden; otherwise they show the player's avatar
    /// portrait at native size.
    /// </summary>
    public Image[] avatarImages;

    /// <summary>
    /// Filled by buildAvailableItemsList with containers and, recursively, their contents.
    /// </summary>
    [NonSerialized]
    public List<Item> availableItems = new List<Item>();
    /// <summary>
    /// Incremented once per Item object added, so it counts entries, not any quantity field on the
    /// item.
    /// </summary>
    [NonSerialized]
    public Dictionary<ItemType, int> availableItemsCount = new Dictionary<ItemType, int>();
    [NonSerialized]
    public List<PossibleItem> possibleItems = new List<PossibleItem>();
    /// <summary>
    /// When set, only recipes that use this type as an ingredient are listed, and the header and
    /// deconstruct button refer to it.
    /// </summary>
    [NonSerialized]
    public ItemType forcedBOMItemType;
    /// <summary>
    /// When non-empty, only these types get the ingredient check, the tutorials and premium header
    /// are suppressed, and products are listed only if contained here.
    /// </summary>
    [NonSerialized]
    public List<ItemType> forcedPossibleItems = new List<ItemType>();
    /// <summary>
    /// -1 allows every recipe of the forced type; another value narrows to that recipe index, and
    /// only when exactly one type is forced.
    /// </summary>
    [NonSerialized]
    public int forcedPossibleItemBomIndex = -1;

    private List<PossibleItemScript> possibleItemIcons = new List<PossibleItemScript>();
    private bool isShowingPremiumItems;
    private bool didTrackShowingPremiumItems;

    void Awake()
    {
        this.uiSmallDevice.SetActive(MobileDevice.isSmall);
        this.uiTablet.SetActive(!MobileDevice.isSmall);

        // The prefab is a template for cloning, so it is hidden to keep it from appearing as an
        // entry itself.
        this.listItemPrefab.gameObject.SetActive(false);
        foreach (Image avatarImg in this.avatarImages)
        {
            if (MobileDevice.isSmall && !MobileDevice.isWidescreen)
            {
                avatarImg.gameObject.SetActive(false);
            }
            else
            {
                avatarImg.sprite = InGame.instance.player.avatarType.portrait;
                avatarImg.SetNativeSize();
            }
        }
    }

    void Update()
    {
        // Tutorials run only in normal browsing; axe3 is shown once a small fire exists but no axe
        // does.
        if (this.forcedPossibleItems.Count == 0)
        {
            Tutorial.show("createScreen1", false);
            Tutorial.show("createScreen2", false);
            Tutorial.show("createScreen3", false);

            if (!Item.itemExists(ItemType.axe) && Item.itemExists(ItemType.smallFire))
                Tutorial.show("axe3", false);
        }
    }

    public override void show()
    {
        // An empty header means no custom header text is shown.
        this.show(string.Empty);
    }

    public void show(string headerText)
    {
        // Rebuilt on each show so the list reflects the player's current surroundings.
        this.makePossibleBOMList();

        Sound.play("Open Menu");

        // The premium header appears only in unforced browsing and never alongside a deconstruct
        // offer.
        this.premiumItemsHeader.SetActive(this.forcedPossibleItems.Count == 0 &&
                                          (this.forcedBOMItemType == null || !this.forcedBOMItemType.canDeconstruct));

        // Sorted before icons are created, so their on-screen order follows the sort.
        this.possibleItems.Sort(PossibleItem.sortForCreateList);
        foreach (var possibleItem in this.possibleItems)
        {
            var itemIcon = Common.createItemForLayout<PossibleItemScript>(this.listItemPrefab, this.possibleItemIcons);
            itemIcon.init(possibleItem);

            // Each icon takes the deconstruct button's index, pushing the button down: button at
            // 0, first icon to 0 (button 1), second icon to 1 (button 2), so icons keep sorted
            // order and the button stays last.
            itemIcon.transform.SetSiblingIndex(this.deconstructButton.transform.GetSiblingIndex());
        }

        // 1 is the top of a ScrollRect, so every opening starts scrolled to the top.
        this.scroller.verticalNormalizedPosition = 1;

        this.headerLabel.gameObject.SetActive(false);
        // The cancel option needs exactly one forced type with an active task; in that branch the
        // header stays hidden.
        if (this.forcedPossibleItems.Count == 1 &&
            InGame.instance.ui.tasks.hasActiveTaskForItem(this.forcedPossibleItems[0]))
        {
            this.cancelTaskButton.SetActive(true);

            if (this.forcedPossibleItems[0].itemId == (int)ItemTypeId.FIRE_PIT)
            {
                Tutorial.show("firePitTask", false);
            }
        }
        else
        {
            this.cancelTaskButton.SetActive(false);

            // A forced ingredient's header takes precedence over the caller's headerText.
            if (this.forcedBOMItemType != null)
            {
                this.headerLabel.text =
                    Localize.text("Crafting Options For <color=yellow>{0}</color>",
                        this.forcedBOMItemType.localizedNameNoBreaks);
                this.headerLabel.gameObject.SetActive(true);
            }
            else if (headerText != string.Empty)
            {
                this.headerLabel.text = headerText;
                this.headerLabel.gameObject.SetActive(true);
            }
        }

        if (this.forcedBOMItemType != null && this.forcedBOMItemType.canDeconstruct)
        {
            this.deconstructLabel.text =
                Localize.text("Deconstruct this <color=yellow>{0}</color> and recover the items used to build it.",
                    this.forcedBOMItemType.localizedNameNoBreaks);
            this.deconstructButton.SetActive(true);
        }
        else
        {
            this.deconstructButton.SetActive(false);
        }

        // The world view is hidden while the menu is open; hidePrivate turns it back on.
        InGame.instance.worldContents.SetActive(false);

        gameObject.SetActive(true);
    }

    public override void hide()
    {
        this.hidePrivate(true);
    }

    public void hideQuietly()
    {
        this.hidePrivate(false);
    }

    private void hidePrivate(bool playSound)
    {
        // Icons are destroyed from the front until none remain, leaving the list empty for the
        // next show.
        while (this.possibleItemIcons.Count > 0)
        {
            Destroy(this.possibleItemIcons[0].gameObject);
            this.possibleItemIcons.RemoveAt(0);
        }

        // Resetting and rebuilding here leaves possibleItems and the task refresh reflecting the
        // unforced view after the screen closes.
        if (this.forcedPossibleItems.Count > 0 || this.forcedBOMItemType != null)
        {
            this.forcedBOMItemType = null;
            this.forcedPossibleItems.Clear();
            this.forcedPossibleItemBomIndex = -1;

            this.makePossibleBOMList();
        }

        InGame.instance.worldContents.SetActive(true);

        if (playSound)
            Sound.play("Close Menu");

        gameObject.SetActive(false);
        InGame.instance.show();
    }

    public void deconstructItem()
    {
        // Acts on the obstacle of the tile the player looks at, not on forcedBOMItemType directly.
        InGame.instance.player.lookTile.obstacle.deconstruct();
        this.hide();
    }

    public void cancelTask()
    {
        // Reads the forced type before hide, because hide clears forcedPossibleItems.
        InGame.instance.ui.tasks.destroyTaskForItem(this.forcedPossibleItems[0], true);
        this.hide();

        Message.show(Localize.text("Task Cancelled"));
    }

    public void togglePremiumItems(bool isOn)
    {
        // Without purchase support, switching on shows a dialog and resets the toggle to off;
        // switching off does nothing.
        if (!IAP.canMakePurchases)
        {
            if (isOn)
            {
                IAP.showUnreachableDialog();
                this.premiumToggle.SetValue(false);
            }
            return;
        }

        this.isShowingPremiumItems = isOn;

        if (this.isShowingPremiumItems && !this.didTrackShowingPremiumItems)
        {
            Analytics.CustomEvent("showPremiumItems", Game.instance.getInfoForAnalytics());
            this.didTrackShowingPremiumItems = true;
        }

        Debug.Log("togglePremium: " + this.isShowingPremiumItems);

        // Hide then show rebuilds with the new flag; hide also clears any forced filters, and the
        // toggle value is restored afterwards.
        this.hide();
        this.show();
        this.premiumToggle.SetValue(isOn);
    }

    public void makePossibleBOMList()
    {
        possibleItems.Clear();

        List<ItemType> itemTypes = ItemType.getItemTypes();

        // Reachable items are gathered first, which also marks their types as seen before the
        // unseen-ingredient check below.
        buildAvailableItemsList();

        foreach (var itemType in ItemType.getPurchasableItems())
        {
            IAPProduct product = itemType.product;

            // Limit-one obstacles that already exist are skipped. Otherwise a product shows if it
            // is purchasable while browsing unforced with premium on, or if it is explicitly
            // forced, even when the toggle is off.
            bool shouldShowIapProduct = (!itemType.isObstacle || !itemType.product.isLimitOne ||
                                         !Item.itemExists(itemType))
                                        && (product.canPurchase && this.forcedPossibleItems.Count == 0 &&
                                            this.isShowingPremiumItems || this.forcedPossibleItems.Contains(itemType));

            if (shouldShowIapProduct)
            {
                // Index -1 marks a purchase entry rather than a recipe, and such entries are
                // always ready.
                PossibleItem possibleItem = new PossibleItem(itemType, -1);
                possibleItem.isReadyToCreate = true;
                this.possibleItems.Add(possibleItem);
            }
        }

        // Fire existence is computed once and reused for every recipe check.
        bool smallFireExists = Item.itemExists(ItemType.smallFire);
        bool mediumFireExists = Item.itemExists(ItemType.mediumFire);
        bool largeFireExists = Item.itemExists(ItemType.largeFire);

        foreach (ItemType type in itemTypes)
        {
            // Once rescuedDay is above 0, the phone-home recipes are no longer offered.
            if (type.itemId == (int)ItemTypeId.PHONE_HOME_ID && InGame.instance.rescuedDay > 0)
                continue;

            // Each bomSet entry is an alternative recipe and yields its own entry with index i.
            for (int i = 0; i < type.bomSet.Count; i++)
            {
                if (this.isInvalidFireItem(type, i, smallFireExists, mediumFireExists, largeFireExists))
                    continue;

                List<BOMItem> bomItems = type.bomSet[i].items;

                bool partOfBOMTree = false;
                bool hasRequiredItems = true;
                bool isForcedPossibleItem = this.forcedPossibleItems.Contains(type);

                if (this.forcedPossibleItems.Count == 1 && this.forcedPossibleItemBomIndex > -1)
                    isForcedPossibleItem &= (this.forcedPossibleItemBomIndex == i);

                // Check if any requirements are unseen items, and therefore entirely unavailable
                bool hasRequirementUnseen = false;
                foreach (BOMItem bomItem in bomItems)
                {
                    if (!bomItem.isDummy && bomItem.type.unseen)
                    {
                        hasRequirementUnseen = true;
                        break;
                    }
                }

                if (hasRequirementUnseen)
                {
                    continue;
                }

                // With a forced ingredient, recipes not using that type are dropped before any
                // availability check.
                if (this.forcedBOMItemType != null)
                {
                    foreach (BOMItem bomItem in bomItems)
                    {
                        if (bomItem.type == this.forcedBOMItemType)
                        {
                            partOfBOMTree = true;
                            break;
                        }
                    }

                    if (!partOfBOMTree)
                        continue;
                }

                // Dummy ingredients are ignored. Ready needs every ingredient's availableCount at
                // least its quantity; listing needs any ingredient above zero. E.g. 2 sticks and 1
                // rock needed with 1 stick and 0 rocks: listed, not ready.
                if (this.forcedPossibleItems.Count == 0 || isForcedPossibleItem)
                {
                    foreach (BOMItem bomItem in bomItems)
                    {
                        if (bomItem.isDummy)
                            continue;
                        if (bomItem.type.availableCount < bomItem.quantity)
                            hasRequiredItems = false;
                        if (bomItem.type.availableCount > 0)
                            partOfBOMTree = true;
                    }

                    // Forced types are listed even when none of their ingredients are at hand.
                    partOfBOMTree |= isForcedPossibleItem;

                    // Through day 3 the fire pit is always listed, even with no ingredients.
                    if (InGame.instance.day <= 3)
                        partOfBOMTree |= (type.itemId == (int)ItemTypeId.FIRE_PIT);
                }

                if (partOfBOMTree)
                {
                    PossibleItem possibleItem = new PossibleItem(type, i);

                    if (hasRequiredItems)
                        possibleItem.isReadyToCreate = true;
                    this.possibleItems.Add(possibleItem);
                }
            }
        }

        // Task display is refreshed after the list is rebuilt.
        InGame.instance.ui.tasks.refresh();
    }

    private bool isInvalidFireItem(ItemType type, int bomIndex, bool smallFireExists, bool mediumFireExists,
        bool largeFireExists)
    {
        // A non-fire recipe using a small fire stays valid when no fires exist, but is invalid
        // once only a medium or large fire exists.
        if (type.bomHasItemType(bomIndex, ItemType.smallFire))
        {
            // If this item uses a small fire and it is a fire itself, then it is invalid until a small fire exists.
            if (type.isFire && !smallFireExists)
                return true;

            if (!smallFireExists)
            {
                if (mediumFireExists || largeFireExists)
                    return true;
            }
        }

        // Any recipe using a medium fire is hidden until a medium fire exists.
        if (type.bomHasItemType(bomIndex, ItemType.mediumFire))
        {
            // If this item uses a medium fire and it is a fire itself, then it is invalid until a medium fire exists.
            if (type.isFire && !mediumFireExists)
                return true;

            if (!mediumFireExists)
            {
                return true;
            }
        }

        if (type.bomHasItemType(bomIndex, ItemType.largeFire))
        {
            if (!largeFireExists)
                return true;
        }

        return false;
    }

    private void addToAvailableItems(ItemLocation itemLocation)
    {
        // Locations without containers contribute nothing.
        if (itemLocation.containerItems == null)
            return;

        foreach (Item item in itemLocation.containerItems)
        {
            // Items with a positive itemCount are searched recursively, and each item is also
            // added itself, so a container and its contents are both available.
            if (item.itemCount > 0)
            {
                this.addToAvailableItems(item);
            }

            this.addAvailableItem(item);
        }
    }

    private void addAvailableItem(Item item)
    {
        if (!this.availableItemsCount.ContainsKey(item.type))
            this.availableItemsCount.Add(item.type, 0);
        this.availableItemsCount[item.type]++;
        this.availableItems.Add(item);
    }

    public void buildAvailableItemsList()
    {
        PlayerCharacter player = InGame.instance.player;

        // Cleared first, so any early return below leaves both collections empty.
        this.availableItems.Clear();
        this.availableItemsCount.Clear();

        if (player.tile == null)
        {
            Debug.LogWarning("CreateList.buildAvailableItemsList: player.tile is null");
            return;
        }

        if (player.lookTile == null)
        {
            Debug.LogWarning("CreateList.buildAvailableItemsList: player.lookTile is null");
            return;
        }

        if (InGame.instance == null)
        {
            Debug.LogWarning("CreateList.buildAvailableItemsList: InGame.instance is null");
            return;
        }

        if (InGame.instance.ui == null)
        {
            Debug.LogWarning("CreateList.buildAvailableItemsList: InGame.instance.ui is null");
            return;
        }

        if (InGame.instance.hut == null)
        {
            Debug.LogWarning("CreateList.buildAvailableItemsList: InGame.instance.hut is null");
            return;
        }

        // Sources are read in this order: tile, inventory, then hut.
        this.addToAvailableItems(player.tile);
        this.addToAvailableItems(InGame.instance.ui.inventory);
        this.addToAvailableItems(InGame.instance.hut);

        // The looked-at obstacle itself counts as an available ingredient.
        if (player.lookTile.hasObstacle)
        {
            if (player.lookTile.obstacle == null)
            {
                Debug.LogWarning("CreateList.buildAvailableItemsList: player.lookTile.obstacle is null.");
            }
            else
            {
                this.addAvailableItem(player.lookTile.obstacle);
            }
        }

        // The ocean is added once if either the standing or looked-at tile is wet.
        if (!player.tile.isDry || !player.lookTile.isDry)
        {
            if (Item.ocean == null)
            {
                Debug.LogWarning("CreateList.buildAvailableItemsList: Item.ocean is null.");
            }
            else
            {
                this.addAvailableItem(Item.ocean);
            }
        }

        bool possiblyChangedUnseenStatus = false;
        foreach (Item item in this.availableItems)
        {
            if (item == null)
            {
                Debug.LogWarning("CreateList.buildAvailableItemsList: item is null in foreach.");
                continue;
            }

            if (item.type == null)
            {
                Debug.LogWarning("CreateList.buildAvailableItemsList: item.type is null in foreach.");
                continue;
            }

            // Reaching an item marks its type seen, and the shared unseen data is updated only
            // when at least one type changed.
            if (item.type.unseen)
            {
                item.type.unseen = false;
                possiblyChangedUnseenStatus = true;
            }
        }

        if (possiblyChangedUnseenStatus)
        {
            ItemType.updateUnseenData();
        }
    }

    public void cleanup()
    {
        // Only the forced list and the analytics flag are reset, so the premium-items event can be
        // sent again.
        this.forcedPossibleItems.Clear();
        this.didTrackShowingPremiumItems = false;
    }
}

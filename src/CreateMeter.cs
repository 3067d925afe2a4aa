/*
 * Runs the player's crafting of one recipe, from the first click to the finished item. createItem
 * picks the recipe's path: a purchase, an instant build, or the showMeter coroutine, which fills
 * the radial meter and advances game time before it calls createItemNow. When a recipe uses a
 * liquid container, loose liquids are first lifted out onto the player's tile and recorded in
 * liquidOriginalContainers. createItemNow spends the ingredients, spawns the results, then puts
 * every liquid on the tile back into a container, trying its original one first. cancelCreateItem
 * sets a flag that the running meter reads, and the meter then returns every recorded liquid to
 * its container.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System.Linq;
using TMPro;
using UnityEngine;

public class CreateMeter : MonoBehaviour {
    public Image background;
    public DayNightClock dayNightClock;
    public GameObject meterParent;
    public Image meterRadial;
    public TextMeshProUGUI label;
    public Image icon;
    public Image iconRadial;
    public GameObject timeTikiTip;
    public GameObject cancelButton;

    /// <summary>
    /// Maps each liquid lifted onto the player's tile to the container it was in. It is cleared at
    /// the start of every createItem. Entries are removed once a liquid is consumed or put back in
    /// a container, so what is left on cancel is exactly what must be restored.
    /// </summary>
    private Dictionary<Item, Item> liquidOriginalContainers = new Dictionary<Item, Item>();

    /// <summary>
    /// Set once a Time Tiki item is created. It shortens the meter's time throttle, hides the tip
    /// and the cancel button, and, if it flips during a meter, ends that meter early.
    /// </summary>
    [System.NonSerialized]
    public bool hasTimeTiki;
    /// <summary>
    /// Both describe the build in progress. showMeter sets them and resets them to null and 0 when
    /// the meter closes; its startGameTime parameter takes such a start time to resume a build part
    /// way through.
    /// </summary>
    [System.NonSerialized]
    public PossibleItem createMeterPossibleItem;
    /// <summary>
    /// Kept so the "create another" dialog callback knows which recipe to repeat.
    /// </summary>
    [System.NonSerialized]
    public PossibleItem lastCreatedPossibleItem;
    [System.NonSerialized]
    public int createMeterStartTime;
    /// <summary>
    /// Raised by cancelCreateItem and read at the end of each meter frame; showMeter clears it when
    /// it finishes.
    /// </summary>
    bool didCancel;

    /// <summary>
    /// The meter is on screen exactly while a timed build runs, so its visibility serves as the
    /// busy flag; waitUntilNotBusy polls it once per frame.
    /// </summary>
    public bool isBusy {
        get { return meterParent.activeSelf; }
    }

    public IEnumerator waitUntilNotBusy() {
        while (isBusy) {
            yield return null;
        }
    }

    static PlayerCharacter player {
        get { return InGame.instance.player; }
    }

    public void createItem(PossibleItem createItem) {
        InGame.instance.player.thoughtBubble.hide();
        liquidOriginalContainers.Clear();

        // Only non-dummy ingredients whose type is a liquid container count; obstacles and types
        // with no BOM sets never lift liquids.
        bool containerUsedInBOM = false;
        if (!createItem.type.isObstacle && createItem.type.bomSet.Count > 0) {
            foreach (var bomItem in createItem.type.bomSet[createItem.bomSetIndex].items) {
                if (!bomItem.isDummy && bomItem.type.isLiquidContainer) {
                    containerUsedInBOM = true;
                    break;
                }
            }
        }

        // Liquids outside the hut are moved out of their containers so those containers can be
        // spent as ingredients. Dictionary.Add cannot see a duplicate here because the map was
        // cleared above.
        if (containerUsedInBOM) {
            foreach (var availableItem in InGame.instance.createList.availableItems) {
                if (availableItem.type.isLiquid && availableItem.location != Game.instance.inGame.hut) {
                    liquidOriginalContainers.Add(availableItem, availableItem.inItem);
                    availableItem.setLocation(player.tile);
                }
            }
        }

        if (!validateObstacle(createItem)) {
            return;
        }

        ItemType itemType = createItem.type;
        InGame.instance.ui.tasks.destroyTaskForItem(itemType, false);

        // A product type with bomSetIndex -1 is bought rather than built; when purchases are
        // unavailable nothing happens at all.
        if (itemType.product != null && createItem.bomSetIndex == -1) {
            if (IAP.canMakePurchases) {
                createItem.purchase();
            }

            return;
        }

        var minutesToCreate = itemType.bomSet[createItem.bomSetIndex].minutesToCreate;

        // A zero-minute recipe skips the meter and is created in the same frame.
        if (minutesToCreate == 0) {
            createItemNow(createItem);
        } else {
            StartCoroutine(showMeter(createItem));
        }
    }

    /// <summary>
    /// Non-obstacles pass unchanged. For an obstacle it sets createItem.tile, starting from the
    /// tile the player faces, and returns false with a message when no legal tile is found.
    /// </summary>
    public static bool validateObstacle(PossibleItem createItem) {
        ItemType itemType = createItem.type;
        if (itemType.isObstacle) {
            createItem.tile = player.lookTile;

            bool canSkipFindTile = false;

            // If the obstacle already on the look tile is one of the recipe's ingredients, the
            // build replaces it in place: no search runs and the later "in the way" check is
            // skipped.
            if (createItem.tile.hasObstacle && createItem.bomSetIndex > -1) {
                foreach (BOMItem bomItem in itemType.bomSet[createItem.bomSetIndex].items) {
                    if (bomItem.type == createItem.tile.obstacle.type) {
                        canSkipFindTile = true;
                        break;
                    }
                }
            }

            // A water barrier always searches for a nearby inland tile; other types search only
            // when the look tile isn't clear for them.
            if (!canSkipFindTile) {
                if (itemType.itemId == (int)ItemTypeId.WATER_BARRIER_ID) {
                    createItem.tile = createItem.tile.findNearbyInlandTile();
                } else if (!createItem.tile.isClearToBuild(itemType)) {
                    createItem.tile = createItem.tile.findNearbyEmptyTile(itemType);
                }
            }

            // A failed search falls back to the look tile, so the checks below report the specific
            // reason.
            if (createItem.tile == null) {
                createItem.tile = player.lookTile;
            }

            if (itemType.createOnLand && createItem.tile.isDry == false) {
                createItem.tile = createItem.tile.findNearbyEmptyTile(itemType);

                if (createItem.tile == null) {
                    Message.show(Localize.text("{0} cannot be created in water.", itemType.localizedNameNoBreaks));
                    return false;
                }
            }

            // Items not built on land are refused on dry tiles, and tile is reset to null.
            if (!itemType.createOnLand && createItem.tile.isDry) {
                createItem.tile = null;
                Message.show(Localize.text("{0} can only be created in water.", itemType.localizedNameNoBreaks));
                return false;
            }

            if (createItem.tile.itemCount > 0) {
                createItem.tile = null;
                Message.show(Localize.text("Items are in the way."));
                return false;
            }

            if (createItem.tile.hasObstacle && !canSkipFindTile) {
                Message.show(Localize.text("{0} is in the way.", createItem.tile.obstacle.type.localizedNameNoBreaks));
                createItem.tile = null;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// startGameTime 0 starts a new build; a nonzero value resumes one begun at that game time.
    /// </summary>
    public IEnumerator showMeter(PossibleItem createItem, int startGameTime = 0) {
        string sound = createItem.type.bomSet[createItem.bomSetIndex].createSound;
        // Recipes with an empty createSound fall back to the generic sound.
        if (sound == string.Empty) {
            sound = "Create Item Generic";
        }
        Sound.play(sound);

        var bomSetIndex = createItem.bomSetIndex;
        label.text = createItem.type.localizedName;
        createMeterPossibleItem = createItem;
        createMeterStartTime = startGameTime == 0 ? InGame.instance.gameTime : startGameTime;
        InGame.instance.ui.hide();
        icon.sprite = iconRadial.sprite = createItem.type.sprite;
        meterRadial.fillAmount = iconRadial.fillAmount = 0f;
        meterParent.SetActive(true);
        timeTikiTip.SetActive(false);
        var isUsingPhone = createItem.type.itemId == (int)ItemTypeId.PHONE;

        // craftSpeed 100 gives a multiplier of 1.0. craftSpeed 120 gives 0.01 × (100 − 20) = 0.8,
        // so a 30-minute recipe becomes RoundToInt(24) = 24 minutes.
        var speedMultiplier = 0.01f * (100 - (InGame.instance.player.avatarType.craftSpeed - 100));
        var minutesToCreate = Mathf.RoundToInt(speedMultiplier * createItem.type.bomSet[bomSetIndex].minutesToCreate);
        // Cancelling is offered only for builds of 10 or more minutes, when no Time Tiki is owned
        // and the item isn't the phone. The Time Tiki tip additionally needs purchases and a day
        // past 3, and it springs in from zero scale.
        if (minutesToCreate >= 10 && !hasTimeTiki && !isUsingPhone) {
            if (IAP.canMakePurchases && InGame.instance.day > 3) {
                Common.set2DScale(timeTikiTip.transform, 0f);
                timeTikiTip.SetActive(true);
                iTween.ScaleTo(timeTikiTip, iTween.Hash("scale", Vector3.one, "time", 1f, "easetype", iTween.EaseType.easeOutElastic, "islocal", true));
            }
            cancelButton.SetActive(true);
        } else {
            cancelButton.SetActive(false);
        }

        if (!isUsingPhone) {
            // The throttle is 0.5 / 2 = 0.25 normally and 0.5 / 40 = 0.0125 with a Time Tiki; it
            // is set back to 0.5 when the meter ends. The phone leaves it unchanged.
            InGame.instance.timeThrottle = 0.5f / (hasTimeTiki ? 40f : 2f);
        }

        float meterTime = InGame.instance.getRealtimeSecondsFromGameTime(minutesToCreate);
        float elapsed = 0.0f;
        float percentDone = 0;
        var passedGameTime = 0;
        bool purchasedTimeTiki = false;
        bool didHaveTimeTiki = hasTimeTiki;
        // Resuming example: a build started at game time 100, now 110, lasting 40 minutes gives
        // passedGameTime 10, percentDone 0.25, and elapsed set to a quarter of meterTime.
        if (startGameTime > 0) {
            passedGameTime = InGame.instance.gameTime - startGameTime;
            percentDone = (float)passedGameTime / minutesToCreate;
            elapsed = meterTime * percentDone;
        }
        // The loop body runs at least once. Paused frames yield without adding to elapsed or game
        // time.
        do {
            if (Game.instance.isPaused) {
                yield return null;
                continue;
            }

            background.color = InGame.instance.daylightColor;
            dayNightClock.setClockRotation(InGame.instance.timeOfDay);
            yield return null;

            // Runs after the yield, so the fill drawn reflects elapsed before this frame's
            // deltaTime is added.
            meterRadial.fillAmount = iconRadial.fillAmount = Mathf.Clamp01(elapsed / meterTime);
            elapsed += Time.deltaTime;
            // True once hasTimeTiki turns on during this meter, for example by creating the Time
            // Tiki from the tip. The loop then ends and the minutes left are added at once below.
            purchasedTimeTiki = !didHaveTimeTiki && hasTimeTiki;

            percentDone = elapsed / meterTime;
            // Game time advances one minute at a time to keep pace with the meter: a 24-minute
            // build that is 50% elapsed has had 12 increments in total.
            int gameTimeThatShouldHavePassed = Mathf.RoundToInt(percentDone * minutesToCreate);
            while (passedGameTime < gameTimeThatShouldHavePassed) {
                InGame.instance.incrementGameTime();
                passedGameTime++;
            }
        } while (elapsed < meterTime && !purchasedTimeTiki && !didCancel);

        meterParent.SetActive(false);
        InGame.instance.ui.show();

        createMeterPossibleItem = null;
        createMeterStartTime = 0;

        // On cancel, every liquid still in the map returns to its original container and no
        // further time passes. Otherwise the minutes not yet added, minutesToCreate −
        // passedGameTime, are ticked off before the item is created.
        if (didCancel) {
            foreach(var pair in liquidOriginalContainers) {
                Item liquid = pair.Key;
                Item container = pair.Value;

                liquid.setLocation(container);
            }
        } else {
            for (int i = 0; i < minutesToCreate - passedGameTime; i++) {
                InGame.instance.incrementGameTime();
            }
            createItemNow(createItem);
        }
        didCancel = false;
        InGame.instance.timeThrottle = 0.5f;
    }

    /// <summary>
    /// Spends the ingredients of the chosen BOM set, creates the result, re-homes liquids on the
    /// build tile, then offers to repeat the recipe. Purchased products (bomSetIndex -1) spend
    /// nothing.
    /// </summary>
    public void createItemNow(PossibleItem createItem) {
        ItemType injuringType = null;

        List<Item> newItems = new List<Item>();
        int bomSetIndex = createItem.bomSetIndex;
        List<Item> availableItems = InGame.instance.createList.availableItems;
        List<Item> surplusLiquidContainers = new List<Item>();
        if (bomSetIndex > -1) {
            var bomCopies = createItem.type.copyBomList(bomSetIndex);
            for (int i = 0; i < bomCopies.Count; i++) {
                BOMItem bomItem = bomCopies[i];
                // Dummy entries consume nothing and only spawn their turns-into items.
                if (bomItem.isDummy) {
                    createBOMItems(bomItem, newItems, surplusLiquidContainers);
                    continue;
                }

                // Each unit of quantity uses the first matching available item, then breaks out to
                // the next unit.
                for (int q = 0; q < bomItem.quantity; q++) {
                    for (int availableItemIndex = 0; availableItemIndex < availableItems.Count; availableItemIndex++) {
                        bool didConsume = false;
                        Item availableItem = availableItems[availableItemIndex];

                        if (availableItem.type == bomItem.type) {
                            // An ingredient that turns into something spawns the results; it is
                            // freed unless the result is an obstacle.
                            if (bomItem.turnsIntoItemId > 0) {
                                ItemType turnsInto = createBOMItems(bomItem, newItems, surplusLiquidContainers);
                                if (!turnsInto.isObstacle) {
                                    liquidOriginalContainers.Remove(availableItem);
                                    availableItem.free();
                                    didConsume = true;
                                }
                            } else {
                                didConsume = availableItem.deplete(bomItem.deplete);
                            }

                            // When didConsume is false the item leaves availableItems, so later
                            // units skip it. When it is true, only its liquid-map entry is
                            // dropped.
                            if (didConsume) {
                                liquidOriginalContainers.Remove(availableItem);
                            } else {
                                availableItems.RemoveAt(availableItemIndex);
                            }

                            // tempQuantity counts the units left; at zero the entry is removed and
                            // i steps back, so the next entry is not skipped.
                            bomCopies[i].tempQuantity--;
                            if (bomCopies[i].tempQuantity == 0) {
                                bomCopies.RemoveAt(i);
                                i--;
                            }
                            // At most one injury per build, from the first ingredient whose roll
                            // succeeds. With injuryChance 25, Range(0, 100) yields 0–99, of which
                            // 25 values pass.
                            if (injuringType == null && UnityEngine.Random.Range(0, 100) < bomItem.type.injuryChance) {
                                injuringType = bomItem.type;
                            }
                            break;
                        }
                    }
                }
            }
        }

        var noMainItem = false;
        // Phone-home and rain recipes trigger their effect and create no item, although their
        // ingredients have already been spent above.
        switch (createItem.type.itemId) {
        case (int)ItemTypeId.PHONE_HOME_ID:
            InGame.instance.winGame();
            noMainItem = true;
            break;
        case (int)ItemTypeId.RAIN_ID:
            InGame.instance.startRain();
            noMainItem = true;
            break;
        }

        if (noMainItem) {
            Sound.play("Create Item Silent Term");
            return;
        }

        Tile createTile = null;
        // Obstacles go on the tile chosen by validateObstacle, replacing any obstacle there; other
        // items appear on the player's tile.
        if (createItem.type.isObstacle) {
            createTile = createItem.tile;

            if (createTile.obstacle != null) {
                createTile.obstacle.free();
            }
        } else {
            createTile = player.tile;
        }

        // Each grant item is created quantity times, then all items are saved.
        if (createItem.type.product != null) {
            foreach (var grantItem in createItem.type.product.grantItems) {
                for (int i = 0; i < grantItem.quantity; i++) {
                    createMainItem(grantItem.type, createTile, newItems, surplusLiquidContainers);
                }
            }
            Item.saveAll(true);
        } else {
            createMainItem(createItem.type, createTile, newItems, surplusLiquidContainers);
        }

        Sound.play("Create Item Term");
        // A recipe-specific closing sound, when set, plays after the generic one.
        if (bomSetIndex > -1 && createItem.type.bomSet.Count > 0 && createItem.type.bomSet[bomSetIndex].createSoundTerm != string.Empty) {
            Sound.play(createItem.type.bomSet[bomSetIndex].createSoundTerm);
        }
        if (injuringType != null) {
            player.injury(injuringType.injury, injuringType.injuryAmount);
        }

        if (player.lookTile.hasObstacle) {
            InGame.instance.setDestinationSprite(player.lookTile);
            InGame.instance.player.addLookTileObstacleToMap();
        }

        bool didAddLooseLiquid = false;
        // Includes liquids lifted out at the start of the build, which are now loose on this tile.
        List<Item> listOfLiquidsInTile = createTile.containerItems.Where(item => item.type.isLiquid).ToList();

        // We need to sort these liquids so that the containers that belonged to THIS build get refilled first.
        listOfLiquidsInTile.Sort(sortLiquidsByOriginalContainer);

        // findContainerForLiquid removes a liquid's map entry. A liquid with no container is freed
        // if it is soil, with its message hidden once another liquid was added this pass; any
        // other liquid is consumed.
        foreach (Item liquidInItem in listOfLiquidsInTile) {
            bool previouslyHadContainer = liquidOriginalContainers.ContainsKey(liquidInItem);
            Item containerItem = findContainerForLiquid(surplusLiquidContainers, createTile, liquidInItem);

            if (containerItem != null) {
                liquidInItem.setLocation(containerItem);
                if (!previouslyHadContainer) {
                    Message.show(Localize.text("{0} added to {1}.", liquidInItem.itemNameNoBreaks, containerItem.itemNameNoBreaks));
                    didAddLooseLiquid = true;
                    continue;
                }
            } else {
                if (liquidInItem.type.itemId == (int)ItemTypeId.SOIL_ID) {
                    liquidInItem.free();
                    if (!didAddLooseLiquid) {
                        Message.show(Localize.text("Not enough container space for {0}.", liquidInItem.itemNameNoBreaks));
                    }
                    continue;
                } else {
                    liquidInItem.consume();
                    Message.show(Localize.text("{0} was consumed.", liquidInItem.itemNameNoBreaks));
                    continue;
                }
            }
        }

        // Creating a Time Tiki sets hasTimeTiki, which also ends any running meter; a consumable
        // shows the eating tutorial.
        foreach (var newItem in newItems) {
            if (newItem.type.itemId == (int)ItemTypeId.TIME_TIKI_ID) {
                hasTimeTiki = true;
            }

            if (newItem.type.isConsumable) {
                Tutorial.show("eat", false);
            }
        }

        // A single non-liquid, non-obstacle result is dropped through the UI. The inventory
        // message shows only if that actually moved it.
        if (newItems.Count == 1) {
            Item newItem = newItems[0];
            if (!newItem.type.isLiquid && !newItem.isObstacle) {
                InGame.instance.ui.inventory.hide();
                var prevLocation = newItem.location;
                InGame.instance.ui.dropItem(newItem, false);
                if (prevLocation != newItem.location) {
                    Message.show(Localize.text("{0} added to inventory.", newItem.itemNameNoBreaks));
                }
            }
        }

        InGame.instance.ui.refreshAllIcons();
        // The possible list is rebuilt first, so the check below sees only the ingredients that
        // remain.
        InGame.instance.createList.makePossibleBOMList();

        // If the same recipe is still ready, the player is asked about another. A liquid result
        // also needs a container on the player's tile, in the inventory or in the hut. One dialog
        // opens per matching entry.
        if (createItem.bomSetIndex > -1 && !createItem.type.isObstacle) {
            foreach (PossibleItem possibleItem in InGame.instance.createList.possibleItems) {
                if (possibleItem.type == createItem.type && possibleItem.bomSetIndex == createItem.bomSetIndex && possibleItem.isReadyToCreate) {
                    bool canStoreAnother = true;
                    if (createItem.type.isLiquid) {
                        canStoreAnother = findContainerForLiquid(player.tile, createItem.type) != null;
                    }
                    if (canStoreAnother) {
                        this.lastCreatedPossibleItem = createItem;
                        GenericDialog.showDialog(Localize.text("Would you like to create another {0}?", createItem.type.localizedNameNoBreaks), Localize.text("No"), Localize.text("Yes"), this.createAnotherItemDialogConfirm, null, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only choice 1, the "Yes" button, repeats lastCreatedPossibleItem.
    /// </summary>
    void createAnotherItemDialogConfirm(Dictionary<string, object> args) {
        int choice = Common.getValueWithDefault(args, "choice", 0);
        if (choice != 1) {
            return;
        }

        createItem(this.lastCreatedPossibleItem);
    }

    /// <summary>
    /// Puts liquids that have an original container first and treats all others as equal, so this
    /// build's containers are refilled before loose liquids claim space.
    /// </summary>
    int sortLiquidsByOriginalContainer(Item a, Item b) {
        bool aHasOriginal = liquidOriginalContainers.ContainsKey(a);
        bool bHasOriginal = liquidOriginalContainers.ContainsKey(b);

        if (aHasOriginal && !bHasOriginal) {
            return -1;
        }

        if (!aHasOriginal && bHasOriginal) {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Spawns turnsIntoQuantity items on the player's tile unless the type is an obstacle, and
    /// records new containers for refilling. It returns the type so the caller can tell whether to
    /// free the ingredient.
    /// </summary>
    ItemType createBOMItems(BOMItem bomItem, List<Item> newItems, List<Item> newLiquidContainers) {
        ItemType turnsIntoType = ItemType.find(bomItem.turnsIntoItemId);

        if (!turnsIntoType.isObstacle) {
            for (int q = 0; q < bomItem.turnsIntoQuantity; q++) {
                Item newItem = Item.create(turnsIntoType, player.tile);
                Stat.addItemStats(newItem, "CREATED");
                newItems.Add(newItem);
                if (newItem.type.isLiquidContainer) {
                    newLiquidContainers.Add(newItem);
                }
            }
        }
        return turnsIntoType;
    }

    /// <summary>
    /// Obstacles pop up and are added to the minimap. The player walks to a different tile only
    /// when no meter is showing.
    /// </summary>
    Item createMainItem(ItemType itemType, Tile tile, List<Item> newItems, List<Item> newLiquidContainers) {
        Item newItem = Item.create(itemType, tile);
        Stat.addItemStats(newItem, "CREATED");
        newItems.Add(newItem);
        if (newItem.type.isLiquidContainer) {
            newLiquidContainers.Add(newItem);
        }

        if (newItem.type.isObstacle) {
            newItem.tileObject.popup();

            if (tile != player.tile && !isBusy) {
                InGame.instance.tryMoveToTile(tile, true);
            }

            newItem.addToMiniMap();
        }

        return newItem;
    }

    /// <summary>
    /// bomSetIndex -1 sends the Time Tiki down createItem's product branch when its type has a
    /// product.
    /// </summary>
    public void timeTikiTipTouched() {
        PossibleItem possibleItem = new PossibleItem(ItemType.find("Time Tiki"), -1);
        createItem(possibleItem);
    }

    /// <summary>
    /// With no liquid item the original-container step is skipped, and the null new-container list
    /// yields nothing, so the search starts at the tile.
    /// </summary>
    Item findContainerForLiquid(Tile tile, ItemType liquidItemType) {
        return findContainerForLiquid(null, tile, null, liquidItemType);
    }

    /// <summary>
    /// Looks in order at the liquid's original container, unless the recipe used it up, then new
    /// containers, the tile, the inventory and the hut; a found original entry is removed from the map.
    /// </summary>
    Item findContainerForLiquid(List<Item> newLiquidContainers, Tile tile, Item liquidItem, ItemType liquidItemType = null) {
        Item containerItem = null;

        if (liquidItemType == null && liquidItem != null) {
            liquidItemType = liquidItem.type;
        }

        if (liquidItem != null && liquidOriginalContainers.ContainsKey(liquidItem)) {
            containerItem = liquidOriginalContainers[liquidItem];
            liquidOriginalContainers.Remove(liquidItem);
            // A container no longer in Item.allItems is passed over and the search goes on; its
            // map entry is already gone.
            if (Item.allItems.Contains(containerItem)) {
                return containerItem;
            }
        }

        containerItem = searchListForLiquidContainer(newLiquidContainers, liquidItemType);

        if (containerItem == null) {
            containerItem = searchListForLiquidContainer(tile.containerItems, liquidItemType);
            if (containerItem == null) {
                containerItem = searchListForLiquidContainer(InGame.instance.ui.inventory.containerItems, liquidItemType);
                if (containerItem == null) {
                    containerItem = searchListForLiquidContainer(InGame.instance.hut.containerItems, liquidItemType);
                }
            }
        }
        return containerItem;
    }

    /// <summary>
    /// Returns null for a null list or a non-liquid type. Liquid-only containers in this list are
    /// tried first, in order; other containers are then searched recursively one by one.
    /// </summary>
    Item searchListForLiquidContainer(List<Item> items, ItemType itemType) {
        if (items == null) {
            return null;
        }

        if (itemType.isLiquid) {
            List<Item> containersAndBag = new List<Item>();
            foreach (Item testItem in items) {
                if (testItem.type.containerSpace > 0) {
                    if (testItem.type.containsLiquidOnly) {
                        if (testItem.canHoldLiquidItemType(itemType)) {
                            return testItem;
                        }
                    } else {
                        containersAndBag.Add(testItem); // Put the bags into a queue to search later.
                    }
                }
            }
            foreach (Item containerOrBag in containersAndBag) {
                Item found = searchListForLiquidContainer(containerOrBag.containerItems, itemType);
                if (found != null) {
                    return found;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Only raises the flag; the meter loop notices it after its current frame and performs the
    /// restore.
    /// </summary>
    public void cancelCreateItem() {
        didCancel = true;
        Sound.play("Create Item Silent Term");
        Message.show(Localize.text("Cancelled"));
    }
}

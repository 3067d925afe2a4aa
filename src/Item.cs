using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class Item : ItemLocation {

  #region "Packed Column" database key constants

  public const string TABLE_NAME_OBSTACLE          = "Item Obstacle";
  public const string TABLE_NAME_NON_OBSTACLE      = "Item NonObstacle";

  // We've got to be sparing with our prefixes lest the database blow up
  //  but these short prop names are still a little confusing, sorry.
  public const string DB_INSTANCE_ID               = "Id";   // instance id, if not unique Items will overwrite each other, use nextInstanceId to get a new one
  public const string DB_ITEM_ID                   = "IId";  // item type code, naming per ItemTypeId enum
  public const string DB_TILE_X                    = "X";    // tile x coordinate
  public const string DB_TILE_Y                    = "Y";    // tile y coordinate
  public const string DB_IN_INVENTORY              = "Inv";  // has been put into the inventory
  public const string DB_IN_INSTANCE_ID            = "InId"; // instance id of container that holds this item
  public const string DB_USES                      = "U";    // how many more (un)reliable uses the item has
  public const string DB_BORN_TIME                 = "BT";   // time at which this item was created
  public const string DB_SHOULD_CLEANUP            = "SC";   // whether this item should be removed when cleaning up the level
  public const string DB_IS_DISCOVERED             = "D";    // whether the player has discovered this item
  public const string DB_LOCATION_TYPE             = "LT";   // one of ItemLocationType

  #endregion "Packed Column" database key constants

  #region "Time Locked" constants

  public const float  SAVE_FREQUENCY               = 5f;

  #endregion "Time Locked" constants

  #region GUI Stuff

  public CanvasGroup         canvasGroup;
  public Image                  icon;
  public TextMeshProUGUI       label;
  public TextMeshProUGUI       createScreenCount;
  public EventTrigger       eventTrigger;
  public Button                 button;
  public GameObject         yellowFrame;

  // If this item is equivalent to a that of a BOM, can we create it?
  [System.NonSerialized]
  public bool isTaskable;

  #endregion GUI Stuff

  // Runtime stuff not for instances to store in db

  [System.NonSerialized]
  public int id;          // is the primary key in the db and has unqiue values in the set of all items

  [System.NonSerialized]
  public ItemType type;

  [System.NonSerialized]
  public int bornTime = 0; // bornTime/expiration calculations are based on storm time

  [System.NonSerialized]
  public TileItemScript tileObject;

  private bool isLoading = false;
  private bool isHovered = false;

  private int _uses;
  private bool _isDiscovered = false;

  #region Database Access Properties

  public ItemLocation location { get; private set; } // where's the item? (on the ground, in inventory, in another item...)

  private static IngameUI ui {
    get { return InGame.instance.ui; }
  }

  public string itemName {
    get {
      if(type.containerSpace == 0) {
        return type.localizedName;
      }
      return string.Format("{0} ({1})", type.localizedName, itemCount);
    }
  }

  public string itemNameNoBreaks {
    get { return type.localizedNameNoBreaks; }
  }

  // If the item is a container and it has liquid - show as (name) (itemCount)
  public bool isContainerWithLiquid {
    get {
      return type.isLiquidContainer && itemCount > 0;
    }
  }

  public void setLabel() {
    label.text = itemName;
  }

  // There is no count on squirt bottles displayed on the create
  //  list screen
  public void setLabelForCreateList() {
    label.text = type.localizedName;
  }

  private static PlayerCharacter player {
    get { return InGame.instance.player; }
  }

  public void setLocation(ItemLocation newLocation) {
    // debug
    string parent      = "null";
    string newParent   = "null";

    // The old location is detached before the new one is attached, so an item is in at most one
    // location's list.
    if(location != null) {
      parent = location.name;
      location.containerItems.Remove(this);
      location.removeItem(this);
    }

    location = newLocation;

    if(location != null) {
      newParent = location.name;

      // let containers control ordering, outside of the inventory
      // we continue to use the general ordering
      if(!type.isObstacle) {
        bool added = false;
        // A new item is inserted just before the first item of the same type already in the
        // location, so equal types stay next to each other. If no such item exists, it is added at
        // the end.
        for(int i = 0; i < location.itemCount; i++) {
          if(location.containerItems [i].type == this.type) {
            location.containerItems.Insert(i, this); // is before i in sequence
            added = true;
            break;
          }
        }

        if(!added) {
          location.containerItems.Add(this); // add to end of sequence, be it there are no items or no matching type found
        }
      }

      location.addItem(this);
    }

    hideIcon();

    // Saving is skipped while init is restoring fields from the save data.
    if(!isLoading) {
      save();
    }
  }

  public Tile tile {
    get { return location as Tile; }
  }

  public Item inItem {
    get { return location as Item; }
  }

  public int uses {
    get { return _uses; }
    set {
      if(_uses == value) { return; }
      _uses = value;
      if(!isLoading) { save(); }
    }
  }

  public bool isDiscovered {
    get { return _isDiscovered; }
    set {
      if(_isDiscovered == value) { return; }
      _isDiscovered = value;
      if(!isLoading) { save(); }
    }
  }

  public bool isObstacle {
    get { return type.isObstacle; }
  }

  public bool isOnGround {
    get { return location is Tile; }
  }

  public bool canPickUp {
    get { return !type.isObstacle && type.itemId != (int) ItemTypeId.OCEAN_ID; }
  }

  #endregion Database Access Properties

  //ACTIONS

  // create needs to set: type, location, isDiscovered, depleteWhenUsed, uses, gameTime, instanceId
  // to restore: isDiscovered, uses, gameTime, id

  public static Item create(ItemType type) {
    return createItemObject(type);
  }

  public static Item create(ItemType type, Tile onTile) {
    Item item = createItemObject(type);
    item.init (onTile);
    return item;
  }

  public static Item create(ItemType type, int gameTime, int loadedInstanceID, int uses, Tile onTile, Item inItem, bool isDiscovered, ItemLocationType locationType) {
    Item item = createItemObject(type);
    item.init(gameTime, loadedInstanceID, uses, onTile, inItem, isDiscovered, locationType);
    return item;
  }

  private static Item createItemObject(ItemType type) {
    GameObject newItemObject = Instantiate (InGame.instance.itemTemplate);
    newItemObject.SetActive (true);
    newItemObject.name = type.name;

    Item newItem = newItemObject.GetComponent<Item> ();
    newItem.type = type;
    newItem.icon.sprite = type.sprite;
    newItem.setLabel();
    newItem.createScreenCount.gameObject.SetActive(false);
    newItem.button.enabled = false;
    newItem.hideIcon();

    // loaded objects overrite this scale value for some reason
    newItem.transform.localScale = Vector3.one;

    return newItem;
  }

  public void init(Tile onTile) {
    id = nextInstanceId;
    uses = type.maxUses;
    isDiscovered = false;
    // bornTime is measured in game time, so expiry checks compare it against InGame.gameTime.
    bornTime = InGame.instance.gameTime; // the storm is called on a wall timer but time in the game is measured by time in animations, if the animation is stunted the time is frozen
    initCommon (onTile);
  }

  /// <summary>
  /// This returns the lowest id not yet used by a live item, so ids of freed items get reused. If
  /// all one million ids are taken, it logs an error and returns 0.
  /// </summary>
  private static int nextInstanceId {
    get {
    for (int i = 0; i < 1000000; i++) {
        if(!allIndexById.ContainsKey(i)) {
          return i;
        }
      }
      Debug.LogError ("Could not find an available id after 1,000,000 tries!!!!");
      return 0;
    }
  }

  public void init(int gameTime, int loadedInstanceID, int uses, Tile onTile, Item inItem, bool isDiscovered, ItemLocationType locationType) {
    // isLoading suppresses save() calls from the property setters and from setLocation while the
    // stored values are applied.
    isLoading = true;
    this.id = loadedInstanceID;
    this.isDiscovered = isDiscovered;
    this.bornTime = gameTime;
    this.uses = uses;

    switch(locationType) {
    case ItemLocationType.INVENTORY:
      setLocation(InGame.instance.ui.inventory);
      break;
    case ItemLocationType.HUT:
      setLocation(InGame.instance.hut);
      break;
    }

    // A container takes priority over the location type: when inItem holds items, setLocation is
    // called again and moves the item into it.
    if(inItem != null && inItem.type.containerSpace != 0) {
      setLocation(inItem);
    }

    initCommon (onTile);
    isLoading = false;
  }

  private void initCommon(Tile onTile) {
    // Fires, fire pits and any type that has a product always start out discovered.
    switch((ItemTypeId) type.itemId) {
      case ItemTypeId.SMALL_FIRE:
      case ItemTypeId.MEDIUM_FIRE:
      case ItemTypeId.LARGE_FIRE:
      case ItemTypeId.FIRE_PIT:
        isDiscovered = true;
        break;
      default:
      if(type.product != null) {
        isDiscovered = true;
      }
      break;
    }

    allIndexById.Add(id, this);

    // For discoverable items only (discoverable, consumable, creatable)
    // Should this item expire?
    if(type.lifespan > 0 || type.isLiquidContainer) {
      makeExpirable(true);
    }

    allItems.Add(this);

    if(isDiscovered) {
      addToMiniMap();
    }

    if(onTile != null) {
      setLocation(onTile);
    }

    type.existsCount++;

    if(!isLoading) { save(); }
  }

  public void hideIcon() {
    setParent(InGame.instance.unseenItemIconsParent);
  }

  public void setParent(Transform newParent) {
    transform.SetParent(newParent);
    transform.localScale = Vector3.one; // loaded objects overrite this value for some reason
  }


  public void onPointerEnter() {
    isHovered = true;
  }

  public void onPointerExit() {
    isHovered = false;
  }

  public void onPress() {
    // Raycasts are switched off while a movable item is held, so the pointer can reach drop
    // targets underneath it.
    touchedItem = this;

    if(canPickUp) {
      canvasGroup.blocksRaycasts = false;
    }
  }

  public void onRelease() {
    if(!canPickUp) {
      if(isHovered) {
        if(type == null) {
          Debug.LogWarning ("Item.onRelease: type is null");
        } else {
          switch((ItemTypeId) type.itemId) {
            case ItemTypeId.HUT:
              Sound.play("Button");
              HutDialog.showDialog();
              break;
            default:
              foreach(ItemType itemType in ItemType.getItemTypes()) {
                if(itemType.bomHasItemType(type)) {
                  InGame.instance.createList.forcedPossibleItems.Add(itemType);
                }
              }

              if(InGame.instance.createList.forcedPossibleItems.Count > 0 || type.canDeconstruct) {
                InGame.instance.createList.forcedBOMItemType = type;
                InGame.instance.createList.show();
              }
              break;
            }
        }
      }
    } else {
      if(touchedItem == null) {
        Debug.LogWarning ("Item.onRelease: touchedItem is null");
      } else {
        ItemLocation oldLocation = touchedItem.location;

        // dropItem also sets its new location
        if(ui.dropItem (touchedItem, isDragging) && type.containerSpace > 0 && location is Inventory) {
          if(ui.inventory.openedItem == this) {
            ui.inventory.openedItem = null;
            Sound.play ("Close Menu");
          } else if(oldLocation == ui.inventory && ui.inventory.isShowing) {
            ui.inventory.openedItem = this;
            Sound.play ("Open Menu");
          }
        }
      }
    }

    canvasGroup.blocksRaycasts = true;
    isDragging = false;
    touchedItem = null;
  }

  public void onClick() {
    if(HutDialog.instance != null) {
      HutDialog.instance.clickItem(this);
    } else if(isTaskable) {
      if(type.bomSet.Count == 1) {
        InGame.instance.ui.tasks.createTask (type, 0);
      } else {
        List<BOM> bomList = new List<BOM>(type.bomSet);
        bomList.Sort(BOM.sortByAvailableItemsDesc);

        // With several recipes, the recipe with the most available items is chosen. Its index
        // refers to the original order of bomSet.
        InGame.instance.ui.tasks.createTask (type, type.bomSet.IndexOf(bomList [0]));
      }

      InGame.instance.createList.hide();
    }
  }

  public void onDrag() {
    if(touchedItem == this && canPickUp && !isDragging) {
      isDragging = true;
      ui.startDraggingItem (this);
    }
  }

  public static bool isDragging = false;

  public bool canHoldLiquidItemType(ItemType liquid) {
    // A liquid-only container accepts a liquid only when it has free space and is either empty or
    // already holds that same liquid.
    return type.containsLiquidOnly && itemCount < type.containerSpace && (itemCount == 0 || containerItems [0].type == liquid);
  }

  // consume the item and free the uses left to spawning other items
  public void consume() {
    // --. eat the contents of containers, if any
    if(type.containerSpace > 0) {
      if(this == InGame.instance.ui.inventory.openedItem) {
        InGame.instance.ui.inventory.openedItem = null;
      }

      foreach(Item containedItem in containerItems) {
        adjustMetersForConsumption(containedItem);
      }
    }

    // --. consume the item itself
    adjustMetersForConsumption(this);

    if(type.itemId == 102) {
      InGame.instance.energyBarTime = InGame.instance.gameTime;
      InGame.instance.player.energyIndicator.gameObject.SetActive(true);
      InGame.instance.ui.checkForLowHealthNotice();
    }

    if(type.firstAid > 0) {
      Sound.play (InGame.instance.player.avatarType.healSound);
    } else if(type.filling > 0) {
      Sound.play ("Eat");
    } else if(type.quenching > 0) {
      Sound.play ("Drink");
    }

    free ();
  }

  void adjustMetersForConsumption(Item itemToConsume) {
    int firstAid = itemToConsume.type.firstAid;
    if(itemToConsume.type.isHerb || itemToConsume.type.itemId == (int) ItemTypeId.SUNTAN_LOTION_FULL) {
      // flowerHealing is a percentage. For example, with 120 and firstAid 10, the result is 10 +
      // round(10 × 20 × 0.01) = 12.
      firstAid += Mathf.RoundToInt((float) firstAid * (InGame.instance.player.avatarType.flowerHealing - 100) * 0.01f);
    }
    InGame.instance.player.adjustThirst(itemToConsume.type.quenching);
    InGame.instance.player.adjustHunger(itemToConsume.type.filling);
    InGame.instance.player.adjustHealth(firstAid);
    Stat.addItemStats(itemToConsume, "CONSUMED");
  }

  // resulting in destruction of item if no uses remain,
  // and bypass spawning of other items
  public bool deplete(int amount) {
    if(uses == 0) {
      return false;
    }

    Tile oldTile = this.tile;

    // Uses never drop below zero. An item that already has 0 uses returns false and is left
    // unchanged.
    if(amount > uses) {
      amount = uses;
    }
    uses -= amount;

    if(uses < 1) {
      // note that can deplete without condition as items won't exist within items (but just to be safe)
      int index = 0;
      // The index only advances past fish. Every other content item leaves the list, either by
      // being consumed or by being moved to the player's tile, so index 0 is examined again.
      while(containerItems.Count > index) {
        if(containerItems [index].type.itemId != (int) ItemTypeId.FISH_ID) {
          if(containerItems [index].type.isLiquid) {
            containerItems[index].consume();
          } else {
            containerItems[index].setLocation(Game.instance.inGame.player.tile);
          }
        } else {
          index++;
        }
      }
      free();

      // produce some new items, but this depends on context - toss them or add them to your inventory?
      // For example, a Lemon Tree on your beach is depleted but creates nothing in its stead
      //   whereas a handful of broken tree branches will be net new items in your inventory
      if(type.depletesInto > 0) {
        Tile createTile = null;
        // Obstacles deplete into a new item on their own tile. Other items deplete into one on the
        // player's tile.
        if(type.isObstacle) {
          createTile = oldTile;
        } else {
          createTile = InGame.instance.player.tile;
        }

        create(ItemType.find(type.depletesInto), createTile);
      }
      return true;
    }
    return false;
  }

  #region Items waiting to expire (change to something else or be removed)

  // Cached on the assumption that there will never be a lot of these at once, but often consulted
  public static List<Item> expirableItems = new List<Item>();

  public void makeExpirable(bool isExpirable) {
    if(isExpirable) {
      if(!expirableItems.Contains(this)) {
        expirableItems.Add(this);
      }
    } else {
      expirableItems.Remove(this);
    }
  }

  #endregion Items waiting to expire (change to something else or be removed)

  public void addToMiniMap() {
    switch((ItemTypeId) type.itemId) {
    case ItemTypeId.SMALL_FIRE:
    case ItemTypeId.MEDIUM_FIRE:
    case ItemTypeId.LARGE_FIRE:
    case ItemTypeId.FIRE_PIT:
    case ItemTypeId.RAIN_TIKI_ID:
    case ItemTypeId.TIME_TIKI_ID:
    case ItemTypeId.LEMON_TREE_ID:
    case ItemTypeId.HUT:
      if(!miniMapItems.Contains(this)) {
        miniMapItems.Add(this);
        miniMapItems.Sort(sortByTileY);

      }
      break;
    }
  }

  private static bool isPendingObstacleSave = false;
  private static bool isPendingNonObstacleSave = false;

  /// <summary>
  /// This only marks the table as pending. saveAll writes it later, and the ocean item is never
  /// saved.
  /// </summary>
  public void save() {
    if(type.itemId == (int) ItemTypeId.OCEAN_ID) {
      return;
    }

    if(isObstacle) {
      isPendingObstacleSave = true;
    } else {
      isPendingNonObstacleSave = true;
    }
  }

  // Free the native resources (using the term alloc/free from C++) followed by actually free'ing the object
  public void free() {
    setLocation(null);
    freeItems();

    allItems.Remove(this);
    expirableItems.Remove(this);
    InGame.instance.createList.availableItems.Remove(this);

    allIndexById.Remove(id);
    // we don't delete the current row. There's no disadvantage to keeping it around as items should
    // never be thrown away - they are discarded. But this is different from cache classes.
    // Note that resurrecting does require saving since we're repurposing our instance id.
    if(InGame.instance.isInProgress) {
      save ();
    }

    if(miniMapItems.Contains(this)) {
      miniMapItems.Remove(this);
    }

    type.existsCount--;

    if(tileObject != null) {
      Destroy(tileObject.gameObject);
    }

    Destroy(gameObject);
  }

  public GameObject getTilePrefab() {
    GameObject tilePrefab = null;
    if(isObstacle) {
      tilePrefab = Resources.Load("Prefabs/Obstacle Tile Items/" + type.name) as GameObject;
    } else {
      tilePrefab = Resources.Load("Prefabs/Tile Items/" + type.name) as GameObject;
    }

    if(tilePrefab == null && !type.isLiquid) {
      Debug.LogWarningFormat("Could not find tile item prefab for {0}", itemNameNoBreaks);
    }
    return tilePrefab;
  }

  public static bool isWithinRange(ItemType itemType, int range) {
    // This always searches 2 tiles around the player, whatever the range argument is.
    List<Tile> nearbyTiles = InGame.instance.player.tile.surroundingTilesInclusive(2);
    foreach (Tile tile in nearbyTiles) {
      if(tile.obstacle != null && tile.obstacle.type == itemType) {
        return true;
      }

      foreach(Item tileItem in tile.containerItems) {
        if(tileItem.type == itemType) {
          return true;
        }
      }
    }
    return false;
  }

  public static void createItemOnRandomTile(ItemType type) {
    Tile tile = null;
    TileTerrain terrain = type.randomTerrain;

    if(type.isSalvageItem) {
      tile = Tile.randomEmptyMainBeachTile();
    } else {
      // There is a 25% chance of swapping dirt with sand, or grass with thick grass, before a tile
      // is picked.
      if(Common.random(0, 99) < 25) {
        switch(terrain) {
        case TileTerrain.DIRT:
          terrain = TileTerrain.SAND;
          break;
        case TileTerrain.SAND:
          terrain = TileTerrain.DIRT;
          break;
        case TileTerrain.GRASS:
          terrain = TileTerrain.THICK_GRASS;
          break;
        case TileTerrain.THICK_GRASS:
          terrain = TileTerrain.GRASS;
          break;
        }
      }

      tile = Tile.randomEmptyTile(terrain);
    }

    if(tile != null) {
      Item.create(type, tile);
    } else {
      Debug.LogWarning(string.Format("Gave up trying to find tile for random item: {0}.", type.name));
    }
  }

  public static bool itemExists(ItemType itemType) {
    return itemType.existsCount > 0;
  }

  private static string[] inventoryTableNames = { TABLE_NAME_OBSTACLE, TABLE_NAME_NON_OBSTACLE };

  // should be a dictionary for speed
  public static Dictionary<int, Item> allIndexById = new Dictionary<int, Item>();
  public static List<Item> allItems = new List<Item>();
  public static List<Item> miniMapItems = new List<Item>();
  public static Item ocean = null;

  public static Item touchedItem = null;

  public static GameTimer saveTimer = null;
  public static bool saveAll(bool doForce = false) {
    // Unless forced, saving waits for the timer to expire and for no item to be held.
    if(!saveTimer.isExpired || touchedItem != null) { if(!doForce) { return false; } }

    bool anySaved = false;
    foreach(string tableName in inventoryTableNames) {
      bool shouldSave = (tableName == Item.TABLE_NAME_OBSTACLE && isPendingObstacleSave) || (tableName == Item.TABLE_NAME_NON_OBSTACLE && isPendingNonObstacleSave);
      if(shouldSave) {
        // The pending flags cover a whole table, so every item of that kind is rewritten, not only
        // the items that changed.
        List<Item> itemsToSave = new List<Item>(allItems);

        // only save items on ground (or in inner containers of other items on the ground, the inventory or the hut) and not drawings on screen...
        if(tableName == Item.TABLE_NAME_NON_OBSTACLE) {
          List<Item> matchingItems = new List<Item>();
          foreach(Item item in allItems) {
            if(item.tile != null && item.type.containerSpace > 0) {
              matchingItems.Add(item);
              matchingItems.AddRange(getItemsRecursively(item));
            }
          }

          matchingItems.AddRange(getItemsRecursively(InGame.instance.ui.inventory));
          matchingItems.AddRange(getItemsRecursively(InGame.instance.hut));

          foreach(Item item in matchingItems) {
            itemsToSave.Remove(item);
          }
          itemsToSave.AddRange(matchingItems);
        }

        var rows = new Dictionary<string, object>();
        var jsonItems = new List<Dictionary<string, System.Object>>();
        var inItemId = 0;
        var tileX = -1;
        var tileY = -1;
        foreach(Item item in itemsToSave) {
          // The ocean item and items with no location are never written.
          if(item == Item.ocean || item.location == null) { continue; }

          if((tableName == Item.TABLE_NAME_OBSTACLE && item.isObstacle) || (tableName == Item.TABLE_NAME_NON_OBSTACLE && !item.isObstacle)) {
            inItemId = item.inItem != null ? item.inItem.id : 0;
            if(item.tile == null) {
              tileX = -1;
              tileY = -1;
            } else {
              tileX = item.tile.tileCoord.x;
              tileY = item.tile.tileCoord.y;
            }

            var jsonItem = new Dictionary<string, System.Object>() {
              { DB_INSTANCE_ID, item.id },
              { DB_ITEM_ID, item.type.itemId },
              { DB_TILE_X, tileX },
              { DB_TILE_Y, tileY },
              { DB_LOCATION_TYPE, (int) item.location.locationType },
              { DB_IN_INSTANCE_ID, inItemId },
              { DB_USES, item.uses },
              { DB_BORN_TIME, item.bornTime },
              { DB_IS_DISCOVERED, item.isDiscovered }
            };
            jsonItems.Add(jsonItem);
          }
        }

        rows.Add("rows", jsonItems);
        SaveDB.saveTable(tableName, InGame.instance.saveSlot, rows);
        anySaved = true;
      }
    }
    // Both flags and the timer are reset even if nothing was written.
    isPendingObstacleSave = false;
    isPendingNonObstacleSave = false;
    saveTimer.reset();

    return anySaved;
  }

  public static List<Item> getItemsRecursively(ItemLocation itemLocation) {
    List<Item> all = new List<Item>(itemLocation.containerItems);
    foreach(Item item in itemLocation.containerItems) {
      all.AddRange(getItemsRecursively(item));
    }
    return all;
  }

  public static void loadAll(Tile playerTile) {

    // and restore them in view of the player in the player's tile
    foreach(string tableName in inventoryTableNames) {
      Tile tile = null;
      Item loadedItem = null;
      Item inItem = null;
      ItemType itemType = null;
      int tileX = 0;
      int tileY = 0;
      bool inInventory = false;
      int inItemId = 0;
      int uses = 0;
      int instanceId = 0;
      int bornTime = 0;
      bool isDiscovered = false;
      ItemLocationType locationType = ItemLocationType.UNKNOWN;
      Dictionary<int, Item> loadedContainerItems = new Dictionary<int, Item>();

      var rows = SaveDB.getTable(tableName, InGame.instance.saveSlot);
      foreach(JSON jsonItem in rows) {
        itemType = ItemType.find(jsonItem.getInt(Item.DB_ITEM_ID, 0));
        if(itemType == null) { continue; }

        instanceId = jsonItem.getInt(Item.DB_INSTANCE_ID, 0);
        tileX = jsonItem.getInt(Item.DB_TILE_X, 0);
        tileY = jsonItem.getInt(Item.DB_TILE_Y, 0);
        inInventory = jsonItem.getBool(Item.DB_IN_INVENTORY, false);
        inItemId = jsonItem.getInt(Item.DB_IN_INSTANCE_ID, 0);
        uses = jsonItem.getInt(Item.DB_USES, 0);
        bornTime = jsonItem.getInt(Item.DB_BORN_TIME, 0);
        isDiscovered = jsonItem.getBool(Item.DB_IS_DISCOVERED, false);
        locationType = (ItemLocationType) jsonItem.getInt(Item.DB_LOCATION_TYPE, -1);
        // Rows that have no location type but do have the inventory flag are still restored into
        // the inventory.
        if(locationType == ItemLocationType.UNKNOWN && inInventory) {
          locationType = ItemLocationType.INVENTORY;
        }

        if(allIndexById.ContainsKey(instanceId)) {
          Debug.LogError("Already in list: " + itemType.name + ", " + instanceId);
          continue;
        }

        // prevent zero uses on a new game
        if(uses == 0 && itemType.maxUses > 0) {
          uses = itemType.maxUses;
        }

        // an item may belong to one or more of the following
        // -- a tile
        // -- another item
        tile = null;
        inItem = null;

        // Contained items are saved with tile coordinates of -1. Any coordinate of 0 or more is
        // looked up as a tile.
        if(tileX > -1) { // an item in a container won't have tile coordinates
          tile = Tile.getAt(tileX, tileY);
        }

        // An item whose container id equals its own id is placed on the player's tile instead of
        // inside itself.
        if(inItemId > 0) {
          if(instanceId == inItemId) {
            Debug.LogWarningFormat("Loading an item that is inside itself: {0}", itemType.localizedNameNoBreaks);
            tile = playerTile;
          } else {
            // If the container has not been loaded yet in this table, inItem stays null and the
            // item gets no container.
            loadedContainerItems.TryGetValue(inItemId, out inItem);
          }
        }

        loadedItem = Item.create(itemType, bornTime, instanceId, uses, tile, inItem, isDiscovered, locationType);
        // Only containers are indexed here, so later rows in the same table can be placed inside
        // them.
        if(itemType.containerSpace > 0) {
          loadedContainerItems.Add(loadedItem.id, loadedItem);
        }

        // check mini map after the object is created
        if(isDiscovered) {
          loadedItem.addToMiniMap();
        }

        if(itemType.itemId == (int) ItemTypeId.TIME_TIKI_ID) {
          InGame.instance.createMeter.hasTimeTiki = true;
        }
      }
    }
  }

  public static int sortByName(Item a, Item b) {
    return a.itemNameNoBreaks.CompareTo(b.itemNameNoBreaks);
  }

  public static int sortByTileY(Item a, Item b) {
    // Items without a tile count as equal to everything, so they do not keep a consistent order in
    // the sort.
    if(a.tile == null || b.tile == null) { return 0; }
    return a.tile.tileCoord.y.CompareTo(b.tile.tileCoord.y);
  }

  public override void addItem(Item item) {
    setLabel();
  }

  public override void removeItem(Item item) {
    setLabel();
  }

  // create items for materials
  public void deconstruct() {
    if(type.bomSet.Count == 0) {
      UnityException e = new UnityException(string.Format("Item.deconstruct: item type {0} has no bomSets.", type.name));
      Debug.LogException(e);
      return;
    }

    // 0 .. we have no leftovers
    free();

    List<BOMItem> materials = type.bomSet[0].items;

    foreach(BOMItem bomItem in materials) {
      ItemType materialType = bomItem.type;
      for(int i = 0; i < bomItem.quantity; i++) {
        Item.create(materialType, materialType.isObstacle ? player.lookTile : player.tile);
      }
    }

    InGame.instance.ui.refreshGroundIcons();
    Sound.play ("Create Item Term");
  }

  #region Class "Static" Constructor/Destructors

  public static void cleanup() {
    allIndexById.Clear();

    expirableItems.Clear();
    allItems.Clear();

    isPendingObstacleSave = false;
    isPendingNonObstacleSave = false;
  }

  #endregion Class "Static" Constructor/Destructors

  #region Expirable Objects - dictionary iteration safe enumerator

  public static void expirationCheck() {

    // Update: don't check eatws if the player is holding one
    if(touchedItem != null) { return; }

    // If expirableItems:
    // - are added within this block, they will not be checked by virtue of the count having been stored before entry
    // - are removed within this block, the index will be off by one
    List<Item> mutable = Item.expirableItems;
    Item item = null;
    bool needsInventoryRefresh = false;
    bool needsGroundRefresh = false;
    for(int i = 0; i < mutable.Count; i++) {
      item = mutable[i];
      // At storm level 1, fires and moon shell fish expire after 2 time units instead of their own
      // lifespan. For example, a fire born at 100 expires at 102.
      float lifespan = InGame.instance.storm.level == 1f && (item.type.itemClass == ItemClass.FIRE || item.type.itemId == (int) ItemTypeId.MOON_SHELL_FISH_ID) ? 2 : item.type.lifespan;
      if(lifespan > 0 && InGame.instance.gameTime - item.bornTime >= lifespan) {
        // i do not want to change this conditional unless we are certain that the game cannot enter inconsistent states during testing
        Item expiredTo = null; // what will the item become when it expires (if anything)
        Tile locationTile = item.tile; // where does it live in (if provided)
        Item locationItem = item.inItem; // what does it live within (if applicable)
        ItemLocation itemLocation = item.location; // just being lazy
        ItemType nextType = null; // do we set this item to a new type upon expiration, and of what type is that?
        if(item.type.expiresInto > 0) {
          nextType = ItemType.find(item.type.expiresInto);
        }

        // Should redraw?
        if(locationTile != null) { // items "at rest"
          if(locationTile == player.tile || locationTile == player.lookTile) {
            needsGroundRefresh = true;
          }
        } else if(item.inItem != null) { // item in another item
          if (item.inItem == InGame.instance.ui.inventory.openedItem) {
            needsInventoryRefresh = true;
          }
        } else if(itemLocation is Inventory && InGame.instance.ui.inventory.isShowing) { // item in the inventory
          needsInventoryRefresh = true;
        }

        // free() removes the item from expirableItems, which is the same list as mutable, so the
        // following indices shift down by one.
        item.free(); // affects: i.tile.containerItems, mutable

        // debug patch to reinnervate springs and wells
        if (item.type.itemId == (int) ItemTypeId.WELL)
        {
          player.updateTorchLight();
        }

        // create any new items after the refreshes
        if(nextType != null) {
          expiredTo = Item.create (nextType, null);
          expiredTo.setLocation (itemLocation);
        }
        // Stepping back one slot re-examines the item that slid into index i after free() removed
        // the current one from expirableItems. Any item created into the list during this loop is
        // appended and is checked later in the same pass.
        i -= 1; // index was subtracted vs. list "freed"
      } else if(InGame.instance.storm.level == 1f && item.type.itemId != (int) ItemTypeId.IRRIGATION_SYSTEM_ID && item.inItem == null && !(item.location is Inventory) && item.type.isLiquidContainer) { // WaterJugs replenish themselves during a storm
        // Contents that are not fresh water are discarded before refilling.
        if(item.itemCount > 0 && item.containerItems[0].type.itemId != (int) ItemTypeId.FRESH_WATER) {
          item.freeItems();
        }

        // Only the free slots are filled. For example, a container with space 4 holding 1 item
        // gets 3 fresh waters.
        int fillCount = item.type.containerSpace - item.itemCount;
        ItemType freshWaterType = ItemType.find((int) ItemTypeId.FRESH_WATER);

        for(int j = 0; j < fillCount; j++) {
          Item freshWater = Item.create(freshWaterType, null);
          freshWater.setLocation(item);
          needsGroundRefresh = true;
        }
      }
    }

    if(needsGroundRefresh) {
      InGame.instance.ui.refreshGroundIcons ();
    }
    if(needsInventoryRefresh) {
      InGame.instance.ui.refreshInventoryIcons();
    }
  }

  #endregion Expirable Objects - dictionary iteration safe enumerator

  #region Random Item Creation

  public static void randomCreationCheck() {
    List<ItemType> itemTypes = ItemType.getItemTypes();
    foreach(ItemType itemType in itemTypes) {
      int createChance = itemType.randomChance;
      if(itemType.isSalvageItem) {
        // Salvage items become more likely each day. For example, at difficulty 1 on day 5, the
        // chance goes up by 5 × 2 = 10.
        int salvageMultiplier = Mathf.Clamp(3 - InGame.instance.difficulty, 1, 3);
        createChance += InGame.instance.day * salvageMultiplier;
      }

      for(int i = 0; i < itemType.randomTries; i++) {
        if(Common.random(0, 99) < createChance) {
          // A randomLimit of 0 means there is no limit on how many of that type can exist.
          if(itemType.randomLimit == 0 || itemType.getItemCount () < itemType.randomLimit) {
            createItemOnRandomTile (itemType);
          }
        }
      }
    }
  }

  #endregion Random Item Creation
}

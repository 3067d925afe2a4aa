using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One kind of item, read from the item catalogue (Data/items.json) with its recipes (bomSet).
/// Types are compared by reference. existsCount and unseen belong to the game in progress; unseen
/// is kept per save slot in the "Unseen" table as one row {"IId": id} for each type still unseen.
/// </summary>
public class ItemType
{
	public const string UNSEEN_TABLE = "Unseen";

	private static List<ItemType> all = new List<ItemType>();
	private static Dictionary<int, ItemType> byId = new Dictionary<int, ItemType>();
	private static Dictionary<string, ItemType> byName = new Dictionary<string, ItemType>();

	public static ItemType axe { get; private set; }
	public static ItemType spear { get; private set; }
	public static ItemType stick { get; private set; }
	public static ItemType firePit { get; private set; }
	public static ItemType smallFire { get; private set; }
	public static ItemType mediumFire { get; private set; }
	public static ItemType largeFire { get; private set; }

	public string name;
	public int itemId;
	public Sprite sprite;
	public int maxUses;
	public int lifespan; // game minutes, 0 = never expires
	public int expiresInto; // item id, 0 = none
	public int depletesInto; // item id, 0 = none
	public int containerSpace; // 0 = not a container
	public bool isLiquidContainer;
	public bool containsLiquidOnly;
	public bool isLiquid;
	public bool canBeInsideContainer;
	public bool isObstacle;
	public bool isCenteredOnTile;
	public bool createOnLand;
	public bool canDeconstruct;
	public bool isConsumable;
	public int filling;
	public int quenching;
	public int firstAid;
	public bool isHerb;
	public bool isFire;
	public int fireRank; // -1 = not a fire
	public bool isShelter;
	public ItemClass itemClass;
	public int injuryChance; // percent
	public string injury;
	public int injuryAmount;
	public TileTerrain randomTerrain;
	public int randomChance; // percent per try
	public int randomTries;
	public int randomLimit; // 0 = no limit
	public bool isSalvageItem;
	public List<BOM> bomSet = new List<BOM>();

	public int existsCount;
	public bool unseen = true;

	public IAPProduct product { get; private set; }

	private ItemType(JSON json)
	{
		name = json.getString("Name", string.Empty);
		itemId = json.getInt("ItemID", 0);
		sprite = new Sprite();
		sprite.name = name;
		isObstacle = json.getBool("IsObstacle", false);
		maxUses = json.getInt("MaxUses", 1);
		lifespan = json.getInt("Lifespan", 0);
		expiresInto = json.getInt("ExpiresInto", 0);
		depletesInto = json.getInt("DepletesInto", 0);
		containerSpace = json.getInt("ContainerSpace", 0);
		isLiquidContainer = json.getBool("IsLiquidContainer", false);
		containsLiquidOnly = json.getBool("ContainsLiquidOnly", false);
		isLiquid = json.getBool("IsLiquid", false);
		canBeInsideContainer = json.getBool("CanBeInsideContainer", !isObstacle);
		isCenteredOnTile = json.getBool("IsCenteredOnTile", isObstacle);
		createOnLand = json.getBool("CreateOnLand", true);
		canDeconstruct = json.getBool("CanDeconstruct", false);
		isConsumable = json.getBool("IsConsumable", false);
		filling = json.getInt("Filling", 0);
		quenching = json.getInt("Quenching", 0);
		firstAid = json.getInt("FirstAid", 0);
		isHerb = json.getBool("IsHerb", false);
		isFire = json.getBool("IsFire", false);
		fireRank = json.getInt("FireRank", -1);
		isShelter = json.getBool("IsShelter", false);
		itemClass = Common.parseEnum(json.getString("ItemClass", string.Empty), ItemClass.NONE, true);
		injuryChance = json.getInt("InjuryChance", 0);
		injury = json.getString("Injury", string.Empty);
		injuryAmount = json.getInt("InjuryAmount", 0);
		randomTerrain = Common.parseEnum(json.getString("RandomTerrain", string.Empty), TileTerrain.GRASS, true);
		randomChance = json.getInt("RandomChance", 0);
		randomTries = json.getInt("RandomTries", 0);
		randomLimit = json.getInt("RandomLimit", 0);
		isSalvageItem = json.getBool("IsSalvageItem", false);
	}

	public string localizedName
	{
		get { return Localize.text(name); }
	}

	public string localizedNameNoBreaks
	{
		get { return localizedName.Replace("\n", " "); }
	}

	/// <summary>
	/// Items of this type within the player's reach, as last counted by
	/// CreateList.buildAvailableItemsList.
	/// </summary>
	public int availableCount
	{
		get
		{
			int count;
			InGame.instance.createList.availableItemsCount.TryGetValue(this, out count);
			return count;
		}
	}

	public int getItemCount()
	{
		return existsCount;
	}

	public void setIAPProduct(IAPProduct p)
	{
		product = p;
	}

	public bool bomHasItemType(ItemType type)
	{
		for (int i = 0; i < bomSet.Count; i++)
		{
			if (bomHasItemType(i, type))
			{
				return true;
			}
		}
		return false;
	}

	public bool bomHasItemType(int bomIndex, ItemType type)
	{
		foreach (BOMItem bomItem in bomSet[bomIndex].items)
		{
			if (bomItem.type == type)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// New copies of the recipe's entries, with tempQuantity set to quantity, for the caller to use up.
	/// </summary>
	public List<BOMItem> copyBomList(int bomIndex)
	{
		List<BOMItem> copies = new List<BOMItem>();
		foreach (BOMItem bomItem in bomSet[bomIndex].items)
		{
			BOMItem copy = new BOMItem(bomItem.type, bomItem.deplete, bomItem.quantity, bomItem.turnsIntoItemId, bomItem.turnsIntoQuantity);
			copy.tempQuantity = bomItem.quantity;
			copies.Add(copy);
		}
		return copies;
	}

	/// <summary>
	/// A store row (bomSetIndex -1) with the tile the item goes to: the player's tile, or for an
	/// obstacle the tile CreateMeter.validateObstacle picks; tile is null when there is none.
	/// </summary>
	public PossibleItem createdValidatedPossibleItem()
	{
		PossibleItem possibleItem = new PossibleItem(this, -1);
		if (!isObstacle)
		{
			possibleItem.tile = InGame.instance.player.tile;
		}
		else if (!CreateMeter.validateObstacle(possibleItem))
		{
			possibleItem.tile = null;
		}
		return possibleItem;
	}

	#region Static

	/// <summary>
	/// Reads {"items": [...], "boms": [{"BOMNo", "ItemID", "MinutesToCreate", "CreateSound",
	/// "CreateSoundTerm", "items": [{"ItemID", "Quantity" (1), "Deplete" (1), "TurnsIntoItemID",
	/// "TurnsIntoQuantity"}]}]}. BOM keeps a static index of every recipe, so the catalogue is read
	/// once per process.
	/// </summary>
	public static void loadData(TextAsset data)
	{
		if (all.Count > 0)
		{
			return;
		}

		JSON json = new JSON(data.text);
		foreach (JSON itemJson in json.getJsonArray("items"))
		{
			ItemType type = new ItemType(itemJson);
			all.Add(type);
			byId.Add(type.itemId, type);
			byName.Add(type.name, type);
		}

		foreach (JSON bomJson in json.getJsonArray("boms"))
		{
			BOM bom = new BOM(bomJson);
			foreach (JSON itemJson in bomJson.getJsonArray("items"))
			{
				bom.items.Add(new BOMItem(find(itemJson.getInt("ItemID", 0)), itemJson.getInt("Deplete", 1), itemJson.getInt("Quantity", 1), itemJson.getInt("TurnsIntoItemID", 0), itemJson.getInt("TurnsIntoQuantity", 0)));
			}
			find(bom.itemId).bomSet.Add(bom);
		}

		axe = find("Axe");
		spear = find("Spear");
		stick = find("Stick");
		firePit = find(ItemTypeId.FIRE_PIT);
		smallFire = find(ItemTypeId.SMALL_FIRE);
		mediumFire = find(ItemTypeId.MEDIUM_FIRE);
		largeFire = find(ItemTypeId.LARGE_FIRE);
	}

	public static ItemType find(string name)
	{
		ItemType type;
		byName.TryGetValue(name, out type);
		return type;
	}

	public static ItemType find(int itemId)
	{
		ItemType type;
		byId.TryGetValue(itemId, out type);
		return type;
	}

	public static ItemType find(ItemTypeId itemId)
	{
		return find((int)itemId);
	}

	/// <summary>
	/// Every type in catalogue order.
	/// </summary>
	public static List<ItemType> getItemTypes()
	{
		return all;
	}

	/// <summary>
	/// The types sold in the store (those with a product), in catalogue order.
	/// </summary>
	public static List<ItemType> getPurchasableItems()
	{
		return all.FindAll(type => type.product != null);
	}

	public static void loadUnseenData()
	{
		foreach (ItemType type in all)
		{
			type.unseen = false;
		}

		foreach (JSON row in SaveDB.getTable(UNSEEN_TABLE, InGame.instance.saveSlot))
		{
			ItemType type = find(row.getInt(Item.DB_ITEM_ID, 0));
			if (type != null)
			{
				type.unseen = true;
			}
		}
	}

	public static void updateUnseenData()
	{
		List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
		foreach (ItemType type in all)
		{
			if (type.unseen)
			{
				rows.Add(new Dictionary<string, object> { { Item.DB_ITEM_ID, type.itemId } });
			}
		}

		SaveDB.saveTable(UNSEEN_TABLE, InGame.instance.saveSlot, new Dictionary<string, object> { { "rows", rows } });
	}

	/// <summary>
	/// Resets the per-game state: no items exist and every type is unseen.
	/// </summary>
	public static void cleanup()
	{
		foreach (ItemType type in all)
		{
			type.existsCount = 0;
			type.unseen = true;
		}
	}

	#endregion Static
}

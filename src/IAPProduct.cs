/*
 * Holds one store product parsed from startup JSON and keeps every accepted product in a static
 * registry keyed by product id. create filters out products that are disabled or need a newer game
 * version. The constructor reads the grant details and links item products to their item type. The
 * Unity store product is looked up lazily from IAP and cached; price and canPurchase read it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPProduct
{
    /// <summary>
    /// Filled by the constructor; a second product with the same id makes Dictionary.Add throw.
    /// </summary>
    private static Dictionary<string, IAPProduct> all = new Dictionary<string, IAPProduct>();

    public string productId = string.Empty;
    public ProductType type;
	public string title = string.Empty;
    public GrantType grantType;
	public List<IAPProductGrantItem> grantItems;
	public int grantValue;
	public string[] grantProductIds;
    public bool isLimitOne;
	public float minVersion = 2.5f;

    /// <summary>
    /// The lookup runs once even if it returns null, so a product read before the store initializes
    /// stays without a store product.
    /// </summary>
    private bool didGetUnityProduct = false;
    Product _unityProduct = null;

    private IAPProduct(JSON json)
    {
		productId = json.getString("product_id", string.Empty, true);
		title = json.getString("title", string.Empty, true);

		// A missing or unrecognized grant_type becomes ITEM.
		grantType = Common.parseEnum<GrantType>(json.getString("grant_type", string.Empty, true), GrantType.ITEM, true);
		if (grantType == GrantType.MULTIPLE)
		{
			// MULTIPLE products read only this list, so type, grantValue and isLimitOne keep their
			// default values.
			grantProductIds = json.getStringArray("grant_product_ids");
		}
		else
		{
			grantValue = json.getInt("grant_value", 0);
			isLimitOne = json.getBool("limitOne", false);
			if (json.getBool("consumable", false))
			{
				type = ProductType.Consumable;
			}
			else
			{
				type = ProductType.NonConsumable;
			}

            // Check if it's an item.
            if (grantType == GrantType.ITEM)
			{
				// The title is used as the item type name, and the item type is given a link back
				// to this product.
				ItemType itemType = ItemType.find(title);
				itemType.setIAPProduct(this);

				grantItems = new List<IAPProductGrantItem>();
				// Without grant_items, the product grants a single unit of the item named by the
				// title.
				if (json.hasKey("grant_items"))
				{
					JSON[] grantItemsJson = json.getJsonArray("grant_items");
					foreach (JSON grantItemJson in grantItemsJson)
					{
						grantItems.Add(new IAPProductGrantItem(grantItemJson));
					}
				}
				else
				{
					grantItems.Add(new IAPProductGrantItem(itemType));
				}
			}
		}

        all.Add(productId, this);
    }    

	Product unityProduct
	{
		get
		{
			if (!didGetUnityProduct)
			{
				_unityProduct = IAP.instance.getProduct(this.productId);
				didGetUnityProduct = true;
			}
			return this._unityProduct;
		}
	}

	public string description
	{
		// Localization key built from the id; for example, "gems" looks up "gems_description".
		get { return Localize.text(string.Format("{0}_description", productId)); }
	}

	public string price
	{
		get 
		{
			if (unityProduct == null)
			{
				return string.Empty;
			}
			return unityProduct.metadata.localizedPriceString;
		}
	}

	public bool canPurchase
	{
		get 
		{
			if (unityProduct == null)
			{
				return false;
			}
	
			// The store must offer the product and its definition must be enabled.
			return (unityProduct.availableToPurchase && unityProduct.definition.enabled);
		}
	}

	public void purchase(GameMode gameMode)
	{
		IAP.makePurchase(this.productId, gameMode);
	}

	#region Static
    public enum GrantType
	{
		ITEM,
		SAVE_SLOT,
		AVATAR,
        MULTIPLE
	};
    public static int count	{ get { return all.Count; } }

	public static IAPProduct create(JSON json)
	{
		VersionNumber minVersion = new VersionNumber(json.getFloat("minVersion", float.MaxValue).ToString());

		// A missing enabled flag counts as disabled. Rejected products are never constructed, so
		// they never enter the registry.
		if (!json.getBool("enabled", false) || Game.instance.thisVersion < minVersion)
		{
			return null;
		}
			
		return new IAPProduct(json);
	}

	public static IAPProduct find(string productId)
	{
		if (all.ContainsKey(productId))
		{
			return all[productId];
		}
		return null;
	}

	public static void clearNonConsumablePurchases()
	{
		// Deletes the purchase flag of every registered product, whatever its product type.
		foreach (IAPProduct product in all.Values)
		{
			PlayerPrefs.DeleteKey(IAP.getPlayerPrefKey(product.productId));
		}
	}	
	#endregion
}

public class IAPProductGrantItem
{
    public ItemType type;
    public int quantity;

    public IAPProductGrantItem(ItemType type)
    {
        this.type = type;
        this.quantity = 1;
    }

    public IAPProductGrantItem(JSON json)
    {
        type = ItemType.find(json.getString("item", string.Empty, true));
        // A missing quantity gives 0.
        quantity = json.getInt("quantity", 0);
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[CreateAssetMenu(menuName="Selmerix/Avatar Type")]
public class AvatarType : ScriptableObject
{
    public AvatarTypeId typeId;
    public string name;
    public int sortOrder;

    // if the attribute array (e.g. "+50% Walking Speed") if empty, show this attribute string (e.g. "Discovered Winneconnebar")
    public string attributeTextIfNoPoints = string.Empty;

    // Attribute values.
    //  If 100 (the default), no change in attribute from default behavior
    //  If 110, attribute effect is increased by 10%
    //  If 85, attribute effect is decreased by 15%
    public int walkSpeed = 100;
    public int craftSpeed = 100;
    public int injuryEffects = 100;
    public int appetite = 100;
    public int flowerHealing = 100;     // attribute effect is: healing rate of flowers and potions
    public float animSpeedMultiplier = 1;        // >1 means avatar animations are faster than default (and speed up walking) - this is not customizable

    public SpriteIndexer frameSpriteIndexer;    // this avatar's equivalent of Resources/Views/statics_frames or statics_white. These images should plug right into the ViewPage. Used for Shop stuff.
    public Sprite portrait;                     // null for default. Shown in High Scores window.
    public string productId;                    // null for default. Purchasable avatars are produced through IAP.
    public SoundData injurySound;
    public SoundData healSound;
    [NonSerialized] private IAPProduct _product;

    /// <summary>
    /// An empty productId means a free character, never locked.
    /// </summary>
    public bool isLocked
    {
        get
        {
            return this.productId != string.Empty && !IAP.hasPurchasedProduct(this.productId);
        }
    }

    public bool isPremium
    {
        get
        {
            return this.productId != string.Empty;
        }
    }

    public IAPProduct product
    {
        get
        {
            // Lookup is cached after the first success; a null result is retried on each access.
            if (this._product == null) { this._product = IAPProduct.find(this.productId); }
            return this._product;
        }
    }

    public string price
    {
        get
        {
            if (this.productId == string.Empty) { return string.Empty; }
            var product = IAPProduct.find(this.productId);
            if (product == null) { return string.Empty; }
            return product.price;
        }
    }

    public string displayInfo
    {
        get
        {
            var displayInfo = new StringBuilder();

            displayInfo.Append(this.statInfoString("Walk Speed", this.walkSpeed));
            displayInfo.Append(this.statInfoString("Faster Crafting", this.craftSpeed));
            displayInfo.Append(this.statInfoString("Injury Effects", this.injuryEffects));
            displayInfo.Append(this.statInfoString("Appetite", this.appetite));
            displayInfo.Append(this.statInfoString("Flower Healing", this.flowerHealing));

            string attributeLines = displayInfo.ToString();
            if (attributeLines == string.Empty) { attributeLines = Localize.text(attributeTextIfNoPoints); }

            // Example: walkSpeed 110 and appetite 85 give lines "• +10% Walk Speed" and "• -15%
            // Appetite".
            return string.Format("{0}:\n{1}", Localize.text("Attributes"), attributeLines);
        }
    }

    private string statInfoString(string statName, int statValue)
    {
        // Unchanged stats (100) produce no line.
        if (statValue == 100) { return string.Empty; }

        string prefix = string.Empty;
        if (statValue > 100)
        {
            prefix = string.Format("• +{0}%", (statValue - 100));
        }
        else
        {
            prefix = string.Format("• -{0}%", (100 - statValue));
        }

        return string.Format("{0} {1}\n", prefix, Localize.text(statName));
    }

    public static void init()
    {
        allSorted.AddRange(Resources.LoadAll<AvatarType>("Avatar Types"));
        // Sorted by sortOrder, then by name for ties. Two assets with the same typeId make
        // Dictionary.Add throw.
        allSorted.Sort(sortBySortOrder);

        foreach (AvatarType type in allSorted)
        {
            AvatarType.all.Add(type.typeId, type);
        }
    }

    public static List<AvatarType> allSorted = new List<AvatarType>();
    static Dictionary<AvatarTypeId, AvatarType> all = new Dictionary<AvatarTypeId, AvatarType>();

    public static AvatarType find(int typeId)
    {
        return AvatarType.find((AvatarTypeId)typeId);
    }

    public static AvatarType find(AvatarTypeId typeId)
    {
        AvatarType type = null;
        AvatarType.all.TryGetValue(typeId, out type);
        return type;
    }

    private static int sortBySortOrder(AvatarType a, AvatarType b)
    {
        if (a.sortOrder == b.sortOrder)
        {
            return a.name.CompareTo(b.name);
        }
        return a.sortOrder.CompareTo(b.sortOrder);
    }
}

/// <summary>
/// One row of the create list: an item type with the index of its recipe in bomSet, or -1 for a
/// store product. tile is where an obstacle will be built (CreateMeter.validateObstacle sets it).
/// </summary>
public class PossibleItem
{
	public ItemType type { get; private set; }
	public int bomSetIndex { get; private set; }
	public bool isReadyToCreate { get; set; }
	public Tile tile { get; set; }

	public PossibleItem(ItemType type, int bomSetIndex)
	{
		this.type = type;
		this.bomSetIndex = bomSetIndex;
	}

	/// <summary>
	/// Buys the type's product; a successful purchase is granted through Game.grantPurchase.
	/// </summary>
	public void purchase()
	{
		type.product.purchase(InGame.instance.createList);
	}

	/// <summary>
	/// Rows that are ready to create come first, then by name, then by recipe index.
	/// </summary>
	public static int sortForCreateList(PossibleItem a, PossibleItem b)
	{
		if (a.isReadyToCreate != b.isReadyToCreate)
		{
			return a.isReadyToCreate ? -1 : 1;
		}

		int byName = string.CompareOrdinal(a.type.localizedNameNoBreaks, b.type.localizedNameNoBreaks);
		return byName != 0 ? byName : a.bomSetIndex.CompareTo(b.bomSetIndex);
	}
}

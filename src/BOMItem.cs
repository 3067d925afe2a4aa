/// <summary>
/// One ingredient line of a recipe: the item type, how many are needed and what it turns into. A
/// quantity of zero marks a dummy line, which the BOM availability count skips.
/// </summary>
public class BOMItem
	{
		public ItemType type;
		public int deplete;
		public int quantity;
		public int tempQuantity;
		public int turnsIntoItemId;
		public int turnsIntoQuantity;

		public BOMItem(ItemType type, int deplete, int quantity, int turnsIntoItemId, int turnsIntoQuantity)
		{
			this.type = type;
			this.deplete = deplete;
			this.quantity = quantity;
			this.turnsIntoItemId = turnsIntoItemId;
			this.turnsIntoQuantity = turnsIntoQuantity;
		}

		public bool playerHasRequirement
		{
			get { return type.availableCount >= quantity; }
		}

		public bool isDummy
		{
			get { return quantity == 0; }
		}
	}

/*
 * Describes one recipe read from JSON: its ingredient items, the minutes needed to make it and the
 * sound to play. Each BOM registers itself in a static table keyed by recipe number and item id,
 * so find can fetch it later. A second BOM with the same pair makes Dictionary.Add throw. A
 * comparer sorts recipes by how many of their non-dummy ingredients the player already has enough
 * of.
 */
using System.Collections.Generic;

public class BOM
	{
		public List<BOMItem> items = new List<BOMItem>();
		public int minutesToCreate = 0;
		public string createSound = string.Empty;
		public string createSoundTerm = string.Empty;
		
		private static Dictionary<string, BOM> all = new Dictionary<string, BOM>();

		public BOM(JSON bomInfo)
		{
			bomNo = bomInfo.getInt("BOMNo", 0);
			itemId = bomInfo.getInt("ItemID", 0);
			minutesToCreate = bomInfo.getInt("MinutesToCreate", 0);
			createSound = bomInfo.getString("CreateSound", string.Empty, true);
			createSoundTerm = bomInfo.getString("CreateSoundTerm", string.Empty, true);
			all.Add(makeKey(bomNo, itemId), this);
		}

		public int bomNo
		{
			get; private set;
		}

		public int itemId
		{
			get; private set;
		}
		
		private int getAvailableItems()
		{
			int avail = 0;

			foreach (BOMItem item in items)
			{
				if (item.isDummy)
				{
					continue;
				}

				if (item.type.availableCount >= item.quantity)
				{
					avail++;
				}
			}

			return avail;
		}
		
		private static string makeKey(int bomNo, int itemId)
		{
			// For example, bomNo 3 and itemId 12 give the key "3-12".
			return string.Format("{0}-{1}", bomNo, itemId);
		}
		
		public static BOM find(int bomNo, int itemId)
		{
			BOM bom = null;
			all.TryGetValue(makeKey(bomNo, itemId), out bom);
			return bom;
		}

		public static int sortByAvailableItemsDesc(BOM a, BOM b)
		{
			// b is compared to a, so recipes with more satisfied ingredients come first.
			return b.getAvailableItems().CompareTo(a.getAvailableItems());
		}
	}

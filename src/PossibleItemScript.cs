using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the create list: the item, then either its recipe's ingredients and time or, for a
/// store row (bomSetIndex -1), the product's price. The create button works once the ingredients
/// are at hand (isReadyToCreate). Ingredients that have a recipe themselves can be tapped to make a
/// task for them.
/// </summary>
public class PossibleItemScript : MonoBehaviour
{
	public Image icon;
	public TextMeshProUGUI nameLabel;
	public TextMeshProUGUI timeLabel;
	public TextMeshProUGUI priceLabel;
	public Transform ingredientsParent;
	public Button createButton;

	private PossibleItem possibleItem;

	public void init(PossibleItem p)
	{
		possibleItem = p;
		icon.sprite = p.type.sprite;
		nameLabel.text = p.type.localizedName;
		bool isStoreItem = p.bomSetIndex == -1;
		priceLabel.gameObject.SetActive(isStoreItem);
		timeLabel.gameObject.SetActive(!isStoreItem);
		if (isStoreItem)
		{
			priceLabel.text = p.type.product.price;
		}
		else
		{
			BOM bom = p.type.bomSet[p.bomSetIndex];
			timeLabel.text = Localize.text("{0} min", bom.minutesToCreate);
			foreach (BOMItem bomItem in bom.items)
			{
				if (!bomItem.isDummy)
				{
					addIngredient(bomItem);
				}
			}
		}
		createButton.interactable = p.isReadyToCreate;
		createButton.onClick.AddListener(createClicked);
	}

	/// <summary>
	/// A display-only item icon (never placed anywhere), destroyed with the row.
	/// </summary>
	private void addIngredient(BOMItem bomItem)
	{
		Item item = Item.create(bomItem.type);
		item.setParent(ingredientsParent);
		item.setLabelForCreateList();
		// Missing ingredients are labelled red.
		item.label.color = bomItem.playerHasRequirement ? Color.white : Color.red;
		item.eventTrigger.enabled = false;
		item.isTaskable = bomItem.type.bomSet.Count > 0;
		item.button.enabled = item.isTaskable;
		if (bomItem.quantity > 1)
		{
			item.createScreenCount.text = bomItem.quantity.ToString();
			item.createScreenCount.gameObject.SetActive(true);
		}
	}

	public void createClicked()
	{
		InGame.instance.createList.hideQuietly();
		InGame.instance.createMeter.createItem(possibleItem);
	}
}

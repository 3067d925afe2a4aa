/// <summary>
/// Buys the IAP product named by the action parameter. It is shown only when the product exists and
/// nothing it covers has been bought yet. A bundle product counts as bought if any one of its
/// granted products is owned.
/// </summary>
public class DynamicActionPurchase : DynamicAction
{
	public override void execute()
	{
		IAP.makePurchase(parameter);
	}
	
	public override bool isValid
	{
		get
		{
			// The player needs a save game that reaches at least day 3 before any purchase action
			// is offered.
			if (SaveDB.getMaxGameDays() < 3)
			{
				UnityEngine.Debug.Log("DynamicActionPurchase is invalid because the player doesn't have a save game into day 3.");
				return false;
			}
			
			IAPProduct product = IAPProduct.find(parameter);
			if (product == null)
			{
				UnityEngine.Debug.LogFormat("DynamicActionPurchase is invalid because the action has an invalid or inactive productId: {0}", parameter);
				return false;
			}

			//Special Package. If any of the IAPs contained inside this one are already purchased,
			//don't show this one.
			if (product.grantProductIds != null && product.grantProductIds.Length > 0)
			{
				// For a bundle only its sub-products are checked; the bundle's own id is not
				// looked up.
				int numAlreadyPurchased = getUnlockedSubProductsCount(product);
				if (numAlreadyPurchased > 0)
				{
					UnityEngine.Debug.LogFormat("DynamicActionPurchase:{0} is invalid because the player already has one of the items purchased.", parameter);
					return false;
				}
				else
				{
					return true;
				}
			}

			//This is a normal product. If the player has already purchased it, don't show it.
			if (IAP.hasPurchasedProduct(parameter))
			{
				UnityEngine.Debug.LogFormat("DynamicActionPurchase:{0} is invalid because the player already has the item purchased.", parameter);
				return false;
			}
			
			return true;
		}
	}
	
	private int getUnlockedSubProductsCount(IAPProduct product)
	{
		int count = 0;
		if (product != null)
		{
			foreach (string productId in product.grantProductIds)
			{
				if (IAP.hasPurchasedProduct(productId))
				{
					count++;
				}
			}
		}
		return count;
	}
	
	public override string getActionText()
	{
		IAPProduct product = IAPProduct.find(parameter);
		// If the product can't be found, the text falls back to "$0.00".
		return (product == null)
			? "$0.00"
			: product.price;
	}
}

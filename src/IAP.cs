/*
 * Wraps Unity IAP for the game. initializeFromStartup registers the store products from the
 * startup response and starts Unity IAP, which reports back through OnInitialized or
 * OnInitializeFailed. A purchase runs through makePurchaseCoroutine, which records the product id
 * and the current dialog in shared fields before asking the store. ProcessPurchase then grants the
 * product and closes dialogs a few frames later, while OnPurchaseFailed clears the same state.
 * Awake must set instance before any static member runs, and purchases need the store controller
 * from OnInitialized. Deferred grants are a separate queue of product ids, saved to PlayerPrefs
 * whenever it changes.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using TMPro;
using System.Collections;
using UnityEngine.Analytics;
using System;
using UnityEngine.UI;

public class IAP : MonoBehaviour, IStoreListener
{
	const int INIT_TIMEOUT_SECONDS = 30;
	const int PURCHASE_TIMEOUT_SECONDS = 30;

	private IExtensionProvider storeExtensions;
	private IStoreController storeController;
	private Dialog purchaseDialog = null;

	/// <summary>
	/// Assigned in Awake; every static member dereferences it, so none may run before this
	/// component has awoken.
	/// </summary>
	public static IAP instance { get; private set; }
	/// <summary>
	/// Written by makePurchaseCoroutine for each purchase; nothing in this class clears it.
	/// </summary>
	public static GameMode purchasedFromGameMode = null;

	/// <summary>
	/// Empty means no purchase started here is waiting for a result; finishSuccessfulPurchase
	/// compares against it to tell a purchase the user started from one the store reports on its
	/// own.
	/// </summary>
	string currentPurchaseProductId = string.Empty;

	/// <summary>
	/// Builds the per-product flag key read by hasPurchasedProduct and deleted by
	/// IAPProduct.clearNonConsumablePurchases; for example, "gems" gives "purchase_gems".
	/// </summary>
	public static string getPlayerPrefKey(string productId)
	{
		return string.Format("purchase_{0}", productId);
	}

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Does nothing in customer service mode or once a controller exists. Every path that shows the
    /// loading overlay hides it again, either here when no products are found or in an
    /// initialization callback.
    /// </summary>
    public static void initializeFromStartup(JSON response)
    {
        if (Game.isCustomerService)
        {
            return;
        }
        
        if (instance.storeController != null)
        {
            return;
        }

        Game.instance.loading.show();
        
        JSON[] productsJson = null;
        if (response != null)
        {
            productsJson = response.getJsonArray("products");
        }

        if (productsJson == null || productsJson.Length == 0)
        {
            Debug.LogWarning("Didn't find product data in startup data.");
            Game.instance.loading.hide();
            return;
        }

        // Only products that IAPProduct.create accepts are added, and create also registers them,
        // so the logged count covers exactly these.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (JSON productData in productsJson)
		{
			IAPProduct product = IAPProduct.create(productData);
			if (product != null)
			{
				builder.AddProduct(product.productId, product.type);
			}
		}

		// Returns before the store answers; the result arrives later through OnInitialized or
		// OnInitializeFailed.
		UnityPurchasing.Initialize(instance, builder);

		Debug.LogFormat("Found {0} products", IAPProduct.count);
    }

    #region IStoreListener
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		storeExtensions = extensions;
		// Once this is set, canMakePurchases becomes true and getProduct can return store
		// products.
		storeController = controller;

		Game.instance.loading.hide();
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.LogErrorFormat("Unity IAP failed to initialize: {0}", error);

        // Hide restore button since store doesn't seem to be available.
        Game.instance.mainMenu.restoreButton.SetActive(false);

		Game.instance.loading.hide();
	}

	public Product getProduct(string productId)
	{
		// Before initialization there is no controller, so IAPProduct.price returns empty and
		// canPurchase returns false.
		if (storeController == null)
		{
			return null;
		}
		return this.storeController.products.WithID(productId);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		// The grant is applied before Complete is returned, which tells Unity IAP the transaction
		// is finished.
		finishSuccessfulPurchase(e.purchasedProduct.definition.id);

		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(UnityEngine.Purchasing.Product item, PurchaseFailureReason r)
	{
		// Cleared first, so a later success report for this id is no longer counted as a purchase
		// the user started.
		currentPurchaseProductId = string.Empty;
        Dialogs.instance.close(null);

		string productId = item.definition.id;
		IAPProduct product = IAPProduct.find(productId);

		if (r == PurchaseFailureReason.UserCancelled)
		{
            Debug.LogWarningFormat("Purchase cancelled: {0}", productId);
        }
		else
		{
			Debug.LogWarningFormat("Purchase {0} Failed: {1}", productId, r);

            GenericDialog.showDialog(Localize.text("Purchase Failed") + ":\n" + product.title, string.Empty, string.Empty, null, null, true);
		}
	}

	public static void showUnreachableDialog()
	{
		GenericDialog.showDialog(Localize.text("Cannot reach the store. Please try again later."), string.Empty, string.Empty, null, null, true);
	}

	public static void showDisabledProductDialog()
	{
		GenericDialog.showDialog(Localize.text("This product is coming soon."), string.Empty, string.Empty, null, null, true);
    }
    #endregion

	public static bool hasPurchasedProduct(string productId)
	{
		return PlayerPrefs.GetInt(getPlayerPrefKey(productId), 0) == 1;
	}

    // Makes the purchase managed by Unity.
	public static void makePurchase(string productId, GameMode gameMode = null)
	{
		instance.StartCoroutine(instance.makePurchaseCoroutine(productId, gameMode));
	}

	/// <summary>
	/// Saves the dialog that was current before the wait dialog opens, so closeDialogs can close it
	/// after a success. The single yielded frame comes before InitiatePurchase.
	/// </summary>
	private IEnumerator makePurchaseCoroutine(string productId, GameMode gameMode)
	{
		currentPurchaseProductId = productId;

		purchaseDialog = Dialogs.instance.currentDialog;
		purchasedFromGameMode = gameMode;

        PleaseWaitDialog.showDialog(Localize.text("Purchase In Progress"));

        yield return null;

		storeController.InitiatePurchase(productId);
	}

	private void finishSuccessfulPurchase(string productId)
	{
		// Only a purchase started here is sent to the server, counted in analytics and marks the
		// player as a purchaser; every successful purchase is granted.
		if (currentPurchaseProductId == productId)
		{
			APIManager.call("addPurchase", null, "game", "swap", "playerId", PlayerData.playerId, "productId", productId);
			
			Analytics.CustomEvent("purchase", Game.instance.getInfoForAnalytics(new KeyValuePair<string, object>("productId", productId)));

			PlayerData.isPurchaser = true;
			ServerLog.logFormat("Purchase successful: {0}", productId);
		}

		Game.instance.grantPurchase(productId);
		StartCoroutine(closeDialogs());
	}

	public static void restorePurchases()
	{
		instance.StartCoroutine(instance.restorePurchasesCoroutine());
	}

	/// <summary>
	/// Waits two frames. Then, only while a purchase started here is still recorded, it closes the
	/// saved dialog and calls close(null) as OnPurchaseFailed does. Both fields are reset in every
	/// case.
	/// </summary>
	IEnumerator closeDialogs()
	{
        yield return null;
        yield return null;

        if (currentPurchaseProductId != string.Empty)
		{
            if (purchaseDialog != null)
            {
                Dialogs.instance.close(purchaseDialog);
            }
            
            Dialogs.instance.close(null);
		}

		currentPurchaseProductId = string.Empty;
		purchaseDialog = null;
	}

	IEnumerator restorePurchasesCoroutine()
	{
		PleaseWaitDialog.showDialog(Localize.text("Restoring Purchases"));
		yield return null;
	}

	public static bool canMakePurchases
	{
		get { return instance.storeController != null; }
	}

	/// <summary>
	/// Queue of product ids to grant later. Each change is saved through saveDeferredGrants so the
	/// queue survives a restart.
	/// </summary>
	public static List<string> deferredGrants = new List<string>();
	public static void createDeferredGrant(string productId)
	{
		deferredGrants.Add(productId);
		saveDeferredGrants();
	}

	public static void fulfillDeferredGrants()
	{
		// Grants oldest first and removes each id only after its grant; saves once, after the
		// queue is empty.
		if (deferredGrants.Count > 0)
		{
			while (deferredGrants.Count > 0)
			{
				string productId = deferredGrants[0];
				Debug.LogWarningFormat("Doing deferred IAP grant: {0}", productId);
				Game.instance.grantPurchase(productId);
				deferredGrants.RemoveAt(0);
			}
			saveDeferredGrants();
		}
	}

	public static void loadDeferredGrants()
	{
		string jsonString = PlayerPrefs.GetString(DEFERRED_GRANTS_KEY, string.Empty);
		// A missing key leaves the in-memory list as it is. A value that is not valid JSON is
		// overwritten with the current list, or deleted if that list is empty.
		if (jsonString != string.Empty)
		{
			JSON json = new JSON(jsonString);
			if (json.isValid)
			{
				deferredGrants = new List<string>(json.getStringArray(DEFERRED_GRANTS_KEY));
				Debug.LogFormat("Loaded deferred grants: {0}", jsonString);
			}
			else
			{
				saveDeferredGrants();
			}
		}
	}

	const string DEFERRED_GRANTS_KEY = "deferred_grants";
	/// <summary>
	/// Wraps the createJsonString output in braces, giving the JSON object that loadDeferredGrants
	/// reads back under the same key. An empty queue deletes the key instead, and the save is
	/// flushed on both paths.
	/// </summary>
	static void saveDeferredGrants()
	{
		if (deferredGrants.Count > 0)
		{
			string jsonString = "{" + JSON.createJsonString(deferredGrants, DEFERRED_GRANTS_KEY) + "}";
			Debug.LogFormat("Saved deferred grants: {0}", jsonString);
			PlayerPrefs.SetString(DEFERRED_GRANTS_KEY, jsonString);
		}
		else
		{
			PlayerPrefs.DeleteKey(DEFERRED_GRANTS_KEY);
			Debug.Log("Deleted deferred grants player prefs.");
		}
		PlayerPrefs.Save();
	}
}

// Stand-in for the app store (Unity IAP, UnityEngine.Purchasing, old IStoreListener API): it initializes
// at once with the products that were added, each with a plain price text, and answers every purchase
// as failed (unpaid, PaymentDeclined). Only a test's own call to UnityPurchasing.ApprovePurchaseForTest
// makes it approve the next purchase of that product. No money is ever taken.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }

	public enum PurchaseProcessingResult { Complete, Pending }

	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}

	public interface IExtensionProvider { }

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
		public string id { get; }
		public ProductType type { get; }
		public bool enabled => true;
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; } = "$0.99";
	}

	public class Product
	{
		internal Product(ProductDefinition definition) { this.definition = definition; }
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; } = new ProductMetadata();
		/// <summary>
		/// This is always true here, as is ProductDefinition.enabled. In Unity IAP the store's
		/// product data decides both.
		/// </summary>
		public bool availableToPurchase => true;
	}

	public class ProductCollection
	{
		internal ProductCollection(Product[] all) { this.all = all; }
		public Product[] all { get; }
		public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
	}

	public class PurchaseEventArgs
	{
		public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
		public Product purchasedProduct { get; }
	}

	public class ConfigurationBuilder
	{
		public List<ProductDefinition> products { get; } = new List<ProductDefinition>();

		/// <summary>
		/// The modules are ignored here. In Unity IAP they choose which store the builder
		/// configures.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		static readonly HashSet<string> approved = new HashSet<string>();

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Product[] all = builder.products.Select(d => new Product(d)).ToArray();
			listener.OnInitialized(new StoreController(listener, new ProductCollection(all)), new ExtensionProvider());
		}

		/// <summary>Stand-in only, for tests: the next InitiatePurchase of this product succeeds.</summary>
		public static void ApprovePurchaseForTest(string productId) { approved.Add(productId); }

		class ExtensionProvider : IExtensionProvider { }

		class StoreController : IStoreController
		{
			readonly IStoreListener listener;

			public StoreController(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public ProductCollection products { get; }

			public void InitiatePurchase(string productId)
			{
				Product product = products.WithID(productId);
				if (approved.Remove(productId))
				{
					// The returned PurchaseProcessingResult is dropped, so Pending has no effect
					// here. Unity IAP keeps a Pending purchase open until
					// IStoreController.ConfirmPendingPurchase, which this controller lacks.
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				}
				else
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				}
			}
		}
	}
}

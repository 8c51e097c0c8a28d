// Stand-in of the Unity engine: UnityEngine.Purchasing, a billing stand-in. It answers unpaid: every purchase
// fails with PaymentDeclined. Only a test's own call (FakeStore.SetPaying) makes it pay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum FakeStoreUIMode { Default, StandardUser, DeveloperUser }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
	public enum PurchaseProcessingResult { Complete, Pending }

	public static class AppleAppStore { public const string Name = "AppleAppStore"; }
	public static class GooglePlay { public const string Name = "GooglePlay"; }

	/// <summary>Store ids of one product, per store name.</summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> ids = new Dictionary<string, string>();
		public void Add(string id, params string[] stores) { foreach (string s in stores) ids[s] = id; }
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return ids.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return ids.GetEnumerator(); }
	}

	public class StandardPurchasingModule : Extension.IPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() { return instance; }
		public FakeStoreUIMode useFakeStoreUIMode { get; set; }
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}
	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; } = "";
		public decimal localizedPrice { get; internal set; }
		public string isoCurrencyCode { get; internal set; } = "JPY";
	}
	public class Product
	{
		internal Product(ProductDefinition d) { definition = d; }
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; } = new ProductMetadata();
		/// <summary>
		/// Always true here; Unity takes this from the store's answer for the product.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
	}
	public class ProductCollection
	{
		internal readonly List<Product> list = new List<Product>();
		public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id); }
		public Product[] all { get { return list.ToArray(); } }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(Extension.IPurchasingModule first, params Extension.IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
		public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProduct(id, type, new IDs()); }
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			// Only the GooglePlay entry becomes storeSpecificId, and without one the plain id is
			// used; ids given for other stores are dropped.
			string sid = storeIDs.Where(p => p.Key == GooglePlay.Name).Select(p => p.Value).FirstOrDefault() ?? id;
			products.Add(new ProductDefinition(id, sid, type));
			return this;
		}
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}
	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}
	public interface IExtensionProvider { }
	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
		public Product purchasedProduct { get; private set; }
	}

	public static class UnityPurchasing
	{
		/// <summary>Initialises the store on the next frame, with every product the builder lists.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			FakeStore store = new FakeStore(listener, builder);
			Engine.Later(() => listener.OnInitialized(store, store));
		}
	}

	/// <summary>The store: unpaid, so a purchase fails with PaymentDeclined on the next frame; a test may make it pay.</summary>
	public class FakeStore : IStoreController, IExtensionProvider
	{
		static bool paying;
		/// <summary>For a test's own call only: makes purchases succeed with a receipt.</summary>
		public static void SetPaying(bool pays) { paying = pays; }

		readonly IStoreListener listener;
		readonly ProductCollection products_ = new ProductCollection();
		internal FakeStore(IStoreListener listener, ConfigurationBuilder builder)
		{
			this.listener = listener;
			foreach (ProductDefinition d in builder.products) products_.list.Add(new Product(d));
		}
		public ProductCollection products { get { return products_; } }
		public void InitiatePurchase(string productId) { InitiatePurchase(products_.WithID(productId)); }
		public void InitiatePurchase(Product product)
		{
			Engine.Later(() =>
			{
				if (product == null || !paying) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
				product.transactionID = Guid.NewGuid().ToString("N");
				product.receipt = "{\"Store\":\"" + GooglePlay.Name + "\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.definition.storeSpecificId + "\"}";
				// The listener's Pending or Complete answer is ignored here, and
				// ConfirmPendingPurchase below does nothing, whereas Unity keeps a Pending
				// purchase open until it is confirmed.
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			});
		}
		public void ConfirmPendingPurchase(Product product) { }
	}
}

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule { }
}

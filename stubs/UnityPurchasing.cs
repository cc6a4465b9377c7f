// Stand-in for Unity IAP (UnityEngine.Purchasing), the billing service, which cannot run here: only the members
// that StrategyUnityIAP calls. It has no catalogue, so titles and prices are blank. It answers every purchase
// unpaid (PaymentDeclined) until a test's own call sets Decline to null (paid) or to another reason.
// A paid purchase gets a fresh transaction ID and a unified receipt; restore replays the owned non-consumables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { UserCancelled, PaymentDeclined }
	public enum InitializationFailureReason { NoProductsAvailable }

	public class ProductDefinition
	{
		public string id;
		public ProductType type;
	}

	public class ProductMetadata
	{
		public string localizedTitle = "";
		public string localizedDescription = "";
		public string localizedPriceString = "";
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata = new ProductMetadata();
		public string receipt;
		public string transactionID;
	}

	public class ProductCollection
	{
		public Product[] all;

		public Product WithID(string id)
		{
			return all.FirstOrDefault(x => x.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal List<ProductDefinition> definitions = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			definitions.Add(new ProductDefinition { id = id, type = type });
			return this;
		}
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public static class UnityPurchasing
	{
		// null: paid. Only a test's own call may change it.
		public static PurchaseFailureReason? Decline = PurchaseFailureReason.PaymentDeclined;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if(builder.definitions.Count == 0){
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			Store store = new Store{ listener = listener, products = new ProductCollection{ all = builder.definitions.Select(x => new Product{ definition = x }).ToArray() } };
			listener.OnInitialized(store, store);
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			public IStoreListener listener;
			public ProductCollection products { get; set; }
			List<Product> owned = new List<Product>();

			public void InitiatePurchase(Product product)
			{
				if(Decline != null){
					listener.OnPurchaseFailed(product, Decline.Value);
					return;
				}
				product.transactionID = Guid.NewGuid().ToString("N");
				product.receipt = JsonConvert.SerializeObject(new{
					Store = Application.platform == RuntimePlatform.Android ? "GooglePlay" : "AppleAppStore",
					TransactionID = product.transactionID,
					Payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(product.definition.id + ":" + product.transactionID))
				});
				if(product.definition.type == ProductType.NonConsumable && !owned.Contains(product)) owned.Add(product);
				listener.ProcessPurchase(new PurchaseEventArgs{ purchasedProduct = product });
			}

			public void ConfirmPendingPurchase(Product product)
			{
				// This store keeps no queue of pending purchases to redeliver, so there is nothing to finish.
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return (T)(object)this;
			}

			public void RestoreTransactions(Action<bool> callback)
			{
				foreach(Product p in owned) listener.ProcessPurchase(new PurchaseEventArgs{ purchasedProduct = p });
				callback(true);
			}
		}
	}
}

/*
 * Static entry point for in-app purchases. Its static constructor loads StoreSettings from
 * Resources, creates a StrategyUnityIAP and subscribes its own handlers to every strategy
 * delegate. Those handlers log the outcome, and most forward it to IAPStore's public events, some
 * after acting on it, such as delivering an upgrade through DataManager. Callers subscribe to
 * those events, call Init, and then use PurchaseProduct, ConsumeProduct or RequestProductData,
 * which pass straight to the strategy. When initialization succeeds, saved iOS transactions are
 * rechecked and upgrades are delivered for those that complete.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

namespace ShopShop
{
	public static class IAPStore
	{
		public static BillingStrategy Strategy;
		private static StoreSettings _settings;

		public static bool IsInitialized;

		public static DataManager db;

		public static System.Action OnInitComplete;
		public static System.Action<ITransaction> OnPurchaseSuccess;
		public static System.Action<ITransaction> OnConsumeSuccess;
		public static System.Action<string> OnValidateSuccess;
		public static System.Action<string> OnValidateFailed;
		public static System.Action<string> OnPurchaseFailed;
		public static System.Action<string> OnPurchaseCancelled;
		public static System.Action<string> OnConsumeFailed;
		public static System.Action<string> OnRestoreFailed;
		public static System.Action<string> OnRestoreFinished;

		public static System.Action OnProductsReceived;

		/// <summary>
		/// IsInitialized is still false when the static constructor runs, so the strategy is
		/// created and wired on the first use of IAPStore.
		/// </summary>
		static IAPStore ()
		{
			if(!IsInitialized){
				
				_settings = Resources.Load("StoreSettings") as StoreSettings;

				Strategy = new StrategyUnityIAP(_settings);

				Strategy.OnInitSuccess += OnInitSuccess;
				Strategy.OnInitFailed += OnInitFailed;
				Strategy.OnRequestProductSuccess += ProductsReceived;
				Strategy.OnRequestProductFailed += ProductsReceivedFailed;
				Strategy.OnValidateFailed += ValidateFailed;
				Strategy.OnValidateSuccess += ValidateSuccess;
				Strategy.OnPurchaseSuccess += PurchaseSuccess;
				Strategy.OnPurchaseCancelled += PurchaseCancelled;
				Strategy.OnPurchaseFailed += PurchaseFailed;
				Strategy.OnPurchaseFailedMessage += PurchaseFailedMessage;
				Strategy.OnConsumeFailed += ConsumeFailed;
				Strategy.OnConsumeSuccess += ConsumeSuccess;
				Strategy.OnRestoreFinished += RestoreFinished;
				Strategy.OnRestoreFailed += RestoreFailed;
				db = DataManager.GetInstance();

			}
		}

		public static List<IProduct> Products
		{
			get{ return Strategy.products; }
		}

		/// <summary>
		/// Looks up a product first by exact id. Failing that, it treats the id as an entry in the
		/// Apple or Google settings list and returns the product at the same position.
		/// </summary>
		internal static IProduct GetProduct (string productID)
		{
			if(Products == null) return null;
			foreach(var ip in Products)
			{
				if(ip.GetProductID() == productID)
				{
					return ip;
				}
			}

			// Example: if productID equals GoogleProducts[2].ProductID and no product has that id,
			// the loop reaches Products[2] with i = 2 and returns it. An id found in neither list
			// gives null.
			int i = -1;
			foreach(var ip in Products)
			{
				i = Products.IndexOf(ip);
				if(ip.GetProductID() == productID)
				{
					return ip;
				}

				if(_settings.AppleProducts != null && _settings.AppleProducts.Count() > i && productID == _settings.AppleProducts[i].ProductID)
				{
					return ip;
				}

				if(_settings.GoogleProducts != null && _settings.GoogleProducts.Count() > i && productID == _settings.GoogleProducts[i].ProductID)
				{
					return ip;
				}
			}

			return null;
		}
		/// <summary>
		/// Reads the flag from the strategy's settings, but writes it both to the strategy's
		/// settings, when they are present, and to the settings loaded at startup.
		/// </summary>
		public static bool Sandbox
		{
			get{ return Strategy.Settings.AppleSandbox; }
			set{ 
				if(Strategy.Settings != null){
					Strategy.Settings.AppleSandbox = value;
				}
				_settings.AppleSandbox = value;
			}
		}

		/// <summary>
		/// The first call starts the strategy and sets IsInitialized at once, before the store
		/// reports success. Later calls skip the strategy and run OnInitSuccess directly, so saved
		/// transactions are applied again and OnInitComplete fires again.
		/// </summary>
		public static void Init(){
			
			Debug.Log("INITIALIZING IAP");

			if(!IsInitialized){
				Strategy.Init();
				IsInitialized = true;
			}else{
				OnInitSuccess();
			}
		}

		public static void RequestProductData()
		{
			Strategy.RequestProductData();
		}

		public static void OnInitSuccess()
		{
			Debug.Log("Store Init Success Retrieving product Info");
			IsInitialized = true;
			// Throws InvalidCastException if db is not a DataManagerMobile. Saved transactions are
			// applied before OnInitComplete subscribers run.
			ApplySaved(((DataManagerMobile)db).getTransactions());
			if(OnInitComplete != null) OnInitComplete();
		}

		public static void OnInitFailed()
		{
			Debug.Log("Store Init Failed");	
		}

		public static void PurchaseProduct(string pid)
		{
			Strategy.PurchaseProduct(pid);
		}
       
		public static void ProductsReceived(List<IProduct> products)
		{
			Debug.Log("Products Received!");
			// OnInitComplete fires here as well as in OnInitSuccess, so its subscribers can run
			// more than once.
			if(OnInitComplete != null) OnInitComplete();
			if(OnProductsReceived != null) OnProductsReceived();
		}

		public static void ProductsReceivedFailed(string message)
		{
			Debug.Log("Failed to receive products. " + message);
		}

		public static void ValidateFailed(string message)
		{
			Debug.Log("Failed to validate receipt " + message);
			if(OnValidateFailed != null) OnValidateFailed(message);

			// After subscribers are notified, the message is also passed to Helper.ShowText along
			// with "Error".
			Helper.ShowText("Error", message);
		}

		public static void ValidateSuccess(string productID)
		{
			Debug.Log("Product:" + productID + " purchased..delivering upgrade");
			// The upgrade is handed to DataManager before OnValidateSuccess subscribers run.
			db.DeliverUpgrade(productID);
			if(OnValidateSuccess != null) OnValidateSuccess(productID);
		}

		public static void  ConsumeProduct(string productID)
		{
			Strategy.ConsumeProduct(productID);
		}

		public static void PurchaseSuccess(ITransaction transaction)
		{
			Debug.Log("Success:  Purchased Product: " + transaction.GetProductID());
			if(OnPurchaseSuccess != null) OnPurchaseSuccess(transaction);
		}

		public static void PurchaseCancelled()
		{
			Debug.Log("Purchase Cancelled");
			if(OnPurchaseCancelled != null) OnPurchaseCancelled("Purchase was cancelled by user.");
		}

		public static void PurchaseFailed()
		{
			Debug.Log("Purchase Failed");
			if(OnPurchaseFailed != null) OnPurchaseFailed("Failed to complete purchase.");
		}

		public static void PurchaseFailedMessage(string msg)
		{
			Debug.Log("Purchase Failed - custom");
			// Raises the same OnPurchaseFailed event as PurchaseFailed, but passes the strategy's
			// message instead of the fixed text.
			if(OnPurchaseFailed != null) OnPurchaseFailed(msg);
		}

		public static void ConsumeFailed()
		{
			Debug.Log("Consume Failed");
			if(OnConsumeFailed != null) OnConsumeFailed("Failed to consume purchase.");
		}

		public static void ConsumeSuccess(ITransaction t)
		{
			if(OnConsumeSuccess != null) OnConsumeSuccess(t);
		}

		public static void RestoreFinished()
		{
			Debug.Log("Restore Finished");
			if(OnRestoreFinished != null) OnRestoreFinished("Finished restoring purchases.");
		}

		public static void RestoreFailed()
		{
			Debug.Log("Restore Failed");
			if(OnRestoreFinished != null) OnRestoreFinished("Failed to restore purchases.");
		}
		
		/// <summary>
		/// Returns false for an id that is not among the strategy's definitions; if ids repeat, the
		/// first definition wins.
		/// </summary>
		public static bool IsProductConsumable(string productID)
		{
			IAPProductDefinition[] products = Strategy.GetDefinitions();
			IAPProductDefinition product = products.Where(x => x.ProductID == productID).FirstOrDefault();

			if(product == null)
				return false;

		    return product.Consumable;
		}

		internal static void ApplySaved(List<DBEntities.IOSTransaction> transactions)
		{
			foreach(DBEntities.IOSTransaction t in transactions)
			{
				Debug.Log("Getting to applying saved transactions...");
				// Each saved entry is checked as a non-consumable, with t.type used as the product
				// id. The cast requires Strategy to still be the StrategyUnityIAP made by the
				// static constructor.
				var status = ((StrategyUnityIAP)Strategy).GetPurchaseStatus(t.type, t.Receipt, t.TransactionID, ProductType.NonConsumable);
				Debug.Log(status);
				// Only a Complete result delivers the upgrade; with any other status this
				// transaction has no effect here.
				if(status == PurchaseProcessingResult.Complete)
				{
					db.DeliverUpgrade(t.type);
				}
			}
		}
	}
}

/*
 * Drives purchases through Unity IAP for the shop. Init registers each product definition for the
 * platform and hands this object to UnityPurchasing, which answers through the IStoreListener
 * callbacks. OnInitialized keeps the controller and extensions, which the product, purchase,
 * consume and restore calls need. A paid purchase arrives in ProcessPurchase, which records it,
 * reports it, checks its receipt and tells the store whether it is finished. Consumables wait in
 * _pending until ConsumeProduct confirms them. Callers hear results only through the inherited
 * callback delegates, each one invoked only when it is set.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

namespace ShopShop
{
	public class StrategyUnityIAP : BillingStrategy, IStoreListener
	{
		private IStoreController _controller;
		private IExtensionProvider _extensions;
		// Purchases that wait for ConsumeProduct, by product ID.
		private Dictionary<string, ITransaction> _pending = new Dictionary<string, ITransaction>();

		public StrategyUnityIAP (StoreSettings settings)
		{
			Settings = settings;
		}

		public override IAPProductDefinition[] GetDefinitions()
		{
			// Android reads the Google list and every other platform reads the Apple list, so an
			// index picks the same product on both.
			return Application.platform == RuntimePlatform.Android ? Settings.GoogleProducts : Settings.AppleProducts;
		}

		public override void Init()
		{
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			foreach(IAPProductDefinition d in GetDefinitions())
			{
				builder.AddProduct(d.ProductID, d.Consumable ? ProductType.Consumable : ProductType.NonConsumable);
			}
			// The store answers through OnInitialized or OnInitializeFailed; until OnInitialized
			// runs, _controller and _extensions stay null.
			UnityPurchasing.Initialize(this, builder);
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			_controller = controller;
			_extensions = extensions;
			if(OnInitSuccess != null) OnInitSuccess();
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.Log("Unity IAP failed to initialize: " + error);
			if(OnInitFailed != null) OnInitFailed();
		}

		public override void RequestProductData()
		{
			if(_controller == null){
				if(OnRequestProductFailed != null) OnRequestProductFailed("The store has not started.");
				return;
			}
			// Cleared first so that repeated requests do not pile up entries; the list follows the
			// controller's product order, and the consumable flag comes from the definition type.
			products.Clear();
			foreach(Product p in _controller.products.all)
			{
				products.Add(new IAPProduct(p.definition.id, p.metadata.localizedTitle, p.metadata.localizedDescription, p.metadata.localizedPriceString, p.definition.type == ProductType.Consumable));
			}
			if(OnRequestProductSuccess != null) OnRequestProductSuccess(products);
		}

		public override void PurchaseProduct(string sku)
		{
			// Before initialization, or for an ID the store does not know, the purchase fails here
			// with a message and never reaches the store.
			Product product = _controller == null ? null : _controller.products.WithID(sku);
			if(product == null){
				if(OnPurchaseFailedMessage != null) OnPurchaseFailedMessage("Product " + sku + " is not in the store.");
				return;
			}
			_controller.InitiatePurchase(product);
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			Product p = e.purchasedProduct;
			AppleTransaction t = new AppleTransaction(p.definition.id, p.receipt, p.transactionID);
			transactions.Add(t);
			// The transaction is saved to the local DB only when the platform is iPhone.
			if(Application.platform == RuntimePlatform.IPhonePlayer) ((DataManagerMobile)DataManager.GetInstance()).saveTransaction(t);
			if(OnPurchaseSuccess != null) OnPurchaseSuccess(t);
			// Validation fires its own success or failure callback after OnPurchaseSuccess, and it
			// does not change the result returned below.
			ValidatePurchase(t);
			PurchaseProcessingResult status = GetPurchaseStatus(t.GetProductID(), t.GetReceipt(), t.GetTransactionID(), p.definition.type);
			// Pending purchases wait here under their product ID, so a later pending purchase of
			// the same product replaces the earlier one.
			if(status == PurchaseProcessingResult.Pending) _pending[t.GetProductID()] = t;
			return status;
		}

		/// <summary>
		/// Implemented explicitly so the name stays free for the inherited OnPurchaseFailed
		/// callback invoked below; only UserCancelled counts as a cancel, and every other reason
		/// counts as a failure.
		/// </summary>
		void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			if(reason == PurchaseFailureReason.UserCancelled){
				if(OnPurchaseCancelled != null) OnPurchaseCancelled();
			}else{
				if(OnPurchaseFailed != null) OnPurchaseFailed();
			}
		}

		public override void ValidatePurchase(ITransaction t)
		{
			if(IsReceiptValid(t.GetReceipt(), t.GetTransactionID())){
				if(OnValidateSuccess != null) OnValidateSuccess(t.GetProductID());
			}else{
				if(OnValidateFailed != null) OnValidateFailed("The receipt of " + t.GetProductID() + " is not valid.");
			}
		}

		// A consumable waits for ConsumeProduct.
		public PurchaseProcessingResult GetPurchaseStatus(string productID, string receipt, string transactionID, ProductType type)
		{
			// For example, a non-consumable whose receipt names its own transaction is Complete,
			// while the same receipt on a consumable, or a receipt that names another transaction,
			// stays Pending.
			if(type != ProductType.Consumable && IsReceiptValid(receipt, transactionID)) return PurchaseProcessingResult.Complete;
			return PurchaseProcessingResult.Pending;
		}

		// Valid: Unity's unified receipt (Store, TransactionID, Payload) naming this transaction, with a payload.
		private static bool IsReceiptValid(string receipt, string transactionID)
		{
			try{
				JObject unified = JObject.Parse(receipt);
				// A missing TransactionID or Payload reads as null, so the check fails; malformed
				// JSON also ends in false.
				return (string)unified["TransactionID"] == transactionID && !string.IsNullOrEmpty((string)unified["Payload"]);
			}catch(Newtonsoft.Json.JsonException){
				return false;
			}
		}

		public override void ConsumeProduct(string sku)
		{
			ITransaction t;
			if(!_pending.TryGetValue(sku, out t)){
				if(OnConsumeFailed != null) OnConsumeFailed();
				return;
			}
			// Removed before confirming, so a second ConsumeProduct for the same ID fails instead
			// of confirming twice.
			_pending.Remove(sku);
			_controller.ConfirmPendingPurchase(_controller.products.WithID(sku));
			if(OnConsumeSuccess != null) OnConsumeSuccess(t);
		}

		public override void RestoreTransactions()
		{
			if(_extensions == null){
				if(OnRestoreFailed != null) OnRestoreFailed();
				return;
			}
			// The callback's true fires OnRestoreFinished and false fires OnRestoreFailed; the
			// restored purchases come back through ProcessPurchase.
			_extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result => {
				if(result){
					if(OnRestoreFinished != null) OnRestoreFinished();
				}else{
					if(OnRestoreFailed != null) OnRestoreFailed();
				}
			});
		}
	}
}

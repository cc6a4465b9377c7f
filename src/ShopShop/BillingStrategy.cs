/*
 * Abstract store backend. Subclasses carry out init, product requests, purchase, consume,
 * validation and restore, and report each outcome by invoking the matching public delegate, which
 * IAPStore subscribes to in its static constructor. The products and transactions lists are kept
 * here for callers to read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ShopShop{
	public abstract class BillingStrategy
	{
		
		public StoreSettings Settings;
		
		public System.Action OnInitSuccess;	
		public System.Action OnInitFailed;
		public System.Action<List<IProduct>> OnRequestProductSuccess;
		public System.Action<string> OnRequestProductFailed;
		public System.Action<string> OnValidateFailed;
		public System.Action<string> OnValidateSuccess;
		public System.Action<ITransaction>OnPurchaseSuccess;
		public System.Action OnPurchaseCancelled;
		public System.Action OnPurchaseFailed;
		/// <summary>
		/// Carries a failure text; IAPStore forwards it on the same OnPurchaseFailed event as
		/// OnPurchaseFailed, using this text instead of its fixed message.
		/// </summary>
		public System.Action<string> OnPurchaseFailedMessage;
		public System.Action OnConsumeFailed;
		public System.Action<ITransaction>OnConsumeSuccess;
		public System.Action OnRestoreFinished;
		public System.Action OnRestoreFailed;


		/// <summary>
		/// IAPStore.Products hands out this same list object.
		/// </summary>
		public List<IProduct> products = new List<IProduct>();
		public List<ITransaction> transactions = new List<ITransaction>();

		public abstract void Init();
		public abstract void RequestProductData();
		public abstract void ValidatePurchase(ITransaction t);
		public abstract void PurchaseProduct(string sku);
		public abstract void ConsumeProduct(string sku);
		public abstract void RestoreTransactions();
		public abstract IAPProductDefinition[] GetDefinitions();
	}
}

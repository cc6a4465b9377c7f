/*
 * Exercises the static IAPStore end to end against the in-process billing store, with Host
 * supplying the shared DB, paid purchases and captured console output. Every test sees the same
 * store and DB, so tests that check upgrades or saved transactions reset them first, and tests
 * that change the platform or sandbox put it back before returning. Each test collects its
 * listeners into fresh lists, so the counts reflect only that test's calls.
 */
using System.Collections.Generic;
using System.Linq;
using ShopShop;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests
{
	/// <summary>
	/// Reading Host.Db runs Host's static constructor, which creates a temporary DB folder and
	/// starts the store.
	/// </summary>
	private DataManagerMobile db = Host.Db;

	[Fact]
	public void Init_FiresInitCompleteAndSandboxFollowsTheSettings()
	{
		int complete = 0;
		IAPStore.OnInitComplete += () => complete++;
		IAPStore.Init();
		Assert.Equal(1, complete);
		Assert.False(IAPStore.Sandbox);
		IAPStore.Sandbox = true;
		Assert.True(IAPStore.Strategy.Settings.AppleSandbox);
		// Put back so that later tests see the sandbox off.
		IAPStore.Sandbox = false;
	}

	[Fact]
	public void RequestProductData_ListsTheDefinitionsInOrder()
	{
		bool received = false;
		IAPStore.OnProductsReceived += () => received = true;
		IAPStore.RequestProductData();
		Assert.True(received);
		// The IDs are expected in definition order, gems first.
		Assert.Equal(new[]{ "com.example.shop.gems", "com.example.shop.noads", "com.example.shop.levels" }, IAPStore.Products.Select(x => x.GetProductID()));
		Assert.Equal(new[]{ true, false, false }, IAPStore.Products.Select(x => x.GetConsumable()));
		// The lookup also accepts the key no_ads and returns the very same product object, and an
		// unknown key yields null.
		Assert.Same(IAPStore.Products[1], IAPStore.GetProduct("no_ads"));
		Assert.Null(IAPStore.GetProduct("unknown"));
		Assert.True(IAPStore.IsProductConsumable("com.example.shop.gems"));
		Assert.False(IAPStore.IsProductConsumable("com.example.shop.noads"));
		Assert.False(IAPStore.IsProductConsumable("unknown"));
		// On Android the Google definitions are used, where the gems product carries the ID gems.
		Application.platform = RuntimePlatform.Android;
		try{
			Assert.True(IAPStore.IsProductConsumable("gems"));
		}finally{
			Application.platform = RuntimePlatform.IPhonePlayer;
		}
	}

	[Fact]
	public void PurchaseProduct_Paid_DeliversTheUpgradeAndSavesTheTransaction()
	{
		List<ITransaction> purchased = Host.Listen(ref IAPStore.OnPurchaseSuccess);
		List<string> validated = Host.Listen(ref IAPStore.OnValidateSuccess);
		db.PlayerData.Upgrades = new byte[4];
		ITransaction t = Host.Buy("com.example.shop.levels");
		// An unknown product must leave the upgrades untouched, so only the bought product's bit
		// shows below.
		db.DeliverUpgrade("unknown");
		Assert.Same(t, purchased.Single());
		Assert.Equal(new[]{ "com.example.shop.levels" }, validated);
		// Bits count from the high bit, so 0x20 in byte 0 is bit 2, the levels upgrade.
		Assert.Equal(new byte[]{ 0x20, 0, 0, 0 }, db.PlayerData.Upgrades);
		Assert.Contains(db.getTransactions(), x => x.TransactionID == t.GetTransactionID() && x.Receipt == t.GetReceipt());
		// A freshly built DataManagerMobile reads the same bytes, so the delivery was stored and
		// not only held in memory.
		Assert.Equal(db.PlayerData.Upgrades, new DataManagerMobile().PlayerData.Upgrades);
	}

	[Fact]
	public void PurchaseProduct_Unpaid_CancelledOrUnknown_Fails()
	{
		List<string> failed = Host.Listen(ref IAPStore.OnPurchaseFailed);
		List<string> cancelled = Host.Listen(ref IAPStore.OnPurchaseCancelled);
		// Decline still holds its default PaymentDeclined here, so this purchase fails.
		IAPStore.PurchaseProduct("com.example.shop.noads");
		Host.Answer(PurchaseFailureReason.UserCancelled, () => IAPStore.PurchaseProduct("com.example.shop.noads"));
		IAPStore.PurchaseProduct("unknown");
		Assert.Equal(new[]{ "Failed to complete purchase.", "Product unknown is not in the store." }, failed);
		Assert.Equal(new[]{ "Purchase was cancelled by user." }, cancelled);
	}

	[Fact]
	public void Receipt_ValidatesOnlyForItsOwnTransaction()
	{
		StrategyUnityIAP strategy = (StrategyUnityIAP)IAPStore.Strategy;
		ITransaction t = Host.Buy("com.example.shop.noads");
		// Swapping the transaction ID inside the receipt leaves valid JSON with a payload that
		// names another transaction.
		string other = t.GetReceipt().Replace(t.GetTransactionID(), "other");
		Assert.Equal(PurchaseProcessingResult.Complete, strategy.GetPurchaseStatus(t.GetProductID(), t.GetReceipt(), t.GetTransactionID(), ProductType.NonConsumable));
		Assert.Equal(PurchaseProcessingResult.Pending, strategy.GetPurchaseStatus(t.GetProductID(), t.GetReceipt(), t.GetTransactionID(), ProductType.Consumable));
		Assert.Equal(PurchaseProcessingResult.Pending, strategy.GetPurchaseStatus(t.GetProductID(), other, t.GetTransactionID(), ProductType.NonConsumable));
		List<string> failed = Host.Listen(ref IAPStore.OnValidateFailed);
		string log = Host.Capture(() => strategy.ValidatePurchase(new AppleTransaction(t.GetProductID(), other, t.GetTransactionID())));
		Assert.Single(failed);
		// The validation failure also reaches the console, prefixed with Error.
		Assert.Contains("Error " + failed[0], log);
	}

	[Fact]
	public void ConsumeProduct_ConfirmsThePendingConsumableOnce()
	{
		List<ITransaction> consumed = Host.Listen(ref IAPStore.OnConsumeSuccess);
		List<string> failed = Host.Listen(ref IAPStore.OnConsumeFailed);
		ITransaction t = Host.Buy("com.example.shop.gems");
		IAPStore.ConsumeProduct("com.example.shop.gems");
		// The first call confirms the pending purchase and removes it, so this second call fails.
		IAPStore.ConsumeProduct("com.example.shop.gems");
		Assert.Same(t, consumed.Single());
		Assert.Equal(new[]{ "Failed to consume purchase." }, failed);
	}

	[Fact]
	public void RestoreTransactions_DeliversOwnedPurchasesAgain()
	{
		List<string> finished = Host.Listen(ref IAPStore.OnRestoreFinished);
		Host.Buy("com.example.shop.noads");
		// Clearing the upgrades shows that the restore itself delivers noads again, as bit 1.
		db.PlayerData.Upgrades = new byte[4];
		IAPStore.Strategy.RestoreTransactions();
		Assert.Equal(new[]{ "Finished restoring purchases." }, finished);
		Assert.True(SupportSend.IsBitSet(db.PlayerData.Upgrades, 1));
	}

	[Fact]
	public void BeforeTheStoreStarts_ProductsAndRestoreFail()
	{
		// A strategy that was never initialized has no controller and no extensions.
		StrategyUnityIAP strategy = new StrategyUnityIAP(IAPStore.Strategy.Settings);
		List<string> failed = Host.Listen(ref strategy.OnRequestProductFailed);
		List<string> finished = Host.Listen(ref IAPStore.OnRestoreFinished);
		// Wired to IAPStore.RestoreFailed, the failure reaches OnRestoreFinished as a message.
		strategy.OnRestoreFailed += IAPStore.RestoreFailed;
		strategy.RequestProductData();
		strategy.RestoreTransactions();
		Assert.Single(failed);
		Assert.Equal(new[]{ "Failed to restore purchases." }, finished);
	}

	[Fact]
	public void Init_DeliversTheSavedPurchasesWhoseReceiptsValidate()
	{
		db.getTransactions().Clear();
		ITransaction t = Host.Buy("com.example.shop.noads");
		// This saved entry carries a receipt that names a different transaction, so it fails
		// validation.
		db.getTransactions().Add(new DBEntities.IOSTransaction{ type = "com.example.shop.levels", Receipt = t.GetReceipt(), TransactionID = "other" });
		db.PlayerData.Upgrades = new byte[4];
		IAPStore.Init();
		// Only noads (0x40, bit 1) is delivered; the levels bit (0x20) stays clear.
		Assert.Equal(new byte[]{ 0x40, 0, 0, 0 }, db.PlayerData.Upgrades);
	}
}

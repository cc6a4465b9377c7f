// The host's part: in the game Unity starts these scripts and its screens call them; here this console program does.
// dotnet run --project example -- [buy ID | consume ID | restore | support]
using System;
using ShopShop;

IAPStore.OnInitComplete += () => Console.WriteLine("> OnInitComplete");
IAPStore.OnPurchaseSuccess += t => Console.WriteLine("> OnPurchaseSuccess: " + t.GetProductID() + ", transaction " + t.GetTransactionID());
IAPStore.OnPurchaseFailed += m => Console.WriteLine("> OnPurchaseFailed: " + m);
IAPStore.OnPurchaseCancelled += m => Console.WriteLine("> OnPurchaseCancelled: " + m);
IAPStore.OnConsumeSuccess += t => Console.WriteLine("> OnConsumeSuccess: " + t.GetProductID() + ", transaction " + t.GetTransactionID());
IAPStore.OnConsumeFailed += m => Console.WriteLine("> OnConsumeFailed: " + m);
IAPStore.OnRestoreFinished += m => Console.WriteLine("> OnRestoreFinished: " + m);
IAPStore.OnValidateSuccess += id => Console.WriteLine("> OnValidateSuccess: " + id);
IAPStore.OnValidateFailed += m => Console.WriteLine("> OnValidateFailed: " + m);

IAPStore.Init();
IAPStore.RequestProductData();
Console.WriteLine("Sandbox: " + IAPStore.Sandbox);
foreach(IProduct p in IAPStore.Products)
{
	Console.WriteLine("Product " + p.GetProductID() + (p.GetConsumable() ? " (consumable)" : " (non-consumable)"));
}

string command = args.Length > 0 ? args[0] : "";
string id = args.Length > 1 ? args[1] : "";
if(command == "buy") IAPStore.PurchaseProduct(id);
else if(command == "consume") IAPStore.ConsumeProduct(id);
else if(command == "restore") IAPStore.Strategy.RestoreTransactions();
else if(command == "support"){
	SupportServer server = new SupportServer();
	Main.SupportURL = server.URL;
	SupportSend.SendSupprt();
	// What the support team reads: the report decrypted with SupportSend's key.
	byte[] key = Convert.FromBase64String("AAECAwQFBgcICQoLDA0ODw==");
	Console.WriteLine("The report, decrypted:" + Environment.NewLine + SupportSend.DecryptStringFromBytes(Convert.FromBase64String(server.LastReport), key, key));
}
else if(command != "") Console.WriteLine("Commands: buy ID, consume ID, restore, support");

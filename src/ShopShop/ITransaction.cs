/*
 * A purchase's product ID, store receipt and transaction ID.
 */
namespace ShopShop
{
	public interface ITransaction
	{
		string GetProductID();
		string GetReceipt();
		string GetTransactionID();
	}
}

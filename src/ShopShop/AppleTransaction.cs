/*
 * Apple transaction built from a product id, a receipt and a transaction id, with quantity,
 * download count and state kept as public fields.
 */
namespace ShopShop{
	public class AppleTransaction : StoreTransaction, ITransaction {
		
		public int quantity;
		public int downloads;
		public string transactionState;
		
		public AppleTransaction(string pid, string receipt, string tid)
		{
			_productID = pid;
			_receipt = receipt;
			_transactionID = tid;
		}
	}
}

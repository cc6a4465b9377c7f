namespace ShopShop{
	/// <summary>
	/// Holds the product ID, receipt and transaction ID; fields that were never set return null.
	/// </summary>
	public class StoreTransaction : ITransaction{
		protected string _productID;
		protected string _receipt;
		protected string _transactionID;
		
		public virtual string GetProductID ()
		{
			return _productID;
		}

		public virtual string GetReceipt ()
		{
			return _receipt;
		}

		public virtual string GetTransactionID ()
		{
			return _transactionID;
		}
		
	}
}

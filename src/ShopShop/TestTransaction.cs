namespace ShopShop{
	public class TestTransaction : StoreTransaction{
		/// <summary>
		/// Fixed values; the product ID equals TestProduct's, so the two correspond.
		/// </summary>
		public TestTransaction ()
		{
			_productID = "com.brabedor.aq3d.testpurchase";
			_receipt = "This is a test receipt";
			_transactionID = "123";
			
		}
	}
}

namespace ShopShop{
	public class TestProduct : StoreProduct {
		/// <summary>
		/// Fixed values; the product ID equals TestTransaction's, so the two correspond.
		/// </summary>
		public TestProduct ()
		{
			_productIdentifier = "com.brabedor.aq3d.testpurchase";
			_title = "Test Purchase";
			_description = "Testing the purchases";
			_price = "$1.00";
			_currencyCode = "EN_US";
		}
	}
}

namespace ShopShop{
	/// <summary>
	/// Shared product getters. Only GetPrice is virtual, which lets AppleProduct prefix a currency
	/// symbol. Fields that were never set return null.
	/// </summary>
	public class StoreProduct : IProduct {
		
		protected string _productIdentifier;
		protected string _title;
		protected string _description;
		protected string _price;
		protected string _currencyCode;
		protected bool _consumable;

		public string GetProductID ()
		{
			return _productIdentifier;
		}
		
		public string GetTitle()
		{
			return _title;
		}
		
		public string GetDescription()
		{
			return _description;
		}

		public virtual string GetPrice()
		{
			return _price;
		}
		
		public string GetCurrencyCode()
		{
			return _currencyCode;
		}
		
		public bool GetConsumable()
		{
			return _consumable;
		}
	}
}

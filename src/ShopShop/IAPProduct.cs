/*
 * Store product built entirely from constructor arguments, including its consumable flag; the
 * currency code is never set and stays null.
 */
namespace ShopShop{
	public class IAPProduct : StoreProduct {
		public IAPProduct (string productid, string title, string description, string price, bool consumable)
		{
			this._consumable = consumable;
			this._description = description;
			this._price = price;
			this._productIdentifier = productid;
			this._title = title;
		}
	}
}

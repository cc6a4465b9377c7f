/*
 * Apple store product whose shown price carries a separate currency symbol, and which also keeps
 * region and download details.
 */
using System.Collections.Generic;

namespace ShopShop{
	public class AppleProduct : StoreProduct{
		
		public string currencySymbol;
		public		string formattedPrice;
		public string countryCode;
		public string downloadContentVersion;
		public bool downloadable;
		
		public List<long> downloadContentLengths = new List<long>();
		
		public AppleProduct (string pid, string title, string desc, string price, string code)
		{
			_productIdentifier = pid;
			_title = title;
			_description = desc;
			_price = price;
			_currencyCode = code;
		}

		/// <summary>
		/// Joins the symbol and the stored price: "$" and "0.99" give "$0.99", and a null symbol
		/// adds nothing.
		/// </summary>
		public override string GetPrice ()
		{
			return currencySymbol + _price;
		}
	}
}

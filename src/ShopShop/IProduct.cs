/*
 * A store product's ID and whether it can be consumed.
 */
namespace ShopShop
{
	public interface IProduct
	{
		string GetProductID();
		bool GetConsumable();
	}
}

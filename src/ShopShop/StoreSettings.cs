using UnityEngine;

namespace ShopShop
{
	// AppleProducts and GoogleProducts are parallel: the same index is the same product.
	public class StoreSettings : ScriptableObject
	{
		public bool AppleSandbox;
		public IAPProductDefinition[] AppleProducts;
		public IAPProductDefinition[] GoogleProducts;
	}
}

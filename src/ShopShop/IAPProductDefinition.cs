/*
 * Serializable pairing of a product id with whether it is consumable, searched by
 * IAPStore.IsProductConsumable.
 */
using System;

namespace ShopShop
{
	[System.Serializable]
	public class IAPProductDefinition
	{
		public string ProductID;
		public bool Consumable;
	}
}

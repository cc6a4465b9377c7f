using System;

namespace ShopShop
{
	/// <summary>
	/// Serializable entry pairing a product ID with a numeric Steam ID and a consumable flag.
	/// </summary>
	[System.Serializable]
	public class SteamProductDefinitions
	{
		public string ProductID;
		public long SteamID;
		public bool Consumable;
	}
}

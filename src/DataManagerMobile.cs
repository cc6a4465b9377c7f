/*
 * Loads this object's public fields and its transaction list from the file at construction, and
 * rewrites the whole file after each new transaction or delivered upgrade. It also posts support
 * data and passes the server's reply to SupportSend.SupportCallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using UnityEngine;

// The mobile DB: one JSON file in Application.persistentDataPath, read at start and written on each change.
public class DataManagerMobile : DataManager
{
	public DBEntities.User user;
	public DBEntities.PlayerData PlayerData = new DBEntities.PlayerData();
	/// <summary>
	/// Json.NET skips private fields without this attribute, so without it transactions would not
	/// be saved or reloaded.
	/// </summary>
	[JsonProperty]
	private List<DBEntities.IOSTransaction> transactions = new List<DBEntities.IOSTransaction>();
	private string _path = Path.Combine(Application.persistentDataPath, "MobileDB.json");

	public DataManagerMobile()
	{
		// Field initializers run first, so _path is already set, and members absent from the file
		// keep their defaults.
		if(File.Exists(_path)) JsonConvert.PopulateObject(File.ReadAllText(_path), this);
	}

	private void Save()
	{
		File.WriteAllText(_path, JsonConvert.SerializeObject(this, Formatting.Indented));
	}

	public List<DBEntities.IOSTransaction> getTransactions()
	{
		return transactions;
	}

	public void saveTransaction(ShopShop.ITransaction t)
	{
		// A repeated transaction ID is ignored and the file is not rewritten.
		if(transactions.Exists(x => x.TransactionID == t.GetTransactionID())) return;
		transactions.Add(new DBEntities.IOSTransaction{ type = t.GetProductID(), Receipt = t.GetReceipt(), TransactionID = t.GetTransactionID() });
		Save();
	}

	// The upgrade's number is the product's index in the store's definitions, its bit numbered as SupportSend.IsBitSet does.
	public override void DeliverUpgrade(string productID)
	{
		int i = Array.FindIndex(ShopShop.IAPStore.Strategy.GetDefinitions(), x => x.ProductID == productID);
		if(i < 0) return;
		// Bits run from the most significant bit, so index 10 sets byte 1, bit 1 << 5 (0x20).
		PlayerData.Upgrades[i / 8] |= (byte)(1 << (7 - i % 8));
		Save();
	}

	public void sendSupport(string data)
	{
		using(HttpClient client = new HttpClient())
		{
			// Blocks until the server answers, and the response body is taken as the support ID.
			string supportID = client.PostAsync(Main.SupportURL, new StringContent(data)).Result.Content.ReadAsStringAsync().Result;
			SupportSend.SupportCallback(supportID);
		}
	}
}

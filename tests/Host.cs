using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ShopShop;
using UnityEngine;
using UnityEngine.Purchasing;

// IAPStore and the DB are static, one of each for the whole run: tests take turns.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
	// A fresh DB in a folder of its own, then the store started as the game starts it.
	static Host()
	{
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		IAPStore.Init();
	}

	public static DataManagerMobile Db
	{
		get{ return (DataManagerMobile)DataManager.GetInstance(); }
	}

	public static List<T> Listen<T>(ref Action<T> e)
	{
		List<T> heard = new List<T>();
		e += heard.Add;
		return heard;
	}

	public static string Capture(Action a)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try{ a(); } finally{ Console.SetOut(console); }
		return log.ToString();
	}

	public static void Answer(PurchaseFailureReason? decline, Action a)
	{
		UnityPurchasing.Decline = decline;
		try{ a(); } finally{ UnityPurchasing.Decline = PurchaseFailureReason.PaymentDeclined; }
	}

	public static ITransaction Buy(string productID)
	{
		Answer(null, () => IAPStore.PurchaseProduct(productID));
		return IAPStore.Strategy.transactions.Last();
	}
}

/*
 * Checks the support report path: SendSupprt posts an encrypted report to a local server, and the
 * test decrypts it and checks the user, upgrades and transactions; the cipher round trip and the
 * bit order are also tested on their own.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using ShopShop;
using Xunit;

public class SupportTests
{
	[Fact]
	public void SendSupprt_PostsTheEncryptedReportAndShowsTheSupportID()
	{
		DataManagerMobile db = Host.Db;
		SupportServer server = new SupportServer();
		Main.SupportURL = server.URL;
		db.user = new DBEntities.User{ ID = 7, strFBID = "fb7" };
		ITransaction t = Host.Buy("com.example.shop.noads");
		string log = Host.Capture(SupportSend.SendSupprt);
		byte[] key = Convert.FromBase64String("AAECAwQFBgcICQoLDA0ODw==");
		JObject report = JObject.Parse(SupportSend.DecryptStringFromBytes(Convert.FromBase64String(server.LastReport), key, key));
		Assert.Equal("fb7", (string)report["fbid"]);
		Assert.Equal(7, (int)report["userid"]);
		// The player bought noads, which sets upgrade bit 1, so the report lists it as owned.
		Assert.Contains("(1:True)", (string)report["ownedUpgrades"]);
		Assert.Contains(report["transactions"], x => (string)x["TransactionID"] == t.GetTransactionID());
		Assert.Contains(t.GetReceipt(), report["IAPTransactions"].Values<string>());
		Assert.Contains("Support ID: " + server.LastID, log);
	}

	[Fact]
	public void EncryptStringToBytes_RoundTrips()
	{
		byte[] key = new byte[16];
		byte[] iv = Enumerable.Range(0, 16).Select(x => (byte)x).ToArray();
		Assert.Equal("{\"report\": 1}", SupportSend.DecryptStringFromBytes(SupportSend.EncryptStringToBytes("{\"report\": 1}", key, iv), key, iv));
	}

	[Fact]
	public void IsBitSet_CountsFromEachBytesHighBit()
	{
		// Bits count from the high bit of each byte: 0x80 is bit 0, bit 7 is the low bit of byte
		// 0, bit 15 is the low bit of byte 1, and bit 16 lies past the end.
		byte[] bits = { 0x80, 0x01 };
		Assert.True(SupportSend.IsBitSet(bits, 0));
		Assert.False(SupportSend.IsBitSet(bits, 7));
		Assert.True(SupportSend.IsBitSet(bits, 15));
		Assert.False(SupportSend.IsBitSet(bits, 16));
	}
}

/*
 * Builds a support report and sends it encrypted. SendSupprt gathers the platform, the build id,
 * saved iOS transactions, user ids, the upgrade bytes with a readable listing of their first 27
 * bits, and the receipts of the strategy's transactions. It serializes these to indented JSON,
 * encrypts the JSON with Rijndael under a key and IV fixed in the method, and passes the Base64 of
 * the result to DataManagerMobile.sendSupport. DecryptStringFromBytes reverses
 * EncryptStringToBytes given the same key and IV. SupportCallback shows a given text as a support
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SupportSend
{
	/// <summary>
	/// Payload for JSON serialization. Fields left null are omitted by the serializer settings, and
	/// userid stays 0 when there is no user.
	/// </summary>
	public class supportMessageSend
	{
		public List<DBEntities.IOSTransaction> transactions; 
		public List<string> IAPTransactions;

		public string fbid;
		public string platform;
		public string gameVersion;
		public int userid;
		public byte[] upgrades;
		public string ownedUpgrades;
		public string transactionLogs;
	}
	
	public static void SendSupprt()
	{
		// Key and IV are the same literal, and DecryptStringFromBytes must be given these exact
		// bytes to read a report back.
		byte[] key = Convert.FromBase64String("AAECAwQFBgcICQoLDA0ODw==");
		byte[] iv = Convert.FromBase64String("AAECAwQFBgcICQoLDA0ODw==");

		// Throws InvalidCastException if the DataManager instance is not a DataManagerMobile.
		DataManagerMobile db = (DataManagerMobile)DataManager.GetInstance();

		supportMessageSend supportSend = new supportMessageSend();
		supportSend.platform = Application.platform.ToString();
		supportSend.gameVersion = Main.BUILD_ID;
		supportSend.IAPTransactions = new List<string>();


		supportSend.transactions = db.getTransactions();
		
		if(db.user != null) supportSend.fbid = db.user.strFBID;
		if(db.user != null) supportSend.userid = db.user.ID;
		if(db.PlayerData != null && db.PlayerData.Upgrades != null)
		{
			supportSend.upgrades = db.PlayerData.Upgrades;
			// ownedUpgrades starts null, and appending to null acts like appending to "", which
			// gives for example "(0:False)(1:True)..." for bits 0 to 26. Bits past the end of a
			// short array read as False.
			for(int i = 0; i < 27;i++)
				supportSend.ownedUpgrades = supportSend.ownedUpgrades + '(' + i + ':' +IsBitSet(supportSend.upgrades, i) + ')';
		}

		// Only each transaction's receipt goes into the report, not its product or transaction id.
		if(ShopShop.IAPStore.Strategy != null && ShopShop.IAPStore.Strategy.transactions != null)
		{
			foreach (ShopShop.ITransaction t in ShopShop.IAPStore.Strategy.transactions)
			{
				supportSend.IAPTransactions.Add(t.GetReceipt());

			}
		}

		string jsonString = String.Empty;
		try
		{
			// A JsonWriterException is caught and ends the method with nothing sent; other
			// exception types are not caught here.
			jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(supportSend, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings
			{ 
			    MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore,
			    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
			    ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace,
			    ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
			});
		}
		catch (Newtonsoft.Json.JsonWriterException ex)
		{
			Debug.Log("Getting JsonWriterException");
			Debug.Log(ex.Message);
			return;
		}

		byte[] encrypted = EncryptStringToBytes(jsonString, key, iv);
		db.sendSupport(Convert.ToBase64String(encrypted));
	}

	/// <summary>
	/// Index 0 is the most significant bit of byte 0. Index 10 reads byte 1, bit 7 - 2 = 5, mask
	/// 0x20. Any index at or beyond length × 8 gives false.
	/// </summary>
	public static bool IsBitSet(byte[] bitarray, int index)
    {
        if (index < bitarray.Length*8)
        {
            int byteNum = index / 8; //which byte are we looking in
            int bitNum = 7 - (index % 8); //which bit within that byte
            return (bitarray[byteNum] & (1 << bitNum)) != 0;
		}
        return false;
    }

	/// <summary>
	/// Rejects null or empty arguments with ArgumentNullException, even when an argument is empty
	/// rather than null. It then encrypts the text, which StreamWriter writes as UTF-8, using
	/// RijndaelManaged's default CBC mode with PKCS7 padding.
	/// </summary>
	public static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
    {
        if (plainText == null || plainText.Length <= 0)
            throw new ArgumentNullException("plainText");
        if (Key == null || Key.Length <= 0)
            throw new ArgumentNullException("Key");
        if (IV == null || IV.Length <= 0)
            throw new ArgumentNullException("IV");
        byte[] encrypted;
        
	    using (System.Security.Cryptography.RijndaelManaged rijAlg = new System.Security.Cryptography.RijndaelManaged())
	    {
	        rijAlg.Key = Key;
	        rijAlg.IV = IV;
	        System.Security.Cryptography.ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);
				
	        using (System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream())
	        {
	            using (System.Security.Cryptography.CryptoStream csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
	            {
	                using (System.IO.StreamWriter swEncrypt = new System.IO.StreamWriter(csEncrypt))
	                {
	                    swEncrypt.Write(plainText);
	                }
	                // ToArray runs after the StreamWriter's using block has disposed the writer,
	                // and with it the CryptoStream, which writes the final padded block. Reading
	                // the buffer earlier would miss that block.
	                encrypted = msEncrypt.ToArray();
	            }
	        }
	    }
		
	    return encrypted;
    }

	/// <summary>
	/// Mirror of EncryptStringToBytes. It makes the same argument checks, decrypts with the given
	/// key and IV, and reads the whole result back as text.
	/// </summary>
	public static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
    {
        if (cipherText == null || cipherText.Length <= 0)
            throw new ArgumentNullException("cipherText");
        if (Key == null || Key.Length <= 0)
            throw new ArgumentNullException("Key");
        if (IV == null || IV.Length <= 0)
            throw new ArgumentNullException("IV");
        string plaintext = null;
        
	    using (System.Security.Cryptography.RijndaelManaged rijAlg = new System.Security.Cryptography.RijndaelManaged())
	    {
	        rijAlg.Key = Key;
	        rijAlg.IV = IV;
	        System.Security.Cryptography.ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
				
	        using (System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream(cipherText))
	        {
	            using (System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
	            {
	                using (System.IO.StreamReader srDecrypt = new System.IO.StreamReader(csDecrypt))
	                {
	                    plaintext = srDecrypt.ReadToEnd();
	                }
	            }
	        }
	    }

	    return plaintext;
    }

	/// <summary>
	/// Shows the given text, followed by a new line and a request to include it in emails to
	/// support.
	/// </summary>
	internal static void SupportCallback(string text)
	{
		Helper.ShowText("Support ID:", text + System.Environment.NewLine + "Please include this in emails to customer support");
	}
}

/*
 * Data records for saved purchase transactions, the user's identity and player upgrade bytes.
 */
namespace DBEntities
{
	public class IOSTransaction
	{
		public string type;
		public string Receipt;
		public string TransactionID;
	}

	public class User
	{
		public int ID;
		public string strFBID;
	}

	public class PlayerData
	{
		public byte[] Upgrades = new byte[4];
	}
}

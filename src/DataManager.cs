public abstract class DataManager
{
	private static DataManager _instance;

	// Makes nothing of IAPStore's: IAPStore's static constructor calls this.
	public static DataManager GetInstance()
	{
		if(_instance == null) _instance = new DataManagerMobile();
		return _instance;
	}

	public abstract void DeliverUpgrade(string productID);
}

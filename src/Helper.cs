using UnityEngine;

public class Helper
{
	// There is no UI in this code: the text goes to the log.
	public static void ShowText(string title, string text)
	{
		Debug.Log(title + " " + text);
	}
}

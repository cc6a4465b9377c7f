public class Main
{
	public const string BUILD_ID = "1.0";

	// The support server's address: the host sets it.
	public static string SupportURL;
}

public static class GameEnv
{
	private const string ENV_LOCAL = "local";
	private const string ENV_TEST1 = "test1";
	private const string ENV_PROD = "prod";
	private const string ENV_UNKNOWN = "unknown";

	public static bool shouldUseLiveUrl = false;

	public static string getBaseApiUrl()
	{
		// The environment name ends the base path. APIManager appends the version and the script
		// path.
		return string.Format("https://www.selmerix.example/api/{0}", envString);
	}

	public static bool isProd
	{
		get { return envString == ENV_PROD; }
	}

	public static bool isLocal
	{
		get { return envString == ENV_LOCAL; }
	}
	
	public static string envString
	{
		get
		{
			// This always returns ENV_PROD, so isProd is always true and isLocal always false.
			return ENV_PROD;
		}
	}

	public static string localServerIP = "192.168.1.9";
}

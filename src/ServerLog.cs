using System;

/// <summary>
/// Log lines meant for the server. The server has no log command, so they go to the console only,
/// never through Debug: Game's log handler calls this, and Debug would feed back into it.
/// </summary>
public static class ServerLog
{
	/// <summary>
	/// isFromLogHandler marks the warnings and errors that Game's log handler passes on; they go to
	/// standard error.
	/// </summary>
	public static void log(string message, bool isFromLogHandler = false)
	{
		if (isFromLogHandler)
		{
			Console.Error.WriteLine("ServerLog: " + message);
		}
		else
		{
			Console.WriteLine("ServerLog: " + message);
		}
	}

	public static void logFormat(string format, params object[] args)
	{
		log(string.Format(format, args));
	}
}

using System;
using UnityEngine;

/// <summary>
/// Estimates server time as the last server timestamp plus the local time elapsed since it arrived.
/// </summary>
public static class ServerTime
{
	private static int lastKnownServerTimestamp;
	private static DateTime localTimeOfTimestampSet;
	private static bool didInit = false;
	private static int lastLocalTimestamp;

	public static void setTimestampFromServer(int timestamp)
	{
		Debug.LogFormat("setTimestampFromServer: {0}", timestamp);
		lastKnownServerTimestamp = timestamp;
		localTimeOfTimestampSet = DateTime.Now;
		lastLocalTimestamp = timestamp;
		didInit = true;
	}
	
	/// <summary>
	/// Returns 0 until a nonzero timestamp arrives. For example, 1000 received 15 seconds ago gives
	/// 1015.
	/// </summary>
	public static int getTimestamp()
	{
		if (lastKnownServerTimestamp == 0) {
			return 0;
		}

		DateTime now = DateTime.Now;

		TimeSpan difference = now - localTimeOfTimestampSet;

		return lastKnownServerTimestamp + (int)(difference.TotalSeconds);
	}

	/// <summary>
	/// Call this once a frame, if the local timestamp is more than 30 seconds off from the 
	/// server timestamp, then get a new timestamp from the server. (this indicates the local time has changed)
	/// </summary>
	public static void validateTimeChange()
	{
		if (!didInit || APIManager.isBusy) {
			return;
		}

		int local = getTimestamp();
		// Uses DateTime.Now, so a change to the device clock shows up as a jump of more than 30
		// seconds between checks.
		if (Mathf.Abs(local - lastLocalTimestamp) > 30) {
			getTimestampFromServer();
		}
		lastLocalTimestamp = local;
	}

	public static void getTimestampFromServer()
	{
		Debug.Log("Requesting new timestamp from server.");
		APIManager.call("getTimestamp", getTimestampCallback);
	}

	private static void getTimestampCallback(JSON request, JSON response, bool isSuccessful)
	{
		if (isSuccessful) {
			ServerTime.setTimestampFromServer(response.getInt("timestamp", 0));
		}
		else {
			// On failure the timestamp resets to 0, so getTimestamp reports unknown.
			ServerTime.setTimestampFromServer(0);
		}
	}
}

// Stand-in for the Unity engine (UnityEngine.Analytics): events are only logged, nothing is sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string data = eventData == null ? "" : string.Join(", ", eventData.Select(pair => pair.Key + "=" + pair.Value));
			Debug.Log("Analytics " + customEventName + " {" + data + "}");
			return AnalyticsResult.Ok;
		}
	}
}

// Stand-in for the Facebook sign-in service (Facebook.Unity): no network. Init answers at once, nobody is
// logged in and a login answers "cancelled", unless a test has named the user to log in as; Graph API calls
// answer with an error.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IAccessTokenRefreshResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	class Result : ILoginResult, IAccessTokenRefreshResult, IGraphResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public Texture2D Texture { get { return null; } }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; internal set; }
	}

	public static class FB
	{
		static string userForTest;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
		public static string AppId { get { return "0"; } }

		/// Stand-in only, for tests: the next LogInWithReadPermissions logs in as this user.
		/// null forgets everything (login, pending user, initialization), for a fresh start between tests.
		public static void SetUserForTest(string userId)
		{
			userForTest = userId;
			if (userId == null)
			{
				AccessToken.CurrentAccessToken = null;
				IsInitialized = false;
			}
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp()
		{
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Result result = new Result { Cancelled = userForTest == null, RawResult = "{\"cancelled\":true}" };
			if (userForTest != null)
			{
				AccessToken.CurrentAccessToken = new AccessToken { UserId = userForTest };
				result.RawResult = "{\"user_id\":\"" + userForTest + "\"}";
				userForTest = null;
			}
			callback?.Invoke(result);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			callback?.Invoke(new Result { Error = "The Facebook stand-in has no Graph API" });
		}

		public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
		{
			Debug.Log("Facebook app event: " + logEvent);
		}

		public static class Mobile
		{
			public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback)
			{
				callback?.Invoke(new Result { Error = "The Facebook stand-in has no access token to refresh" });
			}
		}
	}
}

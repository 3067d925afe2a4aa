// Stand-in for the Facebook sign-in service (Facebook.Unity): no network. Init answers at once; a login logs in
// as the stand-in's one user (a phone signed in to one account) and answers a success, unless a test has named
// another user or asked for a cancelled login; the player's picture is a blank texture, other Graph API calls
// answer with an error; refreshing the token answers the logged-in user's token.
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
		public Texture2D Texture { get; set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; internal set; }
	}

	public static class FB
	{
		const string STAND_IN_USER = "100000001";

		static string userForTest = STAND_IN_USER;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
		public static string AppId { get { return "0"; } }

		/// Stand-in only, for tests: a fresh start (nobody logged in, not initialized) whose logins log in as this
		/// user (by default the stand-in's own), or answer cancelled when it is null.
		public static void SetUserForTest(string userId = STAND_IN_USER)
		{
			userForTest = userId;
			AccessToken.CurrentAccessToken = null;
			IsInitialized = false;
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
				result.RawResult = tokenJson();
			}
			callback?.Invoke(result);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			if (IsLoggedIn && query.StartsWith("me/picture"))
			{
				callback?.Invoke(new Result { Texture = new Texture2D(128, 128) });
				return;
			}
			callback?.Invoke(new Result { Error = "The Facebook stand-in has no Graph API" });
		}

		public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
		{
			Debug.Log("Facebook app event: " + logEvent);
		}

		static string tokenJson()
		{
			string id = AccessToken.CurrentAccessToken.UserId;
			return "{\"user_id\":\"" + id + "\",\"access_token\":\"stand-in-token-" + id + "\"}";
		}

		public static class Mobile
		{
			public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback)
			{
				callback?.Invoke(IsLoggedIn ? new Result { RawResult = tokenJson() } : new Result { Error = "The Facebook stand-in has no access token to refresh" });
			}
		}
	}
}

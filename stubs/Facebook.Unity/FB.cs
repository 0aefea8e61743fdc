// Stand-in for the Facebook SDK for Unity (Facebook.Unity): Init succeeds, log-in gives the token "fb-1001" (one Facebook user) that the server stand-in accepts, app events are printed.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; private set; }
		internal AccessToken(string tokenString) { TokenString = tokenString; }
	}

	class LoginResult : ILoginResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		/// <summary>
		/// Empty here, whereas the SDK's ActivateApp logs an app-activation event.
		/// </summary>
		public static void ActivateApp() { }

		/// <summary>
		/// Permissions are ignored and no dialog shows, so the result is never cancelled or in
		/// error, unlike the SDK, which asks the user.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			var result = new LoginResult { AccessToken = AccessToken.CurrentAccessToken = new AccessToken("fb-1001") };
			callback?.Invoke(result);
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			UnityEngine.Debug.Log("Facebook app event: " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "")
				+ " {" + string.Join(", ", (parameters ?? new Dictionary<string, object>()).Select(p => p.Key + "=" + p.Value)) + "}");
		}
	}
}

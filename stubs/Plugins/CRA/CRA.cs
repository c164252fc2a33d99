// Stand-in for CRA, the platform's account and purchase service (CRA.Controller, CraftAPI, results): a
// sign-in service kept in this process. Logging in makes a current account whose auth_token cookie is the
// "state" token when one is given, else the one it had, else a new one; the account's userID is that token.
// Answers come on the engine loop's next Update. A purchase is not paid unless a test sets TestPurchaseSucceeds;
// the list of unconsumed purchases is empty.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace CRA
{
	public enum AuthorizeType { AuthorizeNone, AuthorizeLogin }

	public class Cookie
	{
		public string name;
		public string value;
		public string domain;
	}

	public class Account
	{
		public string userID;
		public string accessToken;
		public string refreshToken;
		public AuthorizeType neededAuthorizeType;
		public readonly List<Cookie> cookies = new List<Cookie>();

		public Cookie GetDomainCookieNamed(string name, string domain)
		{
			return cookies.Find(c => c.name == name && c.domain == domain);
		}

		// Tokens are left out so that logging an account does not show them.
		public override string ToString() { return "Account(" + neededAuthorizeType + ", " + cookies.Count + " cookies)"; }
	}

	public class CallError
	{
		public int code;
		public int httpStatusCode;
		public string serverError;
		public string message;

		public override string ToString() { return "CallError(" + code + ", HTTP " + httpStatusCode + ", " + serverError + "): " + message; }
	}

	public class LoginResult { public CallError error; }

	public class LogoutResult { public CallError error; }

	public class PurchaseResult { public CallError error; }

	public class UserResult
	{
		public CallError error;
		public string id;
	}

	public class UnConsumePurchaseListResult
	{
		public CallError error;
		public List<string> unConsumePurchaseList;
	}

	public static class CraftAPI
	{
		public static string ASFoundationGetUserAgent()
		{
			return "SG2 (" + RuntimeInformation.OSDescription + "; " + RuntimeInformation.FrameworkDescription + ")";
		}
	}

	public class Controller
	{
		const int CancelledByUser = 8002;
		static readonly Controller instance = new Controller();

		// The domain whose login sets the auth cookie.
		public static string CookieDomain = "api.game.example";
		// Only a test sets this: StartPurchase then answers paid.
		public static bool TestPurchaseSucceeds;

		public static Controller Instance { get { return instance; } }

		public static Account CurrentAccount { get; private set; }

		public void Construct() { Debug.Log("CRA: constructed"); }

		public static void LoginWithParameters(Dictionary<string, string> additionalParameters, Action<LoginResult> callback)
		{
			string token = null;
			if (additionalParameters != null) additionalParameters.TryGetValue("state", out token);
			if (string.IsNullOrEmpty(token) && CurrentAccount != null)
			{
				Cookie old = CurrentAccount.GetDomainCookieNamed("auth_token", CookieDomain);
				if (old != null) token = old.value;
			}
			if (string.IsNullOrEmpty(token)) token = NewToken();
			var account = new Account { userID = token, accessToken = NewToken(), refreshToken = NewToken(), neededAuthorizeType = AuthorizeType.AuthorizeLogin };
			account.cookies.Add(new Cookie { name = "auth_token", value = token, domain = CookieDomain });
			CurrentAccount = account;
			Debug.Log("CRA: logged in");
			Answer(callback, new LoginResult());
		}

		public static void LogoutAndLoginWithParameters(Dictionary<string, string> additionalParameters, Action<LoginResult> callback)
		{
			CurrentAccount = null;
			LoginWithParameters(additionalParameters, callback);
		}

		public static void Logout(Action<LogoutResult> callback)
		{
			CurrentAccount = null;
			Debug.Log("CRA: logged out");
			Answer(callback, new LogoutResult());
		}

		public static void GetUser(Action<UserResult> callback, Dictionary<string, string> additionalParameters)
		{
			var result = new UserResult { error = SignedOut() };
			if (result.error == null) result.id = CurrentAccount.userID;
			Answer(callback, result);
		}

		public static void GetUnConsumePurchaseList(Action<UnConsumePurchaseListResult> callback, Dictionary<string, string> additionalParameters)
		{
			var result = new UnConsumePurchaseListResult { error = SignedOut() };
			if (result.error == null) result.unConsumePurchaseList = new List<string>();
			Answer(callback, result);
		}

		public static void StartPurchase(Action<PurchaseResult> callback, Dictionary<string, string> additionalParameters)
		{
			var result = new PurchaseResult { error = SignedOut() };
			if (result.error == null && !TestPurchaseSucceeds)
				result.error = new CallError { code = CancelledByUser, message = "Purchase cancelled: nothing is paid in this stand-in" };
			Debug.Log("CRA: purchase " + (result.error == null ? "paid" : "not paid"));
			Answer(callback, result);
		}

		public static void RetryPurchase(string productId, Action<PurchaseResult> callback, Dictionary<string, string> additionalParameters)
		{
			var result = new PurchaseResult { error = SignedOut() };
			if (result.error == null)
				result.error = new CallError { httpStatusCode = 404, serverError = "not_found", message = "No unconsumed purchase of " + productId };
			Answer(callback, result);
		}

		static CallError SignedOut()
		{
			if (CurrentAccount != null) return null;
			return new CallError { httpStatusCode = 401, serverError = "unauthorized", message = "Not logged in" };
		}

		static string NewToken() { return Guid.NewGuid().ToString("N"); }

		static void Answer<T>(Action<T> callback, T result)
		{
			if (callback != null) PluginCallbacks.Post(() => callback(result));
		}
	}
}

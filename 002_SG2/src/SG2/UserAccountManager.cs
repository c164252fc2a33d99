/*
 * Keeps a user's session in step across two stored auth tokens (guest and login keychain values),
 * a persisted user data record and the CRA Controller's login state. LoadUser picks the token to
 * trust, preferring the login value over the guest one, and rebuilds the data record when it
 * doesn't match. The login and logout paths clear the cached crypt and data before calling the
 * controller, and CompleteLogin writes the cookie token back through SetLoginAuthToken. UpdateData
 * runs a chain of server calls in which each completion re-enters ContinueUpdateData, which checks
 * again what is stale until nothing remains and the callback gets true.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using CRA;

namespace SG2
{
	//
	// SG2.UserAccountManager
	//

	public class UserAccountManager : IUserAccountManager
	{
		public delegate void OnDidLoginHandler(bool success, CallError error);
		public delegate void OnDidLoadUserHandler(bool success);
		public delegate void OnDidDeleteUserHandler();
		/// <summary>
		/// The bool returned by this handler is handed back through ContinueUpdateData and the API
		/// completion lambdas to ExecuteClientAPI; shouldRetry is true only when a request finished
		/// with an error.
		/// </summary>
		public delegate bool OnDidUpdateDataHandler(bool success, bool shouldRetry = false);

		protected IUserDataManager _dataManager;
		protected IKeyChainValueManager _guestKeyValueManager;
		protected IKeyChainValueManager _loginKeyValueManager;

		/// <summary>
		/// _crypt is valid only for _lastAuthToken; every path that drops user data nulls both so
		/// the next Crypt read rebuilds it.
		/// </summary>
		protected string _lastAuthToken;
		protected AESCrypt _crypt;
		
		// Constructors

		public UserAccountManager(IUserDataManager dataManager, IKeyChainValueManager guestKeyValueManager, IKeyChainValueManager loginKeyValueManager)
		{
			_dataManager = dataManager;
			_guestKeyValueManager = guestKeyValueManager;
			_loginKeyValueManager = loginKeyValueManager;
		}

		public IUserDataManager DataManager { get { return _dataManager; } set { _dataManager = value; } }
		public IKeyChainValueManager GuestKeyValueManager { get { return _guestKeyValueManager; } }
		public IKeyChainValueManager LoginKeyValueManager { get { return _loginKeyValueManager; } }

		/// <summary>
		/// Empty keychain data is turned into null so CanLogout can be a plain null check.
		/// </summary>
		public string LoginAuthToken
		{
			get
			{
				var value = _loginKeyValueManager.Data;

				if (string.IsNullOrEmpty(value)) {
					value = null;
				}

				return value;
			}
		}

		public bool CanLogout { get { return LoginAuthToken != null; } }

		/// <summary>
		/// Returns null without a valid token, and builds a new AESCrypt only when the token
		/// changes: after a switch from token A to B, the first read creates one from B's API
		/// secret and later reads reuse it.
		/// </summary>
		public AESCrypt Crypt
		{
			get
			{
				var authToken = AuthToken;
				
				if (authToken == null) {
					return null;
				}
				
				if (authToken != _lastAuthToken) {
					_lastAuthToken = authToken;
					_crypt = new AESCrypt(SG2Instance.GetUserAPISecret(authToken));
				}

				return _crypt;
			}
		}

		/// <summary>
		/// Reads only the token held in the user data record, and only when it passes
		/// ValidateAuthToken; the keychain values are not consulted here.
		/// </summary>
		public string AuthToken
		{
			get
			{
				var userData = _dataManager.Data;

				if (userData == null || !userData.ValidateAuthToken()) {
					return null;
				}

				return userData.authToken;
			}
		}

		public bool IsRegistered
		{
			get
			{
				var userData = _dataManager.Data;
				return userData != null && userData.IsRegistered;
			}
		}

		public bool IsFullyRegistered
		{
			get
			{
				var userData = _dataManager.Data;
				return userData != null && userData.IsFullyRegistered;
			}
		}

		public void ForgetValuesUpdateTimes()
		{
			var data = _dataManager.Data;

			if (data != null) {
				data.ForgetValuesUpdateTimes();
			}
		}

		/// <summary>
		/// Chooses the login keychain token, or the guest one when that is empty, then handles
		/// three cases: no token at all, a token that differs from the active one in user data, or
		/// a match that needs no work.
		/// </summary>
		public void LoadUser(OnDidLoadUserHandler callback)
		{
			Dbg.Warning("Loading user...");

			var loginIdAuthToken = _loginKeyValueManager.Data;
			var authToken = loginIdAuthToken;

			if (string.IsNullOrEmpty(authToken)) {
				authToken = _guestKeyValueManager.Data;
			}

			if (string.IsNullOrEmpty(authToken)) {
				Dbg.Warning("User does not exist");
				// Stale data is still cleared and the controller logged out before failure is
				// reported.
				DeleteUser(false, () => {
					callback(false);
				});
			}
			else if (AuthToken != authToken) {
				var deleteLoginIdAuthToken = loginIdAuthToken != authToken && !string.IsNullOrEmpty(loginIdAuthToken);
				
				if (deleteLoginIdAuthToken) {
					Dbg.Warning("User exists but auth token does not match");
				}
				else {
					Dbg.Warning("User exists but auth token is not active");
				}
				
				DeleteUser(deleteLoginIdAuthToken, () => {
					// The new record holds only the token; the Save(true) result becomes the
					// success passed to the callback.
					var data = new UserData();
					data.authToken = authToken;

					_dataManager.Data = data;
					var success = _dataManager.Save(true);

					if (success) {
						Dbg.Warning("User Loaded");
					}

					callback(success);
				});
			}
			else {
				Dbg.Warning("User Loaded");
				callback(true);
			}
		}

		/// <summary>
		/// The callback runs only once Controller.Logout completes, whatever its result; the guest
		/// keychain value is never touched here.
		/// </summary>
		public void DeleteUser(bool deleteLoginAuthToken, OnDidDeleteUserHandler callback)
		{
			Dbg.Warning("Deleting user...");
			_lastAuthToken = null;
			_crypt = null;

			_dataManager.Delete();
			
			if (deleteLoginAuthToken) {
				_loginKeyValueManager.Delete();
			}
			
			Controller.Logout(result => {
				callback();
			});
		}

		/// <summary>
		/// Clears the crypt cache and trims the record to its auth token and registry when the
		/// token is valid, otherwise deletes the record; keychain values stay as they are.
		/// </summary>
		public void DeleteUserCache()
		{
			_lastAuthToken = null;
			_crypt = null;
			
			var userData = _dataManager.Data;
			
			if (userData != null) {
				if (userData.ValidateAuthToken()) {
					var registryData = userData.registry;
					var authToken = userData.authToken;
					
					userData = new UserData();
					userData.authToken = authToken;
					userData.registry = registryData;
					
					_dataManager.Data = userData;
					_dataManager.Save(true);
				}
				else {
					_dataManager.Delete();
				}
			}
		}

		public void SetGuestAuthToken(string authToken)
		{
			// A null or empty token is ignored, so the stored guest value is kept rather than
			// cleared.
			if (string.IsNullOrEmpty(authToken)) {
				authToken = null;
			}

			if (authToken != null) {
				Dbg.Warning("Storing guest authtoken");
				_guestKeyValueManager.Data = authToken;
			}
		}

		public void DeleteGuestAuthToken()
		{
			Dbg.Warning("Deleting guest authtoken...");
			_guestKeyValueManager.Delete();
		}

		public void SetLoginAuthToken(string authToken)
		{
			if (string.IsNullOrEmpty(authToken)) {
				authToken = null;
			}

			if (authToken != null) {
				Dbg.Warning("Storing login authtoken");
				_loginKeyValueManager.Data = authToken;

				// Besides the keychain, the token is written into the user data record through
				// ReadAuthToken so AuthToken sees it.
				_dataManager.UpdateData((prevData, curData, now) => {
					return curData.ReadAuthToken(authToken, now);
				});
			}
		}
		
		public bool UpdateData(OnDidUpdateDataHandler callback, bool isUpdateBallonInfo = false)
		{
			return ContinueUpdateData(callback, isUpdateBallonInfo);
		}
		
		/// <summary>
		/// Returns false whenever it starts an async request, because the callback will be called
		/// later from its completion; otherwise it returns the callback's own result. The status
		/// request comes first, then friends, and each successful request calls back in here to
		/// re-check.
		/// </summary>
		protected bool ContinueUpdateData(OnDidUpdateDataHandler callback, bool isUpdateBallonInfo = false)
		{
			var authToken = AuthToken;

			if (authToken == null) {
				return callback(false);
			}

			var api = new UserStatusAPI();
			api.User = _dataManager;
			api.UserAccount = this;

			// Balloon info is asked for only on the first pass; re-entry from a completion calls
			// this without the flag, so it is false then.
			api.Request.balloons = isUpdateBallonInfo;

			if (api.Request.IsValid) {
				UpdateStatus(api, callback);
				return false;
			}
			
			var userData = _dataManager.Data;
			var now = TimeUtils.SecondsSinceEpoch();
			
			// Friends are refreshed when friends or requests fail validation, when the friend list
			// is empty and older than 900 seconds, or when requests are older than 900 seconds;
			// for example a registered user with friends and requests updated 1000 seconds ago
			// triggers a refresh.
			if (IsRegistered) {
				if (!userData.ValidateFriends() || !userData.ValidateFriendRequests() ||
					((userData.friends == null || userData.friends.Count <= 0) && !userData.IsValueUpToDate("friends", (900 /* 15 mins */), now)) ||
					!userData.IsValueUpToDate("friendRequests", (900 /* 15 mins */), now)
				) {
					UpdateFriendsAndRequests(callback);
					return false;
				}
			}
			
			return callback(true);
		}

		protected void UpdateStatus(UserStatusAPI api, OnDidUpdateDataHandler callback)
		{
			// On error the callback gets (false, true) and true goes back to ExecuteClientAPI; on
			// success the chain continues.
			ScreenController.Instance.ExecuteClientAPI(api, "users_status", error => {
				if (error != null) {
					callback(false, true);
					return true;
				}

				return ContinueUpdateData(callback);
			}, UsersStatusAPIErrorDialogTypeHandler);
		}
		
		/// <summary>
		/// Codes not listed fall back to CANCEL_RETRY; "user_change_check" maps to CANCEL in this
		/// handler only.
		/// </summary>
		private ScreenController.APIErrorDialogType UsersStatusAPIErrorDialogTypeHandler(APIError error, string context)
		{
			var type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
			
			switch (error.Code) {
				case "user_change_check":	type = ScreenController.APIErrorDialogType.CANCEL; break;
				case "unspecified":			type = ScreenController.APIErrorDialogType.CANCEL_RETRY; break;
				
				case "internet_unreachable":
				case "connection":
				case "response_read":
				case "response_parse":
											type = ScreenController.APIErrorDialogType.RETRY; break;
				
				case "status_invalid":
				case "account_invalid":
				case "not_found":
				case "syntax_invalid":
											type = ScreenController.APIErrorDialogType.OK; break;
			}
			
			return type;
		}

		protected void UpdateDevice(UserEnvironmentData environment, OnDidUpdateDataHandler callback)
		{
			// Only the locale, device and push token fields of the environment are sent; platform
			// and client are not part of this request.
			var api = new UserDeviceUpdateAPI(new UserDeviceUpdateRequest {
				langCode = environment.langCode,
				countryCode = environment.countryCode,
				currencyCode = environment.currencyCode,
				
				deviceModel = environment.deviceModel,
				operatingSystem = environment.operatingSystem,
				pushToken = environment.pushToken
			});
			
			api.User = _dataManager;
			api.UserAccount = this;
			
			ScreenController.Instance.ExecuteClientAPI(api, "users_device", error => {
				if (error != null) {
					callback(false, true);
					return true;
				}

				return ContinueUpdateData(callback);
			}, (error, context) => {
				var type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
				
				switch (error.Code) {
					case "unspecified":			type = ScreenController.APIErrorDialogType.CANCEL_RETRY; break;
					
					case "internet_unreachable":
					case "connection":
					case "response_read":
					case "response_parse":
												type = ScreenController.APIErrorDialogType.RETRY; break;
					
					case "status_invalid":
					case "syntax_invalid":
												type = ScreenController.APIErrorDialogType.OK; break;
				}
				
				return type;
			});
		}
		
		/// <summary>
		/// Same continuation pattern as UpdateStatus; "system_timeout" and "system_failure" are
		/// listed but give the same CANCEL_RETRY as the default.
		/// </summary>
		protected void UpdateFriendsAndRequests(OnDidUpdateDataHandler callback)
		{
			var api = new FriendsUpdateAPI();
			api.User = _dataManager;
			api.UserAccount = this;
			
			ScreenController.Instance.ExecuteClientAPI(api, "friends", error => {
				if (error != null) {
					callback(false, true);
					return true;
				}
				
				return ContinueUpdateData(callback);
			}, (error, context) => {
				var type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
				
				switch (error.Code) {
					case "system_timeout":
					case "system_failure":
					case "unspecified":			type = ScreenController.APIErrorDialogType.CANCEL_RETRY; break;
					
					case "internet_unreachable":
					case "connection":
					case "response_read":
					case "response_parse":
												type = ScreenController.APIErrorDialogType.RETRY; break;
					
					case "status_invalid":
					case "account_invalid":
					case "not_found":
					case "syntax_invalid":
												type = ScreenController.APIErrorDialogType.OK; break;
				}
				
				return type;
			});
		}

		/// <summary>
		/// When the controller's current account already yields an auth cookie token it logs in
		/// directly; otherwise it logs out first. In both paths a valid stored token is sent as the
		/// "state" parameter when allowState is true.
		/// </summary>
		public void Login(bool allowState, OnDidLoginHandler callback)
		{
			var account = Controller.CurrentAccount;
			
			var authToken = GetAuthToken(account);
			DebugAccount();
			
			if (authToken != null) {
				Dbg.Warning("Refresh required! Forcing login...");
				_Login(allowState, callback);
				return;
			}
			
			Dbg.Warning("Login required! Forcing logout first...");
			
			authToken = AuthToken;
			Dictionary<string, string> additionalParameters = null;

			if (allowState && authToken != null) {
				additionalParameters = new Dictionary<string, string>();
				additionalParameters["state"] = authToken;

				Dbg.Warning("state set");
			}
			
			Controller.LogoutAndLoginWithParameters(additionalParameters, (CRA.LoginResult result) => {
				callback(CompleteLogin(result), result.error);
			});
		}
		
		/// <summary>
		/// Only logs the outcome; no stored state is changed.
		/// </summary>
		protected void CompleteLogout(CRA.LogoutResult result)
		{
			if (result.error != null) {
				Dbg.Error("Logout error: " + result.error);
			}
			else {
				Dbg.Warning("Logout success");
			}
			
			DebugAccount();
		}
		
		protected void _Login(bool allowState, OnDidLoginHandler callback)
		{
			var authToken = AuthToken;
			Dictionary<string, string> additionalParameters = null;
			
			Dbg.Warning("Logging in...");
			
			if (allowState && authToken != null) {
				additionalParameters = new Dictionary<string, string>();
				additionalParameters["state"] = authToken;

				Dbg.Warning("state set");
			}
			
			Controller.LoginWithParameters(additionalParameters, (CRA.LoginResult result) => {
				callback(CompleteLogin(result), result.error);
			});
		}
		
		public void LogoutAndLogin(bool deleteLoginAuthToken, bool allowState, OnDidLoginHandler callback)
		{
			_LogoutAndLogin(null, deleteLoginAuthToken, allowState, callback);
		}

		public void LogoutAndLogin(UserData userData, bool deleteLoginAuthToken, bool allowState, OnDidLoginHandler callback)
		{
			_LogoutAndLogin(userData, deleteLoginAuthToken, allowState, callback);
		}

		/// <summary>
		/// Data is deleted before the optional userData is assigned, so when a record is supplied
		/// the "state" parameter comes from its token rather than the old one.
		/// </summary>
		protected void _LogoutAndLogin(UserData userData, bool deleteLoginAuthToken, bool allowState, OnDidLoginHandler callback)
		{
			Dbg.Warning("Logout and Logging in...");
			_lastAuthToken = null;
			_crypt = null;
			
			_dataManager.Delete();
			
			if (deleteLoginAuthToken) {
				_loginKeyValueManager.Delete();
			}

			if (userData != null) {
				_dataManager.Data = userData;
			}
			
			var authToken = AuthToken;
			Dictionary<string, string> additionalParameters = null;
			
			if (allowState && authToken != null) {
				additionalParameters = new Dictionary<string, string>();
				additionalParameters["state"] = authToken;
				
				Dbg.Warning("state set");
			}
			
			Controller.LogoutAndLoginWithParameters(additionalParameters, (CRA.LoginResult result) => {
				callback(CompleteLogin(result), result.error);
			});
		}
		
		/// <summary>
		/// Fails on a controller error or when no auth cookie is found; on success the cookie token
		/// goes through SetLoginAuthToken, which stores it in both keychain and user data.
		/// </summary>
		protected bool CompleteLogin(LoginResult result)
		{
			if (result.error != null) {
				Dbg.Error("Login error: " + result.error);
				return false;
			}

			var authToken = GetAuthToken(Controller.CurrentAccount);

			if (authToken == null) {
				Dbg.Error("Login error: No auth cookie found");
				return false;
			}
			
			SetLoginAuthToken(authToken);
			Dbg.Warning("Login success");
			
			DebugAccount();
			return true;
		}
		
		/// <summary>
		/// The account must have a user ID, access and refresh tokens and a needed authorize type
		/// other than AuthorizeNone before the auth_token cookie is read; an empty cookie value
		/// also gives null.
		/// </summary>
		protected string GetAuthToken(Account account)
		{
			if (account == null || string.IsNullOrEmpty(account.userID) || string.IsNullOrEmpty(account.accessToken) || string.IsNullOrEmpty(account.refreshToken) || account.neededAuthorizeType == AuthorizeType.AuthorizeNone) {
				return null;
			}
			
			var cookie = account.GetDomainCookieNamed("auth_token", "api.game.example");

			if (cookie == null || string.IsNullOrEmpty(cookie.value)) {
				return null;
			}

			return cookie.value;
		}
		
		/// <summary>
		/// The fixed platform and client numbers are sent with locale values from I18nInstance and
		/// device values from Unity's SystemInfo.
		/// </summary>
		public UserEnvironmentData CreateEnvironmentData()
		{
			return new UserEnvironmentData {
				platform = 2,
				client = 9,
				
				langCode = I18nInstance.GetLanguage(),
				countryCode = I18nInstance.GetCountryCode(),
				currencyCode = I18nInstance.GetCurrencyCode(),
				
				deviceModel = SystemInfo.deviceModel,
				operatingSystem = SystemInfo.operatingSystem,
				pushToken = GetPushToken()
			};
		}

		/// <summary>
		/// Delegates to the Google helper, which returns an empty string, so the push token is
		/// always empty.
		/// </summary>
		protected string GetPushToken()
		{
			return GetGoogleDeviceToken();
		}

		protected string GetAppleDeviceToken()
		{
			return string.Empty;
		}

		protected string GetGoogleDeviceToken()
		{
			return string.Empty;
		}
		
		/// <summary>
		/// Logs only whether an auth cookie token is present, not its value, followed by the
		/// account.
		/// </summary>
		protected void DebugAccount()
		{
			var account = Controller.CurrentAccount;
			
			var authToken = GetAuthToken(account);
			
			if (authToken != null) {
				Dbg.Warning("Auth: present");
			}
			
			Dbg.Warning("Current Account: " + account);
		}
	}
}

/*
 * Registers a pre-user through "users/preregister". Execute generates a random nonce and derives a
 * key from it with SG2Instance.GetUserAPISecret. It then passes an AESCrypt built on that key,
 * together with the nonce, to _CallAPI. On success, the returned auth token is written into the
 * user data.
 */
#define SYSLOG_ERROR

using System;
using System.Security.Cryptography;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// プレユーザーの登録
	/// </summary>
	public class UserPreRegisterAPI : ClientAPI<UserPreRegisterRequest, UserPreRegisterResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected UserPreRegisterRequest	_request;

		/// <summary>
		/// レスポンスデータ
		/// </summary>
		protected UserPreRegisterResponse	_response;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UserPreRegisterAPI()
		{
			_request = new UserPreRegisterRequest();
		}

		/// <summary>
		/// レスポンスデータを返す
		/// </summary>
		public UserPreRegisterResponse Response
		{
			get { return _response; }
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			byte[] nonceBytes = new byte[4];
			using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
			{
				rng.GetBytes(nonceBytes);
			}
			// Four random bytes are read as a uint and reduced modulo 9999999, so the nonce is a
			// decimal string from "0" to "9999998". For example, 10000001 becomes "2".
			string nonce = (BitConverter.ToUInt32(nonceBytes, 0) % 9999999u).ToString();
			string key = SG2Instance.GetUserAPISecret(nonce);
			// The key depends on the nonce, so the same nonce goes to _CallAPI along with this
			// crypt.
			AESCrypt crypt = new AESCrypt(key);
			
			_CallAPI("users/preregister", _request, delegate(APICall<UserPreRegisterRequest, UserPreRegisterResponse> apiCall)
			{
				// _response is assigned before the error check, so Response holds whatever
				// apiCall.Response is, even on failure.
				APIError e = apiCall.Error;

				// レスポンスオブジェクトを取得する
				_response = apiCall.Response;

				// エラーなしの場合
				if (e == null)
				{
					// 認証トークンを取得する
					string authToken = _response.authToken;

					// ユーザーデータを更新する
					e = User.UpdateData
					(
						delegate(UserData prevData, UserData curData, uint now)
						{
							// A false return from ReadAuthToken makes UpdateData yield the error
							// that reaches OnFinished.
							return curData.ReadAuthToken(authToken, now);
						}
					);
				}

				// 正常の場合
				if (e == null)
				{
				}
				// エラーの場合
				else
				{
					Dbg.Error("SG2.UserPreRegisterAPI: " + e);
				}

				// 終了コールバックを呼び出す
				OnFinished(e);
			}, null, crypt, nonce);
		}
	}
}

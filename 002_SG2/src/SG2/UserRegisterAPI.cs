#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// ユーザーを登録
	/// </summary>
	public class UserRegisterAPI : ClientAPI<UserRegisterRequest, UserRegisterResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected UserRegisterRequest _request;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		public UserRegisterAPI(UserRegisterRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			// The reply is not merged into user data. Only the server error reaches OnFinished.
			_CallAPI("users/register", _request, delegate(APICall<UserRegisterRequest, UserRegisterResponse> apiCall)
			{
				APIError e = apiCall.Error;

				// エラーなしの場合
				if (e == null)
				{
				}

				// エラーの場合
				if (e != null)
				{
					Dbg.Error("SG2.UserRegisterAPI: " + e);
				}

				// 終了コールバックを呼び出す
				OnFinished(e);
			});
		}
	}
}

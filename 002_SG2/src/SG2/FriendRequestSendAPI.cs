#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// API: フレンド申請の送信
	/// </summary>
	public class FriendRequestSendAPI : ClientAPI<FriendRequestSendRequest, FriendRequestSendResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected FriendRequestSendRequest	_request;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		public FriendRequestSendAPI(FriendRequestSendRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			// The response carries no user data, so nothing is merged. Codes such as
			// "already_executed" and "friend_found" are left to the caller.
			_CallAPI("friends/requests/send", _request, delegate(APICall<FriendRequestSendRequest, FriendRequestSendResponse> apiCall)
			{
				APIError e = apiCall.Error;

				// エラーの場合
				if (e != null)
				{
					Dbg.Error("SG2.FriendRequestSendAPI: " + e);
				}

				// 終了コールバックを呼び出す
				OnFinished(e);
			});
		}
	}
}

#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// API: フレンドメールの送信
	/// </summary>
	public class FriendMailSendAPI : ClientAPI<FriendMailSendRequest, FriendMailSendResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected FriendMailSendRequest	_request;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		public FriendMailSendAPI(FriendMailSendRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			// Sent mails are not kept on this side, so nothing is merged.
			_CallAPI("friends/mails/send", _request, delegate(APICall<FriendMailSendRequest, FriendMailSendResponse> apiCall)
			{
				APIError e = apiCall.Error;

				// エラーの場合
				if (e != null)
				{
					Dbg.Error("SG2.FriendMailSendAPI: " + e);
				}

				// 終了コールバックを呼び出す
				OnFinished(e);
			});
		}
	}
}

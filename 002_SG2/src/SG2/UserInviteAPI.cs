/*
 * Sends an invite code to "invites/input" and, on success, merges the returned service mails and
 * invite-input availability into the user data through User.UpdateData. The finish callback
 * receives null, the server error, or the error from the merge. When the server answers with
 * "already_executed", the response is merged anyway and the callback still receives that error.
 */
#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// API: 招待コードの入力
	/// </summary>
	public class UserInviteAPI : ClientAPI<UserInviteRequest, UserInviteResponse>
	{
		/// <summary>
		/// レスポンスデータ
		/// </summary>
		protected UserInviteResponse	_response;

		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected UserInviteRequest _request;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		public UserInviteAPI(UserInviteRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// ユーザー招待response 
		/// </summary>
		public UserInviteResponse Response
		{
			get { return _response; }
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			_CallAPI("invites/input", _request, delegate(APICall<UserInviteRequest, UserInviteResponse> apiCall)
			{
				APIError e = apiCall.Error;
				// The server's error is kept apart from e, because e is overwritten with the merge
				// result on the success path.
				APIError originalError = e;

				// エラーなしの場合
				if (e == null)
				{
					// レスポンスオブジェクトを取得する
					_response = apiCall.Response;

					// ユーザーデータを更新する
					e = User.UpdateData(delegate(UserData prevData, UserData curData, uint now)
					{
						// プロフィール情報を解析する
						return ReadUserData(_response, curData, now);
					});
				}

				// エラーの場合
				if (e != null)
				{
					Dbg.Error("SG2.UserInviteAPI: " + e);
				}

				// Any error from this second merge is discarded. The callback still receives the
				// "already_executed" error held in e.
				if ((originalError != null) && (originalError.Code == "already_executed"))
				{
					User.UpdateData(delegate(UserData prevData, UserData curData, uint now)
					{
						return ReadUserData(apiCall.Response, curData, now);
					});
				}

				// 終了コールバックを呼び出す
				OnFinished(e);
			});
		}

		/// <summary>
		/// レスポンスデータを、ユーザーデータに結合する
		/// </summary>
		/// <param name="response">レスポンスデータ</param>
		/// <param name="curData">アクセス対象のユーザーデータ</param>
		/// <param name="now">現在時刻</param>
		/// <returns>成功したかどうかを返す</returns>
		public static bool ReadUserData(UserInviteResponse response, UserData curData, uint now)
		{
			// Both reads must return true. && stops at the first false, so a failed service-mail
			// read skips the invite flag.
			return curData.ReadServiceMails(response.serviceMails, now)
				&& curData.ReadIsInviteInputAvailable(response.isInviteInputAvailable, now, SG2Instance.Client.CurrentRemoteTime);
		}
	}
}

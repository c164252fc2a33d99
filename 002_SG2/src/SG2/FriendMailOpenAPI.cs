#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// API: フレンドメールの開封
	/// </summary>
	public class FriendMailOpenAPI : ClientAPI<FriendMailOpenRequest, FriendMailOpenResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected FriendMailOpenRequest	_request;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		public FriendMailOpenAPI(FriendMailOpenRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			_CallAPI("friends/mails/open", _request, delegate(APICall<FriendMailOpenRequest, FriendMailOpenResponse> apiCall)
			{
				APIError e = apiCall.Error;

				// エラーなしの場合
				if (e == null)
				{
					// レスポンスオブジェクトを取得する
					FriendMailOpenResponse response = apiCall.Response;

					// ユーザーデータを更新する
					e = User.UpdateData
					(
						delegate(UserData prevData, UserData curData, uint now)
						{
							return ReadUserData(response, curData, now);
						}
					);
				}

				// エラーの場合
				if (e != null)
				{
					Dbg.Error("SG2.FriendMailOpenAPI: " + e);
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
		public static bool ReadUserData(FriendMailOpenResponse response, UserData curData, uint now)
		{
			// The response carries the senders' profiles with the mails. A new list object is made
			// so the previous data is left untouched.
			UserFriendMailListData mails = new UserFriendMailListData();
			mails.mails = response.mails;
			mails.profiles = response.profiles;
			return curData.ReadFriendMails(mails, now);
		}
	}
}

#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// API: フレンドの削除
	/// </summary>
	public class FriendDeleteAPI : ClientAPI<FriendDeleteRequest, FriendDeleteResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected FriendDeleteRequest	_request;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		public FriendDeleteAPI(FriendDeleteRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			_CallAPI("friends/delete", _request, delegate(APICall<FriendDeleteRequest, FriendDeleteResponse> apiCall)
			{
				APIError e = apiCall.Error;

				// エラーなしの場合
				if (e == null)
				{
					// レスポンスオブジェクトを取得する
					FriendDeleteResponse response = apiCall.Response;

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
					Dbg.Error("SG2.FriendDeleteAPI: " + e);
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
		public static bool ReadUserData(FriendDeleteResponse response, UserData curData, uint now)
		{
			// The server answers with the friend list left after the delete, and the request list.
			bool result = true;
			// A friend list emptied by the call arrives as null, so null is read as well.
			result &= curData.ReadFriends(response.profiles, now);
			result = result && curData.ReadFriendRequests(response.requests, now);
			return result;
		}
	}
}

#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// API: フレンドとフレンド申請の更新
	/// </summary>
	public class FriendsUpdateAPI : ClientAPI<FriendsUpdateRequest, FriendsUpdateResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected FriendsUpdateRequest	_request;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FriendsUpdateAPI()
		{
			_request = new FriendsUpdateRequest();
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			_CallAPI("friends/update", _request, delegate(APICall<FriendsUpdateRequest, FriendsUpdateResponse> apiCall)
			{
				APIError e = apiCall.Error;

				// エラーなしの場合
				if (e == null)
				{
					// レスポンスオブジェクトを取得する
					FriendsUpdateResponse response = apiCall.Response;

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
					Dbg.Error("SG2.FriendsUpdateAPI: " + e);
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
		public static bool ReadUserData(FriendsUpdateResponse response, UserData curData, uint now)
		{
			// The friends and the requests are both replaced, and both update times move to now.
			bool result = true;
			// A friend list emptied by the call arrives as null, so null is read as well.
			result &= curData.ReadFriends(response.profiles, now);
			result = result && curData.ReadFriendRequests(response.requests, now);
			return result;
		}
	}
}

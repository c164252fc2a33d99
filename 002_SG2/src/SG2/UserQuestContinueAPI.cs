#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// クエストをコンティニューする
	/// </summary>
	public class UserQuestContinueAPI : ClientAPI<UserQuestContinueRequest, UserQuestContinueResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected UserQuestContinueRequest _request;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request"></param>
		public UserQuestContinueAPI(UserQuestContinueRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinshed">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinshed)
		{
			// No Response property is kept. The reply only reaches user data through the delegate.
			_CallAPI("quests/continue", _request, delegate(APICall<UserQuestContinueRequest, UserQuestContinueResponse> apiCall)
			{
				APIError e = apiCall.Error;

				// エラーなしの場合
				if (e == null)
				{
					// ユーザーデータを更新する
					e = User.UpdateData
					(
						delegate(UserData prevData, UserData curData, uint now)
						{
							// プロフィール情報を解析する
							return ReadUserData(_request, apiCall.Response, curData, now);
						}
					);
				}

				// 正しい処理の場合
				if (e == null)
				{
				}
				// エラーの場合
				else
				{
					Dbg.Error("SG2.UserQuestContinueAPI: " + e);
				}

				// 終了コールバックを呼び出す
				OnFinshed(e);
			});
		}

		/// <summary>
		/// レスポンスデータを、ユーザーデータに結合する
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		/// <param name="response">レスポンスデータ</param>
		/// <param name="curData">アクセス対象のユーザーデータ</param>
		/// <param name="now">現在時刻</param>
		public static bool ReadUserData(UserQuestContinueRequest request, UserQuestContinueResponse response, UserData curData, uint now)
		{
			// Stones and tickets are optional. A null part counts as success and leaves local data
			// as it was. Tickets are not read if the stones read fails.
			return (response.stones == null || curData.ReadStones(response.stones, now))
				&& (response.tickets == null || curData.ReadTickets(response.tickets, now));
		}
	}
}

#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// クエストをアバンダンする
	/// </summary>
	public class UserQuestLoseAPI : ClientAPI<UserQuestLoseRequest, UserQuestLoseResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected UserQuestLoseRequest	_request;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request"></param>
		public UserQuestLoseAPI(UserQuestLoseRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished) {
			// Only quest participations are merged. OnFinished receives the server error or the
			// merge failure.
			_CallAPI("quests/lose", _request, delegate(APICall<UserQuestLoseRequest, UserQuestLoseResponse> apiCall)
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
							return ReadUserData(apiCall.Response, curData, now);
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
					Dbg.Error("SG2.UserQuestLoseAPI: " + e);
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
		public static bool ReadUserData(UserQuestLoseResponse response, UserData curData, uint now)
		{
			// questParticipations is passed even when null, so its handling rests with
			// ReadQuestParticipations.
			return curData.ReadQuestParticipations(response.questParticipations, now);
		}
	}
}

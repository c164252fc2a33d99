#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// クエストを開始する
	/// </summary>
	public class UserQuestStartAPI : ClientAPI<UserQuestStartRequest, UserQuestStartResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected UserQuestStartRequest _request;

		/// <summary>
		/// レスポンスデータ
		/// </summary>
		protected UserQuestStartResponse	_response;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request"></param>
		public UserQuestStartAPI(UserQuestStartRequest request)
		{
			_request = request;
			// _response stays null until a reply succeeds, so Response is null after a failed
			// call.
			_response = null;
		}

		/// <summary>
		/// レスポンスデータを返す
		/// </summary>
		public UserQuestStartResponse Response
		{
			get { return _response; }
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			_CallAPI("quests/start", _request, delegate(APICall<UserQuestStartRequest, UserQuestStartResponse> apiCall)
			{
				APIError e = apiCall.Error;

				// エラーなしの場合
				if (e == null)
				{
					// レスポンスオブジェクトを取得する
					_response = apiCall.Response;

					// ユーザーデータを更新する
					e = User.UpdateData
					(
						delegate(UserData prevData, UserData curData, uint now)
						{
							// プロフィール情報を解析する
							return ReadUserData(_request, _response, curData, now);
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
					Dbg.Error("SG2.UserQuestStartAPI: " + e);
				}

				// 終了コールバックを呼び出す
				OnFinished(e);
			});
		}

		/// <summary>
		/// レスポンスデータを、ユーザーデータに結合する
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		/// <param name="response">レスポンスデータ</param>
		/// <param name="curData">アクセス対象のユーザーデータ</param>
		/// <param name="now">現在時刻</param>
		public static bool ReadUserData(UserQuestStartRequest request, UserQuestStartResponse response, UserData curData, uint now)
		{
			// partyIndex comes from the request, not the reply, so the chosen party is recorded
			// locally only once the server accepts the start. Stamina and score are required, and
			// reading stops at the first failure.
			return curData.ReadPartyIndex(request.partyIndex, now)
				&& curData.ReadStamina(response.stamina, now)
				&& curData.ReadScore(response.score, now);
		}
	}
}

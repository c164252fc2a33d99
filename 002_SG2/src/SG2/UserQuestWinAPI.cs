/*
 * Reports a cleared quest to "quests/win", keeps the response, and merges many sections of it into
 * the user data through User.UpdateData. Profile, score and quest participations are always read.
 * Every other section is read only when the response carries it. The callback gets null, the
 * server error, or the merge error.
 */
#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// クエストをクリアする
	/// </summary>
	public class UserQuestWinAPI : ClientAPI<UserQuestWinRequest, UserQuestWinResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected UserQuestWinRequest	_request;

		/// <summary>
		/// レスポンスデータ
		/// </summary>
		protected UserQuestWinResponse	_response;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request"></param>
		public UserQuestWinAPI(UserQuestWinRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// レスポンスデータを返す
		/// </summary>
		public UserQuestWinResponse Response
		{
			get { return _response; }
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			_CallAPI("quests/win", _request, delegate(APICall<UserQuestWinRequest, UserQuestWinResponse> apiCall)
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
							return ReadUserData(_response, curData, now);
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
					Dbg.Error("SG2.UserQuestWinAPI: " + e);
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
		public static bool ReadUserData(UserQuestWinResponse response, UserData curData, uint now)
		{
			// failed becomes true at the first read that returns false, and || skips every read
			// after it. Example: if stamina is null and stones is present, stamina is skipped and
			// stones is read. The party block is entered when either party or deck is non-null.
			// Inside it, both ReadParty and ReadDeck run, characterCollection is optional, and
			// partyIndex is read. Both hunt reads, including the dungeon id, are gated on
			// huntScore being non-null.
			bool failed = curData.ReadProfile(response.profile, now) == false
						|| curData.ReadScore(response.score, now) == false
						|| (response.stamina != null
							&& curData.ReadStamina(response.stamina, now) == false)
						|| (response.stones != null
							&& curData.ReadStones(response.stones, now) == false)
						|| curData.ReadQuestParticipations(response.questParticipations, now) == false
						|| ((response.party != null || response.deck != null)
							&& (curData.ReadParty(response.party, now) == false
								|| curData.ReadDeck(response.deck, now) == false
								|| (response.characterCollection != null
									&& curData.ReadCharacterCollection(response.characterCollection, now) == false)
								|| curData.ReadPartyIndex(response.partyIndex, now) == false)
						 )
						|| (response.tickets != null
							&& curData.ReadTickets(response.tickets, now) == false)
						|| (response.huntScore != null
							&& curData.ReadHuntScoreData(response.huntScore, now) == false)
						|| (response.huntScore != null
							&& curData.ReadHuntDungeonId(response.huntDungeonId, now) == false)
						|| (response.achievements != null
							&& curData.ReadAchievements(response.achievements, now) == false)
						;

			// Returns true only when no attempted read failed.
			return !failed;
		}
	}
}

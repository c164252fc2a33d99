#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// API: ガチャを回す
	/// </summary>
	public class GachaSpinAPI : ClientAPI<GachaSpinRequest, GachaSpinResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected GachaSpinRequest	_request;

		/// <summary>
		/// レスポンスデータ
		/// </summary>
		protected GachaSpinResponse	_response;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		public GachaSpinAPI(GachaSpinRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// レスポンスデータ
		/// </summary>
		public GachaSpinResponse Response
		{
			get { return _response; }
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			// Response is stored only on success, and the caller reads it after a null error.
			_CallAPI("gachas/spin", _request, delegate(APICall<GachaSpinRequest, GachaSpinResponse> apiCall)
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
							return ReadUserData(_response, curData, now);
						}
					);
				}

				// エラーの場合
				if (e != null)
				{
					Dbg.Error("SG2.GachaSpinAPI: " + e);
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
		public static bool ReadUserData(GachaSpinResponse response, UserData curData, uint now)
		{
			// Every part is optional. The grants are not merged on their own: the deck in the
			// response already holds the new characters, and the caller reads the grants from
			// Response for the animation.
			bool result = true;
			if (response.stones != null) { result &= curData.ReadStones(response.stones, now); }
			if (response.score != null) { result = result && curData.ReadScore(response.score, now); }
			// The party index is read only together with the party, as in the other spin results.
			if (response.party != null) { result = result && curData.ReadParty(response.party, now); result = result && curData.ReadPartyIndex(response.partyIndex, now); }
			if (response.deck != null) { result = result && curData.ReadDeck(response.deck, now); }
			if (response.characterCollection != null) { result = result && curData.ReadCharacterCollection(response.characterCollection, now); }
			if (response.gachaHistory != null) { result = result && curData.ReadGachaHistory(response.gachaHistory, now); }
			if (response.tickets != null) { result = result && curData.ReadTickets(response.tickets, now); }
			if (response.participationGacha != null) { result = result && curData.ReadParticipationGacha(response.participationGacha); }
			// UserData has no Read method for deka coins, so the value is set directly.
			if (result && response.dekaCoins != null) { curData.dekaCoins = response.dekaCoins; }
			return result;
		}
	}
}

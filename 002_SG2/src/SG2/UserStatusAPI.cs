/*
 * Builds a "users/status" request that asks only for user-data sections that are missing, fail
 * validation or are stale, then applies the reply. The Request getter runs PrepareRequest lazily.
 * Execute sends the _request field directly, so Request must be read or assigned before Execute.
 * The reply is applied in order: master data, then asset data, then balloon flags, then user data.
 * Each later step except the balloons runs only if the earlier ones returned no error.
 */
#define SYSLOG_ERROR

#pragma warning disable 219 // The variable 'xxx' is assigned but its value is never used
#pragma warning disable 168 // The variable 'xxx' is declared but never used

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// API: ステータスの取得
	/// </summary>
	public class UserStatusAPI : ClientAPI<UserStatusUpdateRequest, UserStatusUpdateResponse>
	{
		/// <summary>
		/// Ages in seconds, passed to IsValueUpToDate as the maximum age of a section. For example,
		/// DAYS is 24 × 3600 = 86400.
		/// </summary>
		protected const uint	MINS = 60u;
		protected const uint	HOURS = 3600u;
		protected const uint	DAYS = 86400u;

		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected UserStatusUpdateRequest	_request;

		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public UserStatusAPI()
		{
		}

		/// <summary>
		/// リクエストデータ
		/// </summary>
		public UserStatusUpdateRequest Request
		{
			get
			{
				// The request is prepared only on the first read. Assigning null through the
				// setter makes the next read rebuild it.
				if (_request == null)
				{
					PrepareRequest();
				}
				return _request;
			}
			set { _request = value; }
		}

		/// <summary>
		/// リクエストデータの準備
		/// </summary>
		protected void PrepareRequest()
		{
			// ユーザーデータを取得する
			UserData userData = User.Data;

			// ユーザーデータにプロフィールデータが存在する場合
			uint stat = (uint)0;
			// With no user data or no profile, stat stays 0. Every stat >= 2 block is then
			// skipped, leaving registry, profile, participationGacha and the master/asset
			// versions.
			if ((userData != null) && (userData.profile != null))
			{
				// プロフリールの状態を取得する
				stat = userData.profile.status;
			}

			// 現在時刻の取得
			uint now = TimeUtils.SecondsSinceEpoch();

			// リクエストデータのインスタンスを作成する
			_request = new UserStatusUpdateRequest();

			// 再取得リクエストの作成

			// レジストリ(24時間ごと更新)
			if((userData == null) || !userData.ValidateRegistry() || !userData.IsValueUpToDate("registry", DAYS, now))
			{
				// Every section check follows the same pattern: missing data, failed validation,
				// or IsValueUpToDate reporting the stored time too old for the given window sets
				// the flag.
				_request.registry = true;
			}

			// プロフィール（生存確認を兼ねて1時間ごと)
			if((userData == null) || !userData.ValidateProfile() || !userData.IsValueUpToDate("profile", HOURS, now))
			{
				_request.profile = true;
			}

			// 仮登録以上の場合
			if (stat >= 2u)
			{
				// サービスメール
				if ((userData == null) || !userData.ValidateServiceMails() || !userData.ValidateContLoginRewards() || !userData.IsValueUpToDate("serviceMails", HOURS, now) || userData.IsRemoteDateChange("contLoginRewards_servertime", SG2Instance.Client.CurrentRemoteTime))
				{
					// Service mails are also refetched when IsRemoteDateChange reports a
					// server-date change for the continuous-login stamp.
					_request.serviceMails = true;
				}

				// Requesting service mails forces score, party, partyIndex and deck as well, and
				// later stones.
				if (_request.serviceMails == true)
				{
					_request.score = true;
					_request.party = true;
					_request.partyIndex = true;
					_request.deck = true;
				}

				// 環境設定
				if ((userData == null) || !userData.ValidateEnvironment() || !userData.IsValueUpToDate("environment", DAYS, now))
				{
					_request.environment = true;
				}

				// プレイステータス
				if ((userData == null) || !userData.ValidateStamina() || !userData.IsValueUpToDate("stamina", HOURS, now))
				{
					_request.stamina = true;
				}

				// スコア
				if ((userData == null) || !userData.ValidateScore() || !userData.IsValueUpToDate("score", HOURS, now))
				{
					// score can be set from three places: this check, the service-mail rule, and
					// the helper-reward rule.
					_request.score = true;
				}

				// パーティ
				if ((userData == null) || !userData.ValidateParty() || !userData.IsValueUpToDate("party", HOURS, now) || !userData.ValidatePartyIndex() || !userData.IsValueUpToDate("partyIndex", HOURS, now) || !userData.ValidateDeck() || !userData.IsValueUpToDate("deck", HOURS, now))
				{
					// Party, party index and deck are fetched together if any one of them is
					// invalid or stale.
					_request.party = true;
					_request.partyIndex = true;
					_request.deck = true;
				}

				// クエスト参戦度
				if ((userData == null) || !userData.ValidateQuestParticipations() || !userData.IsValueUpToDate("questParticipations", 300u, now))
				{
					// Quest participations use a 300-second window. Gacha history, invite
					// availability and the character collection use 21600 seconds (6 hours).
					_request.questParticipations = true;
				}

				// ガチャ履歴
				if ((userData == null) || !userData.ValidateGachaHistory() || !userData.IsValueUpToDate("gachaHistory", 21600u, now))
				{
					_request.gachaHistory = true;
				}

				// ヘルプリスト
				if ((userData == null) || !userData.ValidateHelpers() || !userData.IsValueUpToDate("helpers", HOURS, now))
				{
					_request.helpers = true;
				}

				// ヘルパー報酬
				if ((userData == null) || !userData.ValidateHelperReward() || !userData.IsValueUpToDate("helperReward", HOURS, now) || userData.IsRemoteDateChange("helperReward_servertime", SG2Instance.Client.CurrentRemoteTime))
				{
					_request.score = true;
					_request.helperReward = true;
				}

				// 招待状況
				if ((userData == null) || !userData.ValidateIsInviteInputAvailable() || !userData.IsValueUpToDate("isInviteInputAvailable", 21600u, now) || userData.IsRemoteDateChange("isInviteInputAvailable_servertime", SG2Instance.Client.CurrentRemoteTime))
				{
					_request.isInviteInputAvailable = true;
				}

				// キャラクターコレクション
				if ((userData == null) || !userData.ValidateCharacterCollection() || !userData.IsValueUpToDate("characterCollection", 21600u, now))
				{
					_request.characterCollection = true;
				}

				// ハンター
				if ((userData == null) || !userData.ValidateHuntScoreData() || !userData.IsValueUpToDate("huntScore", 600u, now)
				 || !userData.ValidateHuntTrophyExchangeHistoryDataMap() || !userData.IsValueUpToDate("huntTrophyExchangeHistory", 600u, now)
				 || !userData.ValidateHuntDungeonId() || !userData.IsValueUpToDate("huntDungeonId", 600u, now))
				{
					// One hunt flag covers score, trophy exchange history and dungeon id, each
					// with a 600-second window.
					_request.hunt = true;
				}

				// 実績
				if ((userData == null) || !userData.ValidateAchievements() || !userData.IsValueUpToDate("achievements", HOURS, now))
				{
					_request.achievements = true;
				}
			}

			// ピックアップガチャ参加ストーン
			if ((userData == null) || userData.ValidateParticipationGacha())
			{
				// Unlike the other checks, this flag is set when ValidateParticipationGacha
				// returns true.
				_request.participationGacha = true;
			}

			// 本登録以上の場合
			if (stat >= 2u)
			{
				// ストーンの更新が必要な場合
				if (_request.serviceMails)
				{
					// Stones follow service mails here, and are also requested below on their own
					// staleness.
					_request.stones = true;
				}

				// フレンドメール
				if ((userData == null) || !userData.ValidateFriendMails() || !userData.IsValueUpToDate("friendMails", 600u, now))
				{
					_request.friendMails = true;
				}

				// チケット
				if ((userData == null) || !userData.ValidateTickets() || !userData.IsValueUpToDate("tickets", HOURS, now))
				{
					_request.tickets = true;
				}

				// ストーン
				if ((userData == null) || !userData.ValidateStones() || !userData.IsValueUpToDate("stones", HOURS, now))
				{
					_request.stones = true;
				}
			}

			// マスターデータ
			MasterData masterData = SG2Instance.Master.Data;
			// マスターアセットデータ
			MasterAssetData masterAssetData = SG2Instance.MasterAsset.Data;
			// マスターデータのバージョンが取得済み、かつ、アセットデータのバージョンが取得済み
			if (((masterData != null) && (string.IsNullOrEmpty(masterData.version) == false))
				&& ((masterAssetData != null) && (string.IsNullOrEmpty(masterAssetData.version) == false))
				)
			{
				// 最新バージョンを取得していないか、古いローカルデータが無い場合
				if (_request.IsValid || (userData == null))
				{
					// Versions are attached only when both local versions are known and either
					// some section is already requested or there is no user data. Otherwise the
					// fields keep their defaults.
					_request.master = masterData.version;
					_request.assets = masterAssetData.version;
				}
			}
			// 取得していない場合、無条件に取得
			else
			{
				// Whenever either local version is missing or empty, both fields are set to
				// string.Empty. Afterwards, if anything is requested, profile is forced on as
				// well.
				_request.master = string.Empty;
				_request.assets = string.Empty;
			}

			// 取得するデータが存在する場合
			if (_request.IsValid)
			{
				// プロフィールデータを要求する
				_request.profile = true;
				
			}
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			_CallAPI("users/status", _request, delegate(APICall<UserStatusUpdateRequest, UserStatusUpdateResponse> apiCall)
			{
				APIError e = apiCall.Error;

				// エラーなしの場合
				if (e == null)
				{
					// Master data is applied first. Assets run only if it returned null, and user
					// data only if both did.
					UserStatusUpdateResponse response = apiCall.Response;

					// マスターデータを更新する
					e = ReadMasterData(_request, response);

					// アセットを更新する
					if (e == null)
					{
						e = ReadMasterAssetData(_request, response);
					}

					// Balloon flags are applied whenever the call succeeded, even if the master or
					// asset step failed. PrepareRequest never sets balloons, so this runs only
					// when the caller set that flag.
					if (apiCall.Request.balloons)
					{
						BalloonManager.SetBalloonValidFlags(response.balloons);
					}
					
					// ユーザーデータを更新する
					if (e == null)
					{
						// The merge reads the same _request, so only sections that were asked for
						// are parsed.
						e = User.UpdateData
						(
							delegate(UserData prevData, UserData curData, uint now)
							{
								// プロフィール情報を解析する
								return ReadUserData(_request, response, curData, now);
							}
						);
					}
				}

				// 正常の場合
				if (e == null)
				{
				}
				// エラーの場合
				else
				{
					Dbg.Error("SG2.UserStatusAPI: " + e);
				}

				// 終了コールバックを呼び出す
				OnFinished(e);
			});
		}

		/// <summary>
		/// A reply without master data is accepted only if master data already exists; otherwise it
		/// yields ("master_data_checks", 1). New data is stamped with the current time, installed
		/// and saved. On a save failure the previous data is restored and ("data_storage", 1) is
		/// returned.
		/// </summary>
		protected APIError ReadMasterData(UserStatusUpdateRequest request, UserStatusUpdateResponse response)
		{
			// マスターデータ
			MasterData currentMasterData = SG2Instance.Master.Data;

			// マスターデータのレスポンスが空
			if (response.master == null)
			{
				// 取得済み
				if (currentMasterData != null)
				{
					// 何もしない、正常
					return null;
				}
				
				// 未取得
				return new APIClientError("master_data_checks", 1);
			}

			// 現在時刻
			uint now = TimeUtils.SecondsSinceEpoch();

			// マスターデータを取得
			MasterData newMasterData = response.master;
			// The stamp is set before install and save, so the saved copy carries it.
			newMasterData.SetValueUpdateTime("master", now);

			// 新しいマスターデータから保存
			SG2Instance.Master.Data = newMasterData;

			// マスターデータの保存
			bool rc = SG2Instance.Master.Save(true);

			// 保存に成功した場合
			if (rc == true)
			{
				// 正常終了
				return null;
			}
			// 失敗した場合
			else
			{
				// 代替でcurrentMasterData.をデータに設定し直します。
				SG2Instance.Master.Data = currentMasterData;

				// At this point memory again holds the master data that was present before this
				// call.
				return new APIClientError("data_storage", 1);
			}
		}

		/// <summary>
		/// Mirrors ReadMasterData for asset data, with error code 2. It also treats assets whose
		/// IsValid is false as absent.
		/// </summary>
		protected APIError ReadMasterAssetData(UserStatusUpdateRequest request, UserStatusUpdateResponse response)
		{
			// マスターアセットデータ
			MasterAssetData currentAssetData = SG2Instance.MasterAsset.Data;

			// マスターデータのレスポンスが空、または、含まれるデータが正しくない場合
			if ((response.assets == null) || (response.assets.IsValid == false))
			{
				// 取得済み
				if (currentAssetData != null)
				{
					// 何もしない、正常
					return null;
				}
				
				// 未取得
				return new APIClientError("master_data_checks", 2);
			}

			// 現在時刻
			uint now = TimeUtils.SecondsSinceEpoch();

			// マスターデータを取得
			MasterAssetData newAssetData = response.assets;
			newAssetData.SetValueUpdateTime("assets", now);

			// データを一時的に保存
			SG2Instance.MasterAsset.Data = newAssetData;

			// マスターアセットデータを保存する
			bool rc = SG2Instance.MasterAsset.Save(true);

			// 保存に成功した場合
			if (rc == true)
			{
				// 正常終了
				return null;
			}
			// 失敗した場合
			else
			{
				// 代替データを設定し直す
				SG2Instance.MasterAsset.Data = currentAssetData;

				return new APIClientError("data_storage", 2);
			}
		}

		/// <summary>
		/// レスポンスデータを、ユーザーデータに結合する
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		/// <param name="response">レスポンスデータ</param>
		/// <param name="curData">アクセス対象のユーザーデータ</param>
		/// <param name="now">現在時刻</param>
		protected static bool ReadUserData(UserStatusUpdateRequest request, UserStatusUpdateResponse response, UserData curData, uint now)
		{
			// ステータス
			uint stat = 0;

			// レスポンスにステータスが含まれる場合
			if (response.profile != null)
			{
				// Status is taken from the response profile, else the cached profile, else 0.
				// Sections gated by stat < 2 are skipped even when requested. Example: cached
				// status 1 with a response profile at status 2 lets stamina be read.
				stat = response.profile.status;
			}
			// レスポンスにステータスが含まれない場合
			else if (curData.profile != null)
			{
				// Registry, profile, environment, partyIndex, hunt, achievements and
				// participationGacha are not gated by status. Stones are also skipped when the
				// response carries none.
				stat = curData.profile.status;
			}

			// 解析
			bool rc = (request.registry == false || curData.ReadRegistry(response.registry, now))
				&& (request.profile == false || curData.ReadProfile(response.profile, now))
				&& (request.environment == false || curData.ReadEnvironment(response.environment, now))
				&& (stat < 2u || request.stamina == false || curData.ReadStamina(response.stamina, now))
				&& (stat < 2u || request.score == false || curData.ReadScore(response.score, now))
				&& (stat < 2u || request.party == false || curData.ReadParty(response.party, now))
				&& (stat < 2u || request.deck == false || curData.ReadDeck(response.deck, now))
                && (stat < 2u || request.characterCollection == false || curData.ReadCharacterCollection(response.characterCollection, now))
                && (stat < 2u || request.questParticipations == false || curData.ReadQuestParticipations(response.questParticipations, now))
				&& (stat < 2u || request.gachaHistory == false || curData.ReadGachaHistory(response.gachaHistory, now))
				&& (stat < 2u || request.helpers == false || curData.ReadHelpers(response.helpers, now))
                && (stat < 2u || request.serviceMails == false || curData.ReadServiceMails(response.serviceMails, now))
                && (stat < 2u || request.serviceMails == false || curData.ReadContLoginRewards(response.contLoginRewards, now, SG2Instance.Client.CurrentRemoteTime))
				&& (stat < 2u || request.serviceMails == false || curData.ReadCumulativeLoginRewardData(response.cumulativeLoginRewards, SG2Instance.Client.CurrentRemoteTime))
				&& (stat < 2u || request.stones == false || response.stones == null || curData.ReadStones(response.stones, now))
				&& (stat < 2u || request.friendMails == false || curData.ReadFriendMails(response.friendMails, now))
				&& (stat < 2u || request.helperReward == false || curData.ReadHelperReward(response.helperReward, now, SG2Instance.Client.CurrentRemoteTime))
				&& (request.partyIndex == false || curData.ReadPartyIndex(response.partyIndex, now))
				&& (stat < 2u || request.tickets == false || curData.ReadTickets(response.tickets, now))
				&& (stat < 2u || request.isInviteInputAvailable == false || curData.ReadIsInviteInputAvailable(response.isInviteInputAvailable, now, SG2Instance.Client.CurrentRemoteTime))
				&& (request.hunt == false || curData.ReadHuntScoreData(response.huntScore, now))
				&& (request.hunt == false || curData.ReadHuntTrophyExchangeHistoryDataMap(response.huntTrophyExchangeHistory, now))
				&& (request.hunt == false || curData.ReadHuntDungeonId(response.huntDungeonId, now))
				&& (request.achievements == false || curData.ReadAchievements(response.achievements, now))
				&& (request.participationGacha == false || curData.ReadParticipationGacha(response.participationGacha))
				;

			// 解析結果を返す
			return rc;
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace SG2
{
	/// <summary>
	/// ユーザーデータ
	/// </summary>
	public partial interface IUserData
	{
        /// <summary>
        /// Per-section update times keyed by string, mirroring updateTimes on the master data. Many
        /// members below carry a backend code such as BE204. Several codes repeat: BE213 marks both
        /// friend requests and friend mails, and BE280 to BE282 also appear in environment data. So
        /// the code is not a unique key. Stones are split into purchase and provision counts.
        /// Stamina is stored as a value plus its update time rather than as a live amount.
        /// </summary>
        Dictionary<string, uint> updateTimes { get; }

        /// <summary>
        /// BE100 認証トークン
        /// </summary>
        string authToken { get; }

        /// <summary>
        /// BE101 ユーザー登録情報
        /// </summary>
        UserRegistryData registry { get; }

        /// <summary>
        /// BE201 プロフィール
        /// </summary>
        UserProfileData profile { get; }

        /// <summary>
        /// BE203 端末情報
        /// </summary>
        UserEnvironmentData environment { get; }

        /// <summary>
        /// BE204 スタミナ情報
        /// </summary>
        UserStaminaData stamina { get; }

        /// <summary>
        /// BE205 ゲーム内通貨
        /// </summary>
        UserScoreData score { get; }

        /// <summary>
        /// BE206 有料ストーン
        /// </summary>
        UserStoneData stones { get; }

        /// <summary>
        /// BE207 パーティー情報
        /// </summary>
        UserPartyData party { get; }

        /// <summary>
        /// デッキ情報
        /// </summary>
        UserDeckData deck { get; }

        /// <summary>
        /// BE270 クエスト別挑戦回数情報
        /// </summary>
        UserQuestParticipationDataMap questParticipations { get; }

        /// <summary>
        /// BE211 助っ人一覧情報
        /// </summary>
        UserPublicProfileDataMap helpers { get; }

        /// <summary>
        /// BE212 フレンド一覧
        /// </summary>
        UserPublicProfileDataMap friends { get; }

        /// <summary>
        /// BE213 フレンドリクエスト一覧情報
        /// </summary>
        UserFriendRequestListHeadData friendRequests { get; }

        /// <summary>
        /// BE213 フレンドメール
        /// </summary>
        UserFriendMailListData friendMails { get; }

        /// <summary>
        /// BE260 ログインボーナスデータ
        /// </summary>
        UserContLoginRewardData contLoginRewards { get; }

        /// <summary>
        /// BE261 クエスト進行状況
        /// </summary>
        UserCurrentQuestParticipationData currentQuestParticipation { get; }

        /// <summary>
        /// BE220 ガチャ履歴
        /// </summary>
        UserGachaHistoryDataMap gachaHistory { get; }

        /// <summary>
        /// BE240 助っ人報酬の管理データ
        /// </summary>
        UserHelperRewardData helperReward { get; }

        /// <summary>
        /// BE250 ガチャチケット
        /// </summary>
        UserTicketData tickets { get; }

        /// <summary>
        /// BE251 デカコイン
        /// </summary>
        UserDekaCoinData dekaCoins { get; }

        /// <summary>
        /// 選択パーティインデックス
        /// </summary>
        uint partyIndex { get; }

        /// <summary>
        /// 最後に検出した検証エラー
        /// </summary>
        UserDataValidationError LastValidationError { get; }

        /// <summary>
        /// 友達申請入力受付フラグ
        /// </summary>
        bool isInviteInputAvailable { get; }

        /// <summary>
        /// キャラクター図鑑情報
        /// </summary>
        UserCharacterCollectionDataMap characterCollection { get; }

        /// <summary>
        /// 累積ログインインフォ
        /// </summary>
        UserCumulativeLoginInfo cumulativeLogin { get; }

        /// <summary>
        /// BE280 ハントポイント情報
        /// </summary>
        UserHuntScoreData huntScore { get; }

        /// <summary>
        /// BE281 トロフィー交換実績の情報
        /// </summary>
        UserHuntTrophyExchangeHistoryDataMap huntTrophyExchangeHistory { get; }

        /// <summary>
        /// BE300 バトルチャレンジ達成状況情報
        /// </summary>
        UserAchievementDataMap achievements { get; }

        /// <summary>
        /// BE282 ハントダンジョンID
        /// {"huntDungeonId":1}
        /// </summary>
        uint huntDungeonId { get; }

        /// <summary>
        /// ガチャ参加情報
        /// </summary>
        List<UserParticipationGacha> participationGacha { get; }
    }
}

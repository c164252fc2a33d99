/*
 * Carries the server's reply to a multiplayer quest win: the player's updated profile, stamina,
 * score, stones, tickets, party, deck, characters, achievements and hunt-score state, plus before
 * and middle snapshots of the win. Tags 240 to 244 hold the ITokenizedResponse envelope of time,
 * check and static tokens, error text and offset time. The before and middle properties expose
 * beforeMulti and middleMulti through the IQuestWinBeforeData and IQuestWinMiddleData interfaces.
 * That lets code written against those interfaces read the snapshots without the multiplayer
 * types. ToLogString flattens most of the fields into one line.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace SG2
{
	// クエスト勝利レスポンス
	[ProtoContract()]
	public sealed class MultiPlayQuestWinResponse : IQuestWinResponse, ITokenizedResponse
	{
		/// <summary>
		/// Leaves every member at its default, so reference-typed members stay null until
		/// protobuf-net fills them or a caller sets them.
		/// </summary>
		public MultiPlayQuestWinResponse()
        {
        }

		// プロフィール
		[ProtoMember(1, IsRequired = false)]
		public UserProfileData profile
        {
            get;
            set;
        }

        // スタミナ
        [ProtoMember(2, IsRequired = false)]
		public UserStaminaData stamina
        {
            get;
            set;
        }

        // スコア
        [ProtoMember(3, IsRequired = false)]
		public UserScoreData score
        {
            get;
            set;
        }

        // 鯉ストーン
        [ProtoMember(4, IsRequired = false)]
		public UserStoneData stones
        {
            get;
            set;
        }

        // クエスト参加情報
        [ProtoMember(5, IsRequired = false)]
        public UserQuestParticipationDataMap questParticipations
        {
            get;
            set;
        }

        // パーティ
        [ProtoMember(6, IsRequired = false)]
		public UserPartyData party
        {
            get;
            set;
        }

        // デッキ
        [ProtoMember(7, IsRequired = false)]
		public UserDeckData deck
        {
            get;
            set;
        }

        // 育成キャラクター
        [ProtoMember(8, IsRequired = false)]
        public UserCharacterGrantDataMap characterGrants
        {
            get;
            set;
        }

		// メールID
        [ProtoMember(9, IsRequired = false)]
		public string uniqueMailId
        {
            get;
            set;
        }

        // クエスト勝利前のデータ
        [ProtoMember(10, IsRequired = false)]
		public MultiPlayQuestWinBeforeData beforeMulti
        {
            get;
            set;
        }

        // 初回クリア済みフラグ
        [ProtoMember(11, IsRequired = false)]
		public bool isFirstClear
        {
            get;
            set;
        }

		// 回復チケット
		[ProtoMember(12, IsRequired = false)]
		public UserTicketData tickets
		{
			get;
			set;
		}

		// 割り当てられたパーティ番号
		[ProtoMember(13, IsRequired = false)]
		public uint partyIndex
        {
            get;
            set;
        }

        // キャラクターライブラリ情報
        [ProtoMember(14, IsRequired = false)]
        public UserCharacterCollectionDataMap characterCollection
        {
            get;
            set;
        }

		// 撃破ポイント情報
		[ProtoMember(15, IsRequired = false)]
        public UserHuntScoreData huntScore
        {
            get;
            set;
        }

		// 撃破ポイント報酬交換アイテムID配列
		[ProtoMember(16, IsRequired = false)]
        public List<uint> huntPointRewardIds
        {
            get;
            set;
        }

		// 撃破トロフィー
		[ProtoMember(17, IsRequired = false)]
        public uint clearHuntTrophies
        {
            get;
            set;
        }

        // アチーブメント
        [ProtoMember(18, IsRequired = false)]
        public UserAchievementDataMap achievements
        {
            get;
            set;
        }

		// アチーブメント付与
		[ProtoMember(19, IsRequired = false)]
		public UserAchievementGrantDataMap achievementGrants
		{
			get;
			set;
		}

		// クエスト勝利後データ
		[ProtoMember(20, IsRequired = false)]
		public MultiPlayQuestWinMiddleData middleMulti
		{
			get;
			set;
		}

		// 撃破ダンジョンID
		[ProtoMember(21, IsRequired = false)]
		public uint huntDungeonId
		{
			get;
			set;
		}

		// タイム値
		[ProtoMember(240, IsRequired = false)]
        public uint time
        {
            get;
            set;
        }

        // チェックキイー
        [ProtoMember(241, IsRequired = false)]
        public string ctoken
        {
            get;
            set;
        }

        // 静的キイー
        [ProtoMember(242, IsRequired = false)]
        public string stoken
        {
            get;
            set;
        }

        // エラー
        [ProtoMember(243, IsRequired = false)]
        public string error
        {
            get;
            set;
        }

		// オフセットタイム値
		[ProtoMember(244, IsRequired = false)]
		public uint otime
		{
			get;
			set;
		}

		// 初回フレンド貢献ボーナス
		[ProtoMember(22, IsRequired = false)]
		public List<uint> firstMeetingBonus
		{
			// Tags 22 and 23 are declared after the 240-range envelope. protobuf-net matches
			// members by tag number, so declaration order does not change the wire format, but
			// each tag must stay unique and unchanged for existing data to read back.
			get;
			set;
		}

		// マルチプレイパーティ情報
		[ProtoMember(23, IsRequired = false)]
		public List<MultiPlayQuestParty> multiPlayQuestParty
		{
			get;
			set;
		}

		/// <summary>
		/// Read-only and untagged, so protobuf-net neither writes nor reads it. It returns the very
		/// object held in beforeMulti, or null when beforeMulti is null.
		/// </summary>
		public IQuestWinBeforeData before
        {
            get
            {
                return beforeMulti;
            }
        }

		/// <summary>
		/// Like before, an untagged read-only view: changes made through the returned object are
		/// changes to middleMulti itself.
		/// </summary>
		public IQuestWinMiddleData middle
		{
			get
			{
				return middleMulti;
			}
		}

		/// <summary>
		/// Nested objects go through LoggingUtils.ObjectToString, but huntPointRewardIds is cut
		/// down to its count in angle brackets, so a list of 12 IDs logs as &lt;12&gt; and a null
		/// list as null. firstMeetingBonus, multiPlayQuestParty and characterCollection are not
		/// included.
		/// </summary>
		public string ToLogString()
        {
			return string.Format("{0},profile=<{1}>,stamina=<{2}>,score=<{3}>,stones=<{4}>,questParticipations=<{5}>,party=<{6}>,deck=<{7}>,characterGrants=<{8}>,uniqueMailId={9},before=<{10}>,isFirstClear={11},tickets=<{12},partyIndex={13},huntScore={14},huntPointRewardIds={15},clearHuntTrophies={16},achievements={17},achievementGrants={18},middle={19},huntDungeonId={20}",
				LoggingUtils.ResponseToString(this),
                LoggingUtils.ObjectToString(profile),
                LoggingUtils.ObjectToString(stamina),
                LoggingUtils.ObjectToString(score),
                LoggingUtils.ObjectToString(stones),
                LoggingUtils.ObjectToString(questParticipations),
                LoggingUtils.ObjectToString(party),
                LoggingUtils.ObjectToString(deck),
                LoggingUtils.ObjectToString(characterGrants),
                uniqueMailId,
                LoggingUtils.ObjectToString(beforeMulti),
                isFirstClear,
                LoggingUtils.ObjectToString(tickets),
                partyIndex,
                LoggingUtils.ObjectToString(huntScore),
				huntPointRewardIds != null ? ("<" + huntPointRewardIds.Count + ">") : "null",
				clearHuntTrophies,
				LoggingUtils.ObjectToString(achievements),
				LoggingUtils.ObjectToString(achievementGrants),
				LoggingUtils.ObjectToString(middleMulti),
				huntDungeonId
				);
        }
	}
}

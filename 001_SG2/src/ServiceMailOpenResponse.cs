/*
 * Returns the player state changed by opening a service mail: stones, score, party, deck,
 * character collection, tickets, party index, hunt-score data and the updated service-mail map.
 * Tags 240 to 244 hold the ITokenizedResponse envelope of time, tokens, error text and offset
 * time. Tag 5 is unused: protobuf-net keys members by number, so a gap is allowed, but reusing
 * that number would change how existing data reads back.
 */
using ProtoBuf;

namespace SG2
{
	// サービスメール開封レスポンス
	[ProtoContract()]
	public sealed class ServiceMailOpenResponse : ITokenizedResponse
	{
		/// <summary>
		/// Leaves every member at its default, so members absent from the received data stay null
		/// or zero.
		/// </summary>
		public ServiceMailOpenResponse()
        {
        }

		// 所有鯉ストーン
		[ProtoMember(1, IsRequired = false)]
		public UserStoneData stones
		{
			get;
			set;
		}

		// スコア
		[ProtoMember(2, IsRequired = false)]
		public UserScoreData score
		{
			get;
			set;
		}

		// パーティ
		[ProtoMember(3, IsRequired = false)]
		public UserPartyData party
		{
			get;
			set;
		}

		// デッキ
		[ProtoMember(4, IsRequired = false)]
		public UserDeckData deck
		{
			get;
			set;
		}

		// サービスメール情報
		[ProtoMember(6, IsRequired = false)]
		public UserServiceMailDataMap serviceMails
		{
			get;
			set;
		}

		// 回復チケット
		[ProtoMember(7, IsRequired = false)]
		public UserTicketData tickets
		{
			get;
			set;
		}

		// 割り当てられたパーティ番号
		[ProtoMember(8, IsRequired = false)]
		public uint partyIndex
		{
			get;
			set;
		}

		// キャラクター情報
		[ProtoMember(9, IsRequired = false)]
		public UserCharacterCollectionDataMap characterCollection
		{
			get;
			set;
		}

		// 撃破ポイント情報
		[ProtoMember(10, IsRequired = false)]
		public UserHuntScoreData huntScore
		{
			get;
			set;
		}

		// 撃破ダンジョンID
		[ProtoMember(11, IsRequired = false)]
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

		public string ToLogString()
        {
			// Each nested object goes through LoggingUtils.ObjectToString after the envelope
			// prefix from ResponseToString. huntScore is printed without the angle brackets the
			// other objects get.
			return string.Format("{0}," +
				"stones=<{1}>,score=<{2}>,party=<{3}>,deck=<{4}>,characterCollection=<{5}>,serviceMails=<{6}>,tickets=<{7}>,partyIndex={8},huntScore={9},huntDungeonId={10}",
                LoggingUtils.ResponseToString(this),
                LoggingUtils.ObjectToString(stones),
                LoggingUtils.ObjectToString(score),
                LoggingUtils.ObjectToString(party),
                LoggingUtils.ObjectToString(deck),
                LoggingUtils.ObjectToString(characterCollection),
				LoggingUtils.ObjectToString(serviceMails),
				LoggingUtils.ObjectToString(tickets),
                partyIndex,
                LoggingUtils.ObjectToString(huntScore),
				huntDungeonId
				);
		}
	}
}

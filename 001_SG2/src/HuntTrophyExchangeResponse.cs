/*
 * Carries the server's reply to a hunt trophy exchange as a protobuf message. Fields 1 to 10
 * return the user state changed by the exchange, including the next hunt dungeon id. Fields 240 to
 * 244 hold the time, token, error and offset-time values that LoggingUtils.ResponseToString reads
 * through ITokenizedResponse. ToLogString builds one comma-separated log line: first those shared
 * values, then each body field.
 */
using ProtoBuf;

namespace SG2 {
	// Response for hunt trophy exchange.
	[ProtoContract]
	public sealed class HuntTrophyExchangeResponse : ITokenizedResponse {
		// Constructor.
		public HuntTrophyExchangeResponse() {
		}

		// Params, 1~
		// UserScoreData.
		[ProtoMember(1, IsRequired = false)]
		public UserScoreData score { get; set; }
		// UserPartyData.
		[ProtoMember(2, IsRequired = false)]
		public UserPartyData party { get; set; }
		// UserDeckData.
		[ProtoMember(3, IsRequired = false)]
		public UserDeckData deck { get; set; }
		// UserCharacterGrantData.
		[ProtoMember(4, IsRequired = false)]
		public UserCharacterGrantDataMap characterGrants { get; set; }
		// UserTicketData.
		[ProtoMember(5, IsRequired = false)]
		public UserTicketData tickets { get; set; }
		// UserPartyIndex.
		[ProtoMember(6, IsRequired = false)]
		public uint partyIndex { get; set; }
		// UserCharacterCollectionData.
		[ProtoMember(7, IsRequired = false)]
		public UserCharacterCollectionDataMap characterCollection { get; set; }
		// UserHuntScoreData.
		[ProtoMember(8, IsRequired = false)]
		public UserHuntScoreData huntScore { get; set; }
		// UserHuntTrophyExchangeHistoryDataMap.
		[ProtoMember(9, IsRequired = false)]
		public UserHuntTrophyExchangeHistoryDataMap trophyRewardHistory { get; set; }
		// Next HuntDungeonId
		[ProtoMember(10, IsRequired = false)]
		public uint huntDungeonId { get; set; }

		// Params, ~255
		// Timestamp.
		[ProtoMember(240, IsRequired = false)]
		public uint time { get; set; }
		// Client token.
		[ProtoMember(241, IsRequired = false)]
		public string ctoken { get; set; }
		// Stamina token.
		[ProtoMember(242, IsRequired = false)]
		public string stoken { get; set; }
		// Error.
		[ProtoMember(243, IsRequired = false)]
		public string error { get; set; }
		// Timestamp for Offset.
		[ProtoMember(244, IsRequired = false)]
		public uint otime { get; set; }

		// Logging
		public string ToLogString() {
			// Each nested object goes through LoggingUtils.ObjectToString, which gives an empty
			// string for null, so a missing member logs as, for example, "deck=," instead of
			// throwing. The two uint members print directly. Placeholders {0} to {10} must stay in
			// step with the argument order below.
			return string.Format("{0},score={1},party={2},deck={3},characterGrants={4},tickets={5},partyIndex={6},characterCollection={7},huntScore={8},trophyRewardHistory={9},huntDungeonId={10}",
				LoggingUtils.ResponseToString(this),
				LoggingUtils.ObjectToString(score),
				LoggingUtils.ObjectToString(party),
				LoggingUtils.ObjectToString(deck),
				LoggingUtils.ObjectToString(characterGrants),
				LoggingUtils.ObjectToString(tickets),
				partyIndex,
				LoggingUtils.ObjectToString(characterCollection),
				LoggingUtils.ObjectToString(huntScore),
				LoggingUtils.ObjectToString(trophyRewardHistory),
				huntDungeonId
			);
		}
	}
}

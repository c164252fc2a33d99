/*
 * Protobuf reply to the evolve request. It carries the updated score, party, deck, party index and
 * character collection, plus the shared time, token, error and otime fields tagged 240 to 244.
 * ToLogString formats score, party and deck through LoggingUtils.ObjectToString and adds the party
 * index; characterCollection is carried but not logged.
 */
using ProtoBuf;

namespace SG2
{
[ProtoContract]
public sealed class UserCharactersEvolveResponse : ITokenizedResponse
{
	public UserCharactersEvolveResponse() {
	}

	[ProtoMember(1, IsRequired = false)]
	public UserScoreData score { get; set; }
	
	[ProtoMember(2, IsRequired = false)]
	public UserPartyData party { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public UserDeckData deck { get; set; }

	/// <summary>
	/// A uint, so a reply that omits this field deserializes as index 0.
	/// </summary>
	[ProtoMember(4, IsRequired = false)]
	public uint partyIndex { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public UserCharacterCollectionDataMap characterCollection { get; set; }

	[ProtoMember(240, IsRequired = false)]
	public uint time { get; set; }

	[ProtoMember(241, IsRequired = false)]
	public string ctoken { get; set; }

	[ProtoMember(242, IsRequired = false)]
	public string stoken { get; set; }

	[ProtoMember(243, IsRequired = false)]
	public string error { get; set; }

	[ProtoMember(244, IsRequired = false)]
	public uint otime { get; set; }

	public string ToLogString () {
		return string.Format("{0},score=<{1}>,party=<{2}>,deck=<{3}>,partyIndex={4}",
			LoggingUtils.ResponseToString(this),
			LoggingUtils.ObjectToString(score),
			LoggingUtils.ObjectToString(party),
			LoggingUtils.ObjectToString(deck),
			partyIndex);
	}
}
}

/*
 * Protobuf reply to the fortify request. It carries score, party, deck, a fortify outcome and a
 * party index, plus the shared time, token, error and otime fields tagged 240 to 244. ToLogString
 * renders the nested objects through LoggingUtils.ObjectToString and writes fortifySuccessType
 * with string.Format, which prints an enum's name, or its number when no name matches.
 */
using ProtoBuf;

namespace SG2
{

[ProtoContract]
public sealed class UserCharactersFortifyResponse : ITokenizedResponse
{
	public UserCharactersFortifyResponse() {
	}

	[ProtoMember(1, IsRequired = false)]
	public UserScoreData score { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public UserPartyData party { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public UserDeckData deck { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public FortifySuccessType fortifySuccessType { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public uint partyIndex { get; set; }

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
		return string.Format("{0},score=<{1}>,party=<{2}>,deck=<{3}>,fortifySuccessType={4},partyIndex={5}",
			LoggingUtils.ResponseToString(this),
			LoggingUtils.ObjectToString(score),
			LoggingUtils.ObjectToString(party),
			LoggingUtils.ObjectToString(deck),
			fortifySuccessType,
			partyIndex);
	}
}
}

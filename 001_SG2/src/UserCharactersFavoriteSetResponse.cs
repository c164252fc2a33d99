/*
 * Protobuf reply to the favorite-set request. It returns the party, the deck and a party index,
 * plus the shared time, token, error and otime fields tagged 240 to 244. ToLogString formats party
 * and deck through LoggingUtils.ObjectToString and adds the index after the common response
 * prefix.
 */
using ProtoBuf;

namespace SG2
{
[ProtoContract]
public sealed class UserCharactersFavoriteSetResponse : ITokenizedResponse
{
	public UserCharactersFavoriteSetResponse() {
	}

	[ProtoMember(1, IsRequired = false)]
	public UserPartyData party { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public UserDeckData deck { get; set; }

	[ProtoMember(3, IsRequired = false)]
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
		return string.Format("{0},party=<{1}>,deck=<{2}>,partyIndex={3}",
			LoggingUtils.ResponseToString(this),
			LoggingUtils.ObjectToString(party),
			LoggingUtils.ObjectToString(deck),
			partyIndex);
	}
}
}

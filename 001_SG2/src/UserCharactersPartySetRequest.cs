/*
 * Protobuf request that submits a party and the index of the slot it belongs to, along with the
 * shared token, time, platform and count fields tagged 240 to 247. ToLogString logs the party
 * through LoggingUtils.ObjectToString and then the index.
 */
using ProtoBuf;

namespace SG2
{

[ProtoContract]
public sealed class UserCharactersPartySetRequest : ITokenizedRequest
{
	public UserCharactersPartySetRequest() {
	}

	[ProtoMember(1, IsRequired = false)]
	public UserPartyData party { get; set; }

	/// <summary>
	/// Index 0 is also what an omitted field deserializes to.
	/// </summary>
	[ProtoMember(2, IsRequired = false)]
	public uint partyIndex { get; set; }

	[ProtoMember(240, IsRequired = false)]
	public uint time { get; set; }

	[ProtoMember(241, IsRequired = false)]
	public string ctoken { get; set; }

	[ProtoMember(242, IsRequired = false)]
	public string stoken { get; set; }

    [ProtoMember(243, IsRequired = false)]
    public uint platform { get; set; }

    [ProtoMember(244, IsRequired = false)]
    public uint client { get; set; }

	[ProtoMember(245, IsRequired = false)]
	public ulong rtoken { get; set; }

	[ProtoMember(246, IsRequired = false)]
	public uint rcount { get; set; }
	
	[ProtoMember(247, IsRequired = false)]
	public uint otime { get; set; }

	public string ToLogString () {
		return string.Format("{0},party=<{1}>,partyIndex={2}",
			LoggingUtils.RequestToString(this),
			LoggingUtils.ObjectToString(party),
			partyIndex);
	}
}
}

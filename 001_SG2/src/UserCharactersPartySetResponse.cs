/*
 * Protobuf reply to the party-set request that holds only the shared time, token, error and otime
 * fields, so its log line is exactly what LoggingUtils.ResponseToString returns.
 */
using ProtoBuf;

namespace SG2
{

[ProtoContract]
public sealed class UserCharactersPartySetResponse : ITokenizedResponse
{
	public UserCharactersPartySetResponse() {
	}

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
		return LoggingUtils.ResponseToString(this);
	}
}
}

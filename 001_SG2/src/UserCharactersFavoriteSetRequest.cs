/*
 * Protobuf request that sends a map of user character ids to favorite flags, together with the
 * shared token, time, platform and count fields tagged 240 to 247. ToLogString joins what
 * LoggingUtils.RequestToString gives for the request with the map as rendered by
 * LoggingUtils.ObjectToString.
 */
using ProtoBuf;

namespace SG2
{
[ProtoContract]
public sealed class UserCharactersFavoriteSetRequest : ITokenizedRequest
{
	public UserCharactersFavoriteSetRequest() {
	}

	/// <summary>
	/// The map's own ToLogString reports only count=N, not the individual flags.
	/// </summary>
	[ProtoMember(1, IsRequired = false)]
	public UserCharactersFavoriteDataMap userCharactersFavorites { get; set; }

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
		return string.Format("{0},userCharactersFavorites=<{1}>",
			LoggingUtils.RequestToString(this),
			LoggingUtils.ObjectToString(userCharactersFavorites));
	}
}
}

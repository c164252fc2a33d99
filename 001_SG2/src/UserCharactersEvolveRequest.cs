/*
 * Protobuf message for an evolve request, naming one source user character, a target character id
 * and a list of material user characters. It also carries the time, token, platform, client and
 * count fields tagged 240 to 247, which every request class in these files shares. ToLogString
 * prepends what LoggingUtils.RequestToString gives for this request and then appends the three
 * evolve fields.
 */
using System.Collections.Generic;
using System.Text;
using ProtoBuf;

namespace SG2
{

[ProtoContract]
public sealed class UserCharactersEvolveRequest : ITokenizedRequest
{
	public UserCharactersEvolveRequest() {
	}

	[ProtoMember(1, IsRequired = false)]
	public string sourceUserCharacterId { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public uint targetCharacterId { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public List<string> materialUserCharacterIds { get; set; }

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
		// A null list logs as empty angle brackets. A comma goes before every id except the first,
		// so ids a and b produce <a,b>.
		StringBuilder materialUserCharacterIdsStr = new StringBuilder();
		if (materialUserCharacterIds != null) {
			foreach (string materialUserCharacterId in materialUserCharacterIds) {
				if (materialUserCharacterIdsStr.Length > 0) {
					materialUserCharacterIdsStr.Append(",");
				}
				materialUserCharacterIdsStr.Append(materialUserCharacterId);
			}
		}
		return string.Format("{0},sourceUserCharacterId={1},targetCharacterId={2},materialUserCharacterIds=<{3}>",
			LoggingUtils.RequestToString(this),
			sourceUserCharacterId,
			targetCharacterId,
			materialUserCharacterIdsStr);
	}
}
}

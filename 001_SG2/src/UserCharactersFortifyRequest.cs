/*
 * Protobuf request to fortify one target user character using a list of material user characters.
 * It also carries the shared token, time, platform and count fields tagged 240 to 247.
 */
using System.Collections.Generic;
using System.Text;
using ProtoBuf;

namespace SG2
{

[ProtoContract]
public sealed class UserCharactersFortifyRequest : ITokenizedRequest
{
	/// <summary>
	/// These two members are public fields rather than properties, yet protobuf-net still
	/// serializes them as tags 1 and 2.
	/// </summary>
	[ProtoMember(1, IsRequired = false)]
	public string targetUserCharacterId;

	[ProtoMember(2, IsRequired = false)]
	public List<string> materialUserCharacterIds;

	public UserCharactersFortifyRequest() {
	}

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
		// Builds a comma-separated id list: a null list yields <>, and ids x, y, z yield <x,y,z>,
		// because a comma is added only once the builder is non-empty.
		StringBuilder materialUserCharacterIdsStr = new StringBuilder();
		if (materialUserCharacterIds != null) {
			foreach (string materialUserCharacterId in materialUserCharacterIds) {
				if (materialUserCharacterIdsStr.Length > 0) {
					materialUserCharacterIdsStr.Append(",");
				}
				materialUserCharacterIdsStr.Append(materialUserCharacterId);
			}
		}
		return string.Format("{0},targetUserCharacterId={1},materialUserCharacterIds=<{2}>",
			LoggingUtils.RequestToString(this),
			targetUserCharacterId,
			materialUserCharacterIdsStr);
	}
}
}

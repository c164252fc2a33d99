/*
 * Protobuf request to sell the listed user characters, carrying the shared token, time, platform
 * and count fields tagged 240 to 247.
 */
using System.Collections.Generic;
using System.Text;
using ProtoBuf;

namespace SG2
{

[ProtoContract]
public sealed class UserCharactersSellRequest : ITokenizedRequest
{
	/// <summary>
	/// A public field, not a property, but still serialized as tag 1.
	/// </summary>
	[ProtoMember(1, IsRequired = false)]
	public List<string> materialUserCharacterIds;

	public UserCharactersSellRequest() {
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
		// The ids are joined with commas, adding a comma only once the builder already holds text,
		// so one id logs as <id> and a null list logs as <>.
		StringBuilder materialUserCharacterIdsStr = new StringBuilder();
		if (materialUserCharacterIds != null) {
			foreach (string materialUserCharacterId in materialUserCharacterIds) {
				if (materialUserCharacterIdsStr.Length > 0) {
					materialUserCharacterIdsStr.Append(",");
				}
				materialUserCharacterIdsStr.Append(materialUserCharacterId);
			}
		}
		return string.Format("{0},materialUserCharacterIds=<{1}>",
			LoggingUtils.RequestToString(this),
			materialUserCharacterIdsStr);
	}
}
}

/*
 * A single key/value pair, not a dictionary: a uint key with an array of pickup gacha characters.
 * MasterGachaData stores an array of these pairs.
 */
using ProtoBuf;

namespace SG2
{
	// =======================================
	// Special gacha key value mapping
	// special gacha 情報用キー・バリューマッピング
	// =======================================
	[ProtoContract]
	public sealed class MasterPickupGachaCharacterDataMap : IMasterPickupGachaCharacterDataMap
	{
		[ProtoMember(1, IsRequired = false)] public uint key { get; set; }
		[ProtoMember(2, IsRequired = false)] public MasterPickupGachaCharacterData[] value { get; set; }
	}
}

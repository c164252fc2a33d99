/*
 * Protobuf-net record that pairs a number with an array of character ids for an initial grant
 * group.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterInitialCharacterGroupGrantData : IMasterInitialCharacterGroupGrantData
	{
		[ProtoMember(1, IsRequired = false)] public uint number { get; set; }
		[ProtoMember(2, IsRequired = false)] public uint[] characterIds { get; set; }
	}
}

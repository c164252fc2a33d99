/*
 * Protobuf contract pairing two unsigned values, type and amplification, at tags 1 and 2.
 */
using ProtoBuf;
namespace SG2
{
	[ProtoContract]
	public sealed class FortifySuccessType
	{
		[ProtoMember(1, IsRequired = false)]
		public uint type { get; set; }
		[ProtoMember(2, IsRequired = false)]
		public uint amplification { get; set; }
	}
}

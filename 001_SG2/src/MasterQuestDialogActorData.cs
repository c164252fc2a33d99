/*
 * Identifies a dialog actor: a type code, plus a position and an id, each stored beside its own
 * bool use flag.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestDialogActorData : IMasterQuestDialogActorData
	{
		[ProtoMember(1, IsRequired = false)] public uint type { get; set; }
		[ProtoMember(2, IsRequired = false)] public bool usePosition { get; set; }
		[ProtoMember(3, IsRequired = false)] public uint position { get; set; }
		[ProtoMember(4, IsRequired = false)] public bool useId { get; set; }
		[ProtoMember(5, IsRequired = false)] public uint id { get; set; }
	}
}

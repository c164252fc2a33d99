/*
 * One spoken line: the speaking actor, the translated text and a duration value, all optional
 * protobuf-net members.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestDialogLineData : IMasterQuestDialogLineData
	{
		[ProtoMember(1, IsRequired = false)] public MasterQuestDialogActorData actor { get; set; }
		[ProtoMember(2, IsRequired = false)] public TranslatedString line { get; set; }
		[ProtoMember(3, IsRequired = false)] public uint duration { get; set; }
	}
}

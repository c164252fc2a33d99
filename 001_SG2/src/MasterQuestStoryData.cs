/*
 * Quest story record: translated story text and a resource id. ToLogString writes both, formatting
 * the text through string.Format.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestStoryData : ILoggableObject, IMasterQuestStoryData
	{
		[ProtoMember(1, IsRequired = false)] public TranslatedString story { get; set; }
		[ProtoMember(2, IsRequired = false)] public uint resourceId { get; set; }

		public string ToLogString()
		{
			return string.Format("story={0}, resourceId={1}",
				story,
				resourceId);
		}
	}
}

/*
 * Describes one dropped character with four unsigned fields and builds its own log text rather
 * than calling LoggingUtils.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MultiPlayQuestDropCharacterData : ILoggableObject
	{
		[ProtoMember(1)]
		public uint userId { get; set; }

		[ProtoMember(2)]
		public uint characterId { get; set; }

		[ProtoMember(3)]
		public uint level { get; set; }

		[ProtoMember(4)]
		public uint skillLevel { get; set; }
        
		public string ToLogString()
		{
			// Each value is wrapped in angle brackets; for example, userId 7 gives "userId=<7>,".
			return "userId=<" + userId + ">,"
				   + "characterId=<" + characterId + ">,"
				   + "level=<" + level + ">,"
				   + "skillLevel<" + skillLevel + ">";
		}
	}
}

/*
 * Bundles profile, score and hunt score objects under tags 1 to 3. It logs each one through
 * LoggingUtils.ObjectToString, wrapped as name=<...>.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MultiPlayQuestWinBeforeData : ILoggableObject, IQuestWinBeforeData
	{
		[ProtoMember(1)]
		public UserProfileData profile { get; set; }

		[ProtoMember(2)]
		public UserScoreData score { get; set; }

		[ProtoMember(3)]
		public UserHuntScoreData huntScore { get; set; }

		public string ToLogString()
		{
			// Any of the three stays null when its field is absent from the data.
			return "profile=<" + LoggingUtils.ObjectToString( profile ) + ">," + "score=<" + LoggingUtils.ObjectToString( score )
				   + ">," + "huntScore=<" + LoggingUtils.ObjectToString( huntScore ) + ">";
		}
	}
}

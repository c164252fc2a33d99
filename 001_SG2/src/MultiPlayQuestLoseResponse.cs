/*
 * Response returning a UserQuestParticipationDataMap plus the response block tagged 240 to 244.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MultiPlayQuestLoseResponse : ITokenizedResponse
	{
		[ProtoMember(1)]
		public UserQuestParticipationDataMap questParticipations { get; set; }

		[ProtoMember(240)]
		public uint time { get; set; }

		[ProtoMember(241)]
		public string ctoken { get; set; }

		[ProtoMember(242)]
		public string stoken { get; set; }

		[ProtoMember(243)]
		public string error { get; set; }

		[ProtoMember(244)]
		public uint otime { get; set; }
        
		public string ToLogString()
		{
			// The map is rendered through LoggingUtils.ObjectToString and wrapped as
			// ",questParticipations=<...>" after the ResponseToString text.
			return LoggingUtils.ResponseToString( this ) + ",questParticipations=<" + LoggingUtils.ObjectToString( questParticipations ) + ">";
		}
	}
}

/*
 * Response whose only body field is a UserStoneData object, followed by the response block tagged
 * 240 to 244.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MultiPlayQuestContinueResponse : ITokenizedResponse
	{
		/// <summary>
		/// Null when field 1 is absent, since nothing initializes it.
		/// </summary>
		[ProtoMember(1)]
		public UserStoneData stones { get; set; }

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
			return LoggingUtils.ResponseToString( this );
		}
	}
}

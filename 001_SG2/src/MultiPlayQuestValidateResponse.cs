/*
 * Response with no body fields, only the response block tagged 240 to 244, so everything it
 * returns sits in those shared fields, such as error.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MultiPlayQuestValidateResponse : ITokenizedResponse
	{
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

/*
 * Request with the same body as the continue request, a room id and a submit token, plus the
 * shared request block tagged 240 to 247.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MultiPlayQuestLoseRequest : ITokenizedRequest
	{
		[ProtoMember(1)]
		public string roomId { get; set; }

		[ProtoMember(2)]
		public uint submitToken { get; set; }

		[ProtoMember(240)]
		public uint time { get; set; }

		[ProtoMember(241)]
		public string ctoken { get; set; }

		[ProtoMember(242)]
		public string stoken { get; set; }

		[ProtoMember(243)]
		public uint platform { get; set; }

		[ProtoMember(244)]
		public uint client { get; set; }

		[ProtoMember(245)]
		public ulong rtoken { get; set; }

		[ProtoMember(246)]
		public uint rcount { get; set; }

		[ProtoMember(247)]
		public uint otime { get; set; }
        
		public string ToLogString()
		{
			// Here the suffix spacing differs: roomId "r1" and token 5 give ", roomId =r1,
			// submitToken =5" after the RequestToString text.
			return LoggingUtils.RequestToString( this ) + ", roomId =" + roomId + ", submitToken =" + submitToken;
		}
	}
}

/*
 * Request naming a room and a player category, plus the shared request block. Its log line appends
 * both strings after the RequestToString text.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MultiPlayQuestValidateRequest : ITokenizedRequest
	{
		[ProtoMember(1)]
		public string roomId { get; set; }

		[ProtoMember(2)]
		public string playerCategory { get; set; }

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
			// For roomId "r1" and playerCategory "p", the suffix is ", roomId =r1, playerCategory
			// =p".
			return LoggingUtils.RequestToString( this ) + ", roomId =" + roomId + ", playerCategory =" + playerCategory;
		}
	}
}

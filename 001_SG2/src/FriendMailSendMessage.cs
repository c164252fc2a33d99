/*
 * Protobuf request/response pair for sending a friend mail: the request carries the recipient
 * userId and the message text at tags 1 and 2. The response holds only the token envelope and
 * error.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class FriendMailSendRequest : ITokenizedRequest
	{
		[ProtoMember( 1, IsRequired = false )]
		public string			userId { get; set; }
		[ProtoMember( 2, IsRequired = false )]
		public string			message { get; set; }
		[ProtoMember( 240, IsRequired = false )]
		public uint			time { get; set; }
		[ProtoMember( 241, IsRequired = false )]
		public string			ctoken { get; set; }
		[ProtoMember( 242, IsRequired = false )]
		public string			stoken { get; set; }
		[ProtoMember( 243, IsRequired = false )]
		public uint			platform { get; set; }
		[ProtoMember( 244, IsRequired = false )]
		public uint			client { get; set; }
		[ProtoMember( 245, IsRequired = false )]
		public ulong			rtoken { get; set; }
		[ProtoMember( 246, IsRequired = false )]
		public uint			rcount { get; set; }
		[ProtoMember( 247, IsRequired = false )]
		public uint			otime { get; set; }
		public string ToLogString()
		{
			// The message text goes into the log line verbatim, after userId.
			return $"{LoggingUtils.RequestToString( this )},userId={userId},message={message}";
		}
	}

	[ProtoContract]
	public sealed class FriendMailSendResponse : ITokenizedResponse
	{
		/// <summary>
		/// With no payload members, the response carries only time, the tokens, error and otime
		/// back to the caller.
		/// </summary>
		[ProtoMember( 240, IsRequired = false )]
		public uint			time { get; set; }
		[ProtoMember( 241, IsRequired = false )]
		public string			ctoken { get; set; }
		[ProtoMember( 242, IsRequired = false )]
		public string			stoken { get; set; }
		[ProtoMember( 243, IsRequired = false )]
		public string			error { get; set; }
		[ProtoMember( 244, IsRequired = false )]
		public uint			otime { get; set; }
		public string ToLogString()
		{
			return $"{LoggingUtils.ResponseToString( this )}";
		}
	}
}

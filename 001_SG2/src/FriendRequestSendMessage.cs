/*
 * Protobuf request/response pair for sending a friend request: the request holds the target userId
 * and a needsAsync flag at tags 1 and 2. The response carries only the envelope and error.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class FriendRequestSendRequest : ITokenizedRequest
	{
		[ProtoMember( 1, IsRequired = false )]
		public string			userId { get; set; }
		/// <summary>
		/// A false needsAsync is not written under IsRequired false and still reads back as false,
		/// so leaving it unset and setting it false look the same on the wire.
		/// </summary>
		[ProtoMember( 2, IsRequired = false )]
		public bool			needsAsync { get; set; }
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
			return $"{LoggingUtils.RequestToString( this )},userId={userId},needsAsync={needsAsync}";
		}
	}

	[ProtoContract]
	public sealed class FriendRequestSendResponse : ITokenizedResponse
	{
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
			// With no payload, the log line is just the envelope summary.
			return $"{LoggingUtils.ResponseToString( this )}";
		}
	}
}

/*
 * Protobuf request/response pair for refreshing the friends view: the request is the bare token
 * envelope with no payload. The response returns the public profile map and the friend-request
 * list head at tags 1 and 2.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class FriendsUpdateRequest : ITokenizedRequest
	{
		/// <summary>
		/// Envelope only: time, the two string tokens, platform, client, rtoken, rcount and otime
		/// at tags 240 to 247, the same numbering as every request type here.
		/// </summary>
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
			return $"{LoggingUtils.RequestToString( this )}";
		}
	}

	[ProtoContract]
	public sealed class FriendsUpdateResponse : ITokenizedResponse
	{
		[ProtoMember( 1, IsRequired = false )]
		public UserPublicProfileDataMap	profiles	{ get; set; }
		[ProtoMember( 2, IsRequired = false )]
		public UserFriendRequestListHeadData	requests	{ get; set; }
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
			// Both payload members are logged through LoggingUtils.ObjectToString, each inside
			// angle brackets.
			return $"{LoggingUtils.ResponseToString( this )},profiles=<{LoggingUtils.ObjectToString( profiles )}>,requests=<{LoggingUtils.ObjectToString( requests )}>";
		}
	}
}

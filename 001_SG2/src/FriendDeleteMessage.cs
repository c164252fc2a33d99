/*
 * Protobuf request/response pair for the friend-delete call: the request names the target by
 * userId at tag 1 ahead of the shared token envelope. The response returns the public profile map
 * and the friend-request list head at tags 1 and 2. Both ToLogString methods append their own
 * members to the LoggingUtils envelope summary.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class FriendDeleteRequest : ITokenizedRequest
	{
		[ProtoMember( 1, IsRequired = false )]
		public string			userId { get; set; }
		/// <summary>
		/// With IsRequired false, protobuf-net leaves out a member that still holds its default, so
		/// an unset userId or a zero time is simply not on the wire.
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
			return $"{LoggingUtils.RequestToString( this )},userId={userId}";
		}
	}

	[ProtoContract]
	public sealed class FriendDeleteResponse : ITokenizedResponse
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
			// Nested members go through LoggingUtils.ObjectToString and are wrapped in angle
			// brackets to keep them apart from the flat fields.
			return $"{LoggingUtils.ResponseToString( this )},profiles=<{LoggingUtils.ObjectToString( profiles )}>,requests=<{LoggingUtils.ObjectToString( requests )}>";
		}
	}
}

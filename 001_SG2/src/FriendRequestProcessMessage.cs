/*
 * Protobuf request/response pair for answering a friend request: the request names the other user
 * and carries separate accept and reject flags. The response returns the profile map and the
 * friend-request list head, as the delete and update responses do.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class FriendRequestProcessRequest : ITokenizedRequest
	{
		[ProtoMember( 1, IsRequired = false )]
		public string			userId { get; set; }
		/// <summary>
		/// accept and reject are two independent bools and nothing in this type ties them together,
		/// so both true or both false can be sent. A false flag is left off the wire and reads back
		/// as false.
		/// </summary>
		[ProtoMember( 2, IsRequired = false )]
		public bool			accept { get; set; }
		[ProtoMember( 3, IsRequired = false )]
		public bool			reject { get; set; }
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
			// Both flags are logged as True or False after userId, so a request with neither set
			// shows accept=False,reject=False.
			return $"{LoggingUtils.RequestToString( this )},userId={userId},accept={accept},reject={reject}";
		}
	}


	[ProtoContract]
	public sealed class FriendRequestProcessResponse : ITokenizedResponse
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
			return $"{LoggingUtils.ResponseToString( this )},profiles=<{LoggingUtils.ObjectToString( profiles )}>,requests=<{LoggingUtils.ObjectToString( requests )}>";
		}
	}
}

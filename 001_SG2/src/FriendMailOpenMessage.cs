/*
 * Protobuf request/response pair for opening a friend mail: the request carries friendMailId at
 * tag 1 plus the token envelope. The response sends back the mail map and the public profile map
 * at tags 1 and 2. The response layout matches FriendMailRemoveResponse member for member.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class FriendMailOpenRequest : ITokenizedRequest
	{
		[ProtoMember( 1, IsRequired = false )]
		public string			friendMailId { get; set; }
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
		/// <summary>
		/// otime sits at tag 247 on requests but at 244 on responses, so the envelope numbering
		/// differs between the two directions.
		/// </summary>
		[ProtoMember( 247, IsRequired = false )]
		public uint			otime { get; set; }
		public string ToLogString()
		{
			return $"{LoggingUtils.RequestToString( this )},friendMailId={friendMailId}";
		}
	}

	[ProtoContract]
	public sealed class FriendMailOpenResponse : ITokenizedResponse
	{
		[ProtoMember( 1, IsRequired = false )]
		public UserFriendMailDataMap		mails { get; set; }
		[ProtoMember( 2, IsRequired = false )]
		public UserPublicProfileDataMap	profiles	{ get; set; }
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
			// Both maps are logged through LoggingUtils.ObjectToString inside angle brackets,
			// after the envelope summary.
			return $"{LoggingUtils.ResponseToString( this )},mails=<{LoggingUtils.ObjectToString( mails )}>,profiles=<{LoggingUtils.ObjectToString( profiles )}>";
		}
	}
}

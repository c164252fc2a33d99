/*
 * Protobuf contracts for a lottery exchange: a standalone Ameba10 type holding a list of lottery
 * ids, and a request/response pair in SG2. Both sides carry a token envelope at tags 240 and up,
 * and the response also carries its own id list at tag 1. The response builds its log line by
 * appending those ids to the shared LoggingUtils summary.
 */
using System.Collections.Generic;
using ProtoBuf;

/*
===============================================================================
  LOTTERY
===============================================================================
*/
[ProtoContract]
public sealed class Ameba10
{
	[ProtoMember( 1, IsRequired = false )]
	public List<ulong>	lotteryIds { get; set; }
}

namespace SG2
{
	[ProtoContract]
	public sealed class Ameba10LotteryRequest : ITokenizedRequest
	{
		/// <summary>
		/// Tags 240 to 247 form the same token envelope every request type here uses; renumbering
		/// any of them changes the wire format both sides must agree on.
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
	public sealed class Ameba10LotteryResponse : ITokenizedResponse
	{
		[ProtoMember( 1, IsRequired = false )]
		public List<ulong>	lotteryIds	{ get; set; }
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
			var m = new System.Text.StringBuilder();
			if( lotteryIds != null )
			{
				foreach( var iTh in lotteryIds )
				{
					// A comma goes in only once something is already written, so ids 5, 7, 9
					// become "5,7,9", while a null or empty list leaves "<>" in the log.
					if( m.Length > 0 )
					{
						m.Append( "," );
					}
					m.Append( iTh.ToString() );
				}
			}
			return $"{LoggingUtils.ResponseToString( this )},lotteryIds=<{m}>";
		}
	}
}

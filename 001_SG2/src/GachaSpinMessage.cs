/*
 * Protobuf request/response pair for a gacha spin. The request names the gacha, type, price and
 * number of times, plus ticket, free-bonus and step-up options, and stamps itself with a random
 * submitToken when constructed. The response returns stones, score, party, deck, tickets, coins,
 * character grants, gacha history and collection data, alongside the usual envelope and error.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
/*
===============================================================================
  GACHA
===============================================================================
*/

namespace SG2
{
	[ProtoContract]
	public sealed class GachaSpinRequest : ITokenizedRequest
	{
		/// <summary>
		/// Every new request draws its own token, so two requests built separately carry
		/// independent submitToken values unless one is overwritten.
		/// </summary>
		public GachaSpinRequest()
		{
			// UnityEngine.Random.Range with int arguments excludes the maximum, so the result lies
			// in 0 to int.MaxValue - 1, is never negative and casts to uint without wrapping.
			submitToken = (uint)UnityEngine.Random.Range( 0, int.MaxValue );
		}
		[ProtoMember( 1, IsRequired = false )]
		public uint			gachaId { get; set; }
		[ProtoMember( 2, IsRequired = false )]
		public uint			type { get; set; }
		[ProtoMember( 3, IsRequired = false )]
		public uint			price { get; set; }
		[ProtoMember( 4, IsRequired = false )]
		public uint			times { get; set; }
		[ProtoMember( 5, IsRequired = false )]
		public uint			submitToken { get; set; }
		/// <summary>
		/// useTickets is a bool; when false it is not written and reads back as false on the
		/// receiving side.
		/// </summary>
		[ProtoMember( 6, IsRequired = false )]
		public bool			useTickets { get; set; }
		[ProtoMember( 7, IsRequired = false )]
		public uint			freeBonus { get; set; }
		[ProtoMember( 8, IsRequired = false )]
		public uint			stepUpCount { get; set; }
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
			return $"{LoggingUtils.RequestToString( this )},gachaId={gachaId},type={type},price={price},times={times},submitToken={submitToken},useTickets={useTickets},freeBonus={freeBonus},stepUpCount={stepUpCount}";
		}
	}

	[ProtoContract]
	public sealed class GachaSpinResponse : ITokenizedResponse
	{
		[ProtoMember( 1, IsRequired = false )]
		public UserStoneData		stones { get; set; }
		[ProtoMember( 2, IsRequired = false )]
		public UserScoreData		score { get; set; }
		[ProtoMember( 3, IsRequired = false )]
		public UserPartyData		party { get; set; }
		[ProtoMember( 4, IsRequired = false )]
		public UserDeckData		deck { get; set; }
		[ProtoMember( 5, IsRequired = false )]
		public UserCharacterGrantDataMap		characterGrants { get; set; }
		[ProtoMember( 6, IsRequired = false )]
		public UserGachaHistoryDataMap		gachaHistory { get; set; }
		[ProtoMember( 7, IsRequired = false )]
		public UserTicketData		tickets { get; set; }
		[ProtoMember( 8, IsRequired = false )]
		public UserDekaCoinData		dekaCoins { get; set; }

		/// <summary>
		/// partyIndex is a plain uint, so a zero index is not written and reads back as 0.
		/// </summary>
		[ProtoMember( 9, IsRequired = false )]
		public uint					partyIndex { get; set; }

		[ProtoMember( 10, IsRequired = false )]
		public UserCharacterCollectionDataMap characterCollection { get; set; }

		/// <summary>
		/// A List member: protobuf-net writes each element as a repeated field under tag 11.
		/// </summary>
		[ProtoMember( 11, IsRequired = false )]
		public List<UserParticipationGacha>		participationGacha { get; set; }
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
			// The log line covers members 1 through 9; characterCollection and participationGacha
			// do not appear in it.
			return $"{LoggingUtils.ResponseToString( this )},stones=<{LoggingUtils.ObjectToString( stones )}>,score=<{LoggingUtils.ObjectToString( score )}>,party=<{LoggingUtils.ObjectToString( party )}>,deck=<{LoggingUtils.ObjectToString( deck )}>,characterGrants=<{LoggingUtils.ObjectToString( characterGrants )}>,gachaHistory=<{LoggingUtils.ObjectToString( gachaHistory )}>,tickets=<{LoggingUtils.ObjectToString( tickets )}>,dekaCoins=<{LoggingUtils.ObjectToString( dekaCoins )}>,partyIndex={partyIndex}";
		}
	}
}

/*
 * Pairs a player's index within a multiplayer party with their nickname, serialized by
 * protobuf-net as tags 1 and 2.
 */
using ProtoBuf;
namespace SG2
{
	[ProtoContract()]
	public sealed class MultiPlayUserInfomationData : IMultiPlayUserInfomationData
	{
		// パーティ内インデックス
		[ProtoMember(1, IsRequired = false)]
		public int partyMemberIndex
		{
			get;
			set;
		}

		// プレイヤーニックネーム
		[ProtoMember(2, IsRequired = false)]
		public string nickName
		{
			get;
			set;
		}
	}
}

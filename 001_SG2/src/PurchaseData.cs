/*
 * Records one purchase: the confirmation time as a uint, the transaction and product identifiers,
 * and the receipt text, under protobuf-net tags 1 to 4. PurchaseHistoryData looks these entries up
 * by product identifier, or by transaction and product identifier together.
 */
using ProtoBuf;

namespace SG2
{
	// 購入記録データ
	[ProtoContract()]
    public sealed class PurchaseData : IPurchaseData
    {
        public PurchaseData()
        {
        }

        // 購入確定日時
		[ProtoMember(1, IsRequired = false)]
        public uint confirmedAt
        {
            get;
            set;
        }

        // 取引ID
		[ProtoMember(2, IsRequired = false)]
        public string transactionIdentifier
        {
            get;
            set;
        }

        // 購入製品ID
		[ProtoMember(3, IsRequired = false)]
        public string productIdentifier
        {
            get;
            set;
        }

        // 購入時レシート
		[ProtoMember(4, IsRequired = false)]
        public string transactionReceipt
        {
            get;
            set;
        }
    }
}

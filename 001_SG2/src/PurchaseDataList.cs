/*
 * List of PurchaseData usable as IPurchaseDataList. The copying constructor puts other's element
 * references into a new list and throws ArgumentNullException when other is null.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace SG2
{
	// 購入記録リスト
	[ProtoContract()]
	public sealed class PurchaseDataList : List<PurchaseData>, IPurchaseDataList
    {
		public PurchaseDataList() : base()
		{
		}

		public PurchaseDataList(List<PurchaseData> other) : base(other)
		{
		}
	}
}

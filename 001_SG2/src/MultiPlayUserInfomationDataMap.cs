/*
 * Dictionary of MultiPlayUserInfomationData by string key whose indexer yields null for a missing
 * key. That only holds when called through this type: the indexer is declared new, so through a
 * Dictionary or IDictionary reference the base indexer runs and throws KeyNotFoundException.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace SG2
{
	// プレイヤーIDを定義したMultiPlayUserInfomationDataのディクショナリ
	[ProtoContract()]
	public sealed class MultiPlayUserInfomationDataMap : Dictionary<string, MultiPlayUserInfomationData>, IMultiPlayUserInfomationDataMap
	{
		public new MultiPlayUserInfomationData this[string key]
		{
			get
			{
				if (!ContainsKey(key))
				{
					return null;
				}
				return base[key];
			}
			set
			{
				base[key] = value;
			}
		}
	}
}

/*
 * Protobuf record of cumulative login progress: the current count, an update flag, mail ids and a
 * reward map whose keys NextCumulativeCount compares against the count.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{

[ProtoContract]
public sealed class UserCumulativeLoginRewardData : IUserCumulativeLoginRewardData
{
	public UserCumulativeLoginRewardData() {
	}

	[ProtoMember(1, IsRequired = false)]
	public uint loginCumulativeCount { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public bool countUpdated { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public List<string> uniqueMailIds { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public UserRewardDataMap rewards { get; set; }

	/// <summary>
	/// Returns the smallest reward key strictly greater than loginCumulativeCount. For example,
	/// keys 5, 10 and 20 with a count of 7 give 10. It returns 0 when rewards is null, when no key
	/// exceeds the count, or when the only larger key is uint.MaxValue, which is also the search's
	/// starting value.
	/// </summary>
	public uint NextCumulativeCount {
		get {
			if (rewards == null) {
				return 0;
			}
			uint nextCount = uint.MaxValue;
			foreach (uint key in rewards.Keys) {
				if (key > loginCumulativeCount && key < nextCount) {
					nextCount = key;
				}
			}
			if (nextCount == uint.MaxValue) {
				return 0;
			}
			return nextCount;
		}
	}
}
}

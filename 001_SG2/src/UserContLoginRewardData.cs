/*
 * Protobuf record of a consecutive-login reward. It holds the repeat count, whether that count was
 * updated, the related unique mail ids and a reward map.
 */
using System.Collections.Generic;
using System.Text;
using ProtoBuf;

namespace SG2
{

[ProtoContract]
public sealed class UserContLoginRewardData : ILoggableObject, IUserContLoginRewardData
{
	public UserContLoginRewardData() {
	}

	[ProtoMember(1, IsRequired = false)]
	public uint loginRepeatCount { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public bool countUpdated { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public List<string> uniqueMailIds { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public UserRewardDataMap rewards { get; set; }

	public string ToLogString () {
		// A null mail id list logs as <>, and ids m1 and m2 log as <m1,m2>. The rewards go through
		// LoggingUtils.ObjectToString.
		StringBuilder uniqueMailIdsStr = new StringBuilder();
		if (uniqueMailIds != null) {
			foreach (string uniqueMailId in uniqueMailIds) {
				if (uniqueMailIdsStr.Length > 0) {
					uniqueMailIdsStr.Append(",");
				}
				uniqueMailIdsStr.Append(uniqueMailId);
			}
		}
		return string.Format("loginRepeatCount={0},countUpdated={1},uniqueMailIds=<{2}>,rewards=<{3}>",
			loginRepeatCount,
			countUpdated,
			uniqueMailIdsStr,
			LoggingUtils.ObjectToString(rewards));
	}
}
}

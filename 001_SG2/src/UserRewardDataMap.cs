/*
 * Maps uint keys to reward lists and logs only its entry count. Its indexer hands callers either a
 * non-empty list or null.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class UserRewardDataMap
        : Dictionary<uint, List<UserRewardData>>, IUserRewardDataMap, ILoggableObject
    {
        /// <summary>
        /// A missing key, a null list and an empty list all read as null; for example, a key that
        /// holds an empty list returns null. The `new` indexer applies only through a
        /// UserRewardDataMap reference. Through a Dictionary reference a missing key still throws.
        /// </summary>
        public new List<UserRewardData> this[uint index]
        {
            get
            {
                if (ContainsKey(index) && base[index] != null && base[index].Count > 0)
                {
                    return base[index];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                base[index] = value;
            }
        }

        public string ToLogString()
        {
            return string.Format("count={0}", Count);
        }
    }
}

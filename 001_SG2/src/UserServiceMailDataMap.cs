/*
 * String-keyed map of service mail lists that logs its entry count. Its indexer returns null for a
 * missing key instead of throwing.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class UserServiceMailDataMap
        : Dictionary<string, List<UserServiceMailData>>, IUserServiceMailDataMap, ILoggableObject
    {
        public new List<UserServiceMailData> this[string key]
        {
            get
            {
                // An existing key is returned as stored, so an empty list or a null value comes
                // back unchanged. UserRewardDataMap, by contrast, turns both into null.
                if (ContainsKey(key))
                {
                    return base[key];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                base[key] = value;
            }
        }

        public string ToLogString()
        {
            return string.Format("count={0}", Count);
        }
    }
}

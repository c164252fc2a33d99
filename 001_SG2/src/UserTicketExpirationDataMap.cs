/*
 * Maps uint keys to uint amounts. Its indexer yields 0 for a missing key, and its log lists every
 * pair as an expiresAt/amount group.
 */
using System.Collections.Generic;
using ProtoBuf;
using System.Text;

namespace SG2
{
    [ProtoContract]
    public sealed class UserTicketExpirationDataMap
        : Dictionary<uint, uint>, IUserTicketExpirationDataMap, ILoggableObject
    {
        public new uint this[uint index]
        {
            get
            {
                // A missing key and a key stored with 0 both read as 0, so use ContainsKey to tell
                // them apart.
                if (ContainsKey(index))
                {
                    return base[index];
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                base[index] = value;
            }
        }

        public string ToLogString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<uint, uint> pair in this)
            {
                // A comma goes before every pair except the first. For example, {100:2, 200:1}
                // logs "<expiresAt=100,amount=2>,<expiresAt=200,amount=1>" in the dictionary's
                // enumeration order. An empty map produces no text.
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }

                sb.Append("<expiresAt=");
                sb.Append(pair.Key);
                sb.Append(",");
                sb.Append("amount=");
                sb.Append(pair.Value);
                sb.Append(">");
            }

            return sb.ToString();
        }
    }
}

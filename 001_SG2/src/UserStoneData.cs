/*
 * Protobuf message with two uint stone counts, purchase and provision. It logs them as text such
 * as "purchase=3,provision=10".
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class UserStoneData : IUserStoneData, ILoggableObject
    {
        [ProtoMember(1, IsRequired = false)]
        public uint purchase { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public uint provision { get; set; }

        public string ToLogString()
        {
            return string.Format("purchase={0},provision={1}",
                                 purchase,
                                 provision);
        }
    }
}

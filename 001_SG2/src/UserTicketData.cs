/*
 * Protobuf message with a ticket amount and a map of expirations. The log nests the map's own text
 * in angle brackets.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class UserTicketData : IUserTicketData, ILoggableObject
    {
        [ProtoMember(1, IsRequired = false)]
        public uint amount { get; set; }

        /// <summary>
        /// Stays null when its tag is absent on the wire. LoggingUtils.ObjectToString then receives
        /// the null as it is.
        /// </summary>
        [ProtoMember(2, IsRequired = false)]
        public UserTicketExpirationDataMap expirations { get; set; }

        public string ToLogString()
        {
            return string.Format("amount={0},expirations=<{1}>",
                                 amount,
                                 LoggingUtils.ObjectToString(expirations));
        }
    }
}

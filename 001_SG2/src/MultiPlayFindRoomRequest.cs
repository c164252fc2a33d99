/*
 * Request with one string body field, shareId, plus the shared request block tagged 240 to 247.
 * ToLogString passes the object to LoggingUtils.RequestToString and adds nothing.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class MultiPlayFindRoomRequest : ITokenizedRequest
    {
        /// <summary>
        /// Not IsRequired, so a null shareId is simply left off the wire.
        /// </summary>
        [ProtoMember(1)]
        public string shareId { get; set; }

        [ProtoMember(240)]
        public uint time { get; set; }

        [ProtoMember(241)]
        public string ctoken { get; set; }

        [ProtoMember(242)]
        public string stoken { get; set; }

        [ProtoMember(243)]
        public uint platform { get; set; }

        [ProtoMember(244)]
        public uint client { get; set; }

        [ProtoMember(245)]
        public ulong rtoken { get; set; }

        [ProtoMember(246)]
        public uint rcount { get; set; }

        [ProtoMember(247)]
        public uint otime { get; set; }
        
        public string ToLogString()
        {
            return LoggingUtils.RequestToString( this );
        }
    }
}

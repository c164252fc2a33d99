/*
 * Response carrying a single required room id ahead of the response block tagged 240 to 244,
 * logged through LoggingUtils.ResponseToString.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class MultiPlayFindRoomResponse : ITokenizedResponse
    {
        /// <summary>
        /// The only body field; any new one needs a number below 240 to stay clear of the block.
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public string roomId { get; set; }

        [ProtoMember(240)]
        public uint time { get; set; }

        [ProtoMember(241)]
        public string ctoken { get; set; }

        [ProtoMember(242)]
        public string stoken { get; set; }

        [ProtoMember(243)]
        public string error { get; set; }

        [ProtoMember(244)]
        public uint otime { get; set; }
        
        public string ToLogString()
        {
            return LoggingUtils.ResponseToString( this );
        }
    }
}

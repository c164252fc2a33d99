/*
 * Response to room creation returning a room id and a share id, both IsRequired, plus the response
 * block tagged 240 to 244.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class MultiPlayCreateRoomResponse : ITokenizedResponse
    {
        [ProtoMember(1, IsRequired = true)]
        public string roomId { get; set; }

        [ProtoMember(2, IsRequired = true)]
        public string shareId { get; set; }

        [ProtoMember(240)]
        public uint time { get; set; }

        [ProtoMember(241)]
        public string ctoken { get; set; }

        [ProtoMember(242)]
        public string stoken { get; set; }

        /// <summary>
        /// Holds a string at tag 243, the number that requests give to a uint platform.
        /// </summary>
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

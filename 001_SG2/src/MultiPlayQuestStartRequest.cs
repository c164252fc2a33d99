/*
 * Request to start a quest: dungeon and quest ids, room id, player category, character id and
 * submit token, then the shared request block tagged 240 to 247. Logging goes through
 * LoggingUtils.RequestToString.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class MultiPlayQuestStartRequest : ITokenizedRequest
    {
        /// <summary>
        /// None of fields 1 to 6 is IsRequired, so protobuf-net leaves zero ids and null strings
        /// out of the output.
        /// </summary>
        [ProtoMember(1)]
        public uint dungeonId { get; set; }

        [ProtoMember(2)]
        public uint questId { get; set; }

        [ProtoMember(3)]
        public string roomId { get; set; }

        [ProtoMember(4)]
        public string playerCategory { get; set; }

        [ProtoMember(5)]
        public uint characterId { get; set; }

        [ProtoMember(6)]
        public uint submitToken { get; set; }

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
        
        /// <summary>
        /// Unlike the continue, lose and validate requests, no body fields are appended to the log
        /// text here.
        /// </summary>
        public string ToLogString()
        {
            return LoggingUtils.RequestToString( this );
        }
    }
}

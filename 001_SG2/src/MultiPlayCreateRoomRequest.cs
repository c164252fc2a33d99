/*
 * Request to create a room: matching mode, dungeon and quest ids, a caption and a submit token,
 * followed by the shared request block tagged 240 to 247. Logging goes through
 * LoggingUtils.RequestToString.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class MultiPlayCreateRoomRequest : ITokenizedRequest
    {
        /// <summary>
        /// All five body fields are IsRequired, so zero ids and a zero token are still written
        /// rather than dropped as defaults.
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public string matchingMode { get; set; }

        [ProtoMember(2, IsRequired = true)]
        public uint dungeonId { get; set; }

        [ProtoMember(3, IsRequired = true)]
        public uint questId { get; set; }

        [ProtoMember(4, IsRequired = true)]
        public string caption { get; set; }

        [ProtoMember(5, IsRequired = true)]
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
        /// Nothing is appended after the RequestToString result, unlike the quest continue, lose
        /// and validate requests.
        /// </summary>
        public string ToLogString()
        {
            return LoggingUtils.RequestToString( this );
        }
    }
}

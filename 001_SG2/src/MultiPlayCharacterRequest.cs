/*
 * Request message carrying a user id and a character id, followed by the block of fields tagged
 * 240 to 247 that every request here carries. ToLogString hands the whole object to
 * LoggingUtils.RequestToString.
 */
namespace SG2
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class MultiPlayCharacterRequest : ITokenizedRequest
    {
        [ProtoMember(1)]
        public string userId { get; set; }

        [ProtoMember(2)]
        public uint characterId { get; set; }

        /// <summary>
        /// Tags 240 to 247 sit well above the body fields, which leaves numbers 3 to 239 free for
        /// new body fields without clashing.
        /// </summary>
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

/*
 * Protobuf request that carries an inviteId for a user search, plus the token fields that
 * tokenized requests share at tags 240 to 247. ToLogString puts the shared request text from
 * LoggingUtils.RequestToString before the inviteId.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class UserSearchRequest : ITokenizedRequest
    {
        /// <summary>
        /// Tag 1 is the only field specific to this message. New fields must take tags outside 240
        /// to 247, which the token block below occupies.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public string inviteId { get; set; }

        //
        // ITokenizedRequest
        //
        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        [ProtoMember(243, IsRequired = false)]
        public uint platform { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint client { get; set; }

        [ProtoMember(245, IsRequired = false)]
        public ulong rtoken { get; set; }

        [ProtoMember(246, IsRequired = false)]
        public uint rcount { get; set; }

        [ProtoMember(247, IsRequired = false)]
        public uint otime { get; set; }

        //
        // ILoggableObject
        //
        public string ToLogString()
        {
            // string.Format writes a null inviteId as empty text, so the log then ends in
            // "inviteId=".
            return string.Format("{0},inviteId={1}",
                                 LoggingUtils.RequestToString(this),
                                 inviteId);
        }
    }
}

/*
 * Protobuf request that submits one serial code. It carries the same tokenized-request fields at
 * tags 240 to 247 as UserSearchRequest and UserStatusUpdateRequest.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class UserSerialCodeRequest : ITokenizedRequest
    {
        /// <summary>
        /// This is the only field specific to this message. A reader that finds tag 1 absent leaves
        /// it null.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public string serialCode { get; set; }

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
            // A null serialCode formats as empty text after "serialCode=". The shared token text
            // from LoggingUtils.RequestToString always comes first.
            return string.Format("{0},serialCode={1}",
                                 LoggingUtils.RequestToString(this),
                                 serialCode);
        }
    }
}

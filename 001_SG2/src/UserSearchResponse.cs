/*
 * Protobuf response that returns a found user's id and public profile, next to the shared
 * tokenized response fields at tags 240 to 244.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class UserSearchResponse : ITokenizedResponse
    {
        [ProtoMember(1, IsRequired = false)]
        public string userId { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public UserPublicProfileData profile { get; set; }

        //
        // ITokenizedResponse
        //
        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        /// <summary>
        /// Here tag 243 is the string error, while in the requests tag 243 is the uint platform.
        /// Tag numbers only need to be unique within one message.
        /// </summary>
        [ProtoMember(243, IsRequired = false)]
        public string error { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint otime { get; set; }

        //
        // ILoggableObject
        //
        public string ToLogString()
        {
            // The profile is wrapped in angle brackets and rendered through
            // LoggingUtils.ObjectToString, while userId prints directly.
            return string.Format("{0},userId={1},profile=<{2}>",
                                 LoggingUtils.ResponseToString(this),
                                 userId,
                                 LoggingUtils.ObjectToString(profile));
        }
    }
}

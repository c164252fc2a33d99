/*
 * Protobuf service mail entry with a message, a reward, a uint sentAt and a status code that
 * IsValid and IsNew interpret.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class UserServiceMailData : IUserServiceMailData
    {
        [ProtoMember(1, IsRequired = false)]
        public TranslatedString message { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public UserRewardData reward { get; set; }

        [ProtoMember(5, IsRequired = false)]
        public uint sentAt { get; set; }

        [ProtoMember(6, IsRequired = false)]
        public uint status { get; set; }

        /// <summary>
        /// Only status 1 or 2 is valid. The 0 that an absent tag leaves is not valid, and neither
        /// is any value of 3 or more.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return status >= 1u
                    && status <= 2u;
            }
        }

        /// <summary>
        /// Only status 1 counts as new, so a mail with status 2 is valid but not new.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return status == 1u;
            }
        }
    }
}

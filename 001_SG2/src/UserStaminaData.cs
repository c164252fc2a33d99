/*
 * Protobuf message that records a stamina value and the uint time of its last update. It logs them
 * as two name=value pairs.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class UserStaminaData : IUserStaminaData, ILoggableObject
    {
        /// <summary>
        /// If a tag is absent on the wire, its field reads as 0.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public uint lastUpdatedStamina { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public uint lastUpdatedStaminaAt { get; set; }

        public string ToLogString()
        {
            return string.Format("lastUpdatedStamina={0},lastUpdatedStaminaAt={1}",
                                 lastUpdatedStamina,
                                 lastUpdatedStaminaAt);
        }
    }
}

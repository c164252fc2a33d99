/*
 * Protobuf message that holds a user's coins and friendPoints. It logs them as text such as
 * "coins=5,friendPoints=0".
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class UserScoreData : IUserScoreData, ILoggableObject
    {
        /// <summary>
        /// When a tag is absent on the wire, its property keeps its default of 0.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public uint coins { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public uint friendPoints { get; set; }

        public string ToLogString()
        {
            return string.Format("coins={0},friendPoints={1}",
                                 coins,
                                 friendPoints);
        }
    }
}

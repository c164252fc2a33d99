/*
 * Limits tied to one user rank: experience required, maximum friends, stamina and party cost. All
 * are unsigned and serialized as fields 1 to 4.
 */
namespace SG2
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class MasterUserRankData : IMasterUserRankData
    {
        [ProtoMember(1)]
        public uint experiencePointsRequired { get; set; }
        [ProtoMember(2)]
        public uint maxFriends { get; set; }
        [ProtoMember(3)]
        public uint maxStamina { get; set; }
        [ProtoMember(4)]
        public uint maxPartyCost { get; set; }
    }
}

/*
 * Holds one reward entry as a protobuf-net contract: a type value plus nine unsigned counts and
 * character fields. Each field is bound to a fixed field number that the serialized form depends
 * on.
 */
namespace SG2
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class MasterRewardData : IMasterRewardData
    {
        /// <summary>
        /// Tags 1 to 10 identify the fields on the wire, so renumbering any of them breaks reading
        /// data written before the change.
        /// </summary>
        [ProtoMember(1)]
        public uint type { get; set; }
        [ProtoMember(2)]
        public uint stones { get; set; }
        [ProtoMember(3)]
        public uint coins { get; set; }
        [ProtoMember(4)]
        public uint friendPoints { get; set; }
        [ProtoMember(5)]
        public uint characterId { get; set; }
        [ProtoMember(6)]
        public uint characterLevel { get; set; }
        [ProtoMember(7)]
        public uint characterCount { get; set; }
        [ProtoMember(8)]
        public uint tickets { get; set; }
        [ProtoMember(9)]
        public uint huntPoints { get; set; }
        [ProtoMember(10)]
        public uint huntTrophies { get; set; }
    }
}

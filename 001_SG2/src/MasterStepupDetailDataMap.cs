/*
 * A single key/value pair, not a dictionary; an array of these carries a uint-keyed map as pairs.
 */
namespace SG2
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class MasterStepupDetailDataMap : IMasterStepupDetailDataMap
    {
        [ProtoMember(1)]
        public uint key { get; set; }
        [ProtoMember(2)]
        public MasterStepupDetailData value{ get; set; }
    }
}

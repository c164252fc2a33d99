/*
 * One step-up detail entry: an unsigned price, a loop count, an array of indexes and a button
 * index.
 */
namespace SG2
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class MasterStepupDetailData : IMasterStepupDetailData
    {
        [ProtoMember(1)]
        public uint price { get; set; }
        [ProtoMember(2)]
        public uint loopCount { get; set; }
        /// <summary>
        /// Stays null when field 3 is absent, so check it before iterating.
        /// </summary>
        [ProtoMember(3)]
        public uint[] bannerIndex { get; set; }
        [ProtoMember(4)]
        public uint buttonIndex { get; set; }
    }
}

/*
 * Groups step-up details under a category string. Because details is an array of pairs, nothing
 * here stops duplicate keys.
 */
namespace SG2
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class MasterStepupInfoData : IMasterStepupInfoData
    {
        [ProtoMember(1)]
        public string stepupCategory { get; set; }
        [ProtoMember(2)]
        public MasterStepupDetailDataMap[] details { get; set; }
    }
}

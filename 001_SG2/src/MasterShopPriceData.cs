/*
 * Leaf of the shop price lookup: an unsigned price and a string label, serialized as fields 1 and
 * 2.
 */
namespace SG2
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class MasterShopPriceData : IMasterShopPriceData
    {
        [ProtoMember(1)]
        public uint price { get; set; }
        [ProtoMember(2)]
        public string label { get; set; }
    }
}

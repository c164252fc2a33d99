/*
 * One stone shop entry: two unsigned counts, a pack name and the nested platforms map, whose
 * lookups return null for missing keys.
 */
namespace SG2
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class MasterShopStoneData : IMasterShopStoneData
    {
        [ProtoMember(1)]
        public uint purchase { get; set; }
        [ProtoMember(2)]
        public uint provision { get; set; }
        /// <summary>
        /// Stays null when field 3 is absent from the data.
        /// </summary>
        [ProtoMember(3)]
        public MasterShopPlatformPriceDataMap platforms { get; set; }
        [ProtoMember(4)]
        public string packName { get; set; }
    }
}

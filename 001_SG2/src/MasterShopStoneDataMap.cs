/*
 * Top of the stone shop lookup: maps string keys to stone entries. A missing key yields null, but
 * a null key still throws from ContainsKey.
 */
namespace SG2
{
    using System.Collections.Generic;

    using ProtoBuf;

    [ProtoContract]
    public sealed class MasterShopStoneDataMap : Dictionary<string, MasterShopStoneData>, IMasterShopStoneDataMap
    {
        public new MasterShopStoneData this[string key]
        {
            get
            {
                if ( !this.ContainsKey(key) )
                {
                    return null;
                }
                return base[key];
            }
            // Assigning adds the key or replaces the existing entry.
            set { base[key] = value; }
        }
    }
}

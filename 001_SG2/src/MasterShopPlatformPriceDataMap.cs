/*
 * Second level of the price lookup: maps uint keys to per-currency price maps and returns null for
 * an absent key.
 */
namespace SG2
{
    using System.Collections.Generic;

    using ProtoBuf;

    [ProtoContract]
    public sealed class MasterShopPlatformPriceDataMap : Dictionary<uint, MasterShopCurrencyPriceDataMap>, IMasterShopPlatformPriceDataMap
    {
        public new MasterShopCurrencyPriceDataMap this[uint index]
        {
            get
            {
                // Callers must check for null before indexing the inner map; with no key 3,
                // map[3][key] throws NullReferenceException.
                if ( !this.ContainsKey(index) )
                {
                    return null;
                }
                return base[index];
            }
            set { base[index] = value; }
        }
    }
}

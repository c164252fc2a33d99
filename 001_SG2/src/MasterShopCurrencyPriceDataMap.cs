/*
 * Maps string keys to price entries, with a lookup that yields null for an absent key instead of
 * throwing.
 */
namespace SG2
{
    using System.Collections.Generic;

    using ProtoBuf;

    [ProtoContract]
    public sealed class MasterShopCurrencyPriceDataMap : Dictionary<string, MasterShopPriceData>, IMasterShopCurrencyPriceDataMap
    {
        /// <summary>
        /// This indexer hides the base one, so only calls made through this type return null;
        /// through a Dictionary or interface reference, a missing key still throws
        /// KeyNotFoundException.
        /// </summary>
        public new MasterShopPriceData this[string key]
        {
            get
            {
                if ( !this.ContainsKey(key) )
                {
                    return null;
                }
                return base[key];
            }
            set { base[key] = value; }
        }
    }
}

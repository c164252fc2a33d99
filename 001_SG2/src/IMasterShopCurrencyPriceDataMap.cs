using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Read side of MasterShopCurrencyPriceDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterShopCurrencyPriceDataMap
    {
        bool ContainsKey(string key);
    }
}

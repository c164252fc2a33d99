/*
 * Holds per-item counts as a list of unsigned integers for IUserItemInventoryData.
 */
using System.Collections.Generic;

namespace SG2
{
    public class UserItemInventoryData : IUserItemInventoryData
    {
        public UserItemInventoryData()
        {
        }

        public List<uint> counts { get ; set ; }
    }
}

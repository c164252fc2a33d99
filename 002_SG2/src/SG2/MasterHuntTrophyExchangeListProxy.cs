/*
 * Builds, only when the list is first needed, a list of trophy exchange entries sorted by
 * ascending count. Each entry wraps one key and value from the exchange data map. A null map gives
 * an empty list, and entries with no value or no reward are left out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
namespace SG2
{
    public class MasterHuntTrophyExchangeListProxy
    {
        protected List<MasterHuntTrophyExchangeProxy> _rewardList = null;
        protected IMasterHuntTrophyExchangeDataMap _exchangeRewardDataMap;

        /// <summary>
        /// With null data the map stays null, and the list built later is empty.
        /// </summary>
        public MasterHuntTrophyExchangeListProxy(IMasterHuntTrophyExchangeDataMap data)
        {
            if(null == data)
            {
                return;
            }

            _exchangeRewardDataMap = data;
        }


        public List<MasterHuntTrophyExchangeProxy> All
        {
            get
            {
                // The list is built on the first read and then cached. Later changes to the map
                // are not seen.
                if (null == _rewardList)
                {
                    BuildResourceData();
                }
                return _rewardList;
            }
        }

        protected void BuildResourceData()
        {
            if (null == _exchangeRewardDataMap)
            {
                _rewardList = new List<MasterHuntTrophyExchangeProxy>();
                return;
            }

            var rewardList = new List<MasterHuntTrophyExchangeProxy>(_exchangeRewardDataMap.Count);
            foreach (var data in _exchangeRewardDataMap)
            {
                if(null == data.Value || null == data.Value.reward)
                {
                    continue; /*reward がnullは有りえない */
                }
                
                rewardList.Add(new MasterHuntTrophyExchangeProxy(data.Key, data.Value));
            }
            // Ascending by count, so an entry with count 10 comes before one with count 25.
            // List.Sort is not stable, so entries with equal counts have no fixed order.
            rewardList.Sort(
                (MasterHuntTrophyExchangeProxy itemA, MasterHuntTrophyExchangeProxy itemB) =>
                {
                    if (itemA.count > itemB.count)
                    {
                        return 1;
                    }
                    else if (itemA.count < itemB.count)
                    {
                        return -1;
                    }
                    return 0;
                });
            _rewardList = rewardList;
        }
    }
}

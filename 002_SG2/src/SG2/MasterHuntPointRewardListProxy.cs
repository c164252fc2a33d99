using UnityEngine;
using System;
using System.Collections.Generic;
namespace SG2
{
    /// <summary>
    /// Lazily builds the hunt point reward tiers of one dungeon from the master data map. The
    /// proxies are built once, so flags set on them (IsRecieve) stay for later reads.
    /// </summary>
    public class MasterHuntPointRewardListProxy
    {
        protected List<MasterHuntPointRewardProxy> _rewardList = null;
        protected IDictionary<uint, MasterHuntPointRewardData> _pointRewardDataMap;

        public MasterHuntPointRewardListProxy(MasterHuntPointRewardDataMap data)
        {
            // A null map gives an empty list.
            _pointRewardDataMap = data;
        }

        /// <summary>
        /// Every tier: sortOrder above 0 by ascending points, below 0 by descending points, 0 in
        /// the map's order. Equal points put the larger reward id first.
        /// </summary>
        public List<MasterHuntPointRewardProxy> All(int sortOrder)
        {
            if (null == _rewardList)
            {
                BuildResourceData();
            }

            var result = new List<MasterHuntPointRewardProxy>(_rewardList);
            if (sortOrder != 0)
            {
                result.Sort(
                    (MasterHuntPointRewardProxy itemA, MasterHuntPointRewardProxy itemB) =>
                    {
                        if (itemA.points != itemB.points)
                        {
                            return (sortOrder > 0) ? itemA.points.CompareTo(itemB.points) : itemB.points.CompareTo(itemA.points);
                        }
                        return itemB.RewardId.CompareTo(itemA.RewardId);
                    });
            }
            return result;
        }

        /// <summary>
        /// The tier with the fewest points above huntPoints, i.e. the next one to be earned, or
        /// null when every tier is reached.
        /// </summary>
        public MasterHuntPointRewardProxy NextPointReward(uint huntPoints)
        {
            MasterHuntPointRewardProxy next = null;
            foreach (MasterHuntPointRewardProxy proxy in All(1))
            {
                if (proxy.points > huntPoints)
                {
                    next = proxy;
                    break;
                }
            }
            return next;
        }

        protected void BuildResourceData()
        {
            if (null == _pointRewardDataMap)
            {
                _rewardList = new List<MasterHuntPointRewardProxy>();
                return;
            }

            var rewardList = new List<MasterHuntPointRewardProxy>(_pointRewardDataMap.Count);
            foreach (var data in _pointRewardDataMap)
            {
                // Entries with no data or no reward are skipped, so the list can be shorter than
                // the map.
                if (null == data.Value || null == data.Value.reward)
                {
                    continue;
                }

                rewardList.Add(new MasterHuntPointRewardProxy(data.Key, data.Value));
            }
            _rewardList = rewardList;
        }
    }
}

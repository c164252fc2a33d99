/*
 * Pairs one tier's master data with the map key it came from, so tiers can be told apart and
 * ordered when their points tie. Every getter reads the wrapped data when it is called. Besides
 * the key, the only state held here is the reach flag, which lasts as long as the proxy. The list
 * proxy builds these once and reuses them.
 */
using UnityEngine;

namespace SG2
{
/// <summary>
/// Exposes one hunt point reward tier, flattening its reward fields; IsRecieve is set from
/// outside once the user's hunt points reach the tier.
/// </summary>
public class MasterHuntPointRewardProxy : IMasterRewardData, IMasterHuntPointRewardData {
    protected IMasterHuntPointRewardData _data;
    /// <summary>
    /// The tier's key in the master map. MasterHuntPointRewardListProxy.All orders tiers with equal
    /// points by this id, larger first.
    /// </summary>
    protected uint _rewardId;
    protected bool _isRecieve;

    public MasterHuntPointRewardProxy(uint rewardId, IMasterHuntPointRewardData data)
    {
        _rewardId = rewardId;
        _data = data;
    }

    public uint points
    {
        get
        {
            return _data.points;
        }
    }
    public MasterRewardData reward
    {
        get
        {
            return _data.reward;
        }
    }
    public bool isHot
    {
        get
        {
            return _data.isHot;
        }
    }
    #region re
    /// <summary>
    /// These getters read _data.reward without a null check. MasterHuntPointRewardListProxy only
    /// builds proxies for entries whose reward is non-null.
    /// </summary>
    public uint type
    {
        get
        {
            return _data.reward.type;
        }
    }

    public uint stones
    {
        get
        {
            return _data.reward.stones;
        }
    }

    public uint coins
    {
        get
        {
            return _data.reward.coins;
        }
    }

    public uint friendPoints
    {
        get
        {
            return _data.reward.friendPoints;
        }
    }

    public uint characterId
    {
        get
        {
            return _data.reward.characterId;
        }
    }

    public uint characterLevel
    {
        get
        {
            return _data.reward.characterLevel;
        }
    }
    public uint characterCount
    {
        get
        {
            return _data.reward.characterCount;
        }
    }

    public uint tickets
    {
        get
        {
            return _data.reward.tickets;
        }
    }

    public uint huntPoints
    {
        get
        {
            return _data.reward.huntPoints;
        }
    }

    public uint huntTrophies
    {
        get
        {
            return _data.reward.huntTrophies;
        }
    }
    #endregion
    public uint RewardId
    {
        get { return _rewardId;  }
    }

    /// <summary>
    /// Whether the tier has been reached; it starts false.
    /// </summary>
    public bool IsRecieve
    {
        get { return _isRecieve; }
        set { _isRecieve = value; }
    }
}
}

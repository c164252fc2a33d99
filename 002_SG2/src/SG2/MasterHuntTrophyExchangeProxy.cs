/*
 * Wraps one trophy exchange record together with its reward id, and adds a received count that
 * callers set through LastTimes. The reward fields are passed through from the record's reward, so
 * each of them needs that reward to be non-null. Remaining and received state are worked out from
 * maxTimes and LastTimes.
 */
using UnityEngine;

namespace SG2
{
public class MasterHuntTrophyExchangeProxy : IMasterRewardData, IMasterHuntTrophyExchangeData {
    protected IMasterHuntTrophyExchangeData _data;
    protected uint _rewardId;
    /// <summary>
    /// Stays 0 until a caller assigns LastTimes, so a new proxy reports the full maxTimes as
    /// remaining.
    /// </summary>
    protected uint _lastTimes;
    

    public MasterHuntTrophyExchangeProxy(uint rewardId, IMasterHuntTrophyExchangeData data)
    {
        _rewardId = rewardId;
        _data = data;
    }

    public uint count
    {
        get
        {
            return _data.count;
        }
    }
    public uint maxTimes
    {
        get
        {
            return _data.maxTimes;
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
       
    public uint LastTimes
    {
        get { return _lastTimes; }
        set { _lastTimes = value; }
    }

    /// <summary>
    /// Clamped at zero so the unsigned subtraction cannot wrap. With maxTimes 3 it returns 1 when
    /// LastTimes is 2, and 0 when LastTimes is 3 or 5.
    /// </summary>
    public uint RemainingTimes
    {
        get
        {
            if(_data.maxTimes <= _lastTimes)
            {
                return 0;
            }
            return _data.maxTimes - _lastTimes;
        }
    }

    /// <summary>
    /// True once LastTimes reaches maxTimes. When maxTimes is 0 this is true at once.
    /// </summary>
    public bool IsRecieve
    {
        get {
            return _data.maxTimes <= _lastTimes;
        }
    }
}
}

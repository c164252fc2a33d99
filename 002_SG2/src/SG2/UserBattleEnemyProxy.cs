/*
 * Combines an enemy's battle data with its master record and its table of stats per level, and
 * exposes them as one enemy. Level, position, coins and the other battle values come from the
 * battle data. Name, number and type fields come from the master record. Hit points and the other
 * stats are read from the table row for the enemy's level, with fallbacks when no row exists.
 */
using UnityEngine;
using System;

namespace SG2
{
public class UserBattleEnemyProxy : IUserBattleEnemyData , IMasterEnemyData, IMasterEnemyParamLevelTypeData
{
    protected IUserBattleEnemyData _data;
    protected IMasterEnemyData _base;
    protected IMasterEnemyParamLevelTypeData[] _params;

    /// <summary>
    /// masterData is optional. Passing null uses the global master data, so the same lookups can
    /// also run against another data set.
    /// </summary>
    public UserBattleEnemyProxy(IUserBattleEnemyData data, IMasterData masterData = null)
    {
        this._data = data;
        var masterDataForEnemy = (null == masterData) ? SG2Instance.Master.Data : masterData;
        this._base = masterDataForEnemy.enemies[this._data.enemyId];

        var typeId = this._base.enemyParamTypeId;
        // When the enemy's param type is not in the table, _params stays null and every stat falls
        // back to its default.
        if (masterDataForEnemy.enemyParamLevelTypes.ContainsKey(typeId))
        {
            this._params = masterDataForEnemy.enemyParamLevelTypes[typeId];
        }
    }

    public UInt32 enemyId
    {
        get
        {
            return _data.enemyId;
        }
    }

    public UInt32 level
    {
        get
        {
            return _data.level;
        }
    }

    public UInt32 position
    {
        get
        {
            return _data.position;
        }
    }

    public UInt32 coins
    {
        get
        {
            return _data.coins;
        }
    }

    public UserBattleCharacterGrantData characterGrant
    {
        get
        {
            return _data.characterGrant;
        }
    }

    public UInt32 huntPoint
    {
        get
        {
            return _data.huntPoint;
        }
    }

    /// <summary>
    /// Levels start at 1. Level n reads index n - 1, so with 5 rows level 5 reads row 4. Level 0, a
    /// level above the row count, or no table gives null.
    /// </summary>
    protected IMasterEnemyParamLevelTypeData LevelParams
    {
        get
        {
            if (this._params == null || this.level < 1 || this._params.Length < this.level)
            {
                return null;
            }

            return this._params[this.level - 1];
        }
    }

    public UInt32 hitPoints
    {
        get
        {
            var p = LevelParams;
            if (p == null)
            {
                // Stat properties return 1 when there is no level row, never 0.
                return 1;
            }

            return p.hitPoints;
        }
    }

    public UInt32 attackPoints
    {
        get
        {
            var p = LevelParams;
            if (p == null)
            {
                return 1;
            }

            return p.attackPoints;
        }
    }

    public UInt32 weight
    {
        get
        {
            var p = LevelParams;
            if (p == null)
            {
                return 1;
            }

            return p.weight;
        }
    }

    public UInt32 dropProbability
    {
        get
        {
            var p = LevelParams;
            if (p == null)
            {
                return 1;
            }

            return p.dropProbability;
        }
    }

    public MasterEnemyParamLevelSkillDataMap skills
    {
        get
        {
            var p = LevelParams;
            // Skills have no numeric fallback. They are null when the row is missing or has no
            // skills.
            if (p == null || p.skills == null)
            {
                return null;
            }

            return p.skills;
        }
    }

    public UInt32 number
    {
        get
        {
            return this._base.number;
        }
    }

    /// <summary>
    /// The enemy id as a decimal string, so enemy 42 gives "42". This comes from the battle data,
    /// not the master record.
    /// </summary>
    public string resourceId
    {
        get
        {
            return this._data.enemyId.ToString();
        }
    }

    public TranslatedString name
    {
        get
        {
            return this._base.name;
        }
    }

    public UInt32 turnsRequired
    {
        get
        {
            return this._base.turnsRequired;
        }
    }

    public UInt32 enemyParamTypeId
    {
        get
        {
            return this._base.enemyParamTypeId;
        }
    }

    public UInt32 weaponType
    {
        get
        {
            return this._base.weaponType;
        }
    }

    public string[] effects
    {
        get
        {
            return this._base.effects;
        }
    }
}


}

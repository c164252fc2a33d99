/*
 * Serializable data classes that map an EnemySkillType to a motion ID or an effect group ID, and
 * an effect group ID to its array of effect paths.
 */
using SG2;
using UnityEngine;

[System.Serializable]
public class EnemySkillMotionSetting
{
    public EnemySkillType skillType;
    public string        motionId;
}

[System.Serializable]
public class EnemySkillEffectPath
{
    public string[] path;
}

[System.Serializable]
public class EnemySkillEffectGroup
{
    public string              effectGroupId;
    public EnemySkillEffectPath effectPath;
}

[System.Serializable]
public class EnemySkillEffectSetting
{
    public EnemySkillType skillType;
    public string        effectGroupId;
}

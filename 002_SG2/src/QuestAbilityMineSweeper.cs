/*
 * Makes the ally dodge, adds a three-turn battle-start combined buff whose gauge value grows with
 * the ability's first effect value, plays a bomb sound, and schedules bomb particles and a delayed
 * boot effect at the ally.
 */
using UnityEngine;
using SG2;

/// <summary>
/// 地雷処理：バトル開始効果のバフを付与し爆発エフェクトを表示します
/// </summary>
public class QuestAbilityMineSweeper : QuestAbility
{
    public QuestAbilityMineSweeper()
    {
    }
    public override void Active(QuestAbilityParam param, ActiveCallBack call_back = null)
    {
        // The callback is not passed to the base, so it is invoked only at the end of this method.
        base.Active(param);

        _ally.DodgeAnimation();

        float _effect_val = (float)(param.effectValue1);
        // Five per whole effect value, capped at 20: 3 gives 15, while 6 gives 30 and is cut to
        // 20.
        int _gage_up = 5 * (int)_effect_val;  // 必殺技ゲージ効果
        if (_gage_up >= 20) _gage_up = 20;

        UserQuestBuffState _player_buff = new UserQuestBuffState();
        _player_buff.intValue = 0;
        _player_buff.skillType = (uint)SkillTypeData.CATEGORY.COMBINE_BATTLE_START;		//バフだけ付与 バトル開始効果複合4(戦闘スタート時に1ターニングゲージ回復状態、n+HPかつ闘気カウント状態に変化)
        _player_buff.turnLeft = 3;	//ターン
        _player_buff.validCount = -1;	
        _player_buff.combineSkill = new CombineSkillData();
        _player_buff.combineSkill.skillType = (uint)SkillTypeData.CATEGORY.COMBINE_BATTLE_START;	//バトル開始効果複合4(戦闘スタート時に1ターニングゲージ回復状態、n+HPかつ闘気カウント状態に変化)
        _player_buff.combineSkill.characterSkillId = 0;
        _player_buff.combineSkill.effectValue2 = 3;	// 3ターン
        _player_buff.combineSkill.effectValue3 = _gage_up;

        _ally.Buff.AddBuff(_player_buff);

        _gimmick.PlaySimpleSE(GimmickSoundData.KIND.BUFF_BOMB);

        Vector3 effect_pos = _ally.transform.position;
        effect_pos.z = -2;
        effect_pos.y -= 0.1f;
        EmitParticleDelay(GimmickEffectData.KIND.BUFF_BOMB1, effect_pos, 0, _ally.transform, new Vector3(0,-0.15f,0));
        // The second particle and the boot coroutine share the same 0.75 second delay.
        EmitParticleDelay(GimmickEffectData.KIND.BUFF_BOMB2, effect_pos, 0.75f, _ally.transform, new Vector3(0,-0.15f,0));
        _ally.StartCoroutine(_emitBootEffecteDelay(0.75f));

        // This runs before the delayed effects have played.
        if(call_back != null) {
            call_back();
        }
    }

};

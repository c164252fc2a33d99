/*
 * Holds the merged buff state for one enemy: the damage reduction rate for each weapon, the skill
 * types whose effects are resisted, and invincibility.
 */
using SG2;
using UnityEngine;

public class SkillBuffData
{
	public float damageReductionSword; // ソードダメージ軽減率
	public float damageReductionGun;  // ガンダメージ軽減率
	public float damageReductionBit; // ビットダメージ軽減率
	public float damageReductionShield; // シールドダメージ軽減率
	public System.Collections.Generic.Dictionary<uint, uint> skillEffectReduction; // スキル効果無効（種類ごと）
	public bool isInvincible;
}

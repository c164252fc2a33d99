/*
 * Serializable pairing of an effect kind with the prefab that GimmickAssetContainer returns for
 * it.
 */
using System;
using UnityEngine;

[Serializable]
public class GimmickEffectData
{
	public enum KIND
	{
		NONE,
		MINE_SETUP,
		MINE_BOMB,
		MINE_BOMB_BIG,
		BUFF_BOMB1,
		BUFF_BOMB2,
		REMOVE_GIMMICK_R,
		REMOVE_GIMMICK_G,
		REMOVE_GIMMICK_B,
		MAX
	}

	public GimmickEffectData.KIND kind;
	public GameObject effectPrefab;
}

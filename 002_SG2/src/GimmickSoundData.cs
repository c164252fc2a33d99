/*
 * Serializable pairing of a sound kind with its audio clip and SimpleSE.
 */
using System;
using UnityEngine;

[Serializable]
public class GimmickSoundData
{
	public enum KIND
	{
		NONE,
		MINE_SETUP,
		MINE_BOMB,
		MINE_BOMB_BIG,
		BUFF_BOMB,
		MAX
	}

	public GimmickSoundData.KIND kind;
	public AudioClip audioClip;
	public SimpleSE innerSE;
}

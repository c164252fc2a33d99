using UnityEngine;

/// <summary>
/// キャラクター回復エフェクトPrefabデータ
/// </summary>
[System.Serializable]
public class AlliesHealPrefabLOD {
	/// <summary>回復エフェクト発動確率</summary>
	public float healProbability;
	/// <summary>回復エフェクトPrefab</summary>
	public GameObject healPrefab;
	/// <summary>エフェクト表示位置オフセット値</summary>
	public Vector3 healPosOffset = new Vector3(0, 70, -45);
}

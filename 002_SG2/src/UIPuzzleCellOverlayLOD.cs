/*
 * Serializable settings for a chain overlay effect: the minimum chain count, the animation name
 * and alpha flag, the prefab, and the sound.
 */
using UnityEngine;

[System.Serializable]
public class UIPuzzleCellOverlayLOD
{
	public	int				overlayMinChainCount		= 8;				// 1度の消去で演出が発生する最低チェイン数
	public	string			animationName				= "Effect_chain";	// アニメーション名
	public	bool			alphaAnimation				= true;				// アルファアニメであるか？
	public	GameObject		levelEffectPrefab			= null;				// 表示オブジェクト
	public	SimpleSE		levelEffectSE				= null;				// SE再生情報
}

using UnityEngine;

/// <summary>
/// 自分と子のすべての UIPanel の alpha をまとめて設定する (HOTween で alpha を動かす用)。
/// 無効の間は設定値を覚えるだけで、有効になったときに反映する。
/// </summary>
public class UIPanelAlphaEx : MonoBehaviour
{
	protected float _alpha = 1f;

	public float alpha
	{
		get { return _alpha; }
		set
		{
			_alpha = Mathf.Clamp01(value);
			if (enabled) {
				Apply();
			}
		}
	}

	protected void OnEnable()
	{
		Apply();
	}

	protected void Apply()
	{
		foreach (UIPanel panel in GetComponentsInChildren<UIPanel>(true)) {
			panel.alpha = _alpha;
		}
	}
}

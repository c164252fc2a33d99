using UnityEngine;

/// <summary>
/// ボタンの状態 (normal / pressed / disabled) ごとにスプライトを持つ LocalizedUISpriteHelper。
/// スプライト名は prefix + "_" + state + "_" + 言語 (state が空なら prefix + "_" + 言語)。
/// </summary>
public class LocalizedStateUISpriteHelper : LocalizedUISpriteHelper
{
	public string state;

	protected override string BuildSpriteName()
	{
		if (string.IsNullOrEmpty(state)) {
			return base.BuildSpriteName();
		}
		return prefix + "_" + state + "_" + I18nInstance.GetLanguage();
	}
}

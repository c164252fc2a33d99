/*
 * Same pattern as the UILabel helper but for UISysFontLabel: SetText writes to its Text property,
 * fetching the component on first use and ignoring the text when it is missing.
 */
using UnityEngine;

/// <summary>
/// 同じ GameObject の UISysFontLabel に翻訳した文字列を表示する
/// </summary>
public class LocalizedUISysFontLabelHelper : I18n.LocalizableBase
{
	protected UISysFontLabel _label;

	public UISysFontLabel Label
	{
		get
		{
			if (_label == null) {
				_label = GetComponent<UISysFontLabel>();
			}
			return _label;
		}
	}

	protected override void SetText(string text)
	{
		if (Label != null) {
			Label.Text = text;
		}
	}
}

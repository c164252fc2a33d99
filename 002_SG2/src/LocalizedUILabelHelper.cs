/*
 * Receives text through the SetText override and writes it to the UILabel on the same GameObject,
 * which is found on first use; the text is skipped if there is no label.
 */
using UnityEngine;

/// <summary>
/// 同じ GameObject の UILabel に翻訳した文字列を表示する
/// </summary>
public class LocalizedUILabelHelper : I18n.LocalizableBase
{
	protected UILabel _label;

	public UILabel Label
	{
		get
		{
			if (_label == null) {
				_label = GetComponent<UILabel>();
			}
			return _label;
		}
	}

	protected override void SetText(string text)
	{
		if (Label != null) {
			Label.text = text;
		}
	}
}

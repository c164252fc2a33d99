/*
 * Each time the component is enabled, sets the UISprite on the same GameObject to a
 * language-specific name; e.g. prefix "btn_ok" on a Japanese device gives "btn_ok_ja". Nothing
 * changes when the sprite or prefix is missing, and forcePixelPerfect calls MakePixelPerfect
 * afterwards.
 */
using UnityEngine;

/// <summary>
/// 言語ごとに別のスプライトを使う UISprite 用。スプライト名は prefix + "_" + 言語。
/// 無効にしておけば、外から設定したスプライト名を書き換えない。
/// </summary>
public class LocalizedUISpriteHelper : MonoBehaviour
{
	public string prefix;
	public bool forcePixelPerfect;

	protected UISprite _sprite;

	protected void OnEnable()
	{
		UpdateSpriteName();
	}

	public void UpdateSpriteName()
	{
		if (_sprite == null) {
			_sprite = GetComponent<UISprite>();
		}
		if (_sprite == null || string.IsNullOrEmpty(prefix)) {
			return;
		}
		_sprite.spriteName = BuildSpriteName();
		if (forcePixelPerfect) {
			_sprite.MakePixelPerfect();
		}
	}

	protected virtual string BuildSpriteName()
	{
		return prefix + "_" + I18nInstance.GetLanguage();
	}
}

/*
 * Shows one page-indicator icon as a UISprite that swaps between an enabled and a disabled sprite
 * name, and passes presses on to a delegate. OnConstruct caches the sprite and starts in the
 * disabled look, so UpdateEnabledIcon can only be called after construction has run.
 */
using UnityEngine;

public class PagingIcon : MonoConstructable {
	//アイコンが押された時のデリゲート
	public delegate void OnIconPressHandler(bool isDown, PagingIcon icon);
	
	protected UISprite _sprite;
	protected OnIconPressHandler _onIconPressHandler;
	
	public string enabledSpriteName = string.Empty;
	//現在のページインデックス
	public int PageCount {get; set;}
	public string disabledSpriteName = string.Empty;
	//アイコンが押された時のデリゲート
	public OnIconPressHandler OnIconPressDelegate { get { return _onIconPressHandler; } set { _onIconPressHandler = value; } }

	protected override bool OnConstruct() {
		_sprite = gameObject.GetComponent<UISprite>();
		UpdateEnabledIcon(false);
		return true;
	}
	
	/// <summary>
	/// アイコンのスプライト更新
	/// </summary>
	public void UpdateEnabledIcon(bool setEnabled) {
		_sprite.spriteName = setEnabled ? enabledSpriteName : disabledSpriteName;
		// Resizes the sprite to the new image's native pixel size, so a swap to an image of
		// another size is shown at that size.
		_sprite.MakePixelPerfect();
	}
	
	/// <summary>
	/// タップ時の処理
	/// </summary>
	/// <param name="isDown">If set to <c>true</c> is down.</param>
	protected void OnPress(bool isDown) {
		// Presses are dropped while this component is disabled.
		if(enabled) {
			_onIconPressHandler(isDown, this);
		}
	}
}

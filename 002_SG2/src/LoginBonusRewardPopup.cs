/*
 * Shared base for the login bonus popups. Its single middle button closes the popup with a 0.2 s
 * animation.
 */
using UnityEngine;

// ボーナス報酬画面の共通部分
public class LoginBonusRewardPopup : SimpleMessagePopup {
	//	アイコン/ビジュアル
	public LoginBonusIcon bonusIcon;


	// 表示
	public override void Show()
	{
		//　ボタン描画のyes はめ込みメッセージで、実際のメッセージは別にある
		SetupMiddleButton("yes_", (isDown, button) => {
			// The action fires on release, and disabling the component stops repeat presses from
			// closing the popup twice.
			if (!isDown && this.enabled) {
				this.enabled = false;

				//アニメーションで閉じる
				this.AnimateClose(true, 0.2f);
			}
		});
		this._enableCollider = false;

		base.Show();
	}

	public override void Close() {
		base.Close();
		this.AnimateClose(true, 0.2f);
	}
}

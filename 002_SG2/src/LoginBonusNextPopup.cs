/*
 * Fills the next-day login bonus popup. On the last day it shows a centred thank-you message with
 * no icon; on other days it shows the reward icon and a message describing that reward.
 */
using UnityEngine;

public class LoginBonusNextPopup : LoginBonusRewardPopup {
	//	アイコンルート
	public GameObject iconRoot;

	//	メッセージ位置
	public UIAnchorEx messageAnchor;

	//	ボーナス報酬設定関数
	public void Setup(SG2.UserRewardData reward, bool isLastDay) {
		// The last-day branch never reads reward, plays a sound, hides the icon and re-centres the
		// message anchor and pivot.
		if (isLastDay) {
			SoundManager.Instance.PlaySE("602", 1f, 1f, 0);

			//	最終日のテキスト1
			iconRoot.SetActive(false);
			this.messageAnchor.pixelOffset = Vector2.zero;
			this.messageAnchor.side = UIAnchorEx.Side.Center;
			this.localizedMessage.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Center;

			//	ボーナスメッセージ
			SetupMessage("login_bonus_present.next.thank_you", null);
			return;
		}

		//	ボーナスメッセージ1
		string message = UserRewardFormatUtils.GetRewardMessage(reward, "popup.main.login_bonus_present.next.");

		//	アイコン初期化
		bonusIcon.Initialize(reward);

		//	ボーナスメッセージ2
		SetupMessage("login_bonus_present.next.format", new object[]{message});
	}
}

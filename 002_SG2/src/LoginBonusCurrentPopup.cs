/*
 * Fills the current-day login bonus popup: the inherited icon shows the reward, a first message
 * reports the repeat count, and message2 holds a text describing the reward.
 */
using UnityEngine;

public class LoginBonusCurrentPopup : LoginBonusRewardPopup {
	//	ボーナス時の固有メッセージ2
	public I18n.LocalizableBase message2;

	//	ボーナス報酬設定関数
	public void Setup(SG2.UserRewardData reward, uint loginRepeatCount) {
		//	アイコン初期化
		bonusIcon.Initialize(reward);

		//	固有ボーナスメッセージ1
		string loginCountKey = (loginRepeatCount == 1 ) ? "one_format" : "many_format";
		// A count of exactly 1 selects one_format; 0 and every larger count select many_format,
		// and the count is passed in as the format parameter.
		SetupMessage("login_bonus_present.current." + loginCountKey, new object[]{loginRepeatCount});

		//	固有ボーナスメッセージ2
		string message = UserRewardFormatUtils.GetRewardMessage(reward, "popup.main.login_bonus_present.current.");
		message2.SetTranslated(message);
	}
}

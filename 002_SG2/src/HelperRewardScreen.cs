/*
 * Shows the helper reward summary. HelperRewardScreen.Load stores the reward data, and Show
 * instantiates the HelperRewardPopup prefab and fills it through Setup. Setup receives the price
 * of the friend gacha whose sale window currently contains the server time. The popup lists help
 * counts capped at 999, the points earned per category, the user's friend-point total and how many
 * friend gacha spins that total covers. Its OK button closes the popup and pops the screen.
 * PushContext and PopContext fade the screen out and back in around other screens, with input off
 * in between.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class HelperRewardPopup : SimpleMessagePopup
{
	/// <summary>
	/// Counts above this switch to the "limit" format key, and the displayed number is this cap
	/// instead of the real count.
	/// </summary>
	protected const int HELP_COUNT_DISPLAY_LIMIT = 999;

	/// <summary>
	/// Each label is optional; a missing child is skipped, but a found one must carry a
	/// LocalizableBase.
	/// </summary>
	public void Setup(SG2.UserHelperRewardData helperReward, uint friendGachaSpinPoint)
	{
		// ヘルプ回数表示ラベル
		Transform friendCount = transform.Find ("Point/Friend/Count");
		// 獲得ポイント表示ラベル
		Transform friendValue = transform.Find ("Point/Friend/Value");
		// お願いした人のヘルプ回数表示ラベル
		Transform notFriendCount = transform.Find ("Point/NotFriend/Count");
		// お願いした人の獲得ポイント表示ラベル
		Transform notFriendValue = transform.Find ("Point/NotFriend/Value");
		// 合計ポイント表示ラベル
		Transform total_value = transform.Find ("Point/Total/Value");
		// メッセージ
		Transform message = transform.Find ("BottomMessage");

		if (friendCount != null)
		{
			I18n.LocalizableBase l = friendCount.GetComponent<I18n.LocalizableBase> ();

			if (helperReward.friendHelpCount <= HELP_COUNT_DISPLAY_LIMIT) {
				l.I18nKey = "menu.helper_reward.help_count_format.normal";
				l.I18nParameters = new object[] {
					helperReward.friendHelpCount
				};
			} else {
				l.I18nKey = "menu.helper_reward.help_count_format.limit";
				l.I18nParameters = new object[] {
					HELP_COUNT_DISPLAY_LIMIT
				};
			}
			l.UpdateTranslation ();
		}
		
		if (friendValue != null)
		{
			I18n.LocalizableBase l = friendValue.GetComponent<I18n.LocalizableBase> ();
			// Points are count times per-help points, formatted with separators, e.g. 1200 helps
			// at 10 points shows "12,000".
			l.SetTranslated (String.Format ("{0:#,0}", helperReward.friendHelpCount * helperReward.friendPoints));
		}

		if (notFriendCount != null)
		{
			I18n.LocalizableBase l = notFriendCount.GetComponent<I18n.LocalizableBase> ();
			
			if (helperReward.notFriendHelpCount <= HELP_COUNT_DISPLAY_LIMIT) {
				l.I18nKey = "menu.helper_reward.help_count_format.normal";
				l.I18nParameters = new object[] {
					helperReward.notFriendHelpCount
				};
			} else {
				l.I18nKey = "menu.helper_reward.help_count_format.limit";
				l.I18nParameters = new object[] {
					HELP_COUNT_DISPLAY_LIMIT
				};
			}
			l.UpdateTranslation ();
		}

		if (notFriendValue != null)
		{
			I18n.LocalizableBase l = notFriendValue.GetComponent<I18n.LocalizableBase> ();
			l.SetTranslated (String.Format ("{0:#,0}", helperReward.notFriendHelpCount * helperReward.notFriendPoints));
		}

		// A fresh proxy reads the user's current friend-point total.
		SG2.UserProxy user = new SG2.UserProxy();
		
		if(total_value != null) {

			uint value = 0;
			if (user != null)
			{
				value = user.friendPoints;
			}
			I18n.LocalizableBase l = total_value.GetComponent<I18n.LocalizableBase> ();
			l.SetTranslated (String.Format ("{0:#,0}", value));
		}
		
		if (message != null)
		{
			uint value = 0;
			if (user != null && friendGachaSpinPoint != 0)
			{
				// Integer division counts whole spins, e.g. 2500 points at a price of 200 gives
				// 12; a zero price means no active friend gacha and leaves the count at 0.
				value = (uint)(user.friendPoints / friendGachaSpinPoint);
			}
			I18n.LocalizableBase l = message.GetComponent<I18n.LocalizableBase> ();
			l.I18nKey = "menu.helper_reward.bottom_message";
			l.I18nParameters = new object[] { value };
			l.UpdateTranslation ();
		}
	}
}
// ヘルプ報酬画面
public class HelperRewardScreen : SimpleScreen
{
	//----------------------------------
	// Variables
	//----------------------------------
	protected const uint MAX_DATA_AGE_SECONDS = 60u;
	
	public GameObject helperRewardPrefab;
	protected SG2.UserHelperRewardData _helperReward;
	
	// フェードの時間
	public float fadeInDuration = 0.3f;
	public float fadeOutDuration = 0.3f;
	
	//----------------------------------
	// Public Methods
	//----------------------------------
	public override void Show()
	{
		base.Show();
		Initialize();
		OnShown();
	}
	
	public override void Close()
	{
		// Input is disabled while pushed behind another screen, so Close is ignored then.
		if (! enabled) { return; }
		
		base.Close();
		
		StartCoroutine(AnimateInOut(false, 0.2f));

		OnClosed();

		Destroy(gameObject);
	}
	
	/**
	 * スクリーンを別のスクリーンに切り替える
	 */
	public override void PushContext()
	{
		// 入力受付しない
		enabled = false;
		// Input stays off from here until AnimateIn finishes.
		StartCoroutine(AnimateOut());
	}
	
	protected IEnumerator AnimateOut()
	{
		// Deactivation and the base push wait until the fade-out coroutine completes.
		yield return StartCoroutine(AnimateInOut(false, 0.2f));
		NGUIUtils.SetActiveDownwards(gameObject, false);
		base.PushContext();
	}
	
	
	/**
	 * 他のスクリーンから戻ってきたときのアニメーションを再開する
	 */
	public override void PopContext()
	{
		NGUIUtils.SetActiveDownwards(gameObject, true);
		StartCoroutine(AnimateIn());
	}
	
	protected IEnumerator AnimateIn()
	{
		AnimationReset(false);

		// Waits one frame after reactivation and reset before fading in.
		yield return new WaitForEndOfFrame();

		yield return StartCoroutine(AnimateInOut(true, 0.2f));
		
		// 入力受付する
		enabled = true;
		base.PopContext();
	}

	public void Load (SG2.UserHelperRewardData helpReward)
	{
		_helperReward = helpReward;
	}

	protected void Initialize ()
	{
		ShowHelpRewardPopup ();
	}

	protected void ShowHelpRewardPopup ()
	{
		HelperRewardPopup popup = (HelperRewardPopup)Instantiate(helperRewardPrefab, _transform);

		popup.Setup (_helperReward, GetFriendGachaSpinPoint ());
		
		// On release of an enabled popup, closes it and leaves this screen.
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (! isDown && popup.enabled) {
				popup.Close ();
				ScreenController.Instance.PopScreen ();
			}
		});
		
		popup.Show();
	}

	protected uint GetFriendGachaSpinPoint()
	{
		uint friendGachaSpinPoint = 0u;
		
		SG2.Client client = SG2Instance.Client;
		SG2.IMasterGachaDataMap masterGacha = SG2Instance.Master.Data.gachas;
		
		if (masterGacha != null && client != null) {
			// Server time converted to the same uint scale as the gacha start and end dates.
			uint now = TimeUtils.LongToUint(client.CurrentRemoteTime);
			
			foreach (KeyValuePair<uint, SG2.MasterGachaData> it in masterGacha) {
				SG2.MasterGachaData value = it.Value;
				
				// フレンドガチャでなければ、スキップ.
				// startdate に now が入っているか、はみ出ているかをチェック.
				if (value == null ||
				    ! value.IsFriendGacha || value.startDate >= now || now >= value.endDate
				    ) { continue; }
				
				// 発見.
				friendGachaSpinPoint = value.price;
				
				// The first matching entry in map order wins; 0 is returned when none matches.
				break;
			}
		}
		
		return friendGachaSpinPoint;
	}
}

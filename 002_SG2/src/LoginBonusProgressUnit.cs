/*
 * Draws one day cell of the login bonus track: a reward icon, route sprites and a day label.
 * Initialize stores the day and last-day flag, then builds the icon, adjusts the routes and sets
 * the label. The animation methods pass through to the icon and do nothing when the cell has no
 * icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LoginBonusProgressUnit : MonoConstructable {

	//パーツ
	public Transform route;

	//経路（スプライト変更あり）
	public UISprite spriteRoute2;
	public UISprite spriteRoute3;

	//ポップスプライト（スプライト変更あり）
	public UISprite spritePop;

	//アイコン位置
	public Transform iconRoot;

	//送り日数ラベル
	public GameObject daysLabel;

	//アイコンプレハブ
	public GameObject bonusIconPrefab;

	private UInt32 _day;
	private bool _isLast;

	private LoginBonusIcon _bonusIcon = null;
	// コンストラクト
	protected override bool OnConstruct()
	{
		return true;
	}


	public void Initialize(List<SG2.UserRewardData> rewards, UInt32 day, bool last) {
		_day = day;
		_isLast = last;

		InitializeIcon(rewards);
		InitializeRoute();
		InitializeLabel();
	}

    public Vector3 GetItemWorldPos() {
        return iconRoot.transform.position;
    }

    public void PlayMotionGetItem(float delay) {
        if (_bonusIcon == null) {
			return;
		}

        _bonusIcon.PlayMotionGetItem(delay);
    }

	private void InitializeIcon(List<SG2.UserRewardData> rewards) {
		// Destroys an icon left from an earlier Initialize before building a new one.
		if (_bonusIcon != null && _bonusIcon.gameObject != null) {
			UnityEngine.Object.Destroy(_bonusIcon.gameObject);
			_bonusIcon = null;
		}

		// Only the first reward in the list is shown. A null or empty list leaves no icon, so the
		// animation methods do nothing.
		if (rewards != null && rewards.Count > 0) {
			var go = NGUIUtils.Instantiate(this.bonusIconPrefab, this.iconRoot, null);
			_bonusIcon = go.GetComponent<LoginBonusIcon>();
			_bonusIcon.Initialize(rewards[0]);

			//ボーナスのアイコン配置
			iconRoot.gameObject.SetActive(true);
		}
	}

	//	ルートの表示非表示、サイズ調整
	private void InitializeRoute() {
		// x is half the screen width times the pixel-size adjustment, using integer halving; for
		// example, width 1280 with scale 1.5 gives 960.
		var maximumBoundsHeight = UIRootHelper.Instance.GetPixelSizeAdjustmentScale(Screen.height);
		float x = ((Screen.width / 2) * maximumBoundsHeight);

		//２日目以降は前経路を表示
		if (this._day == 0) {
			// The day-0 cell is hidden entirely.
			gameObject.SetActive(false);
		}
		//	最初と最後の時の調整
		else if (this._day == 1 || this._day == 6) {
			//３日方向の経路を調整
			var vector = spriteRoute3.transform.localScale;
			// The width grows by x and the centre moves right by x/2, so for a centred sprite all
			// the growth goes to the right.
			vector.x = vector.x + x;
			spriteRoute3.transform.localScale =  vector;

			//中心をずらす
			var pos = spriteRoute3.transform.localPosition;
			pos.x = pos.x + x  / 2;
			spriteRoute3.transform.localPosition = pos;
		} else if (this._day == 5) {
			//２日方向の経路のサイズと位置調整
			var vector = spriteRoute2.transform.localScale;
			// The mirror of the route3 adjustment: the centre moves left by x/2, so the growth
			// goes to the left.
			vector.x = vector.x + x;
			spriteRoute2.transform.localScale =  vector;

			var pos = spriteRoute2.transform.localPosition;
			pos.x = pos.x - x / 2;
			spriteRoute2.transform.localPosition = pos;
		} else if (this._isLast ) {
			//	最後は２日方向の経路を非表示
			spriteRoute2.enabled = false;
			// This branch is checked after days 1, 5 and 6, so a last cell on one of those days
			// keeps route2 and its pop sprite.
			spritePop.spriteName = "loginbonus_default";
			spritePop.MakePixelPerfect();
		}
	}

	//	送り日数ラベルを
	private void InitializeLabel() {
		// The label is hidden on day 0 but is still translated.
		daysLabel.SetActive(_day != 0);

		I18n.LocalizableBase i18nDaysText = daysLabel.GetComponent<I18n.LocalizableBase>();
		if (i18nDaysText != null) {
			i18nDaysText.I18nKey = "menu.login_bonus.days.format";
			i18nDaysText.I18nParameters = new object[]{_day.ToString()};
			i18nDaysText.UpdateTranslation();
		}
	}

	/*
	 * IconInitAnimation　－　アイコンの演出（出現演出）
	 */
	public void IconInitAnimation(UInt32 itemIndex, UInt32 curDays, Action callBack) {
		if (_bonusIcon == null) {
			return;
		}

		_bonusIcon.IconInitAnimation(itemIndex, curDays, callBack);
	}

	/*
	 * StartJumpAnimation　－　アイコンの演出（出現後ループ演出）
	 */
	public void StartJumpAnimation() {
        if (_bonusIcon == null) {
            return;
        }

        _bonusIcon.StartJumpAnimation();
    }

	/*
	 * StopJumpAnimation　－　アイコンの演出（出現後ループ演出）
	 */
	public void StopJumpAnimation() {
		if (_bonusIcon == null) {
			return;
		}

	    _bonusIcon.StopJumpAnimation();
    }

	//	ボーナス獲得アニメーション（演出終了時非表示にする）
	public void EndGetItemAnimation() {
		if (_bonusIcon == null) {
			return;
		}

		_bonusIcon.EndGetItemAnimation();
	}
}

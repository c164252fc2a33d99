/*
 * Drives the header bar, which shows the registered user's rank, coins, device currency and
 * experience gauge, plus an "Other" menu button. Show and Hide set the visibility flag and play
 * the UIAnchorExAnimator forward or backward. Hide deactivates the object one second later unless
 * Show ran in between. Update runs only while visible; it rebuilds the UserProxy when it is
 * missing or old, then rewrites only the labels whose cached value changed. AGPManager is
 * initialized, fed auth data, hidden and destroyed alongside the header.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * ヘッダ情報コントローラ
 */
public class HeaderController : MonoBehaviourBase
{
	public Transform navigation;

	/**
	 * ランク表示ラベル
	 */
	public I18n.LocalizableBase localizedRank;

	/**
	 * ユーザ情報を格納するSG2インスタンス
	 */
	protected SG2.UserProxy _userProxy;

	/**
	 * 経験値ゲージ
	 */
	public UISprite experienceGauge;

	/**
	 * 経験値ゲージ (表示範囲の調整用)
	 */
	public float experienceGaugeMinAmount;

	/**
	 * 経験値ゲージ (表示範囲の調整用)
	 */
	public float experienceGaugeMaxAmount;

	/// <summary>
	/// The MaxValue sentinels make the first Update that has a proxy write every label and the
	/// gauge.
	/// </summary>
	protected uint _lastRank = uint.MaxValue;
	protected uint _lastExperiencePoints = uint.MaxValue;
	protected uint _lastCosmos = uint.MaxValue;
	protected uint _lastZenny = uint.MaxValue;

	/**
	 * 開閉用 NGUI アニメーター
	 */
	protected UIAnchorExAnimator _animator;

	/**
	 * 表示/非表示の設定
	 */
	protected bool _visible;
	
	/// <summary>
	/// Captured in Awake so AdjustOtherButton can restore the layout offset after AGP mode moves
	/// the button.
	/// </summary>
	private Vector2 _otherButtonOffset;

	public bool Hidden { get { return ! _visible; } }
	protected bool _fullyVisible;

	public bool fullyVisible { get { return _fullyVisible; } }

	public I18n.LocalizableBase localizedCosmos;

	public I18n.LocalizableBase localizedTickets;
	
	protected SimpleButton _otherButton;
	public SimpleButton OtherButton { get { return _otherButton; } }

	/**
	 * 初期化
	 */
	protected override void Awake()
	{
		base.Awake();

		_animator = GetComponent<UIAnchorExAnimator>();
		_animator.OnComplete += HeaderAnimationHandler;

		_otherButton = InitializeButton("Other", OnOtherPressed);
		_otherButtonOffset = navigation.Find("Other").GetComponent<UIAnchorEx>().pixelOffset;
	}
	
	protected void Start()
	{
		if(AGPManager.Instance != null)
		{
			AGPManager.Instance.InitAGP();
		}
	}
	
	protected SimpleButton InitializeButton (string name, SimpleButton.OnPressHandler handler)
	{
		Transform buttonTransform = navigation.Find (name + "/Background");
		SimpleButton button = buttonTransform.GetComponent<SimpleButton> ();
		// Assigns rather than adds, so any handler already on the button is replaced.
		button.OnPressDelegate = handler;
		return button;
	}
	
	public void AdjustOtherButton(bool agpMode)
	{
		UIAnchorEx anchor = navigation.Find("Other").GetComponent<UIAnchorEx>();
		if(agpMode)
		{
			anchor.pixelOffset = new Vector2(-105, 0);
		}
		else
		{
			anchor.pixelOffset = _otherButtonOffset;
		}
		// Reapplies anchoring to the button's children straight away, so the new offset shows
		// without waiting for the anchor's own update.
		anchor.ForceRecursiveUpdate();
	}

	/**
	 * HeaderController を見えるようにし、表示アニメーションを開始する
	 */
	public void Show()
	{
		if (! _visible) {
			_visible = true;
			_fullyVisible = false;
			// Cancels a pending DisableAfterHide so a quick Hide-then-Show does not deactivate the
			// header.
			StopAllCoroutines ();
			
			NGUIUtils.SetActiveDownwards(gameObject, true);
			// Fills the labels at once, so the header never animates in with stale or empty
			// values.
			Update();
		}
		_animator.Play (/* forward */ true);
	}

	/**
	 * アニメーションが終了したタイミングでコールバックされる
	 */
	private void HeaderAnimationHandler(bool forward, UIAnchorExAnimator animator)
	{
		if(_visible)
		{
			// Completion of the backward (hide) animation leaves the flag false because _visible
			// is already cleared.
			_fullyVisible = true;
		}
	}

	/**
	 * HeaderController を非表示アニメーションし、見えなくする
	 */
	public void Hide()
	{
		// StartCoroutine needs an active object, so hiding an inactive header is a no-op.
		if (! gameObject.activeSelf) { return; }

		_visible = false;
		_fullyVisible = false;
		StopAllCoroutines ();
		_animator.Play (/* forward */ false);
		StartCoroutine (DisableAfterHide());
		
		if(AGPManager.Instance != null)
		{
			AGPManager.Instance.HideAGP();
		}
	}
	
	/**
	 * HeaderController.Hide のアニメーション終了後、オブジェクトを非表示にする
	 */
	protected IEnumerator DisableAfterHide ()
	{
		yield return new WaitForSeconds (1.0f);
		// Show may have run during the wait; in that case the header stays active.
		if (! _visible) {
			NGUIUtils.SetActiveDownwards(gameObject, false);
		}
	}
	
	/**
	 * 「その他」を開く
	 */
	protected void OnOtherPressed(bool isDown, SimpleButton button)
	{
		if(!isDown)
		{
			MenuController.Instance.ShowOtherScreen(false, false);
		}
	}
	
	/**
	 * SG2 の UserProxy を作り直す
	 */
	protected void Reload()
	{
		// The proxy stays null when there is no account or it is unregistered, and Update then
		// stops early every frame.
		_userProxy = null;
		
		if (SG2Instance.UserAccount == null) { return; }
		if (SG2Instance.UserAccount.IsRegistered) {
			_userProxy = new SG2.UserProxy ();
		}
	}

	protected void SetExperienceFillAmount(float amount)
	{
		// Maps 0..1 into the configured range, e.g. min 0.1, max 0.9 and amount 0.5 give a
		// fillAmount of 0.5.
		amount = Mathf.Lerp(experienceGaugeMinAmount, experienceGaugeMaxAmount, amount);			
		experienceGauge.fillAmount = amount;
	}

	/**
	 * 毎フレーム呼ばれる
	 */
	public void Update()
	{
		if(!_visible){ return; }

		if (_userProxy == null || _userProxy.IsOld) {
			Debug.Log("========================================== Reload _userProxy");
			Reload();
			if(AGPManager.Instance != null)
			{
				// Receives the rebuilt proxy, which may be null.
				AGPManager.Instance.UpdateAuthData(_userProxy);
			}
		}
		if(_userProxy == null)
		{
			return;
		}

		if (_lastRank != _userProxy.rank)
		{
			_lastRank = _userProxy.rank;
			if(localizedRank.I18nParameters == null)
			{
				localizedRank.I18nParameters = new string[1];
			}
			localizedRank.I18nParameters[0] = _userProxy.rank.ToString();
			localizedRank.UpdateTranslation();
		}

		// The coin count is tracked by _lastZenny and shown in localizedCosmos; device currency is
		// tracked by _lastCosmos and shown in localizedTickets.
		if (_lastZenny != _userProxy.coins)
		{
			_lastZenny = _userProxy.coins;
			if(localizedCosmos.I18nParameters == null)
			{
				localizedCosmos.I18nParameters = new string[1];
			}
			// "N0" adds group separators with no decimals, e.g. 12345 becomes "12,345" under an
			// English culture.
			localizedCosmos.I18nParameters[0] = _userProxy.coins.ToString("N0");
			localizedCosmos.UpdateTranslation();
		}

		if (_lastCosmos != _userProxy.GetDeviceCurrencyAmount())
		{
			_lastCosmos = _userProxy.GetDeviceCurrencyAmount();
			if(localizedTickets.I18nParameters == null)
			{
				localizedTickets.I18nParameters = new string[1];
			}
			localizedTickets.I18nParameters[0] = _userProxy.GetDeviceCurrencyAmount().ToString("N0");
			localizedTickets.UpdateTranslation();
		}

		if(_lastExperiencePoints != _userProxy.experiencePoints){
			
			_lastExperiencePoints = _userProxy.experiencePoints;
			
			// 最大ランクのときはゲージを全開にする
			float fillAmount = 1.0f;
			if (! _userProxy.IsMaxRank)
			{
				// InverseLerp clamps to 0..1, e.g. 150 of 600 points required gives 0.25.
				fillAmount = Mathf.InverseLerp(0.0f, _userProxy.experiencePointsRequired, _userProxy.experiencePoints);
			}
			SetExperienceFillAmount (fillAmount);
		
		}
	}
	
	protected void OnDestroy()
	{
		if(AGPManager.Instance != null)
		{
			AGPManager.Instance.DestroyAGP();
		}
	}
}

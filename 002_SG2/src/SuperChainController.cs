/*
 * Drives a gauge that fills as charge points are added and later drains as a countdown timer.
 * Update dispatches on a private state: ChargingUp eases the fill toward points/max, and
 * CountingDown subtracts frame time. Reaching full charge plays a looping tap and light effect
 * with a sound; tapping while TapEnabled raises OnTapped. When the timer runs out, the finish
 * waits for any chain marked by StartChain to end through CompleteChain. It then clears charge and
 * the one-time time extension and raises OnCountDownTimeUp.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class SuperChainController : MonoConstructable
{
	public UISprite gaugeSprite;
	/// <summary>
	/// Fill amount shown at full progress; SetProgress maps progress 0..1 linearly onto 0..this
	/// value.
	/// </summary>
	public float maxGaugeSpriteFillAmount; // NOTE: ゲージの値を調整したくなったら。

	public UILabel chargePointsLabel;
	public Sequence _fullyChargedSeq = null;
	
	/// <summary>
	/// Unmapped progress 0..1 last applied, kept so Start can reapply it and UpdateChargingUp can
	/// move on from it.
	/// </summary>
	protected float _lastGaugeProgress = 0;

	public UISprite tapSprite;
	public UISprite lightSprite;
	public UISprite shiningGaugeSprite;
	public TweenAlpha shiningGaugeTween;

	protected State _state;

	public SimpleButton tapButton;
	public SimpleSE fullyChargedSE;

	/// <summary>
	/// Fraction of the whole gauge moved per second while charging, so going from empty to full
	/// takes 2 seconds.
	/// </summary>
	public const float GAUGE_CHARGING_RATE = 0.5f;
	public const int BASE_MAX_CHARGE_POINTS = 9; // 基準値は 9
	public const float BASE_MAX_COUNT_DOWN_TIME = 10; // 基準値は 10 秒

	public delegate void OnCountDownTimeUpHandler();
	public delegate void OnTapHandler();
	
	public event OnTapHandler OnTapped;
	public event OnCountDownTimeUpHandler OnCountDownTimeUp;

	public bool TapEnabled { get; set; }

	protected override bool OnConstruct()
	{
		tapButton.OnPressDelegate = OnTapButtonPressed;
		tapButton.enabled = true;
		return true;
	}

	protected void Start()
	{
		SetProgress(_lastGaugeProgress);
		OnChargePointsUpdated();
	}

	protected void OnDestroy()
	{
		HOTweenUtils.Kill(ref _fullyChargedSeq);
	}

	protected void OnTapButtonPressed(bool isDown, SimpleButton button)
	{
		if(enabled && !isDown && TapEnabled && (OnTapped != null) )
		{
			OnTapped();
		}
	}

	protected void SetProgress(float progress)
	{
		_lastGaugeProgress = progress;
		
		// For example, a max fill of 0.8 and progress 0.5 give a fill of 0.4. Lerp clamps progress
		// to 0..1, so a negative remaining countdown shows an empty gauge.
		progress = Mathf.Lerp(0.0f, maxGaugeSpriteFillAmount, progress);
		gaugeSprite.fillAmount = progress;
	}

	protected void Update()
	{
		if(_state == State.CountingDown)
		{
			UpdateCountDown();
		}
		else if(_state == State.ChargingUp)
		{
			UpdateChargingUp();
		}
	}

	#region Charge Point
	
	public uint MaxChargePoints
	{
		get
		{
			return BASE_MAX_CHARGE_POINTS;
		}
	}
	
	protected uint _chargePoints = 0;
	public uint ChargePoints
	{
		get
		{
			return _chargePoints;
		}
		protected set
		{
			// The UI refresh runs only when the value actually changes.
			if(value != _chargePoints)
			{
				_chargePoints = value;
				OnChargePointsUpdated();
			}
		}
	}
	
	public bool IsFullyCharged
	{
		get
		{
			uint maxChargePoints = MaxChargePoints;
			return maxChargePoints > 0 && ChargePoints >= maxChargePoints;
		}
	}
	
	protected void OnChargePointsUpdated()
	{
		uint m = MaxChargePoints;
		uint c = ChargePoints;
		if(m == 0)
		{
			chargePointsLabel.enabled = false;
		}
		else if(c < m)
		{
			chargePointsLabel.enabled = true;
			// Counts down the points still needed; for example, max 9 with 4 charged shows 5. The
			// label hides at full.
			chargePointsLabel.text = (m - c).ToString();
		}
		else
		{
			chargePointsLabel.enabled = false;
		}
	}
	
	public void Charge(uint points)
	{
		// カウントダウン中に呼ばれた場合は無視する。
		if(_state != State.Invalid && _state != State.ChargingUp) return;

		// NOTE: ChargePoints は set した時に OnChargePointsUpdated() で UI が更新される。

		bool wasFullyCharged = IsFullyCharged;
		// Points added after full are discarded, so the full-charge effect starts once per fill.
		if(wasFullyCharged) return;

		// The first accepted charge moves Invalid to ChargingUp, which starts the gauge easing in
		// Update.
		_state = State.ChargingUp;

		// The total can pass the max (for example 7 + 5 = 12); the fullness check and the label
		// treat anything at or above max as full.
		ChargePoints += points;
		
		if(!wasFullyCharged && IsFullyCharged)
		{
			OnFullyCharged();
		}
	}
	
	// 満タンにする
	public void FullCharge()
	{
		uint maxChargePoints = MaxChargePoints;
		uint chargePoints = ChargePoints;
		if(maxChargePoints > 0 && chargePoints < maxChargePoints)
		{
			// Adds exactly the shortfall (4 charged adds 5). It still goes through Charge, so it
			// does nothing during a countdown.
			Charge(maxChargePoints - chargePoints);
		}
	}
	#endregion Charge Point
	
	/// <summary>
	/// Builds an endlessly looping sequence. The tap sprite pops to 115% scale in 0.25 s and
	/// shrinks back over 1 s. Over 1.3 s, the light sprite grows to three times the tap width,
	/// turns to -90 degrees on Z, and fades out. A 1 s pause then follows, so each pass lasts 2.3
	/// s.
	/// </summary>
	protected void OnFullyCharged()
	{
		SequenceParms seqParms = new SequenceParms();
		Sequence seq = null;
		
		seqParms.OnStepComplete( delegate(TweenEvent evt) {
			// Checked after every loop: once the countdown has hidden the tap sprite, the looping
			// effect kills itself and hides the light.
			if(!this.tapSprite.enabled)
			{
				// すでにカウントダウンが始まっていたら、alpha エフェクトを止める。
				
				HOTweenUtils.Kill(ref _fullyChargedSeq);
				
				this.lightSprite.enabled = false;
			}
		});
		seqParms.Loops(-1, LoopType.Restart);
		seq = new Sequence(seqParms);

		tapSprite.MakePixelPerfect();

		Vector3 tapEndScale = tapSprite.transform.localScale;
		// Matching the light to the tap sprite's size gives its scale tween the starting size.
		lightSprite.transform.localScale = tapEndScale;

		Vector3 tapStartScale = tapEndScale;
		tapStartScale.x *= 1.15f;
		tapStartScale.y *= 1.15f;		
		
		// トゥインクルとエフェクト
		seq.Insert(0, HOTween.To(tapSprite.transform, 0.25f, new TweenParms().
		                         Prop("localScale", tapStartScale).
		                         Ease(EaseType.EaseOutCubic)));

		seq.Insert(0.25f, HOTween.To(tapSprite.transform, 1f, new TweenParms().
		                             Prop("localScale", tapEndScale).
		                             Ease(EaseType.Linear)));
		
		Vector3 lightStartScale = tapEndScale;
		lightStartScale.x *= 3f;
		lightStartScale.y = lightStartScale.x;
		seq.Insert(0,HOTween.To(lightSprite.transform, 1.3f, new TweenParms().
		                        Prop("localScale", lightStartScale).
		                        Ease(EaseType.EaseOutCubic)));
		
		seq.Insert(0,HOTween.To(lightSprite.transform, 1.3f, new TweenParms().
		                        Prop("localEulerAngles", new PlugVector3Z(-90f)).
		                        Ease(EaseType.Linear)));
		
		seq.Insert(0, HOTween.To(lightSprite, 1.3f, new TweenParms().
		                         Prop("alpha", 0f).
		                         Ease(EaseType.Linear)));

		seq.AppendInterval(1f);
		
		// Any earlier effect is killed before the new one is stored, so only one loops at a time.
		HOTweenUtils.Kill(ref _fullyChargedSeq);
		_fullyChargedSeq = seq;
		
		// Alpha is reset because an earlier run may have left the light faded to 0.
		lightSprite.alpha = 1f;
		tapSprite.enabled = lightSprite.enabled = true;
		
		// Puts the shining gauge at the tween's start alpha before replaying it from the
		// beginning.
		shiningGaugeSprite.alpha = shiningGaugeTween.alpha = shiningGaugeTween.from;
		shiningGaugeTween.Reset();						
		shiningGaugeSprite.enabled = shiningGaugeTween.enabled = true;
		shiningGaugeTween.Play(true);

		_fullyChargedSeq.Play();

		fullyChargedSE.Play(string.Empty);
	}
	protected void UpdateChargingUp()
	{
		uint maxChargePoints = MaxChargePoints;
		uint chargePoints = ChargePoints;

		// With nothing charged, the gauge snaps to empty instead of easing.
		if(maxChargePoints == 0 || chargePoints == 0)
		{
			SetProgress(0);
			return;
		}

		// At 60 fps the step is 0.5/60 ≈ 0.0083, so moving from 0 to 4/9 ≈ 0.44 takes about 53
		// frames.
		float p = Mathf.MoveTowards(_lastGaugeProgress, (float)chargePoints / maxChargePoints, 
		                           GAUGE_CHARGING_RATE * Time.deltaTime);
		SetProgress(p);
	}
	
	#region Count Down Time
	
	public float MaxCountDownTime
	{
		get
		{
			// For example, base 10, a permanent extension of 2 and a one-time extension of 3 give
			// 15 seconds.
			float time = BASE_MAX_COUNT_DOWN_TIME + _baseMaxCountDownTimeExtension + _oneTimeMaxCountDownTimeExtension;
			return time;
		}
	}

	protected float _baseMaxCountDownTimeExtension = 0;
	public float BaseMaxCountDownTimeExtension
	{
		get
		{
			return _baseMaxCountDownTimeExtension;
		}
		set
		{
			_baseMaxCountDownTimeExtension = value;
		}
	}

	/// <summary>
	/// Cleared when a countdown finishes; the permanent extension is not cleared there.
	/// </summary>
	protected float _oneTimeMaxCountDownTimeExtension = 0;
	public float OneTimeMaxCountDownTimeExtension
	{
		get
		{
			return _oneTimeMaxCountDownTimeExtension;
		}
		set
		{
			_oneTimeMaxCountDownTimeExtension = value;
		}
	}

	protected float _countDownTime = 0;
	public float CountDownTime
	{
		get
		{
			return _countDownTime;
		}
	}

	protected int _chainCount;
	protected bool _chainInProgress;
	
	/// <summary>
	/// Hides the tap sprite and loads a fresh time without changing state, so Update keeps charging
	/// behaviour until a countdown is started.
	/// </summary>
	public void PrepareCountDown()
	{
		tapSprite.enabled = false;

		_chainCount = 0;
		_countDownTime = MaxCountDownTime; // OneTimeMax は次回分として残して置く
	}
	
	public void StartCountDown()
	{
		// カウントダウン中に呼ばれた場合は無視する。
		if(_state != State.Invalid && _state != State.ChargingUp) return;

		// Hiding the tap sprite also lets the looping full-charge effect stop itself at its next
		// step.
		DisableTapAnimation();
		_state = State.CountingDown;
		_chainCount = 0;
		_countDownTime = MaxCountDownTime; // OneTimeMax は次回分として残して置く
	}

	/// <summary>
	/// Same as StartCountDown, but it also clears a chain left marked as running, so that flag
	/// cannot hold back the time-up.
	/// </summary>
	public void ForceStartCountDown()
	{
		if(_state != State.Invalid && _state != State.ChargingUp) return;
		
		DisableTapAnimation();
		_state = State.CountingDown;
		_chainCount = 0;
		_countDownTime = MaxCountDownTime;
		_chainInProgress = false;
	}
	
	protected void UpdateCountDown()
	{
		_countDownTime -= Time.deltaTime;
		
		// MEMO : ゲージは右から左。
		SetProgress(_countDownTime/MaxCountDownTime);
		
		if(_countDownTime <= 0)
		{	
			// Finish CountDown
			_state = State.CountDownTimeUp;
			// If a chain is still running, the state stays CountDownTimeUp, Update does no more
			// work, and the finish waits for CompleteChain.
			CheckCountDownTimeUp();
		}
	}
	#endregion Count Down Time
	
	/// <summary>
	/// Marks a chain as running so a time-up during it is deferred; once time is up, new chains are
	/// no longer marked.
	/// </summary>
	public void StartChain()
	{
		// カウントダウン時間が終わりそうなら。
		if(_state == State.CountDownTimeUp) return;
		
		_chainInProgress = true;
	}
	
	public void CompleteChain(Puzzle.Chain chain, bool didSucceed)
	{
		_chainInProgress = false;

		// チェイン中にカウントダウン時間が経過したら。
		if(_state != State.CountingDown && _state != State.CountDownTimeUp) return;
		
		// Clearing the flag first lets this check finish a countdown that expired during the
		// chain; while still CountingDown, the check does nothing.
		CheckCountDownTimeUp();
	}
	
	protected void DisableTapAnimation()
	{
		tapSprite.enabled = false;
		
		shiningGaugeSprite.enabled = false;
		shiningGaugeTween.enabled = false;		
	}
	
	protected void CheckCountDownTimeUp()
	{
        Debug.Log("########## CheckCountDownTimeUp " + _chainInProgress + "," + _state);

		// Returning to Invalid stops Update's work and lets Charge start again from zero.
		if(!_chainInProgress && _state == State.CountDownTimeUp)
		{
			_state = State.Invalid;

			DisableTapAnimation();
			
			// Through the setter, this refreshes the label whenever the value was nonzero.
			ChargePoints = 0;

            _countDownTime = 0;
			_oneTimeMaxCountDownTimeExtension = 0;

			if(OnCountDownTimeUp != null)
			{
				OnCountDownTimeUp();
			}
		}
	}

	protected enum State
	{
		/// <summary>
		/// Idle: Update does nothing, and both Charge and the countdown start are accepted.
		/// </summary>
		Invalid,
		ChargingUp,
		CountingDown,
		CountDownTimeUp,
	}
}

/*
 * Animates a gauge by changing the local x scale of a child UISprite toward a target fraction of
 * its original width, tinting it updateColor while it moves. Amount sets the target (clamped to
 * 0..1), while InitialAmount also snaps the bar there at once. Each frame Update moves the scale
 * at updateSpeed times the original scale per second. While repeatCount is nonzero, Update first
 * fills the bar to full width, then empties it, decrements the count and fires the repeat callback
 * before heading for the target. The change callback fires on every moving frame and the stop
 * callback once the bar rests with no repeats left. SkippingAnimation jumps straight to the
 * target.
 */
using UnityEngine;

public class ChangingSpriteBar : MonoConstructable
{
	public delegate void OnChangeHandler();
    public delegate void OnRepeatHandler();
    public delegate void OnStopHandler();
    public delegate void OnSkipHandler();

    protected OnRepeatHandler _onRepeatHandler;
    protected OnChangeHandler _onChangeHandler;
    protected OnStopHandler _onStopHandler;
    protected OnSkipHandler _onSkipHandler;

	public OnRepeatHandler OnRepeatDelegate
	{
		get { return _onRepeatHandler; }
		set { _onRepeatHandler = value; }
	}
	
	public OnChangeHandler OnChangeDelegate
    {
        get { return _onChangeHandler; }
        set { _onChangeHandler = value; }
    }

    public OnStopHandler OnStopDelegate
    {
        get { return _onStopHandler; }
        set { _onStopHandler = value; }
    }

    public OnSkipHandler OnSkipDelegate
    {
        get { return _onSkipHandler; }
        set { _onSkipHandler = value; }
    }

    public int repeatCount;
    public float updateSpeed = 0.3f;
    /// <summary>
    /// Scale units moved per second. Update refreshes it whenever updateSpeed differs from
    /// _lastUpdateSpeed, which starts at 0, so the first moving frame computes it.
    /// </summary>
    protected float _updateSpeedScaled = 1.0f;

    protected float _lastUpdateSpeed;
    public Color updateColor = Color.yellow;

    /// <summary>
    /// Full x scale of the sprite, read in OnConstruct; every amount is a fraction of it, e.g. with
    /// 200 an Amount of 0.25 targets a scale of 50.
    /// </summary>
    protected float _originalScale = 1.0f;

    #region Sprite
    public Transform _spriteTrans;
    protected UISprite _sprite;
    public UISprite Sprite
    {
        get 
        {
            Construct();
            return _sprite; 
        }
    }
    #endregion

    #region _color
    protected Color _normalColor;
    #endregion
    
    #region Amount
    protected float _initialAmount;
    public float InitialAmount
    {
        set
        {
            // Goes through Amount, which runs Construct first, so the sprite fields exist before
            // SetAmountScale uses them; the bar is shown at the new value without animating.
            Amount = _initialAmount = value;
            SetAmountScale(_initialAmount * _originalScale);
        }

        get
        {
            return _initialAmount;
        }
    }

    protected float _amountScale;
    public float _nowAmount;

    protected float _amount;
    public float Amount
    {
        set
        {
            Construct();
            if (_amount != value)
            {
                _amount = Mathf.Clamp01(value);
                _amountScale = _amount * _originalScale;
            }
        }

        get
        {
            return _amount;
        }
    }
    #endregion
    
    public bool IsUpdating
    {
        get
        {
            if (_sprite == null || _spriteTrans == null)
                return false;

            // An exact float comparison works here because Update snaps the scale onto
            // _amountScale once it is within 1 unit.
            return _spriteTrans.localScale.x != _amountScale;
        }
    }

    protected override bool OnConstruct()
    {
        // A UIStretchEx on this object is forced to apply once and then removed, so the stretched
        // size is in place before the sprite's scale is read as _originalScale.
        UIStretchEx stretch = _transform.GetComponent<UIStretchEx>();
        if (stretch != null)
        {
            stretch.ForceUpdate();
            Destroy(stretch);
        }

        // Expects a UISprite on this object or a child, since its transform is read straight away.
        _sprite = GetComponentInChildren<UISprite>();
        _spriteTrans = _sprite.transform;
        _originalScale = _spriteTrans.localScale.x;
        _normalColor = _sprite.color;
        
        // 初期化
        _amount = Mathf.Clamp01(_initialAmount);
        _amountScale = _amount * _originalScale;

        SetAmountScale(_amountScale);
        
        return true;
    }

    /// <summary>
    /// A scale of zero or less disables the sprite instead of drawing it with no width. enabled is
    /// only written when it changes, and _nowAmount records the fraction actually shown.
    /// </summary>
    protected void SetAmountScale(float amountScale)
    {
        bool state;
        if (amountScale > 0)
        {
            state = true;
        }
        else
        {
            state = false;
        }
        
        Vector3 newTransformScale = _spriteTrans.localScale;
        newTransformScale.x = amountScale;
        _spriteTrans.localScale = newTransformScale;

        _nowAmount = Mathf.Clamp01(_spriteTrans.localScale.x / _originalScale);
        
        if(_sprite.enabled != state)
        {
            _sprite.enabled = state;
        }
    }
    
    /// <summary>
    /// Snaps the bar to the current target and restores its normal colour without firing any
    /// callback; repeatCount is left as it is.
    /// </summary>
    public void Reset()
    {
        Construct();

        if (_sprite == null || _spriteTrans == null)
            return;

        SetAmountScale(_amountScale);
        _sprite.color = _normalColor;
    }
    /// <summary>
    /// ゲージの持続的な変化
    /// </summary>
    protected void Update()
    {
        // もし、変化中でなければ、なにもせずにメソッドを抜ける
        if (!IsUpdating && repeatCount == 0)
            return;

        // With updateSpeed 0.3 and an original scale of 200 the bar moves 60 units per second, so
        // a full sweep takes about 3.3 seconds.
        if (_lastUpdateSpeed != updateSpeed)
        {
            _updateSpeedScaled = updateSpeed * _originalScale;
            _lastUpdateSpeed = updateSpeed;
        }

        // リピートが復帰しているかどうか
        bool isRecover = false;
            
        // 今表示しているSpriteの幅を算出
        float pass;

        if (repeatCount != 0)
        {
            // スプライト表示を復帰させる処理
            pass = Mathf.MoveTowards(_spriteTrans.localScale.x, _originalScale, Time.deltaTime * _updateSpeedScaled);

            // スプライトが復帰したかどうかのチェック
            if (_spriteTrans.localScale.x >= _originalScale)
            {
                // The full-width check uses the scale from before this frame's move, so a filled
                // bar is shown for one frame before it drops to empty and the count falls by one.
                repeatCount--;

                isRecover = true;
            }
        }
        else
        {
            // スプライト表示を算出する処理
            pass = Mathf.MoveTowards(_spriteTrans.localScale.x, _amountScale, Time.deltaTime * _updateSpeedScaled);
        }
        
        // Within 1 unit of the target the bar snaps onto it and takes its normal colour; otherwise
        // it is tinted updateColor. While repeating, the distance is still measured to the target,
        // not to the full width.
        if (Mathf.Abs(pass - _amountScale) <= 1.0f)
        {
            pass = _amountScale;
            _sprite.color = _normalColor;
        }
        else
        {
            _sprite.color = updateColor;
        }

        if (isRecover)
        {
            // A finished repeat empties the bar and clears _initialAmount, and the following
            // frames grow it again toward full or toward the target.
            _initialAmount = 0.0f;
            pass = 0.0f;

            if (_onRepeatHandler != null)
                _onRepeatHandler();
        }
        
        // 表示している部分を更新
        SetAmountScale(pass);

        if (_onChangeHandler != null)
            _onChangeHandler();

        // Stop fires on the frame the bar lands on its target with no repeats left. The next
        // Update returns at the early check, so it does not fire again.
        if (!IsUpdating && repeatCount == 0)
        {
            if (_onStopHandler != null)
                _onStopHandler();
        }
    }

    /// <summary>
    /// The skip and stop callbacks run before the state is cleared; then the remaining repeats are
    /// dropped and the bar snaps to the target.
    /// </summary>
    public void SkippingAnimation()
    {
        if (_onSkipHandler != null)
            _onSkipHandler();

        if (_onStopHandler != null)
            _onStopHandler();

        repeatCount = 0;

        _initialAmount = 0.0f;
        SetAmountScale(_amountScale);
    }
}

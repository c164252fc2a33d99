/*
 * Animates a UISprite's fill amount toward a target each frame. Setting Amount moves the fill at a
 * fixed rate; setting TimeBaseAmount eases it out over updateSpeed seconds from the fill at the
 * moment of change. While moving, the sprite can switch to increase or decrease sprite names and
 * tint colours. At the target it restores the name and colour captured on construction. A positive
 * repeatCount makes each pass fill to 1, reset to 0 and count down, calling the repeat handler.
 * The change handler runs every active frame, and the stop handler runs in the frame the fill
 * settles.
 */
using UnityEngine;

public class ChangingFilledSprite : MonoConstructable
{
    public delegate void OnRepeatHandler();
    public delegate void OnChangeHandler();
    public delegate void OnStopHandler();
    public delegate void OnSkipHandler();

    protected OnRepeatHandler _onRepeatHandler = null;
    protected OnChangeHandler _onChangeHandler = null;
    protected OnStopHandler _onStopHandler = null;
    protected OnSkipHandler _onSkipHandler = null;

    /// <summary>
    /// Means fill units per second in rate mode, but the easing duration in seconds in time-based
    /// mode.
    /// </summary>
    public float updateSpeed = 0.3f;
    public string updatingSpriteNameIncrease;
    public string updatingSpriteNameDecrease;
    public bool enableUpdateColor = true;
    public Color updateColor = Color.yellow;
    public Color updatingColorIncrease = Color.white;
    public Color updatingColorDecrease = Color.white;
    public bool useIndividualUpdateColor = false;

    protected UISprite _sprite;

    protected Color _normalColor;
    protected string _normalSprite;

    /// <summary>
    /// Starts true so the first Update drives the fill; only SetEndState clears it, and Update's
    /// repeat step can set it again.
    /// </summary>
    private bool _needsUpdate = true;
    protected float _amount = 0f;

    public int repeatCount = 0;
    private bool _isTimeBase = false;
    /// <summary>
    /// Captured when a time-based target changes; TimeBaseAnimation eases from this start point.
    /// </summary>
    private float _startTime = 0f;
    private float _startAmount = 0f;

    public ChangingFilledSprite()
        : base()
    {
    }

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

    public UISprite Sprite
    {
        // Construct runs first so the sprite reference is filled in even on the very first access.
        get { Construct(); return _sprite; }
    }

    public bool IsUpdating
    {
        get { return _needsUpdate; }
    }

    public float InitialAmount
    {
        // Writes the fill and the target together, so with repeatCount 0 the next Update is
        // already within tolerance and only restores the normal look.
        set { _sprite.fillAmount = value; Amount = value; }
    }

    public float TimeBaseAmount
    {
        get { return _amount; }
        // The target is clamped to 0..1. The start time and fill are reset only when the value
        // differs, so setting the same target again does not restart the easing.
        set {
            Construct();

            _isTimeBase = true;

            _needsUpdate = true;
            if (_amount != value)
            {
                _amount = Mathf.Clamp01(value);
                _startTime = Time.time;
                _startAmount = _sprite.fillAmount;
            }
        }
    }

    public float Amount
    {
        get { return _amount; }
        // Switches back to rate mode and clamps the target to 0..1.
        set {
            Construct();

            _isTimeBase = false;

            _needsUpdate = true;
            if (_amount != value)
            {
                _amount = Mathf.Clamp01(value);
            }
        }
    }

    /// <summary>
    /// スプライト名の初期値を、現在の値にアップデートします。
    /// </summary>
    public void StatusRenew()
    {
        _normalSprite = _sprite.spriteName;
    }
    
    public void Reset()
    {
        Construct();
        
        _sprite.fillAmount = _amount;
        if (enableUpdateColor)
        {
            _sprite.color = _normalColor;
        }
        _sprite.spriteName = _normalSprite;
    }
    
    protected override bool OnConstruct()
    {
        _sprite = GetComponentInChildren<UISprite>();
        if( enableUpdateColor )
        {
            _normalColor = _sprite.color;
        }
        _normalSprite = _sprite.spriteName;

        // Set to -1 so the first Amount or TimeBaseAmount assignment, even 0, counts as a change.
        _amount = -1f;
        
        return true;
    }

    protected void Update()
    {
        if (_sprite == null || _sprite.enabled == false)
            return;

        if (_needsUpdate == false)
            return;
        
        float a = _sprite.fillAmount;
        float preA = a;
        float dest = _amount;

        // While repeats remain, each pass fills to 1 whatever the target is.
        if (repeatCount > 0)
            dest = 1;

        if(_isTimeBase)
        {
            a = TimeBaseAnimation(dest);
        }
        else
        {
            // With updateSpeed 0.3 at 60 fps, the fill moves 0.005 per frame, so 0 to 1 takes
            // about 3.3 seconds.
            a = Mathf.MoveTowards(a, dest, Time.deltaTime * updateSpeed);
        }

        _sprite.fillAmount = a;

        if (preA < a)
        {
            if (!string.IsNullOrEmpty(updatingSpriteNameIncrease) &&
                _sprite.spriteName != updatingSpriteNameIncrease)
            {
                _sprite.spriteName = updatingSpriteNameIncrease;
            }
        }
        else if (preA > a && !string.IsNullOrEmpty(updatingSpriteNameDecrease) &&
                 _sprite.spriteName != updatingSpriteNameDecrease)
        {
            _sprite.spriteName = updatingSpriteNameDecrease;
        }

        // A tolerance is needed because the easing never lands exactly: at t = 1 it is still
        // 1/1024 of the distance short, about 0.001 for a full 0–1 change, so it snaps to dest
        // here.
        if (Mathf.Abs(a - dest) <= 0.005f)
        {
            SetEndState(dest);
        }
        else if (enableUpdateColor)
        {
            if (useIndividualUpdateColor)
            {
                if (preA < a)
                {
                    _sprite.color = updatingColorIncrease;
                }
                else
                {
                    _sprite.color = updatingColorDecrease;
                }
            }
            else
            {
                _sprite.color = updateColor;
                
            }
        }

        // A finished pass with repeats left restarts from 0. The reset is skipped if the repeat
        // handler has ended the animation, for example by calling SkippingAnimation.
        if (!_needsUpdate && repeatCount > 0)
        {
            _needsUpdate = true;
            repeatCount--;
            
            if( _onRepeatHandler != null )
            {
                _onRepeatHandler();
            }

            if (_needsUpdate)
            {
                _sprite.fillAmount = 0;
            }
        }
        
        if (_onChangeHandler != null)
        {
            _onChangeHandler();
        }
        
        // This runs only in the frame the last pass settles, because Update returns early once
        // _needsUpdate is false.
        if (!_needsUpdate && repeatCount == 0 && _onStopHandler != null)
        {
            _onStopHandler();
        }
    }

    /// <summary>
    /// Uses an exponential ease-out, start + (target − start)(1 − 2^(−10t)), with t equal to
    /// elapsed time divided by updateSpeed and clamped. At t = 0.5 it has covered about 97% of the
    /// distance.
    /// </summary>
    private float TimeBaseAnimation(float amount)
    {
        float t = ((float)Mathf.Clamp01((Time.time - _startTime) / updateSpeed));
        float timeBaseValue = (float)(amount - _startAmount) * (float)(-Mathf.Pow(2, -10 * t / 1) + 1) + _startAmount;
        return timeBaseValue;
    }

    private void SetEndState(float amount)
    {
        _needsUpdate = false;
        if (enableUpdateColor)
        {
            _sprite.color = _normalColor;
        }
        _sprite.spriteName = _normalSprite;
        _sprite.fillAmount = amount;
    }

    /// <summary>
    /// Both handlers fire before the state changes. Remaining repeats are discarded, and the fill
    /// jumps to the stored target rather than to 1.
    /// </summary>
    public void SkippingAnimation()
    {
        if( _onSkipHandler != null )
        {
            _onSkipHandler();
        }

        if( _onStopHandler != null )
        {
            _onStopHandler();
        }

        repeatCount = 0;
		SetEndState(_amount);
    }
}

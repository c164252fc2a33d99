/*
 * Counts a UILabel's number toward a target over updateTime seconds after each change. During the
 * count it pulses the label's scale from its initial size up to scaleBy times that size and back.
 * The text uses format when one is set. Reset jumps straight to the target.
 */
using UnityEngine;

public class ChangingNumberLabel : MonoConstructable
{
    public float updateTime = 3f;

    public Vector2 scaleBy = Vector2.one;

    protected UILabel _label;
    public string format;

    protected Vector2 _initialScale;
    protected float _lastUpdated = 0f;
    protected int _curAmount = 0;
    protected int _amount = 0;

    public ChangingNumberLabel()
        : base()
    {
    }

    public UILabel Label
    {
        get { Construct(); return _label; }
    }

    /// <summary>
    /// Only restarts the timer; _curAmount stays at the last settled value, so each count starts
    /// from there.
    /// </summary>
    public int Amount
    {
        get { return _amount; }
        set {
            if (_amount != value)
            {
                _lastUpdated = Time.time;
                _amount = value;
            }
        }
    }
    
    protected override bool OnConstruct()
    {
        _label = GetComponentInChildren<UILabel>();

        // Starts settled on the current target, so nothing animates until Amount changes.
        _curAmount = _amount;
        _initialScale = _label.cachedTransform.localScale;

        return true;
    }

    /// <summary>
    /// Passes the amount as a float, so a format string receives a float argument.
    /// </summary>
    protected void UpdateText(float amount)
    {
        if (string.IsNullOrEmpty(format))
        {
            _label.text = amount.ToString();
        }
        else
        {
            _label.text = string.Format(format, amount);
        }
    }

    public void Reset()
    {
        Construct();

        _curAmount = _amount;
        UpdateText(_curAmount);
    }

    protected void Update()
    {
        if (_amount == _curAmount)
            return;

        // Going from 0 to 100 with updateTime 3, at 1.5 s t is 0.5, the label shows 50, and the
        // scale is at its peak.
        float t = Mathf.Clamp01((Time.time - _lastUpdated) / updateTime);
        int amount = Mathf.FloorToInt(Mathf.Lerp(_curAmount, _amount, t));

        // Snaps only when the value reaches or passes the target. A decrease, such as 100 to 50,
        // gives a value of at least 50 at once and jumps in the first frame.
        if (amount >= _amount)
        {
            _curAmount = amount = _amount;
        }

        Transform tr = _label.cachedTransform;
        Vector2 limitedScaleBy = _initialScale;
        limitedScaleBy.x *= scaleBy.x;
        limitedScaleBy.y *= scaleBy.y;

        Vector2 lerpedScale;
        if (t < 0.500f)
        {
            lerpedScale = Vector2.Lerp(_initialScale, limitedScaleBy, t / 0.5f);
        }
        else
        {
            lerpedScale = Vector2.Lerp(limitedScaleBy, _initialScale, (t - 0.5f) / 0.5f);
        }

        Vector3 newScale = tr.localScale;
        // Rounds the scale up to whole units.
        newScale.x = Mathf.CeilToInt(lerpedScale.x);
        newScale.y = Mathf.CeilToInt(lerpedScale.y);
        tr.localScale = newScale;

        UpdateText(amount);
    }
}

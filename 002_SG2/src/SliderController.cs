/*
 * Turns a UISlider into an on/off switch: the value is set to 0 or 1, and anything at 0.5 or above
 * counts as on. OnConstruct wires the thumb, foreground and background buttons. A quick tap on the
 * thumb toggles the switch, a drag snaps it to the nearer side, pressing the foreground turns it
 * off and pressing the background turns it on. Every SetState call raises OnStateDidChange, even
 * when the state stays the same.
 */
using UnityEngine;

public class SliderController : MonoConstructable
{
  public delegate void OnStateDidChangeHandler(SliderController sender);
  public OnStateDidChangeHandler OnStateDidChange;

  ///////////

  protected UISlider _slider;

  protected Transform _foreground;

  protected Transform _thumb;

  /// In seconds.
  protected float _thumbDownTime;

  /// In seconds.
  protected float _thumbDownSliderValue;

  public bool IsOn
  {
    // Construct() is called first because _slider is only assigned in OnConstruct.
    get { Construct(); return _slider.sliderValue >= 0.5f ? true : false; }
    set { Construct(); if(value == true) { SetState(true); } else { SetState(false); } }
  }

  protected override bool OnConstruct()
  {
    // Slider
    _slider = _transform.GetComponent<UISlider>();
    _slider.onValueChange += OnStepValueChange;

    // Thumb
    _thumb = _transform.Find("Thumb");
    _foreground = _transform.Find("Foreground");
    SimpleButton thumbButton = _thumb.GetComponent<SimpleButton>();
    thumbButton.OnPressDelegate = OnPressThumb;

    // Foreground
    SimpleButton foregroundButton = _foreground.GetComponent<SimpleButton>();
    foregroundButton.OnPressDelegate = OnPressForeground;

    // Background
    Transform backGround = _transform.Find("Background");
    SimpleButton backgroundButton = backGround.GetComponent<SimpleButton>();
    backgroundButton.OnPressDelegate = OnPressBackground;

    // Done.
    return true;
  }

  protected void OnDestroy()
  {
    _slider.onValueChange -= OnStepValueChange;
  }

  protected void UpdateValue(bool isTap)
  {
    if(isTap)
    {
      // On or off.
      SetState(!IsOn);
    }
    else
    {
      // To left or right side.
      SetState(IsOn);
    }
  }

  protected void OnStepValueChange(float val)
  {
    // Actually made for image with one step.
    _foreground.localScale = new Vector3(_thumb.localPosition.x - _foreground.localPosition.x, _foreground.localScale.y, _foreground.localScale.z);
  }

  protected void OnPressThumb(bool isDown, SimpleButton button)
  {
    // Copy code from UISlider.
    if(!enabled) { return; }

    if(isDown)
    {
      _thumbDownTime = Time.realtimeSinceStartup;
      _thumbDownSliderValue = _slider.sliderValue;
      return;
    }

    float delta = Time.realtimeSinceStartup - _thumbDownTime;
    float diff = Mathf.Abs(_slider.sliderValue - _thumbDownSliderValue);
    // A release within 0.3 s of the press that moved the value by less than 0.4 counts as a tap. A
    // press at 0 released 1 s later at 0.7 is a drag: IsOn reads true and the slider snaps to 1.
    bool isTap = (delta < 0.3f) && (diff < 0.4f);

    UpdateValue(isTap);
  }

  protected void OnPressForeground(bool isDown, SimpleButton button)
  {
    if(!enabled) { return; }
    if(isDown)
    {
      SetState(false);
    }
  }

  protected void OnPressBackground(bool isDown, SimpleButton button)
  {
    if(!enabled) { return; }
    if(isDown)
    {
      SetState(true);
    }
  }

  protected void SetState(bool isOn)
  {
    _slider.sliderValue = isOn ? 1f : 0f;
    if(OnStateDidChange != null) { OnStateDidChange(this); }
  }
}

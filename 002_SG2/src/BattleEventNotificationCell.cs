/*
 * Animates one battle notification cell. Show waits a few frames for the label's measured width,
 * forces the background to stretch, and slides the cell left by its background width plus a
 * margin. At the same time a separate three-second sequence runs and then calls Hide. Hide slides
 * the cell back to an x of 0 and fires OnDidHide so the owner can recycle it. Each HOTween
 * sequence is killed before it is replaced and again on destroy, so a stale completion callback
 * cannot act on a reused or destroyed cell.
 */
using System.Collections;
using UnityEngine;
using Holoville.HOTween;

public class BattleEventNotificationCell
    : MonoBehaviourBase
{
    public delegate void OnDidShowHandler(BattleEventNotificationCell cell);
    public delegate void OnDidHideHandler(BattleEventNotificationCell cell);
    
    /// <summary>
    /// All three are optional; each method skips the parts that are null.
    /// </summary>
    public Transform    background = null;
    public Transform    icon = null;
    public Transform    label = null;
    
    public float    marginRight = 10f;
    /// <summary>
    /// Upper bound, in frames, on how long _Show waits for the label width to settle.
    /// </summary>
    public int      adjustRetryCount = 30;
    
    /// <summary>
    /// Looked up lazily by SysFontLabel and cached once found; while it stays null, each access
    /// tries GetComponent again.
    /// </summary>
    protected UISysFontLabel _sysFontLabel = null;
    protected UISysFontLabel SysFontLabel{
        get {
            if (_sysFontLabel == null && label != null) {
                _sysFontLabel = label.GetComponent<UISysFontLabel>();
            }
            return _sysFontLabel;
        }
    }
    
    public OnDidShowHandler         OnDidShow = null;
    public OnDidHideHandler         OnDidHide = null;
    
    /// <summary>
    /// The slide in or out, replaced by both Show and Hide; _displaySequence is the three-second
    /// hold that ends by calling Hide.
    /// </summary>
    protected Sequence  _animateSequence = null;
    protected Sequence  _displaySequence = null;
    
    /// <summary>
    /// The manager stacks cells by this value, which is 0 when there is no background.
    /// </summary>
    public float Height {
        get {
            float ret = 0f;
            if (background != null){
                ret = background.transform.localScale.y;
            }
            return ret;
        }
    }
    
    private void OnDestroy ()
    {
        HOTweenUtils.Kill(ref _animateSequence);
        HOTweenUtils.Kill(ref _displaySequence);
    }
    
    public void UpdateIcon (uint type)
    {
        if (icon != null) {
            UISprite iconSprite = icon.GetComponent<UISprite>();
            if (iconSprite != null) {
                string iconName = string.Empty;
                // Any other type, including Invalid, leaves the sprite name empty.
                switch (type) {
                case (uint)BattleEventNotificationData.NotificationType.Achievement :
                    iconName = "icon_medal_on_M";
                    break;
                case (uint)BattleEventNotificationData.NotificationType.Hunt :
                    iconName = "icon_huntPoint_M";
                    break;
                }
                
                iconSprite.spriteName = iconName;
                iconSprite.MakePixelPerfect();
            }
        }
    }
    
    public void UpdateLabel (string str)
    {
        if (label != null) {
            I18n.LocalizableBase text = label.GetComponent<I18n.LocalizableBase>();
            if (text != null) {
                text.SetTranslated(str);
            }
        }
    }
    
    public void Show ()
    {
        StartCoroutine(_Show());
    }

    public IEnumerator _Show ()
    {
        int retryCount = 0;
        // Waits one frame at a time while the label has text but still reports a width of 1 pixel,
        // for at most adjustRetryCount frames. An empty or missing label, or any other width,
        // proceeds at once.
        while (retryCount < adjustRetryCount) {
            if (SysFontLabel != null && SysFontLabel.Text != null && SysFontLabel.Text.Length > 0 && SysFontLabel.TextWidthPixels == 1) {
                yield return null;
            }
            else {
                break;
            }
            ++retryCount;
        }
        
        float width = 0f;
        if (background != null) {
            UIStretchEx stretch = background.GetComponent<UIStretchEx>();
            if (stretch != null) {
                // The stretch is forced before the x scale is read, so the slide distance uses the
                // background's size after stretching.
                stretch.ForceUpdate();
            }
            width = background.localScale.x;
        }
        
        Sequence animateSequence = new Sequence(new SequenceParms()
                                                .OnComplete(() => {
                                                                if (OnDidShow != null) {
                                                                    OnDidShow(this);
                                                                }
                                                            }));
        TweenParms tweenParams = new TweenParms().Ease(EaseType.EaseOutCubic)
            .NewProp("localPosition", new Holoville.HOTween.Plugins.PlugVector3X((width + marginRight) * -1f));
        animateSequence.Insert(0f, HOTween.To(_transform, 0.25f, tweenParams));
        
        // Killing the previous sequence first stops an earlier slide, and its OnComplete callback,
        // from still acting on this cell.
        HOTweenUtils.Kill(ref _animateSequence);
        _animateSequence = animateSequence;
        _animateSequence.Play();
        
        Sequence displaySequence = new Sequence(new SequenceParms()
                                                .OnComplete(() => {
                                                                Hide();
                                                            }));
        // A second Show restarts this hold, because the old timer is killed below.
        displaySequence.AppendInterval(3f);
        
        HOTweenUtils.Kill(ref _displaySequence);
        _displaySequence = displaySequence;
        _displaySequence.Play();
        
        SoundManager.Instance.PlaySE("1b", 0.85f, 1f);
        SoundManager.Instance.PlaySE("501", 0.85f, 1.3f);
    }
    
    /// <summary>
    /// Returns x to 0 and reports OnDidHide when done. Any unfinished slide, including a show in
    /// progress, is killed.
    /// </summary>
    public void Hide ()
    {
        Sequence animateSequence = new Sequence(new SequenceParms()
                                                .OnComplete(() => {
                                                                if (OnDidHide != null) {
                                                                    OnDidHide(this);
                                                                }
                                                            }));
        TweenParms tweenParams = new TweenParms().Ease(EaseType.EaseInCubic)
            .NewProp("localPosition", new Holoville.HOTween.Plugins.PlugVector3X(0f)); 
        animateSequence.Insert(0f, HOTween.To(_transform, 0.25f, tweenParams));
        
        HOTweenUtils.Kill(ref _animateSequence);
        _animateSequence = animateSequence;
        _animateSequence.Play();
    }
}

/*
 * A UI texture that acts as a banner button. On construction it finds the child "Texture" object's
 * texture, stretch and button components. Button releases are routed to the assigned banner info's
 * callback. The stretch is sized to the texture's pixel dimensions. SetLocalResourceTexture loads
 * a fallback image from Resources using the info's default path.
 */
using UnityEngine;
using I18n;

public class ButtonTexture : ResourceUITexture
{
    protected UIStretchEx _stretch;
    protected SimpleButton _button;
    protected UIAnchorEx _anchor;
    protected BannerSlider.IBannerButtonInfo _info;

    public ButtonTexture()
        : base()
    {
    }

    public SimpleButton Button
    {
        get { return _button; }
    }

    public UIAnchorEx Anchor
    {
        get { return _anchor; }
        set { _anchor = value; }
    }

    public BannerSlider.IBannerButtonInfo ButtonInfo
    {
        get { return _info; }
        set { _info = value; }
    }
    
    /// <summary>
    /// Requires a child named "Texture" that carries UITexture, UIStretchEx and SimpleButton; a
    /// missing button makes the delegate assignment throw.
    /// </summary>
    protected override bool OnConstruct()
    {
        Transform textureTr = _transform.Find("Texture");
        _uiTexture = textureTr.GetComponent<UITexture>();
       
        _stretch = textureTr.GetComponent<UIStretchEx>();
        _button = textureTr.GetComponent<SimpleButton>();

        _anchor = GetComponent<UIAnchorEx>();

        _button.OnPressDelegate = onPressHandler;
        
        return true;
    }

    /// <summary>
    /// Clamps the stretch to the texture's pixel size, forces one layout pass, then disables the
    /// component so it stops resizing afterwards.
    /// </summary>
    protected override void UpdateScale(int sWidth, int sHeight)
    {
        _stretch.initialSize.x = sWidth;
        _stretch.initialSize.y = sHeight;
        _stretch.pixelClampMax.x = sWidth;
        _stretch.pixelClampMax.y = sHeight;
        
        _stretch.applyClamp = true;
        _stretch.ForceUpdate();
        _stretch.enabled = false;
    }

    /// <summary>
    /// Returns silently when there is no info, the path is empty, or the asset does not load.
    /// </summary>
    public void SetLocalResourceTexture()
    {
        if (_info == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(_info.DefaultResousePath))
        {
            return;
        }

        Texture2D texture = (Texture2D)Resources.Load(_info.DefaultResousePath);
        if (texture == null)
        {
            return;
        }

        _uiTexture.mainTexture = texture;
        // The stretch is re-enabled here because UpdateScale leaves it disabled after its previous
        // run.
        _stretch.enabled = true;
        Debug.Log(_uiTexture.mainTexture.width + "," + _uiTexture.mainTexture.height + " --------------");
        UpdateScale(_uiTexture.mainTexture.width, _uiTexture.mainTexture.height);
    }

    /// <summary>
    /// Fires only on release (isDown false), and _info must already be set or this throws.
    /// </summary>
    private void onPressHandler(bool isDown, SimpleButton button)
    {
        if (_info.OnDidPressButton != null && !isDown)
        {
            _info.OnDidPressButton(_info, button);
        }
    }
}

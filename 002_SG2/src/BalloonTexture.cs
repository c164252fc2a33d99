/*
 * A ResourceUITexture that drives a child named Texture. It uses the child's UITexture for
 * alpha-based show, hide and fade, and the child's UIStretchEx sizes it once to the loaded image.
 */
using UnityEngine;

public class BalloonTexture : ResourceUITexture
{
    protected UIStretchEx _stretch;

    protected override bool OnConstruct()
    {
        Transform childTransform = _transform.Find("Texture");
        this._uiTexture = childTransform.GetComponent<UITexture>();
        this._stretch = childTransform.GetComponent<UIStretchEx>();

        return true;
    }

    // スケーリング
    protected override void UpdateScale(int sWidth, int sHeight)
    {
        // Stretch sizing is pinned to the image size, applied once, and then disabled so it no
        // longer resizes the child.
        _stretch.initialSize = new Vector2((float)sWidth, (float)sHeight);
        _stretch.pixelClampMax = new Vector2((float)sWidth, (float)sHeight);
        _stretch.applyClamp = true;
        // いちどリセットが必要っぽい
        _stretch.ForceUpdate();
        _stretch.enabled = false;
    }

    public void Show()
    {
        this._uiTexture.alpha = 1f;
    }

    public void Hide()
    {
        this._uiTexture.alpha = 0f;
    }

    public Vector3 GetSize()
    {
        // Returns the child's local scale, which LoadBalloonTexture reads as the texture size when
        // positioning it.
        return this._uiTexture.gameObject.transform.localScale;
    }

    public void SetTextureAlpha(float i_alpha)
    {
        _uiTexture.alpha = i_alpha;
    }
}

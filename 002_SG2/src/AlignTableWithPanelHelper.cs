/*
 * Snaps this object's local position to an edge or corner of the clip area of the nearest UIPanel
 * above it. It does this once on Start and again whenever Align is called, then adds alignOffset.
 */
using UnityEngine;

public class AlignTableWithPanelHelper : MonoBehaviourBase
{
    public enum Alignment
    {
        None,
        TopLeft,
        Top,
        TopRight,
        Left,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    public Alignment alignment;
    public Vector2 alignOffset = Vector2.zero;

    protected UIPanel _panel;

	protected void Start () 
	{
        Align();
	}

    public void Align()
    {
        // The panel is looked up until one is found and then cached. With no UIPanel in the
        // parents, Align returns and leaves the position untouched.
        if (_panel == null)
        {
            _panel = NGUITools.FindInParents<UIPanel>(gameObject);
        }

        if (_panel == null)
            return;

        Vector3 newPos = _transform.localPosition;
        // Half the clip width (clip range z) is used as the distance from the local origin; for a
        // width of 400, TopLeft gives x = -200. Top, Bottom and None keep the current x, and Left
        // and Right keep the current y.
        if (alignment == Alignment.Left ||
            alignment == Alignment.TopLeft || 
            alignment == Alignment.BottomLeft)
        {
            newPos.x = -_panel.clipRange.z * 0.5f;
        }
        else if (alignment == Alignment.Right ||
            alignment == Alignment.TopRight || 
            alignment == Alignment.BottomRight)
        {
            newPos.x = _panel.clipRange.z * 0.5f;
        }

        if (alignment == Alignment.Bottom ||
            alignment == Alignment.BottomLeft ||
            alignment == Alignment.BottomRight)
        {
            newPos.y = -_panel.clipRange.w * 0.5f;
        }
        else if (alignment == Alignment.Top ||
            alignment == Alignment.TopLeft ||
            alignment == Alignment.TopRight)
        {
            newPos.y = _panel.clipRange.w * 0.5f;
        }

        newPos.x = newPos.x + alignOffset.x;
        newPos.y = newPos.y + alignOffset.y;

        _transform.localPosition = newPos;
    }
}

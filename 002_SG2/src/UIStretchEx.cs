/*
 * Sets this transform's localScale on Start and every Update from a reference size. That size is
 * either the widget's relativeSize times its scale, or the screen size times the parent UIRoot's
 * pixelSizeAdjustment. The style picks which axes stretch and whether initialSize's aspect ratio
 * is kept. The optional clamp then bounds the stretched axes, and the scale is written only when
 * it changed.
 */
using UnityEngine;

/// <summary>
/// ウィジェットの大きさ (localScale) を対象 (widget / 画面) の大きさに合わせる。
/// 大きさ = relativeSize * 対象の大きさ + pixelOffset。比率を保つ場合は initialSize の縦横比を使う。
/// applyClamp なら pixelClampMin ～ pixelClampMax に収める。
/// </summary>
public class UIStretchEx : MonoBehaviour
{
	public UIWidget widget;
	public UIPanelClipRangeAdapt.Style style = UIPanelClipRangeAdapt.Style.Both;
	public Vector2 relativeSize = Vector2.one;
	public Vector2 initialSize = Vector2.one;
	public Vector2 pixelOffset = Vector2.zero;
	public bool applyClamp;
	public Vector2 pixelClampMin = Vector2.zero;
	public Vector2 pixelClampMax = new Vector2(float.PositiveInfinity, float.PositiveInfinity);

	protected UIRoot _root;

	protected void Start()
	{
		ForceUpdate();
	}

	protected void Update()
	{
		ForceUpdate();
	}

	public void ForceUpdate()
	{
		if (style == UIPanelClipRangeAdapt.Style.None) {
			return;
		}

		float w, h;
		if (widget != null) {
			Vector3 scale = widget.cachedTransform.localScale;
			w = widget.relativeSize.x * scale.x;
			h = widget.relativeSize.y * scale.y;
		} else {
			if (_root == null) {
				_root = NGUITools.FindInParents<UIRoot>(gameObject);
			}
			// pixelSizeAdjustment turns screen pixels into UIRoot units; with no root found,
			// screen pixels are used as they are.
			float adjustment = (_root != null) ? _root.pixelSizeAdjustment : 1f;
			w = Screen.width * adjustment;
			h = Screen.height * adjustment;
		}

		Vector3 size = transform.localScale;
		bool x = true;
		bool y = true;
		if (style == UIPanelClipRangeAdapt.Style.BasedOnHeight) {
			// Both axes follow the height. For example, h 640 with relativeSize (0.5, 1) gives 320
			// × 640.
			size.x = relativeSize.x * h + pixelOffset.x;
			size.y = relativeSize.y * h + pixelOffset.y;
		} else if (style == UIPanelClipRangeAdapt.Style.FillKeepingRatio || style == UIPanelClipRangeAdapt.Style.FitInternalKeepingRatio) {
			// Fill は対象を覆うように、FitInternal は対象に収まるように拡大する
			bool fitWidth = (initialSize.x / initialSize.y < w / h) == (style == UIPanelClipRangeAdapt.Style.FillKeepingRatio);
			float factor = fitWidth ? w / initialSize.x : h / initialSize.y;
			size.x = initialSize.x * factor + pixelOffset.x;
			size.y = initialSize.y * factor + pixelOffset.y;
		} else {
			x = (style == UIPanelClipRangeAdapt.Style.Both || style == UIPanelClipRangeAdapt.Style.Horizontal);
			y = (style == UIPanelClipRangeAdapt.Style.Both || style == UIPanelClipRangeAdapt.Style.Vertical);
			if (x) {
				size.x = relativeSize.x * w + pixelOffset.x;
			}
			if (y) {
				size.y = relativeSize.y * h + pixelOffset.y;
			}
		}

		// x and y stay true for the height-based and ratio styles, so both axes are clamped there.
		// For Horizontal or Vertical, only the stretched axis is clamped.
		if (applyClamp) {
			if (x) {
				size.x = Mathf.Clamp(size.x, pixelClampMin.x, pixelClampMax.x);
			}
			if (y) {
				size.y = Mathf.Clamp(size.y, pixelClampMin.y, pixelClampMax.y);
			}
		}

		// The transform is left untouched when nothing changed.
		if (size != transform.localScale) {
			transform.localScale = size;
		}
	}

	/// <summary>
	/// 自分と子のストレッチ・アンカーをすべて更新する
	/// </summary>
	public void ForceRecursiveUpdate()
	{
		UIAnchorEx.ForceUpdateChildren(transform);
	}
}

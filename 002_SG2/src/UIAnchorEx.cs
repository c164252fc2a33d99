/*
 * Moves this object every frame to a chosen point of a container rectangle: a widget's bounds, a
 * clipping panel's clip range, or otherwise the screen area under the UIRoot. ForceUpdate gets
 * that rectangle in world space from GetContainerRect, picks the side point, adds both offsets and
 * writes only the axes allowed by style. Init finds the camera and UIRoot, and ForceUpdateChildren
 * refreshes whole hierarchies on demand.
 */
using UnityEngine;

/// <summary>
/// ウィジェットを対象 (widgetContainer / panelContainer / 画面) の辺や角に合わせて置く。
/// 位置 = 対象の side の点 + relativeOffset * 対象の大きさ + pixelOffset (親のスケールの単位)。
/// </summary>
public class UIAnchorEx : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	// 動かす軸
	public enum Style
	{
		Both,
		Horizontal,
		Vertical,
	}

	public Camera uiCamera;
	public UIWidget widgetContainer;
	public UIPanel panelContainer;
	public Side side = Side.Center;
	public Style style = Style.Both;
	public Vector2 relativeOffset = Vector2.zero;
	public Vector2 pixelOffset = Vector2.zero;

	protected UIRoot _root;

	protected void Start()
	{
		Init();
		ForceUpdate();
	}

	protected void Update()
	{
		ForceUpdate();
	}

	public void Init()
	{
		if (uiCamera == null) {
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		}
		if (_root == null) {
			_root = NGUITools.FindInParents<UIRoot>(gameObject);
		}
	}

	public void ForceUpdate()
	{
		Vector3 min, max;
		GetContainerRect(out min, out max);

		// The center is the default; left and right sides replace x, top and bottom sides replace
		// y, so e.g. Top keeps the center x.
		Vector3 v = new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, 0f);
		if (side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft) {
			v.x = min.x;
		} else if (side == Side.BottomRight || side == Side.Right || side == Side.TopRight) {
			v.x = max.x;
		}
		if (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight) {
			v.y = min.y;
		} else if (side == Side.TopLeft || side == Side.Top || side == Side.TopRight) {
			v.y = max.y;
		}
		// Example: min (-100,-50), max (100,50), side TopRight and relativeOffset (-0.1,0) give x
		// = 100 - 0.1*200 = 80; pixelOffset.x of -10 with parent scale 0.01 then gives 79.9.
		v.x += relativeOffset.x * (max.x - min.x);
		v.y += relativeOffset.y * (max.y - min.y);

		// pixelOffset は親の座標系の単位
		Transform parent = transform.parent;
		Vector3 unit = (parent != null) ? parent.lossyScale : Vector3.one;
		v.x += pixelOffset.x * unit.x;
		v.y += pixelOffset.y * unit.y;

		Vector3 pos = transform.position;
		if (style != Style.Vertical) {
			pos.x = v.x;
		}
		if (style != Style.Horizontal) {
			pos.y = v.y;
		}
		// The transform is written only when the position actually changed, so idle frames leave
		// it untouched.
		if (pos != transform.position) {
			transform.position = pos;
		}
	}

	/// <summary>
	/// 自分と子のアンカー・ストレッチをすべて更新する
	/// </summary>
	public void ForceRecursiveUpdate()
	{
		ForceUpdateChildren(transform);
	}

	public static void ForceUpdateChildren(Transform root)
	{
		// GetComponentsInChildren includes root itself; all stretches run before any anchor.
		foreach (UIStretchEx stretch in root.GetComponentsInChildren<UIStretchEx>()) {
			stretch.ForceUpdate();
		}
		foreach (UIAnchorEx anchor in root.GetComponentsInChildren<UIAnchorEx>()) {
			anchor.ForceUpdate();
		}
	}

	/// <summary>
	/// 対象の矩形 (ワールド座標の左下と右上)
	/// </summary>
	protected void GetContainerRect(out Vector3 min, out Vector3 max)
	{
		if (widgetContainer != null) {
			Transform t = widgetContainer.cachedTransform;
			Vector2 size = widgetContainer.relativeSize;
			Vector2 offset = widgetContainer.pivotOffset;
			// pivotOffset times size is the local top-left corner; e.g. offset (-0.5,0.5) and size
			// (200,100) give min (-100,-50) and max (100,50).
			min = t.TransformPoint(new Vector3(offset.x * size.x, offset.y * size.y - size.y, 0f));
			max = t.TransformPoint(new Vector3(offset.x * size.x + size.x, offset.y * size.y, 0f));
		} else if (panelContainer != null && panelContainer.clipping != UIDrawCall.Clipping.None) {
			Vector4 range = panelContainer.clipRange;
			Transform t = panelContainer.cachedTransform;
			min = t.TransformPoint(new Vector3(range.x - range.z * 0.5f, range.y - range.w * 0.5f, 0f));
			max = t.TransformPoint(new Vector3(range.x + range.z * 0.5f, range.y + range.w * 0.5f, 0f));
		} else {
			// 画面全体: UIRoot の中では画面の高さが activeHeight になる
			Init();
			float adjustment = (_root != null) ? _root.pixelSizeAdjustment : 1f;
			float w = Screen.width * adjustment * 0.5f;
			float h = Screen.height * adjustment * 0.5f;
			if (_root != null) {
				min = _root.transform.TransformPoint(new Vector3(-w, -h, 0f));
				max = _root.transform.TransformPoint(new Vector3(w, h, 0f));
			} else {
				min = new Vector3(-w, -h, 0f);
				max = new Vector3(w, h, 0f);
			}
		}
	}
}

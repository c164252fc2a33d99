// Stand-in for NGUI: UIDraggablePanel (a clipped panel whose content is dragged), UIDragPanelContents
// (marks a child as dragging its panel) and UICenterOnChild (springs the panel to the child nearest
// its centre). No input device, so nothing is dragged; the panel is moved only by these calls.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	// The clip area in the panel's space, less the soft edges.
	internal bool GetClipArea(out Vector2 min, out Vector2 max)
	{
		min = max = Vector2.zero;
		UIPanel p = panel;
		if (p == null || p.clipRange.z <= 0f || p.clipRange.w <= 0f) return false;
		Vector4 cr = p.clipRange;
		Vector2 half = new Vector2(Mathf.Max(0f, cr.z * 0.5f - p.clipSoftness.x), Mathf.Max(0f, cr.w * 0.5f - p.clipSoftness.y));
		min = new Vector2(cr.x - half.x, cr.y - half.y);
		max = new Vector2(cr.x + half.x, cr.y + half.y);
		return true;
	}

	// Moves the content back inside the clip area; returns whether it had to move.
	public bool RestrictWithinBounds(bool instant)
	{
		Vector2 min, max;
		if (!GetClipArea(out min, out max)) return false;
		Bounds b = NGUIMath.WidgetBounds(transform, transform);
		Vector3 offset = new Vector3(Constrain(b.min.x, b.max.x, min.x, max.x), Constrain(b.min.y, b.max.y, min.y, max.y), 0f);
		if (offset.sqrMagnitude < 0.0001f) return false;
		if (instant)
		{
			SpringPanel sp = GetComponent<SpringPanel>();
			if (sp != null) sp.enabled = false;
			SpringPanel.Move(gameObject, offset);
		}
		else SpringPanel.Begin(gameObject, transform.localPosition + offset, 13f);
		return true;
	}

	// The shift that brings [cMin, cMax] into [aMin, aMax]; the top/left edge wins when it does not fit.
	static float Constrain(float cMin, float cMax, float aMin, float aMax)
	{
		if (cMax - cMin > aMax - aMin)
		{
			if (cMin > aMin) return aMin - cMin;
			if (cMax < aMax) return aMax - cMax;
			return 0f;
		}
		if (cMin < aMin) return aMin - cMin;
		if (cMax > aMax) return aMax - cMax;
		return 0f;
	}
}

public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start()
	{
		if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;

	void OnEnable() { Recenter(); }

	void Recenter()
	{
		UIDraggablePanel dp = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		Vector2 min, max;
		if (dp == null || !dp.GetClipArea(out min, out max)) return;
		Transform pt = dp.transform;
		Vector3 centre = new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, 0f);
		Vector3 best = Vector3.zero;
		float bestDist = float.MaxValue;
		foreach (Transform t in transform)
		{
			if (!t.gameObject.activeInHierarchy) continue;
			Vector3 p = pt.InverseTransformPoint(t.position);
			p.z = 0f;
			float d = (p - centre).sqrMagnitude;
			if (d < bestDist) { bestDist = d; best = p; }
		}
		if (bestDist == float.MaxValue) return;
		SpringPanel.Begin(pt.gameObject, pt.localPosition - (best - centre), springStrength);
	}
}

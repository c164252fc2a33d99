// Stand-in for NGUI: NGUIMath, the widget bounds and spring helpers the game calls.
using System;
using UnityEngine;

public static class NGUIMath
{
	// World-space bounds of the widgets on and below the transform (only the transform's position if none).
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans) { return WidgetBounds(trans, null); }

	// The same, in the local space of `relativeTo` when given.
	internal static Bounds WidgetBounds(Transform trans, Transform relativeTo)
	{
		Bounds b = new Bounds(relativeTo != null ? relativeTo.InverseTransformPoint(trans.position) : trans.position, Vector3.zero);
		bool first = true;
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
		{
			Vector2 size = w.relativeSize;
			Vector2 offset = w.pivotOffset;
			float x0 = offset.x * size.x, y1 = offset.y * size.y;
			float x1 = x0 + size.x, y0 = y1 - size.y;
			Transform wt = w.cachedTransform;
			foreach (Vector3 corner in new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y0, 0f), new Vector3(x1, y1, 0f) })
			{
				Vector3 v = wt.TransformPoint(corner);
				if (relativeTo != null) v = relativeTo.InverseTransformPoint(v);
				if (first) b = new Bounds(v, Vector3.zero);
				else b.Encapsulate(v);
				first = false;
			}
		}
		return b;
	}

	// Slows the velocity down by `strength` over `deltaTime` and returns the distance travelled meanwhile.
	public static Vector2 SpringDampen(ref Vector2 velocity, float strength, float deltaTime)
	{
		float keep = (float)Math.Exp(-strength * deltaTime);
		Vector2 travelled = velocity * ((1f - keep) / strength);
		velocity = velocity * keep;
		return travelled;
	}
}

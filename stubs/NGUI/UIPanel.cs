// Stand-in for NGUI: UIPanel (the widgets' group: alpha and clip rectangle) and UIDrawCall's clipping kind.
using UnityEngine;

public class UIDrawCall
{
	public enum Clipping { None }
}

public class UIPanel : MonoBehaviour
{
	public bool widgetsAreStatic;

	float mAlpha = 1f;
	UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	Vector4 mClipRange = Vector4.zero;
	Vector2 mClipSoftness = Vector2.zero;

	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	public UIDrawCall.Clipping clipping { get { return mClipping; } set { mClipping = value; } }

	// Centre x, y and size z, w in the panel's local space.
	public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }

	public Vector2 clipSoftness { get { return mClipSoftness; } set { mClipSoftness = value; } }

	public Transform cachedTransform { get { return transform; } }
}

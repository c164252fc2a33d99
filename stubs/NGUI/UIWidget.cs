// Stand-in for NGUI: UIWidget, the base of the drawn elements. Nothing is drawn; it keeps what the game sets.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	Color mColor = Color.white;
	Pivot mPivot = Pivot.Center;
	int mDepth;

	public Color color { get { return mColor; } set { mColor = value; } }

	public float alpha { get { return mColor.a; } set { mColor.a = value; } }

	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

	public int depth { get { return mDepth; } set { mDepth = value; } }

	public Transform cachedTransform { get { return transform; } }

	// Size in units of the transform's scale: 1x1 for sprites and textures, whose scale is their pixel size.
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	// Offset of the top-left corner from the pivot, in units of relativeSize (x right, y up).
	public Vector2 pivotOffset
	{
		get
		{
			int col = (int)mPivot % 3, row = (int)mPivot / 3;
			return new Vector2(-0.5f * col, 0.5f * row);
		}
	}

	// Visible when enabled, active and not faded out by itself or a panel above it.
	public bool isVisible
	{
		get
		{
			float a = mColor.a;
			for (Transform t = transform; t != null; t = t.parent)
			{
				UIPanel p = t.GetComponent<UIPanel>();
				if (p != null) a *= p.alpha;
			}
			return enabled && gameObject.activeInHierarchy && a > 0.001f;
		}
	}

	public virtual void MakePixelPerfect()
	{
		Transform t = transform;
		Vector3 pos = t.localPosition;
		t.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
		Vector3 scale = t.localScale;
		t.localScale = new Vector3(Mathf.Round(scale.x), Mathf.Round(scale.y), 1f);
	}

	// Geometry would be rebuilt here; without drawing there is nothing to do.
	public void Update() { }
}

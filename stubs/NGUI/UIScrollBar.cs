// Stand-in for NGUI: UIScrollBar (value and bar size, faded through its widgets) and UISlider
// (a value from 0 to 1 that tells onValueChange when it changes).
using UnityEngine;

public class UIScrollBar : MonoBehaviour
{
	float mValue;
	float mSize = 1f;
	float mAlpha = 1f;

	public float scrollValue { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }

	public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }

	public float alpha
	{
		get { return mAlpha; }
		set
		{
			mAlpha = Mathf.Clamp01(value);
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>()) w.alpha = mAlpha;
		}
	}
}

public class UISlider : MonoBehaviour
{
	public delegate void OnValueChange(float val);

	public OnValueChange onValueChange;

	float mValue = 1f;

	public float sliderValue
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			if (onValueChange != null) onValueChange(v);
		}
	}
}

// Stand-in for NGUI: UILabel (text in a bitmap font) and UIFont. No glyphs: sizes are measured in
// font-size units, a wide (CJK) character counting 1 and any other 0.5.
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public int size = 16;
}

public class UILabel : UIWidget
{
	public UIFont font;
	public int lineWidth;

	string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }

	public override Vector2 relativeSize
	{
		get
		{
			float scale = transform.localScale.x;
			float maxWidth = (lineWidth > 0 && scale > 0f) ? lineWidth / scale : float.MaxValue;
			float width = 0f;
			int lines = 0;
			foreach (string line in mText.Split('\n'))
			{
				float w = 0f;
				foreach (char c in line) w += c >= '\u1100' ? 1f : 0.5f;
				int n = 1;
				if (w > maxWidth) { n = Mathf.CeilToInt(w / maxWidth); w = maxWidth; }
				lines += n;
				if (w > width) width = w;
			}
			return new Vector2(Mathf.Max(width, 0.01f), lines);
		}
	}

	// The scale becomes the font's pixel size.
	public override void MakePixelPerfect()
	{
		if (font != null) transform.localScale = new Vector3(font.size, font.size, 1f);
		base.MakePixelPerfect();
	}
}

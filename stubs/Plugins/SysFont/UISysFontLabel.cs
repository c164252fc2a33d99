// Stand-in for SysFont's UISysFontLabel, an NGUI widget that draws text with the device's fonts. Nothing is
// drawn: the text, font size and maximum width are kept, and the text's size is measured from them
// (a full-width character is FontSize wide, other characters half that; a line is 1.2 FontSize high).
using System;

public class UISysFontLabel : UIWidget
{
	string mText = string.Empty;
	int mFontSize = 24;
	int mMaxWidthPixels;

	public string Text { get { return mText; } set { mText = value ?? string.Empty; } }

	public int FontSize { get { return mFontSize; } set { mFontSize = value; } }

	// Lines wrap at this width; 0 means they do not wrap.
	public int MaxWidthPixels { get { return mMaxWidthPixels; } set { mMaxWidthPixels = value; } }

	public int TextWidthPixels { get { int w, lines; Measure(out w, out lines); return w; } }

	public int TextHeightPixels { get { int w, lines; Measure(out w, out lines); return lines * mFontSize * 6 / 5; } }

	void Measure(out int width, out int lines)
	{
		width = 0;
		lines = mText.Length == 0 ? 0 : 1;
		int x = 0;
		foreach (char c in mText)
		{
			if (c == '\n')
			{
				lines++;
				x = 0;
				continue;
			}
			int w = c < 0x80 ? mFontSize / 2 : mFontSize;
			if (mMaxWidthPixels > 0 && x > 0 && x + w > mMaxWidthPixels)
			{
				lines++;
				x = 0;
			}
			x += w;
			width = Math.Max(width, x);
		}
	}
}

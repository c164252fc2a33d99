// Stand-in for NGUI: UITexture, a widget showing a whole texture or a part of it (uvRect).
using UnityEngine;

public class UITexture : UIWidget
{
	Material mMat;
	Texture mTex;
	Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Material material { get { return mMat; } set { mMat = value; } }

	public Texture mainTexture
	{
		get { return mTex != null ? mTex : (mMat != null ? mMat.mainTexture : null); }
		set { mTex = value; }
	}

	public Rect uvRect { get { return mRect; } set { mRect = value; } }
}

// Stand-in for NGUI: UIAtlas, a texture with named sprites.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public class Sprite
	{
		public string name;
		public Rect inner;
		public float paddingLeft;
		public float paddingRight;

		/// <summary>
		/// Only left and right padding count here, whereas NGUI's sprite also has top and bottom
		/// padding.
		/// </summary>
		public bool hasPadding { get { return paddingLeft != 0f || paddingRight != 0f; } }
	}

	public Texture texture;
	public List<Sprite> spriteList = new List<Sprite>();

	public Sprite GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (Sprite s in spriteList)
			if (s.name == name) return s;
		return null;
	}
}

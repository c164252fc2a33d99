/*
 * Shows a string as a row of atlas sprites, one per character, and plays a staggered motion on
 * each. Show grows a pool of child sprites under the "Container" child to the string length. It
 * then lays them out left to right, moves the container to match the requested pivot and starts
 * each element's motion with a delay based on its index. Elements are reused across calls and are
 * only disabled when a shorter string is shown.
 */
using UnityEngine;

using System.Collections.Generic;

using Holoville.HOTween;
using Holoville.HOTween.Core;

public class AnimatedSpriteString : MonoConstructable
{
	/// <summary>
	/// One pooled character slot: its transform, its sprite and its own motion built from the
	/// shared motion template.
	/// </summary>
	public class Element
	{
		public Transform t;
		public UISprite sprite;
		public HOTMotionSeq motion;
	}
	
	public UIAtlas atlas;
	public int depth;
	public HOTMotionSeq motion;
	public float delayBetweenElements;
	
	protected Transform _container;
	protected List<Element> _elements;
	
	protected override bool OnConstruct()
	{
		_container = _transform.Find("Container");
		_elements = new List<Element>(8);
		return true;
	}
	
	/// <summary>
	/// The pool only grows: a 3-character string shown after an 8-character one creates nothing,
	/// and ShowSprites hides the extra five.
	/// </summary>
	protected void GenerateSprites(string str)
	{
		Construct();
		if (str.Length <= _elements.Count)
		{
			return;
		}
		for (int i = _elements.Count, n = str.Length; i < n; ++i)
		{
			GenerateSprite();
		}
	}
	
	protected void GenerateSprite()
	{
		Element element = new Element();
		_elements.Add(element);
		GameObject go = new GameObject("Elem" + _elements.Count);
		go.layer = _container.gameObject.layer;
		element.t = go.transform;
		element.t.parent = _container.transform;
		element.t.localPosition = Vector3.zero;
		element.sprite = go.AddComponent<UISprite>();
		UISprite sprite = element.sprite;
		sprite.atlas = atlas;
		sprite.depth = depth;
		element.motion = new HOTMotionSeq(motion, element.t);
	}
	
	protected void ShowSprites(string str, string prefix, Color color, UIWidget.Pivot pivot)
	{
		float base_x = 0f;
		int i = 0;
		for (int n = str.Length; i < n; ++i)
		{
			Element element = _elements[i];
			UISprite sprite = element.sprite;
			Transform elementTrans = element.t;
			Vector3 elementLocalPos = elementTrans.localPosition;
			elementLocalPos.x = base_x;
			if (sprite.color != color)
			{
				sprite.color = color;
			}
			// Each sprite is anchored on its left edge (top-left or bottom-left for top and bottom
			// pivots), so base_x marks its left side; horizontal alignment comes later from moving
			// the whole container.
			if (pivot == UIWidget.Pivot.Center || pivot == UIWidget.Pivot.Left || pivot == UIWidget.Pivot.Right)
			{
				sprite.pivot = UIWidget.Pivot.Left;
			}
			else if (pivot == UIWidget.Pivot.Top || pivot == UIWidget.Pivot.TopLeft || pivot == UIWidget.Pivot.TopRight)
			{
				sprite.pivot = UIWidget.Pivot.TopLeft;
			}
			else
			{
				sprite.pivot = UIWidget.Pivot.BottomLeft;
			}
			elementTrans.localPosition = elementLocalPos;
			sprite.spriteName = prefix + str[i];
			sprite.MakePixelPerfect();
			UIAtlas.Sprite atlasSprite = sprite.GetAtlasSprite();
			if (!atlasSprite.hasPadding)
			{
				// The x scale left by MakePixelPerfect is used as the advance and rounded up, so
				// the next sprite starts on a whole pixel: 0 + 10.4 gives 11.
				base_x = Mathf.Ceil(base_x + elementTrans.localScale.x);
			}
			else
			{
				//スプライト拡大サイズの端数を削る
				base_x = Mathf.Ceil(base_x + elementTrans.localScale.x * (1 + atlasSprite.paddingLeft + atlasSprite.paddingRight));
			}
			if (!sprite.enabled)
			{
				sprite.enabled = true;
				sprite.SetActiveSelf(true);
			}
		}
		Vector3 localPos = _container.localPosition;
		// Centre pivots shift the row left by half its total width, rounded toward zero, so a
		// 25-pixel row sits at -12; right pivots shift by the full width.
		if (pivot == UIWidget.Pivot.Center || pivot == UIWidget.Pivot.Top || pivot == UIWidget.Pivot.Bottom)
		{
			localPos.x = Mathf.Ceil(-base_x / 2f);
		}
		else if (pivot == UIWidget.Pivot.Right || pivot == UIWidget.Pivot.TopRight || pivot == UIWidget.Pivot.BottomRight)
		{
			localPos.x = -base_x;
		}
		else
		{
			localPos.x = 0f;
		}
		_container.localPosition = localPos;
		// i carries on from str.Length, so only pool slots past the end of the string are hidden.
		for (int n = _elements.Count; i < n; ++i)
		{
			UISprite sprite = _elements[i].sprite;
			if (sprite.enabled)
			{
				sprite.enabled = false;
				sprite.SetActiveSelf(false);
			}
		}
	}
	
	protected void AnimateSprites(float delay, TweenDelegate.TweenCallback complete)
	{
		float start_delay;
		for (int i = 0, n = _elements.Count; i < n; ++i)
		{
			Element element = _elements[i];
			// complete is hooked to the pool's last element, which starts last; with a delay of
			// 0.05 the fourth element starts at 0.15 seconds.
			if (i + 1 == n && complete != null)
			{
				RegisterCompleteEventHandler(element.motion, complete);
			}
			start_delay = i * delay;
			element.motion.Play(start_delay);
		}
	}
	
	protected static void RegisterCompleteEventHandler(HOTMotionSeq motion, TweenDelegate.TweenCallback complete)
	{
		// The handler is attached to both start and complete events but acts only on "complete",
		// then detaches itself from both, so complete runs at most once per registration.
		HOTMotionSeq.OnEventHandler callback = null;
		callback = (parameter) => {
			if (parameter != "complete")
			{
				return;
			}
			motion.OnDidStart -= callback;
			motion.OnDidComplete -= callback;
			callback = null;
			complete();
		};
		motion.OnDidStart += callback;
		motion.OnDidComplete += callback;
	}
	
	protected void OnDestroy()
	{
		if (_elements != null)
		{
			foreach (var element in _elements)
			{
				element.motion.Kill();
			}
			_elements.Clear();
			_elements = null;
		}
	}
	
	public void Show(string str, string prefix, Color color, UIWidget.Pivot pivot, TweenDelegate.TweenCallback complete = null)
	{
		if (string.IsNullOrEmpty(str))
		{
			return;
		}
		GenerateSprites(str);
		ShowSprites(str, prefix, color, pivot);
		AnimateSprites(delayBetweenElements, complete);
	}
}

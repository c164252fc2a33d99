/*
 * Shows a string as a row of NGUI labels, one per character. Each character drops in from below in
 * turn, the row holds briefly, then the whole row slides off to the left and the labels are
 * switched off. Show is the entry point and calls GenerateLabels, ShowLabels and AnimateLabels in
 * that order. Labels are pooled in _elements and reused across calls, and the pool only grows when
 * a longer string arrives. Each element owns its own tween sequence, while the slide-out is a
 * single tween on the shared container.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class AnimatedLabelString : MonoConstructable
{
	/// <summary>
	/// Pooled per-character slot: its transform, its label, and the running sequence, which is kept
	/// so it can be killed before a new one starts.
	/// </summary>
	public class Element
	{
		public Transform t;
		public UILabel label;
		public Sequence seq;
	}
	
	public UIFont font;
	public int depth = 0;
	
	// Cache Variables
	protected Transform _container;
	protected List<Element> _elements;
	protected Tweener _hideTween;
	
	// Constructor
	protected override bool OnConstruct ()
	{
		_container = _transform.Find("Container");
		_elements = new List<Element>(8);
		return true;
	}
	
	// Methods
	protected void GenerateLabels (string str)
	{
		Construct();
		
		// The pool only grows. With 3 pooled labels and a 5-character string, two labels are
		// added; a shorter string leaves extra labels, which ShowLabels then disables.
		int diff = str.Length - _elements.Count;
		if (diff <= 0) {
			return;
		}
		
		for (int i = _elements.Count, j = str.Length; i < j; ++i) {
			GenerateLabel();
		}
	}
	
	protected void GenerateLabel ()
	{
		Element element = new Element();
		_elements.Add(element);
		
		GameObject go = new GameObject("Elem" + _elements.Count);
		go.layer = _container.gameObject.layer;
		
		element.t = go.transform;
		element.t.parent = _container.transform;
		element.t.localPosition = Vector3.zero;
		element.label = go.AddComponent<UILabel>();
		
		UILabel L = element.label;
		L.font = font;
		L.depth = depth;
		element.seq = null;
	}
	
	protected void ShowLabels(string str, UIWidget.Pivot pivot)
	{
		Element element;
		UILabel label;
		Transform t;
		Vector3 v;
		
		float xpos = 0;
		
		int i;
		int c;
		for (i = 0, c = str.Length; i < c; ++i) {
			element = _elements[i];
			label = element.label;
			t = element.t;
			
			v = t.localPosition;
			v.x = xpos;
			// Each label starts 30 units below the row, and AnimateLabels tweens its y back to 0.
			v.y = -30;
			
			// Horizontally the labels are always left-anchored so xpos can accumulate. The
			// requested pivot only picks the vertical anchor here; horizontal alignment is done by
			// shifting the container below.
			if (pivot == UIWidget.Pivot.Center || pivot == UIWidget.Pivot.Left || pivot == UIWidget.Pivot.Right) {
				label.pivot = UIWidget.Pivot.Left;
			} else if (pivot == UIWidget.Pivot.Top || pivot == UIWidget.Pivot.TopLeft || pivot == UIWidget.Pivot.TopRight) {
				label.pivot = UIWidget.Pivot.TopLeft;
			} else {
				label.pivot = UIWidget.Pivot.BottomLeft;
			}
			
			t.localPosition = v;
			label.text = str[i].ToString();
			label.MakePixelPerfect();
			
			Vector3 rel = label.relativeSize;
			float real_w = rel.x * label.font.size;
			// Rounding up keeps every following character on a whole-pixel x.
			xpos = Mathf.Ceil(xpos + real_w);
			if (!label.enabled) {
				label.enabled = true;
				label.SetActiveSelf(true);
			}
		}
		
		v = _container.localPosition;
		// Example: three characters 20 wide give xpos 60, so Center puts the container at -30,
		// Right at -60 and Left at 0. Setting x here also brings the container back after a
		// slide-out.
		if (pivot == UIWidget.Pivot.Center || pivot == UIWidget.Pivot.Top || pivot == UIWidget.Pivot.Bottom) {
			v.x = Mathf.Ceil(-xpos / 2);
		} else if (pivot == UIWidget.Pivot.Right || pivot == UIWidget.Pivot.TopRight || pivot == UIWidget.Pivot.BottomRight) {
			v.x = -xpos;
		} else {
			v.x = 0;
		}
		
		_container.localPosition = v;
		
		// i continues from str.Length, so only the pooled labels past the end of the string are
		// switched off.
		for (c = _elements.Count; i < c ; ++i) {
			label = _elements[i].label;
			if (label.enabled) {
				label.enabled = false;
				label.SetActiveSelf(false);
			}
		}
	}
	
	protected void AnimateLabels(string str, TweenDelegate.TweenCallback complete)
	{
		TweenParms parms;
		SequenceParms seqParms;
		Sequence seq;
		
		int i;
		int c;
		Element element;
		for (i = 0, c = str.Length; i < c ; ++i) {
			element = _elements[i];
			element.label.enabled = true;
			element.label.alpha = 0.0f;
			
			// Starts are staggered by 0.08 s each; the fourth character (i = 3) begins at 0.24 s.
			float interval = i * 0.08f;
			bool isLast = (i + 1 == c);
			seqParms = null;
			
			// Only the last sequence reports completion: it fires the caller's callback and then
			// starts the slide-out, after an extra 0.5 s hold appended below.
			if (isLast) {
				seqParms = new SequenceParms();
				seqParms.OnComplete(delegate(TweenEvent evt) {
					if (complete != null) {
						complete();
					}
					
					HideAnimation();
				});
			}
			
			seq = new Sequence(seqParms);
			seq.AppendInterval(interval);
			
			// element is declared outside the loop, so the closure needs this per-iteration copy
			// to reach its own label.
			Element e = element;
			// The label stays invisible until its interval ends, so each character appears as its
			// drop begins.
			seq.AppendCallback(delegate {
				if (e != null && e.label != null && e.label.enabled) {
					e.label.alpha = 1;
				}
			});
			
			parms = new TweenParms();
			parms.Ease(EaseType.EaseOutBack);
			parms.NewProp("localPosition", new PlugVector3Y(0));
			seq.Append(HOTween.To(element.label.transform, 0.25f, parms));
			
			if (isLast) {
				seq.AppendInterval(0.5f);
			}
			
			HOTweenUtils.Kill(ref element.seq);
			element.seq = seq;
			element.seq.Play();
		}
	}
	
	protected void HideAnimation ()
	{
		float adjust = UIRootHelper.Instance.GetPixelSizeAdjustmentScale(Screen.height);
		// Moves the container past the left screen edge, converted by the pixel-size scale, with
		// the current offset added to it.
		float to = (-Screen.width / 2f - 50) * adjust + _container.localPosition.x * 2;
		
		TweenParms parms = new TweenParms();
		parms.Ease(EaseType.EaseInExpo);
		parms.NewProp("localPosition", new PlugVector3X(to));
		parms.OnComplete(delegate {
			HideLabels();
		});
		
		HOTweenUtils.Kill(ref _hideTween);
		_hideTween = HOTween.To(_container, 0.2f, parms);
	}
	
	protected void HideLabels ()
	{
		if (_elements != null) {
			foreach (Element el in _elements) {
				HOTweenUtils.Kill(ref el.seq);
				el.label.enabled = false;
			}
		}
	}
	
	protected void OnDestroy ()
	{
		HOTweenUtils.Kill(ref _hideTween);
		
		if (_elements != null) {
			foreach (Element el in _elements) {
				HOTweenUtils.Kill(ref el.seq);
			}
			
			_elements.Clear();
			_elements = null;
		}
	}
	
	// Interface
	public void Show(string str, UIWidget.Pivot pivot, TweenDelegate.TweenCallback complete = null)
	{
		if (string.IsNullOrEmpty(str)) {
			return;
		}
		
		// Stops a pending slide-out so that its HideLabels call cannot switch off the labels that
		// are about to be shown.
		HOTweenUtils.Kill(ref _hideTween);
		GenerateLabels(str);
		ShowLabels(str, pivot);
		AnimateLabels(str, complete);
	}
}

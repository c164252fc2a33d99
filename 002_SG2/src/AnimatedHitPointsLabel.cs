/*
 * Shows a floating hit-point number that counts toward a target while it bobs, scales or pops,
 * using HOTween sequences. Initialize shifts the container according to the label pivot and
 * applies a uniform scale. Each animation method builds a Sequence whose tweens drive the
 * HitPoints property, and that property's setter rewrites the label text. Play kills the previous
 * sequence before starting the new one, so one instance runs only one animation at a time, and
 * OnDestroy kills whatever is left. Every sequence's completion callback writes the exact integer
 * target to the label and then calls the caller's callback.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class AnimatedHitPointsLabel : MonoConstructable
{
	public EaseType ease = EaseType.Linear;

	public UIFont nomalFont;
	public UIFont criticalFont;
	public float animateDuration = 0.1f;
	public float animateTranslateY = 20.0f;
	public float scalingDuration = 0.5f;

	protected Transform _container;
	protected UILabel _label;
	protected Color _color;
	protected Vector3 _initialLabelPos;

	protected Sequence _seq;

	/// <summary>
	/// Kept as a float so tweens can pass through fractional values between whole hit points.
	/// </summary>
	protected float _hitPoints;

	public float HitPoints
	{
		get
		{
			return _hitPoints;
		}

		set
		{
			_hitPoints = value;

			if (_label != null) {
				// The setter runs on every tween step, and Ceil rounds the fractional values up,
				// so 12.3 is shown as 13.
				_label.text = Mathf.Ceil (_hitPoints).ToString ();
			}
		}
	}

	protected override bool OnConstruct ()
	{
		_container = transform;

		// Transform.Find returns null when there is no child named "Label", and GetComponent on
		// that null then throws, so the prefab must contain one.
		_label = _container.Find ("Label").GetComponent<UILabel> ();
		// Reset moves the label back here before each animation, because the bob tweens move it
		// relative to wherever it currently is.
		_initialLabelPos = _label.transform.localPosition;

		return true;
	}

	protected void OnDestroy ()
	{
		HOTweenUtils.Kill (ref _seq);
	}

	public void Initialize (uint hitPoints, Color color, UIWidget.Pivot pivot, float showScale)
	{
		// Makes sure _label and _initialLabelPos are cached before they are used below.
		Construct ();

		_color = color;

		_hitPoints = (float)hitPoints;

		_label.text = _hitPoints.ToString ();
		_label.color = color;
		_label.MakePixelPerfect ();

		Vector3 containerPos = _container.localPosition;

		Vector3 labelScale = _label.cachedTransform.localScale;

		// Centred pivots shift the container left by half the label's x scale, rounded up. A width
		// of 45 moves x by Ceil(-22.5) = -22. Right pivots shift it by the full width, and left
		// pivots are left unchanged.
		if (pivot == UIWidget.Pivot.Center ||
			pivot == UIWidget.Pivot.Top ||
			pivot == UIWidget.Pivot.Bottom) {
			containerPos.x += Mathf.Ceil (labelScale.x * -0.5f);
		} else if (pivot == UIWidget.Pivot.Right ||
		           pivot == UIWidget.Pivot.TopRight ||
		           pivot == UIWidget.Pivot.BottomRight) {
			containerPos.x -= labelScale.x;
		}

		_container.localPosition = containerPos;

		Vector3 s = _container.localScale;
		s.x = s.y = s.z = showScale;
		_container.localScale = s;
	}

	protected void Reset ()
	{
		_label.transform.localPosition = _initialLabelPos;
		_label.enabled = true;
	}

	protected void Play (Sequence seq)
	{
		HOTweenUtils.Kill (ref _seq);

		// Killing first keeps two sequences from writing HitPoints and positions at once.
		_seq = seq;
		_seq.Play ();
	}

	protected void SetFont(bool isCritical)
	{
		if (isCritical) {
			// Swapping only from the normal font keeps repeated critical calls from multiplying
			// the scale by 1.1 again each time.
			if (_label.font == nomalFont) {
				_label.font = criticalFont;
				_label.MakePixelPerfect ();
				_label.transform.localScale *= 1.1f;
			}
			
			// Critical text is always white, and non-critical text goes back to the colour saved
			// by Initialize.
			_label.color = Color.white;
		} else {
			if (_label.font == criticalFont) {
				_label.font = nomalFont;
				_label.color = _color;
				_label.MakePixelPerfect ();
			}

			_label.color = _color;
		}
	}

	public void Animate (uint hitPoints, Color color, UIWidget.Pivot pivot, float showScale, TweenDelegate.TweenCallback complete = null)
	{
		// The count starts at 1, or at 0 when the target is 0, and the tween then counts up to
		// hitPoints.
		uint initialHitPoints = (hitPoints > 0) ? 1u : 0u;

		Initialize (initialHitPoints, color, pivot, showScale);

		Animate (hitPoints, false, complete);
	}

	public void Animate (uint hitPoints, bool isCritical, TweenDelegate.TweenCallback complete = null)
	{
		SetFont (isCritical);
		Reset ();

		SequenceParms comParms = CreateSequenceParams (hitPoints, complete);
		Sequence seq = new Sequence (comParms);

		TweenParms tp = new TweenParms ();
		// The true argument makes the Y move relative: the label rises animateTranslateY over
		// animateDuration and then drops by the same amount. The whole run is 2 × animateDuration,
		// which is 0.2 s by default.
		tp.Prop ("localPosition", new PlugVector3Y (animateTranslateY, ease, true));
		seq.Insert (0.0f, HOTween.To (_label.transform, animateDuration, tp));
		
		InsertHitPointsTween (hitPoints, seq, 0.0f, animateDuration);

		tp = new TweenParms ();
		tp.Prop ("localPosition", new PlugVector3Y (-animateTranslateY, ease, true));
		seq.Insert (animateDuration, HOTween.To (_label.transform, animateDuration, tp));

		Play (seq);
	}

	public void ScalingAnimate (uint finalHitPoints, float finalShowScale, float translateY, TweenDelegate.TweenCallback complete = null)
	{
		Reset ();

		SequenceParms comParms = CreateSequenceParams (finalHitPoints, complete);
		Sequence seq = new Sequence (comParms);

		TweenParms tp;

		Vector3 to = _container.localScale;
		// Only x and y take finalShowScale, and z keeps its current value. The move by translateY
		// is relative and runs over the same scalingDuration as the count.
		to.x = to.y = finalShowScale;

		tp = new TweenParms ();
		tp.Prop ("localScale", to);
		tp.Prop ("localPosition", new PlugVector3Y (translateY, ease, true));
		seq.Insert (0.0f, HOTween.To (_container, scalingDuration, tp));

		InsertHitPointsTween (finalHitPoints, seq, 0.0f, scalingDuration);

		Play (seq);
	}

	public void CriticalScalingAnimate (uint finalHitPoints, TweenDelegate.TweenCallback complete = null)
	{
		Reset ();

		SequenceParms comParms = CreateSequenceParams (finalHitPoints, complete);
		Sequence seq = new Sequence (comParms);

		// The timeline is a 0.1 s wait, a 0.1 s rise, a 0.2 s scale-up and a 0.2 s hold, for 0.6 s
		// in total. The count runs from 0.1 s to 0.4 s.
		seq.AppendInterval (0.1f);

		TweenParms tp;

		tp = new TweenParms ();
		// This is absolute, not relative: the target is the y position at build time plus 35. Here
		// transform and _container are the same object.
		tp.Prop ("localPosition", new PlugVector3Y (transform.localPosition.y + 35.0f));
		tp.Ease (EaseType.EaseInCubic);
		seq.Append (HOTween.To (_container, 0.1f, tp));

		tp = new TweenParms ();
		// The target is 1.4 times the container scale at the moment the sequence is built.
		tp.Prop ("localScale", _container.localScale * 1.4f);
		tp.Ease (EaseType.EaseOutBack);
		seq.Append (HOTween.To (_container, 0.2f, tp));

		InsertHitPointsTween (finalHitPoints, seq, 0.1f, 0.3f);

		seq.AppendInterval (0.2f);

		Play (seq);
	}

	protected void InsertHitPointsTween (uint hitPoints, Sequence seq, float delay, float duration)
	{
		TweenParms tp = new TweenParms ();
		// HOTween finds the property by the string "HitPoints", so renaming the property breaks
		// this tween.
		tp.Prop ("HitPoints", hitPoints);
		tp.Ease (ease);
		seq.Insert (delay, HOTween.To (this, duration, tp));
	}

	protected SequenceParms CreateSequenceParams (uint hitPoints, TweenDelegate.TweenCallback complete)
	{
		SequenceParms comParms = new SequenceParms ();
		// The closure captures hitPoints and complete. Writing the integer target here makes the
		// label end on the exact value whatever the last eased step showed.
		comParms.OnComplete (delegate(TweenEvent evt) {
			if (_label != null) {
				_label.text = hitPoints.ToString ();
			}

			if (complete != null) {
				complete ();
			}
		});

		return comParms;
	}
}

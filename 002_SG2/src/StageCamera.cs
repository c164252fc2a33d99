/*
 * Moves a stage camera and keeps a separate scroll position that follows the same moves. Each move
 * runs two HOTween tweens to one target: one on the transform in LateUpdate and one on
 * CalcParam._scrollPos in Update, so ScrollPosition can be read during Update. Starting a move or
 * fixing a position kills both running tweens first.
 */
using UnityEngine;
using Holoville.HOTween;

public class StageCamera : MonoConstructable
{
	public class CalcParam
	{
		public Vector3 _scrollPos;
	}
	protected Tweener _moveToTween;
	protected Tweener _moveToTweenCalc;

	protected CalcParam calcParam = new CalcParam();

	public Vector2 Pos
	{
		get { return _transform.localPosition;}
		set
		{
			Vector3 pos = _transform.localPosition;
			pos.x = value.x;
			pos.y = value.y;

			// Writes only on change, keeping the scroll position in step with direct moves.
			if(_transform.localPosition != pos)
			{
				_transform.localPosition = pos;
				calcParam._scrollPos = pos;
			}
		}
	}

	public Vector3 ScrollPosition
	{
		get { return calcParam._scrollPos; }
	}

	protected void OnDestroy()
	{
		KillTweens();
	}

	protected void KillTweens()
	{
		HOTweenUtils.Kill(ref _moveToTween);
		HOTweenUtils.Kill(ref _moveToTweenCalc);
	}

	protected Vector3 ConvertToPos3(Vector2 pos)
	{
		var v = (Vector3)pos;
		v.z = _transform.localPosition.z;
		return v;
	}

	public void StayFixedAt(Vector2 pos)
	{
		KillTweens();
		Pos = pos;
	}
	
	public void MoveTo(Vector2 pos, float duration, TweenParms parms = null, TweenParms parms_calc = null)
	{
		// When parms is null, parms_calc is replaced even if one was passed.
		if(parms == null){
			parms = new TweenParms();
			parms_calc = new TweenParms();
		}
		if(parms_calc == null){
			parms_calc = new TweenParms();
		}
		parms.Prop("localPosition", ConvertToPos3(pos));
		parms.UpdateType(UpdateType.LateUpdate);
		HOTweenUtils.Kill(ref _moveToTween);
		_moveToTween = HOTween.To(_transform, duration, parms);

		HOTweenUtils.Kill(ref _moveToTweenCalc);
		parms_calc.Prop("_scrollPos", ConvertToPos3(pos));
		parms_calc.UpdateType(UpdateType.Update);
		_moveToTweenCalc = HOTween.To(calcParam, duration, parms_calc);
	}

	void Update()
	{

	}


	public void DollyToWorldPos(float posX, float offset, float duration, TweenParms parms = null)
	{
		// Example: if world posX maps to local x 3, the current local x is 10 and offset is -1,
		// the target x is 12; y and z keep their current values.
		var pos = _transform.InverseTransformPoint(posX, 0, 0);
		pos.x += _transform.localPosition.x + offset;
		pos.y = _transform.localPosition.y;
		pos.z = _transform.localPosition.z;

		if(parms == null){
			parms = new TweenParms();
		}
		parms.Prop("localPosition", pos);
		parms.UpdateType(UpdateType.LateUpdate);
		HOTweenUtils.Kill(ref _moveToTween);
		_moveToTween = HOTween.To(_transform, duration, parms);

		HOTweenUtils.Kill(ref _moveToTweenCalc);
		var parms_calc = new TweenParms();
		parms_calc.Prop("_scrollPos", pos);
		parms_calc.UpdateType(UpdateType.Update);
		_moveToTweenCalc = HOTween.To(calcParam, duration, parms_calc);
	}

}

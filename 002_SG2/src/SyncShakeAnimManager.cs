/*
 * Shakes all registered widgets together by tweening its public rotation field and applying it as
 * a Z rotation to each widget every frame.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;


public class SyncShakeAnimManager : SyncAnimationManager
{
	//-------------------------------------------------------------------------
	//	メンバ変数
	//-------------------------------------------------------------------------
	public float rotation = 0;

	//-------------------------------------------------------------------------
	//	オーバーライド
	//-------------------------------------------------------------------------
	protected override Sequence CreateDefaultAmination()
	{
		SequenceParms seqParam = new SequenceParms();

		seqParam.Loops(-1, LoopType.Restart);
		// Resetting rotation to 0 after every loop makes each repeat start from rest.
		seqParam.OnStepComplete(()=>{rotation = 0;});

		Sequence seq = new Sequence(seqParam);

		TweenParms param = new TweenParms();

		seq.AppendInterval(0.5f);
				
		param.Ease(EaseType.EaseOutSine);
		param.NewProp("rotation", 6);
		// After a 0.5 s pause the angle swings through 6, -5, 4, -2, 1 and 0 degrees in 0.55 s of
		// tweens, then holds for 3 s, so each loop lasts 4.05 s.
		seq.Append(HOTween.To(this, 0.05f, param));

		param.Ease(EaseType.EaseInOutSine);
		param.NewProp("rotation", -5);
		seq.Append(HOTween.To(this, 0.10f, param));

		param.Ease(EaseType.EaseInOutSine);
		param.NewProp("rotation", 4);
		seq.Append(HOTween.To(this, 0.10f, param));

		param.Ease(EaseType.EaseInOutSine);
		param.NewProp("rotation", -2);
		seq.Append(HOTween.To(this, 0.10f, param));

		param.Ease(EaseType.EaseInOutSine);
		param.NewProp("rotation", 1);
		seq.Append(HOTween.To(this, 0.10f, param));

		param.Ease(EaseType.EaseInOutSine);
		param.NewProp("rotation", 0);
		seq.Append(HOTween.To(this, 0.10f, param));

		seq.AppendInterval(3.0f);

        return seq;
	}

	protected override void UpdateParam(UIWidget widget)
	{
		// This sets the world rotation and replaces whatever rotation the widget had before.
		widget.transform.rotation = Quaternion.Euler(0, 0, rotation);
	}
}

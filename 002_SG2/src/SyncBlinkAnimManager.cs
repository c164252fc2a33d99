/*
 * Blinks all registered widgets together by tweening its public alpha field and writing that value
 * to each widget's alpha every frame.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;


public class SyncBlinkAnimManager : SyncAnimationManager
{
	//-------------------------------------------------------------------------
	//	メンバ変数
	//-------------------------------------------------------------------------
	public float alpha = 1.0f;

	//-------------------------------------------------------------------------
	//	オーバーライド
	//-------------------------------------------------------------------------
	protected override Sequence CreateDefaultAmination()
	{
		SequenceParms seqParam = new SequenceParms();

		// One loop lasts 4 s: a 1 s hold, a 1 s ease down to 0.1, a 1 s ease back to 1, then
		// another 1 s hold. A loop count of -1 repeats it without end.
		seqParam.Loops(-1, LoopType.Restart);

		Sequence seq = new Sequence(seqParam);
		seq.AppendInterval(1.00f);

		TweenParms param = new TweenParms();

		param.Ease(EaseType.EaseInSine);
		param.NewProp("alpha", 0.1f);
		seq.Append(HOTween.To(this, 1.00f, param));

		param.Ease(EaseType.EaseOutSine);
		param.NewProp("alpha", 1);
		seq.Append(HOTween.To(this, 1.00f, param));

		seq.AppendInterval(1.00f);

		return seq;
	}

	protected override void UpdateParam(UIWidget widget)
	{
		widget.alpha = alpha;
	}
}

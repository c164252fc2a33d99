/*
 * Full-screen loading popup. Show starts an endless 10-second linear spin of the circle widget,
 * and Update dims both widgets for one frame at random intervals. The tween is killed on each
 * restart and on destroy.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// LoadingPopup class.
/// </summary>
public class LoadingPopup : SimplePopup
{
    public UIWidget circleWidget;
    public UIWidget loadingLabel;

    protected uint _nextBlinkIndex;
    protected uint _blinkCount;

    protected Sequence _rotateSeq;

    #region MonoBehaviour

    protected void Update()
    {
        // Random.Range with int arguments excludes its maximum, so the interval is 3 to 6 frames.
        // With an index of 4, counts 1, 2 and 3 stay bright, count 4 is dimmed, and then the count
        // resets.
        if (_blinkCount >= _nextBlinkIndex) {
            circleWidget.alpha = 0.5f;
            loadingLabel.alpha = 0.3f;
            _blinkCount = 0;
            _nextBlinkIndex = GetNextBlinkIndex();
        } else {
            circleWidget.alpha = 1.0f;
            loadingLabel.alpha = 1.0f;
        }

        ++_blinkCount;
    }

    #endregion

    #region UIViewController

    public override bool IsFullScreen { get { return true; } }

    #endregion

    public override void Show()
    {
        _nextBlinkIndex = GetNextBlinkIndex();

        PlayAnim();

        base.Show();
    }

    protected override void CloseAnimation()
    {
        base.ScalePanel(1.2f, 0.0f, fadeOutTime, OnPanelDidScaleDown);
    }

    #region private

    protected uint GetNextBlinkIndex()
    {
        return (uint)UnityEngine.Random.Range(3, 7);
    }

    #endregion

    #region HOTween

    protected void PlayAnim()
    {
        // Killing first keeps a repeated Show from stacking a second endless sequence.
        KillTweens();

        var parms = new SequenceParms();
        parms.Loops(-1, LoopType.Restart);

        _rotateSeq = new Sequence(parms);

        TweenParms rotateTweenParms = new TweenParms();
        rotateTweenParms.Ease(EaseType.Linear);
        rotateTweenParms.Prop("localEulerAngles", new Vector3(0.0f, 0.0f, 360.0f));
        _rotateSeq.Append(HOTween.To(circleWidget.transform, 10.0f, rotateTweenParms));

        _rotateSeq.Play();
    }

    protected void KillTweens()
    {
        HOTweenUtils.Kill(ref _rotateSeq);
    }

    #endregion

    #region CanvasObject(Unity4.6.3)

    protected override void OnDestroy()
    {
        KillTweens();

        base.OnDestroy();
    }

    #endregion
}

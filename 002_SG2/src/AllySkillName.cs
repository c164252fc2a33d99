using UnityEngine;
using System.Collections;
using Holoville.HOTween;

/// <summary>
/// Class to handle ally's skill cut in's name band ui.
/// </summary>
public class AllySkillName : MonoBehaviour
{
    /// <summary>
    /// Parent game object to help move along z-axis.
    /// </summary>
    public GameObject goParent;
    /// <summary>
    /// The background image sprite.
    /// </summary>
    public UISlicedSprite spriteBg;
    /// <summary>
    /// The skill name label.
    /// </summary>
    public UISysFontLabel labelName;

    /// <summary>
    /// ally enemy sequence control
    /// </summary>
    protected Sequence _publicSeqPos;
    /// <summary>
    /// ally enemy skill step show time sequence control
    /// </summary>
    protected Sequence _publicSeqTime;
    
    /// <summary>
    /// Ally reference
    /// </summary>
    protected AllyController _refAlly;

    /// <summary>
	/// On destroy.
	/// </summary>
	protected void OnDestroy()
    {
        HOTweenUtils.Kill(ref _publicSeqPos);
        HOTweenUtils.Kill(ref _publicSeqTime);
    }

    /// <summary>
    /// Sets the reference.
    /// </summary>
    /// <param name="ally">Ally.</param>
    public void SetRef(AllyController ally)
    {
        _refAlly = ally;
    }

    /// <summary>
    /// Shows the UI.
    /// </summary>
    /// <param name="skillName">Skill name.</param>
    public void ShowUI(string skillName)
    {
        Vector3 pos = transform.localPosition;
        // The label's z follows the ally's depth at twice the rate, offset by -500, so nearer
        // allies draw their label in front; an ally at z 10 gives -480.
        pos.z = -500 + _refAlly.transform.localPosition.z * 2;
        transform.localPosition = pos;
        // The parent is pushed by five times the ally's depth, to layer it apart from the label
        // itself.
        goParent.transform.localPosition = new Vector3(0.0f, 0.0f, _refAlly.transform.localPosition.z * 5);
        NGUIUtils.SetActiveDownwards(transform, true);

        labelName.Text = skillName;
        labelName.alpha = 0.0f;
        spriteBg.alpha = 0.0f;

        // Requires SetRef to have been called first, because the coroutine reads _refAlly every
        // frame.
        StartCoroutine(showSkillName());
    }

    /// <summary>
    /// Shows the skill name.
    /// </summary>
    /// <returns>The skill name.</returns>
    private IEnumerator showSkillName()
    {
        float t = 0.0f;

        Sequence seq = new Sequence();
        TweenParms tweenParams = new TweenParms();


        tweenParams.Ease(EaseType.Linear);
        tweenParams.NewProp("alpha", 1);
        // Both fades share one parameter object and start at 0, so the sprite and label appear
        // together over 0.1s.
        seq.Insert(0.0f, HOTween.To(spriteBg, 0.1f, tweenParams));


        tweenParams.Ease(EaseType.Linear);
        tweenParams.NewProp("alpha", 1);
        seq.Insert(0.0f, HOTween.To(labelName, 0.1f, tweenParams));

        // Killing the previous sequence stops an earlier show or hide from fighting over alpha
        // when names are shown back to back.
        HOTweenUtils.Kill(ref _publicSeqPos);
        _publicSeqPos = seq;
        _publicSeqPos.Play();

        // Holds for 0.4s while following the ally, then keeps following through the fade-out.
        while (t < 0.4f)
        {
            SyncPosition();
            t += Time.deltaTime;
            yield return null;
        }

        HideUI();

        t = 0.0f;
        // This only tracks position while the hide runs, it does not wait for it; the fade begins
        // after a 0.1s insert offset, so it ends around 0.2s.
        while (t < 0.1f)
        {
            SyncPosition();

            t += Time.deltaTime;

            yield return null;
        }

    }

    /// <summary>
    /// Syncs the position.
    /// </summary>
    private void SyncPosition()
    {
        // Repeats the depth rule from ShowUI so the label stays layered correctly as the ally
        // moves.
        transform.localPosition = new Vector3(
            _refAlly.transform.localPosition.x,
            _refAlly.transform.localPosition.y,
            -500 + _refAlly.transform.localPosition.z * 2);
        goParent.transform.localPosition = new Vector3(0.0f, 0.0f, _refAlly.transform.localPosition.z * 5);
    }

    /// <summary>
    /// Hides the UI.
    /// </summary>
    protected void HideUI()
    {
        SequenceParms endCallback = new SequenceParms();
        // Deactivates the hierarchy only once both fades finish, so the label is not cut off
        // mid-fade.
        endCallback.OnComplete(() =>
            {
                NGUIUtils.SetActiveDownwards(transform, false);
            });

        Sequence seq = new Sequence(endCallback);
        TweenParms tweenParams = new TweenParms();

        tweenParams.Ease(EaseType.Linear);
        tweenParams.NewProp("alpha", 0);
        seq.Insert(0.1f, HOTween.To(spriteBg, 0.1f, tweenParams));

        tweenParams.Ease(EaseType.Linear);
        tweenParams.NewProp("alpha", 0);
        seq.Insert(0.1f, HOTween.To(labelName, 0.1f, tweenParams));

        HOTweenUtils.Kill(ref _publicSeqPos);
        _publicSeqPos = seq;
        _publicSeqPos.Play();

    }
}

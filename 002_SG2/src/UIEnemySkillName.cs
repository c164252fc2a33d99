using UnityEngine;
using System.Collections;
using Holoville.HOTween;

/// <summary>
/// UI enemy skill name.
/// </summary>
public class UIEnemySkillName : MonoBehaviour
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
    /// Enemy reference
    /// </summary>
    protected EnemyController _refEnemy;
    
    /// <summary>
	/// On destroy.
	/// </summary>
	protected void OnDestroy()
    {
        HOTweenUtils.Kill(ref _publicSeqPos);
        HOTweenUtils.Kill(ref _publicSeqTime);
    }

    /// <summary>
    /// Shows the UI.
    /// </summary>
    /// <param name="skillName">Skill name.</param>
    public void ShowUI(string skillName, EnemyController enemy)
    {
        // The enemy reference is replaced on each call, and the coroutine reads it every frame
        // until it ends.
        _refEnemy = enemy;

        NGUIUtils.SetActiveDownwards(transform, true);
        labelName.gameObject.SetActive(true);
        // Forces the label on in case it was left disabled apart from its hierarchy.
        labelName.enabled = true;

        labelName.Text = skillName;
        labelName.alpha = 0.0f;
        spriteBg.alpha = 0.0f;

        StopCoroutine("showSkillName");
        StartCoroutine("showSkillName");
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
        seq.Insert(0.0f, HOTween.To(spriteBg, 0.1f, tweenParams));


        tweenParams.Ease(EaseType.Linear);
        tweenParams.NewProp("alpha", 1);
        seq.Insert(0.0f, HOTween.To(labelName, 0.1f, tweenParams));

        HOTweenUtils.Kill(ref _publicSeqPos);
        _publicSeqPos = seq;
        _publicSeqPos.Play();

        // Enemy names stay up for 0.75s, longer than the 0.4s used for allies.
        while (t < 0.75f)
        {
            SyncEnemyPosition();
            t += Time.deltaTime;
            yield return null;
        }

        HideUI();

        t = 0.0f;
        while (t < 0.1f)
        {
            SyncEnemyPosition();

            t += Time.deltaTime;

            yield return null;
        }

    }

    /// <summary>
    /// Syncs the enemy position.
    /// </summary>
    private void SyncEnemyPosition()
    {
        // Places the label toward the upper right of the body sprite: 40% of its inner width and
        // 85% of its inner height.
        Vector3 offset = new Vector3(_refEnemy.BodySprite.GetAtlasSprite().inner.width * 0.4f, _refEnemy.BodySprite.GetAtlasSprite().inner.height * 0.85f, 0.0f);

        // UI 的座標
        goParent.transform.position = new Vector3(_refEnemy.transform.position.x, _refEnemy.transform.position.y, 0);
        // The world position is copied first, and the offset is then added in local space, so the
        // offset is in sprite pixels rather than world units.
        Vector3 pos = goParent.transform.localPosition;
        pos.x += offset.x;
        pos.y += offset.y;
        pos.z = 0;
        goParent.transform.localPosition = pos;

    }

    /// <summary>
    /// Hides the UI.
    /// </summary>
    protected void HideUI()
    {
        SequenceParms endCallback = new SequenceParms();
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

        // Replaces the show sequence so a fade-in still running cannot fight this fade-out.
        HOTweenUtils.Kill(ref _publicSeqPos);
        _publicSeqPos = seq;
        _publicSeqPos.Play();

    }

}

/*
 * Plays a tutorial story and then starts the tutorial quest. Once the background texture has
 * loaded, the screen wires the skip button. It measures the story text and reveals it by tweening
 * the panel's clip height from 1 up to the text height over 10 seconds, and it shows a tap-to-next
 * hint at 12 seconds. Releasing the button before the hint appears completes the sequence.
 * Releasing it after the hint raises the story-finished tutorial event and starts the quest whose
 * ids Load stored. Load must therefore run before that second release.
 */
using Holoville.HOTween;
using SG2;
using UnityEngine;

public class TutorialStoryScreen : SimpleScreen
{
    protected QuestStartDetailInfo _questInfo;
    protected uint _dungeonId;
    protected uint _questId;
    public SimpleButton skipButton;
    public GameObject tapToNext;
    protected bool _canSkip;
    public UIPanel storyTextPanel;
    public LocalizedUILabelHelper localizedStoryText;
    public UIStretchEx storyTextStretch;
    protected float _storyTextHeight;
    protected Sequence _storyTextSeq;
    protected float _storyTextClipping;
    /// <summary>
    /// Turns the clip height into an NGUI clip rectangle whose top edge stays at the softness
    /// height. For example, a height of 100 and a softness of 10 give a centre y of -40 and a
    /// height of 100. The rectangle then spans from +10 down to -90, so raising the value reveals
    /// text downward.
    /// </summary>
    public float StoryTextClipping
    {
        get { return _storyTextClipping; }
        set
        {
            _storyTextClipping = value;
            Vector4 clipRange = storyTextPanel.clipRange;
            clipRange.y = -Mathf.RoundToInt((_storyTextClipping * 0.5f) - storyTextPanel.clipSoftness.y);
            clipRange.w = Mathf.RoundToInt(_storyTextClipping);
            storyTextPanel.clipRange = clipRange;
        }
    }

    protected override void OnDestroy()
    {
        HOTweenUtils.Kill(ref _storyTextSeq);
        base.OnDestroy();
    }

    public override void Show()
    {
        _Show();
    }

    public void _Show()
    {
        MenuController.Instance.LoadBackgroundTexture("backgrounds/menu/story", false, (success) =>
        {
            InitializeSkip();
            InitializeStory();
            Play();
            OnShown();
        });
    }

    protected void InitializeSkip()
    {
        skipButton.OnPressDelegate = OnSkipPressed;
        skipButton.enabled = true;
        NGUIUtils.SetActiveDownwards(tapToNext, false);
    }

    protected void InitializeStory()
    {
        localizedStoryText.UpdateTranslation();
        storyTextStretch.ForceUpdate();
        // The target height is the stretched text height plus the softness at both edges, so the
        // fully revealed text is not faded at the top or bottom.
        _storyTextHeight = storyTextStretch.transform.localScale.y;
        _storyTextHeight += storyTextPanel.clipSoftness.y * 2f;
        // Starts almost closed so the text is hidden before the tween runs.
        _storyTextClipping = 1f;
        StoryTextClipping = _storyTextClipping;
    }

    public void Load(uint dungeonId, uint questId)
    {
        _questInfo = new QuestStartDetailInfo();
        _questInfo.dungeonId = dungeonId;
        _questInfo.questId = questId;
        _questInfo.helperId = null;
        _questInfo.partyIndex = 0;
        _questInfo.useHelperNpc = false;
        _questInfo.helperNpcId = 0;
    }

    protected void Play()
    {
        SequenceParms sequenceParms = new SequenceParms();
        Sequence sequence = new Sequence(sequenceParms);
        TweenParms storyTweenParms = new TweenParms();
        // HOTween finds StoryTextClipping by its string name, so the setter runs on every tween
        // update; renaming the property would break this.
        storyTweenParms.Prop("StoryTextClipping", _storyTextHeight);
        storyTweenParms.Ease(EaseType.Linear);
        sequence.Insert(0, HOTween.To(this, 10f, storyTweenParms));
        sequence.InsertCallback(12f, () =>
        {
            NGUIUtils.SetActiveDownwards(tapToNext, true);
        });
        // Kills any earlier sequence before storing the new one, so two tweens never drive the
        // clip at the same time.
        HOTweenUtils.Kill(ref _storyTextSeq);
        _storyTextSeq = sequence;
        _storyTextSeq.Play();
        _canSkip = true;
    }

    protected void StartTutorialQuest()
    {
        // _canSkip is cleared before the event is raised, so the quest starts only once even if
        // the button is released again.
        if (!_canSkip)
        {
            return;
        }
        _canSkip = false;
        MenuController.RaiseTutorialEvent(MenuTutorialEvent.OnStoryDidFinish, this);
        StartQuest();
    }

    protected void StartQuest()
    {
        MenuController.Instance.StartQuest(_questInfo, null, null, OnStartQuest);
    }

    protected void OnStartQuest(APIError apiError, ClientResourceError resourceError)
    {
        // Only failures are handled here; on any API or resource error the game returns to the
        // entrance scene.
        bool hasError = apiError != null || resourceError != null;
        if (hasError)
        {
            MenuController.Instance.LoadEntranceScene();
        }
    }

    protected void OnSkipPressed(bool isDown, SimpleButton button)
    {
        if (_canSkip && !isDown)
        {
            if (!tapToNext.activeSelf)
            {
                _storyTextSeq.Complete();
            }
            else
            {
                StartTutorialQuest();
            }
        }
    }
}

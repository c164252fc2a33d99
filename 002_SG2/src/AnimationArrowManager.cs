/*
 * Spawns a row of arrow prefabs and plays them one after another, each fading and growing over
 * animationTime, with optional repetition of the whole sequence. OnConstruct instantiates
 * arrowCount arrows spaced by positionOffset and gives every AnimationArrow the same per-frame
 * alpha and scale steps. Update runs a small state machine: in AnimationPlay it starts the next
 * arrow every interval seconds, and once all arrows reach End it either stops or moves to Wait.
 * After nextLoopInterval seconds in Wait it resets all arrows and plays again. SetState lets
 * another component force a state, for example End to halt it.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationArrowManager : MonoConstructable
{
    public enum DirectionType
    {
        Right,
        Left,
    };

    public enum ScaleType
    {
        Increase,
        Decrease,
    };

    public enum StateType
    {
        AnimationPlay,      // 矢印アニメーション再生状態
        Wait,               // 次の矢印アニメーション再生待機状態
        End                 // アニメーション終了
    };

    // 複数表示する矢印の数
    [SerializeField]
    protected int arrowCount = 2;

    // １つの矢印にかける時間
    [SerializeField]
    protected float animationTime = 1f;

    // 矢印の出現間隔
    [SerializeField]
    protected float interval = 1f;

    // ループのときの間隔
    [SerializeField]
    protected float nextLoopInterval = 1.5f;

    // 各矢印の位置調整
    [SerializeField]
    protected Vector2 positionOffset = new Vector2(0f, 0f);

    [SerializeField]
    protected GameObject arrowPrefab;

    [SerializeField]
    protected DirectionType arrowDirection;

    protected StateType state;

    [SerializeField]
    protected bool isAnimationLoop;

    [SerializeField]
    protected float initializeAlpha;

    // 初期時の拡縮
    [SerializeField]
    protected float scaleInitValue;

    // 最終時(最大)の拡縮
    [SerializeField]
    protected float scaleMaxValue = 1f;

    protected List<AnimationArrow> arrows;
    protected int currentIndex;

    // 前回の再生開始時間
    protected float prevPlayTime;

    // アニメーションループのとき、
    // 前回のアニメーションが終了した時間
    protected float animationEndTime;

    protected float frameCount;
    protected float swayDegree;

    public AnimationArrowManager() : base() { }

    protected override bool OnConstruct()
    {

        // Steps are per frame and derived from the target frame rate: at 30 fps with animationTime
        // 1, alpha grows by 1/30 each frame and reaches 1 after about 30 frames. Real time
        // therefore matches animationTime only when the game actually runs at that rate.
        float frameRate = (float)Application.targetFrameRate;
        float alphaAmountOfChange = 1f / frameRate / this.animationTime;
        Vector2 animationScaleInitValue = new Vector2(0f, 0f);
        Vector2 animationScaleMaxValue = new Vector2(0f, 0f);
        Vector2 animationScaleIncrement = new Vector2(0f, 0f);
        this.arrows = new List<AnimationArrow>();
        Vector3 pos = new Vector3(0f, 0f, 0f);
        for (int i = 0; i < this.arrowCount; ++i)
        {
            GameObject arrow = NGUIUtils.Instantiate(this.arrowPrefab, this.gameObject.transform);

            // Arrow i lands at i × positionOffset, because pos is advanced only after each
            // placement.
            arrow.transform.localPosition = new Vector3(pos.x, pos.y, 0f);

            // Scales are computed once, from the first arrow's prefab scale, and every arrow
            // shares them. With a prefab scale of 1, scaleInitValue 0.5, scaleMaxValue 1, 30 fps
            // and animationTime 1, the step is (1 − 0.5) / 30 ≈ 0.0167 per frame.
            if (i == 0)
            {
                animationScaleInitValue.x = arrow.transform.localScale.x * this.scaleInitValue;
                animationScaleInitValue.y = arrow.transform.localScale.y * this.scaleInitValue;
                animationScaleMaxValue.x = arrow.transform.localScale.x * this.scaleMaxValue;
                animationScaleMaxValue.y = arrow.transform.localScale.y * this.scaleMaxValue;
                animationScaleIncrement.x = (animationScaleMaxValue.x - animationScaleInitValue.x) / frameRate / this.animationTime;
                animationScaleIncrement.y = (animationScaleMaxValue.y - animationScaleInitValue.y) / frameRate / this.animationTime;
            }

            // 次の表示矢印との位置をずらす
            pos.x += this.positionOffset.x;
            pos.y += this.positionOffset.y;

            AnimationArrow arrowComp = arrow.GetComponent<AnimationArrow>();

            // An instance without an AnimationArrow component stays in the hierarchy but is left
            // out of the list, so it never animates and does not count toward the end check.
            if (arrowComp != null)
            {
                arrowComp.SetAnimationInfo(
                    this.initializeAlpha,
                    alphaAmountOfChange,
                    this.arrowDirection,
                    animationScaleInitValue,
            
                    animationScaleMaxValue,
                    animationScaleIncrement);
                this.arrows.Add(arrowComp);
            }
        }

        // 矢印が無い場合は無視
        if (this.arrows.Count == 0)
        {
            this.state = StateType.End;
        }
        else
        {
            this.state = StateType.AnimationPlay;
        }

        // The first arrow starts only interval seconds after construction, because prevPlayTime
        // begins at the current time.
        this.prevPlayTime = Time.time;
        this.currentIndex = 0;
        this.swayDegree = 0f;

        return true;
    }

    void Update()
    {
        float time = Time.time;

        if (this.state == StateType.AnimationPlay)
        {
            // 前回の再生開始から指定時間経った
            if ((time - this.interval) >= this.prevPlayTime)
            {
                // Once every arrow has been started, currentIndex equals the count, and no further
                // arrow starts until Wait resets the index.
                if (this.currentIndex < this.arrows.Count)
                {
                    this.arrows[this.currentIndex].PlayAnimation();
                    this.currentIndex += 1;
                    this.prevPlayTime = time;
                }
            }

            // 最後のアニメーションが終了したら終了
            if (this.IsEndAllArrowAnimation() == true && this.currentIndex >= this.arrows.Count)
            {
                // Looping records when the sequence finished so that Wait can measure
                // nextLoopInterval from that moment. Without looping the manager stays in End,
                // where Update does nothing.
                if (this.isAnimationLoop == true)
                {
                    this.animationEndTime = time;
                    this.state = StateType.Wait;
                }
                else
                {
                    this.state = StateType.End;
                }
            }
        }

        // 次に再生開始の待機
        else if (this.state == StateType.Wait)
        {
            if ((time - this.nextLoopInterval) >= this.animationEndTime)
            {
                this.state = StateType.AnimationPlay;
                this.currentIndex = 0;
                // Setting prevPlayTime to 0 lets the first arrow of the new round start on the
                // next frame instead of waiting another interval.
                this.prevPlayTime = 0f;

                // 矢印の初期化
                this.InitAllArrow();
            }
        }
    }

    /// <summary>
    /// Returns true when every arrow is in End, and also when the list is empty.
    /// </summary>
    protected bool IsEndAllArrowAnimation()
    {
        bool isEnd = true;

        foreach (var arrow in this.arrows)
        {
            if (arrow.AnimationState != AnimationArrow.AnimationStateType.End)
            {
                isEnd = false;
                break;
            }
        }

        return isEnd;
    }

    protected void InitAllArrow()
    {
        foreach (var arrow in this.arrows)
        {
            arrow.InitArrow();
        }
    }

    public void SetState(StateType i_state)
    {
        this.state = i_state;
    }
}

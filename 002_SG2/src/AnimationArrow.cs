/*
 * Drives one arrow sprite that fades and scales a little every frame, and reports Wait, Play or
 * End through AnimationState. A controller first calls SetAnimationInfo to fix the per-frame alpha
 * and scale steps, then calls PlayAnimation to start. Update applies the steps until alpha leaves
 * the 0 to 1 range, snaps to the matching end values and stops. InitArrow puts the arrow back in
 * Wait with its start alpha and scale so it can be played again.
 */
using UnityEngine;

public class AnimationArrow : MonoConstructable
{
    public enum AnimationStateType
    {
        Wait,
        Play,
        End
    };

    protected UISprite arrowSprite;
    protected float initializeAlpha;
    protected float alphaAmountOfChange;
    protected AnimationArrowManager.DirectionType direction;
    protected AnimationStateType animationState;
    protected Vector2 initializeScale;
    protected Vector2 maxScale;
    protected Vector2 scaleIncrement;
    protected Vector2 scaleValue;

    public AnimationArrow() : base() { }

    public AnimationStateType AnimationState => this.animationState;

    /// <summary>
    /// Starts in Wait with zero steps and zero scales, so Update changes nothing until
    /// SetAnimationInfo and PlayAnimation have been called; the UISprite must sit on the same
    /// GameObject.
    /// </summary>
    protected override bool OnConstruct()
    {
        this.arrowSprite = this.gameObject.GetComponent<UISprite>();
        this.alphaAmountOfChange = 0f;
        this.animationState = AnimationStateType.Wait;
        this.initializeScale = new Vector2(0f, 0f);
        this.maxScale = new Vector2(0f, 0f);
        this.scaleIncrement = new Vector2(0f, 0f);
        this.scaleValue = new Vector2(0f, 0f);

        return true;
    }

    void Update()
    {
        if (this.AnimationState == AnimationStateType.Play)
        {
            this.arrowSprite.alpha += this.alphaAmountOfChange;
            this.scaleValue.x += this.scaleIncrement.x;
            this.scaleValue.y += this.scaleIncrement.y;
            this.SetScale(this.scaleValue);

            // The end is detected only once alpha passes beyond 0 or 1, and the sign of the step
            // picks the end state: a fade-in finishes at alpha 1 and maxScale, a fade-out at alpha
            // 0 and the initial scale. Scale is never checked, so the alpha step alone decides how
            // long the animation runs.
            if (this.arrowSprite.alpha < 0f || this.arrowSprite.alpha > 1f)
            {
                if (this.alphaAmountOfChange > 0f)
                {
                    this.arrowSprite.alpha = 1f;
                    this.SetScaleToMaxValue();
                }
                else
                {
                    this.arrowSprite.alpha = 0f;
                    this.SetScaleInitializeValue();
                }
                this.animationState = AnimationStateType.End;
            }
        }
    }

    public void SetAnimationInfo(
        float initializeAlpha,
        float amountOfChange,
        AnimationArrowManager.DirectionType direction,
        Vector2 scaleInitValue,
        Vector2 maxScale,
        Vector2 scaleIncrement
    )
    {
        this.initializeAlpha = initializeAlpha;
        this.alphaAmountOfChange = amountOfChange;
        this.initializeScale = scaleInitValue;
        this.gameObject.transform.localScale = new Vector3(this.initializeScale.x, this.initializeScale.y, 1f);
        this.maxScale = maxScale;
        this.scaleIncrement = scaleIncrement;
        this.arrowSprite.alpha = this.initializeAlpha;

        // Rotate is relative to the current rotation, so this turns the arrow a further 180° about
        // Y and mirrors it horizontally.
        if (direction == AnimationArrowManager.DirectionType.Right)
        {
            this.gameObject.transform.Rotate(new Vector3(0f, 180f, 0f));
        }
    }

    public void PlayAnimation()
    {
        this.animationState = AnimationStateType.Play;
    }

    protected void SetScaleInitializeValue()
    {
        this.scaleValue = this.initializeScale;
        this.SetScale(this.scaleValue);
    }

    protected void SetScaleToMaxValue()
    {
        this.scaleValue = this.maxScale;
        this.SetScale(this.scaleValue);
    }

    protected void SetScale(Vector2 scaleValue)
    {
        this.gameObject.transform.localScale = new Vector3(scaleValue.x, scaleValue.y, 1f);
    }

    public void InitArrow()
    {
        this.animationState = AnimationStateType.Wait;
        this.arrowSprite.alpha = this.initializeAlpha;
        this.SetScaleInitializeValue();
    }
}

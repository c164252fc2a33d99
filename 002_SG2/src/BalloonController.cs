/*
 * Plays one speech balloon's entrance and looping frame animation through a state machine driven
 * from Update. StartShow enters Advent, which shrinks the balloon from scale 3 toward 1 while
 * fading it in. Advent hands over to Shake, which jitters the position with a decaying width.
 * Shake then switches to Animation, which cycles the BalloonTextures one at a time and pauses
 * after each full loop. ResetState makes all textures transparent and returns to Hide, which has
 * no per-frame work.
 */
using UnityEngine;
using System.Collections.Generic;

public class BalloonController : MonoConstructable
{
    public enum DisplayState
    {
        Hide,
        Advent,
        Shake,
        Animation
    }
    protected delegate void UpdateFunctionDelegate();

    // 画像切替間隔
    private const float TEXTURE_SWITCH_INTERVAL = 0.03f;
    // 次のアニメーションまでの余裕時間
    private const float NEXT_ANIMATION_INTERVAL = 2f;
    // 吹き出し毎の動き
    private const float BALLOON_INITIAL_SCALE = 3f;
    private const float BALLOON_SCALE_CHANGE_VALUE = 0.25f;
    private const float SHAKE_DEGREE_INCREASE = 100f;
    protected const float INITIAL_SHAKING_WIDTH = 10.0f;

    protected List<BalloonTexture> balloonTextures;
    protected float switchTextureTime;
    protected float animationEndTime;
    protected int textureIndex;
    protected DisplayState state;
    protected float balloonScale;
    protected float balloonAlpha;
    protected Vector3 basePosition;
    protected Vector2 shakeDegree;
    protected float shakingWidth;
    /// <summary>
    /// Maps each state to its per-frame handler. Hide maps to null, so Update does nothing while
    /// hidden.
    /// </summary>
    protected Dictionary<DisplayState, UpdateFunctionDelegate> updateFunctions;

    protected override bool OnConstruct()
    {
        this.balloonTextures = new List<BalloonTexture>();
        this.switchTextureTime = 0;
        this.balloonScale = 0;
        this.balloonAlpha = 0;
        this.basePosition = this.gameObject.transform.localPosition;
        this.shakeDegree = new Vector2(0, 0);
        this.shakingWidth = 0;

        this.updateFunctions = new Dictionary<DisplayState, UpdateFunctionDelegate>();
        this.updateFunctions.Add(DisplayState.Hide, null);
        this.updateFunctions.Add(DisplayState.Advent, this.UpdateAdvent);
        this.updateFunctions.Add(DisplayState.Shake, this.UpdateShake);
        this.updateFunctions.Add(DisplayState.Animation, this.UpdateAnimation);

        this.state = DisplayState.Hide;

        return true;
    }

    public List<BalloonTexture> BalloonTextures
    {
        get { return balloonTextures; }
        set { balloonTextures = value; }
    }

    void Update()
    {
        if (this.updateFunctions[this.state] != null)
        {
            this.updateFunctions[this.state]();
        }
    }

    //-----------------------------------------------------------
    // テクスチャ制御
    //-----------------------------------------------------------
    protected void ShowTexture(int index)
    {
        // Only the texture at index gets alpha 1 and all others get alpha 0, so an out-of-range
        // index hides every texture.
        for (int i = 0; i < this.balloonTextures.Count; i++)
        {
            if (i == index)
            {
                this.balloonTextures[i].Show();
            }
            else
            {
                this.balloonTextures[i].Hide();
            }
        }
    }

    //-----------------------------------------------------------
    // 表示アニメーション制御
    //-----------------------------------------------------------
    public void StartShow()
    {
        // Starting from scale 3, Advent subtracts 0.25 per frame, so it takes 8 frames to reach 1.
        this.balloonScale = BALLOON_INITIAL_SCALE;
        this.gameObject.transform.localScale = new Vector3(this.balloonScale, this.balloonScale, 1);
        // GetTextureAlpha gives 0.1 divided by the scale, so the first frame has an alpha of about
        // 0.033.
        this.balloonAlpha = GetTextureAlpha();
        SetTexturesAlpha(this.balloonAlpha);
        this.state = DisplayState.Advent;
    }

    protected void InitShake()
    {
        // Each axis gets its own random starting phase between 0 and 359 degrees.
        this.shakeDegree = new Vector2(Random.Range(0f, 359f), Random.Range(0f, 359f));
        this.shakingWidth = INITIAL_SHAKING_WIDTH;
        this.basePosition = this.gameObject.transform.localPosition;
        // Shake and Animation run fully opaque, replacing the faint Advent alpha.
        SetTexturesAlpha(1);
        this.state = DisplayState.Shake;
    }

    protected void UpdateAdvent()
    {
        this.balloonScale -= BALLOON_SCALE_CHANGE_VALUE;
        this.gameObject.transform.localScale = new Vector3(this.balloonScale, this.balloonScale, 1);
        this.balloonAlpha = GetTextureAlpha();
        SetTexturesAlpha(balloonAlpha);

        // 宣言する頃には最低限の不透明度
        if (balloonScale <= 1)
        {
            // This is counted in frames, not time. The scale reaches 1 on the eighth frame with
            // alpha 0.1, and then InitShake raises the alpha to 1.
            this.InitShake();
            this.state = DisplayState.Shake;
        }
    }

    protected void UpdateShake()
    {
        this.shakeDegree.x += DirectionManager.IncreaseShakeDegree(this.shakeDegree.x, SHAKE_DEGREE_INCREASE);
        this.shakeDegree.y += DirectionManager.IncreaseShakeDegree(this.shakeDegree.y, SHAKE_DEGREE_INCREASE);
        // The width falls 0.5 per frame from 10 and reaches 0 after 20 frames. On the 21st frame
        // it goes negative, is clamped to 0, and the state moves to Animation; that frame still
        // applies a shake offset computed with width 0.
        this.shakingWidth -= 0.5f;
        if (this.shakingWidth < 0)
        {
            this.shakingWidth = 0;
            this.state = DisplayState.Animation;
        }
        float shakeX = DirectionManager.GetShakeMovement(this.shakeDegree.x, this.shakingWidth);
        float shakeY = DirectionManager.GetShakeMovement(this.shakeDegree.y, this.shakingWidth);
        this.gameObject.transform.localPosition = new Vector3(this.basePosition.x + shakeX, this.basePosition.y + shakeY, basePosition.z);
    }

    protected void UpdateAnimation()
    {
        // animationEndTime counts down the pause after a full cycle. Frames switch only once it
        // has reached 0 and at least 0.03 s have passed since the last switch.
        if (this.animationEndTime > 0)
        {
            this.animationEndTime -= Time.deltaTime;
        }
        if (balloonTextures.Count > 0
            && this.animationEndTime <= 0
            && Time.time - TEXTURE_SWITCH_INTERVAL >= this.switchTextureTime)
        {
            // テクスチャ切り替え
            this.textureIndex++;
            // textureIndex starts at 0, so the first frame shown is index 1 (index 0 when there is
            // a single texture). With 4 textures the order is 1, 2, 3, a 2 s pause, then 0, 1, 2,
            // 3 and another pause.
            this.textureIndex = this.textureIndex % this.balloonTextures.Count;
            this.ShowTexture(this.textureIndex);
            this.switchTextureTime = Time.time;

            // 1周したら次に進む前に少し間を置く
            if (this.textureIndex == (this.balloonTextures.Count - 1))
            {
                this.animationEndTime = NEXT_ANIMATION_INTERVAL;
            }
        }
    }

    protected float GetTextureAlpha()
    {
        float alpha;
        if (this.balloonScale != 0)
        {
            // Alpha is the inverse of the scale multiplied by 0.1: scale 3 gives about 0.033,
            // scale 2 gives 0.05 and scale 1 gives 0.1. A scale of 0 is handled separately to
            // avoid dividing by zero.
            alpha = (1f / this.balloonScale * 0.1f);
        }
        else
        {
            alpha = 0f;
        }
        return alpha;
    }

    protected void SetTexturesAlpha(float alpha)
    {
        foreach(BalloonTexture texture in this.BalloonTextures)
        {
            texture.SetTextureAlpha(alpha);
        }
    } 

    public void ReleaseTexture()
    {
        foreach(BalloonTexture texture in this.BalloonTextures)
        {
            // Destroys each BalloonTexture component in the list immediately. The list itself is
            // left unchanged.
            GameObject.DestroyImmediate(texture);
        }
    }

    public void ResetState()
    {
        // Only alpha and state are reset. Scale, position and texture index keep their current
        // values.
        this.SetTexturesAlpha(0);
        this.state = DisplayState.Hide;
    }
}

/*
 * Draws an ally's skill-charge gauge and plays the critical-hit burst over the ally. The gauge
 * value is skill points plus an extension, measured against the maximum from Initialize, and each
 * setter redraws through UpdateSkillPoints only when its value changes. UpdateSkillPoints uses the
 * medium gauge with a points-remaining label in Detailed mode and the small gauge in Simple mode.
 * It shows neither in None mode or when the maximum is zero, and switches to the max background
 * once the sum reaches the maximum. ShowCriticalUI moves two sprites to a point and runs one
 * HOTween sequence kept in _seq, which a new burst or OnDestroy kills.
 */
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Status(HP)の表示処理を担当する
/// </summary>
public class UIAllyStatus : MonoBehaviourBase
{
    /// <summary>
    /// [UI-001]
    /// スキル発動のゲージを表示するパターン
    /// None：UIを表示しない
    /// Simple：シンプルなUIを表示する
    /// Detailed：詳細なUIを表示する
    /// </summary>
    public enum SkillPointsViewModeType
    {
        None,
        Simple,
        Detailed
    }

    /// <summary>
    /// [UI-001]
    /// スキル発動のゲージ（大）の背景画像（最大用）
    /// </summary>
    public UISprite mediumMaxBg;

    /// <summary>
    /// [UI-001]
    /// スキル発動のゲージ（大）の背景画像
    /// </summary>
    public UISprite mediumBg;

    /// <summary>
    /// [UI-001]
    /// スキル発動のゲージ（大）の前面画像
    /// </summary>
    public UISprite mediumFg;

    /// <summary>
    /// [UI-001]
    /// スキル発動のゲージ（大）の数値表示
    /// </summary>
    public UILabel mediumLbl;

    /// <summary>
    /// [UI-001]
    /// スキル発動のゲージ（小）の背景画像（最大用）
    /// </summary>
    public UISprite smallMaxBg;

    /// <summary>
    /// [UI-001]
    /// スキル発動のゲージ（小）の背景画像
    /// </summary>
    public UISprite smallBg;

    /// <summary>
    /// [UI-001]
    /// スキル発動のゲージ（小）の前面画像
    /// </summary>
    public UISprite smallFg;

    /// <summary>
    /// [UI-001]
    /// クリティカル時に表示する画像の左上の位置を調整するための画像
    /// </summary>
    public UISprite criticalMain;

    /// <summary>
    /// [UI-001]
    /// クリティカル時に表示する画像の右下の位置を調整するための画像
    /// </summary>
    public UISprite criticalSub;

    /// <summary>
    /// Base scale of criticalMain, captured in Initialize. Every burst sets scales as multiples of
    /// it, so repeated bursts start from the same size instead of compounding, and ShowCriticalUI
    /// needs Initialize to have run first.
    /// </summary>
    protected Vector3 _scaleCritical;
    /// <summary>
    /// Zero hides the gauge in every view mode and keeps SkillPointsProgress from dividing by zero.
    /// </summary>
    protected uint _maxSkillPoints;
    protected Sequence _seq;

    protected SkillPointsViewModeType _skillPointsViewModeType;
    protected uint _skillPoints;
    /// <summary>
    /// Added on top of _skillPoints when drawing, so the gauge reads full once the sum reaches the
    /// maximum even if the base points alone do not.
    /// </summary>
    protected uint _skillPointsExtension;



    protected void OnDestroy()
    {
        HOTweenUtils.Kill( ref _seq );
    }

    public SkillPointsViewModeType SkillPointsViewMode
    {
        get{ return _skillPointsViewModeType; }
        set{ if ( _skillPointsViewModeType != value ){ _skillPointsViewModeType = value; UpdateSkillPoints(); } }
    }

    public uint SkillPoints
    {
        get{ return _skillPoints; }
        set{ if ( _skillPoints != value ){ _skillPoints = value; UpdateSkillPoints(); } }
    }

    public uint SkillPointsExtension
    {
        get{ return _skillPointsExtension; }
        set{ if ( _skillPointsExtension != value ){ _skillPointsExtension = value; UpdateSkillPoints(); } }
    }

    public uint SkillPointsExtended
    {
        // Unsigned sum; for example, 30 points plus 10 extension gives 40.
        get{ return _skillPoints + _skillPointsExtension; }
    }

    protected float SkillPointsProgress
    {
        get
        {
            // Read here only by UpdateSkillPoints after it has checked that the maximum is above
            // zero and the sum is below it, so the result lies in [0, 1); 40 of 100 gives 0.4.
            return (float)SkillPointsExtended / (float)_maxSkillPoints;
        }
    }

    public void Initialize( uint skillPoints, uint maxSkillPoints )
    {
        // Fields are assigned directly rather than through the setters, so the redraw below is
        // needed; the extension keeps its current value.
        _skillPoints = skillPoints;
        _maxSkillPoints = maxSkillPoints;

        _scaleCritical = criticalMain.transform.localScale;

        UpdateSkillPoints();
    }

    /// <summary>
    /// [UI-001]
    /// スキル発動ゲージの値を更新する
    /// </summary>
    protected void UpdateSkillPoints()
    {
        bool isMax = false;
        bool isMedium = false;
        bool isSmall = false;
        uint calcNum = SkillPointsExtended;

        // A maximum of zero or None mode leaves both flags false, which hides every gauge sprite
        // below.
        if ( _maxSkillPoints > 0 && _skillPointsViewModeType != SkillPointsViewModeType.None ) {

            if ( calcNum >= _maxSkillPoints) {
                isMax = true;
            }

            if ( _skillPointsViewModeType == SkillPointsViewModeType.Detailed ) {
                isMedium = true;

                if ( isMax == false ) {
                    // The label shows the points still needed: a maximum of 100 with 40
                    // accumulated reads 60 and fills to 0.4. At the maximum neither is updated,
                    // because those sprites are hidden.
                    mediumLbl.text = (_maxSkillPoints - calcNum).ToString();
                    mediumFg.fillAmount = SkillPointsProgress;
                }

            }
            else{
                isSmall = true;

                if ( isMax == false ) {
                    smallFg.fillAmount = SkillPointsProgress;
                }
            }
        }

        // Both sizes are set on every redraw, so switching view mode turns the previous size off.
        SetSkillMediumEnabled( isMedium, isMax );
        SetSkillSmallEnabled( isSmall, isMax );
    }

    /// <summary>
    /// ゲージ（大）の表示状態を引数に応じて切り替える
    /// </summary>
    /// <param name="isEnabled">表示状態（true：表示、false：非表示）</param>
    /// <param name="maxEnabled">最大状態の表示判定（true：最大表示、false：通常表示）</param>
    protected void SetSkillMediumEnabled( bool isEnabled, bool maxEnabled )
    {
        bool SMAVE_MAX = true;
        // While enabled, exactly one of the max background or the normal background group is
        // visible; disabling hides all of them.
        mediumMaxBg.enabled = ( isEnabled == true && maxEnabled == SMAVE_MAX );
        mediumBg.enabled = ( isEnabled == true && maxEnabled == false );
        mediumFg.enabled = mediumBg.enabled;
        mediumLbl.enabled = mediumBg.enabled;
    }

    /// <summary>
    /// ゲージ（小）の表示状態を引数に応じて切り替える
    /// </summary>
    /// <param name="isEnabled">表示状態（true：表示、false：非表示）</param>
    /// <param name="maxEnabled">最大状態の表示判定（true：最大表示、false：通常表示）</param>
    protected void SetSkillSmallEnabled( bool isEnabled, bool maxEnabled )
    {
        bool SMAVE_MAX = true;
        smallMaxBg.enabled = ( isEnabled == true && maxEnabled == SMAVE_MAX );
        smallBg.enabled = ( isEnabled == true && maxEnabled == false );
        smallFg.enabled = smallBg.enabled;
    }

    /// <summary>
    /// [UI-001]
    /// クリティカル表示用の画像を表示する（ダメージを受けて、HPが減少するアニメーションが終わった後照会する）
    /// </summary>
    /// <param name="pos">表示位置</param>
    /// <param name="complete">終了時処理</param>
    public void ShowCriticalUI( Vector3 pos, Holoville.HOTween.Core.TweenDelegate.TweenCallback complete )
    {
        // Each sprite keeps its own z, so only x and y follow the requested position.
        pos.z = criticalMain.transform.position.z;
        criticalMain.transform.position = pos;
        pos.z = criticalSub.transform.position.z;
        criticalSub.transform.position = pos;

        // For the first 0.1 s, criticalMain shrinks from 8.5 to 1.7 times base while it fades in.
        // It then eases to 1.6 times and fades out over 0.4 s. criticalSub appears at 0.1 s at 1.7
        // times, grows to 3.7 times and fades from 0.11 s, so the sequence ends after 0.51 s.
        float fade_in_time = 0.1f;
        float duration_time = 0.4f;
        float scale_value1 = 8.5f;
        float scale_value2 = 1.7f;
        float scale_value3 = 1.6f;
        float scale_value4 = 3.7f;

        criticalMain.enabled = true;
        criticalSub.enabled = true;

        criticalMain.transform.localScale = _scaleCritical * scale_value1;
        criticalSub.transform.localScale = _scaleCritical;

        // Both start transparent; criticalSub stays invisible at 1.7 times base until its alpha
        // snaps up at 0.1 s.
        criticalMain.alpha = 0f;
        criticalSub.alpha = 0f;
        criticalSub.transform.localScale = _scaleCritical * scale_value2;

        SequenceParms seqParams = new SequenceParms();
        seqParams.OnComplete(
            ()=>
            {
                // Hides both sprites once every tween in the sequence has finished.
                criticalMain.enabled = false;
                criticalSub.enabled = false;
            }
        );

        Sequence seq = new Sequence(seqParams);
        // The caller's callback runs at 0.1 s, when the shrink-in ends, not when the sequence
        // completes.
        seq.InsertCallback( fade_in_time, ()=>{ complete(); } );
        seq.Insert( 0f, HOTween.To(  criticalMain.transform, fade_in_time, new TweenParms().Prop("localScale", _scaleCritical * scale_value2).Ease(EaseType.Linear) ) );
        seq.Insert( fade_in_time, HOTween.To(  criticalMain.transform, duration_time, new TweenParms().Prop("localScale", _scaleCritical * scale_value3).Ease(EaseType.EaseOutCubic) ) );
        seq.Insert( 0f, HOTween.To(  criticalMain, fade_in_time / 2f, new TweenParms().Ease(EaseType.EaseInCubic).Prop("alpha", 1) ) );
        seq.Insert( fade_in_time, HOTween.To(  criticalMain, duration_time, new TweenParms().Ease(EaseType.EaseInCubic).Prop("alpha", 0) ) );
        seq.Insert( fade_in_time, HOTween.To(  criticalSub.transform, duration_time, new TweenParms().Prop("localScale", _scaleCritical * scale_value4).Ease(EaseType.EaseOutCubic) ) );
        seq.Insert( fade_in_time, HOTween.To(  criticalSub, 0f, new TweenParms().Prop("alpha", 1f) ) );
        // The fade starts 0.01 s after the zero-length alpha snap so the two alpha tweens on
        // criticalSub do not overlap.
        seq.Insert( fade_in_time + 0.01f, HOTween.To(  criticalSub, duration_time, new TweenParms().Ease(EaseType.EaseOutCubic).Prop("alpha", 0) ) );

        // Killing the previous sequence keeps two bursts from tweening the same sprites at once.
        HOTweenUtils.Kill( ref _seq );
        _seq = seq;

        _seq.Play();
    }

}

/*
 * Shows an enemy's HP gauge, turns-left counter and skill status icons. Members call Construct
 * before using the components that OnConstruct fetches. OnConstruct looks up TurnsLeft/In,
 * TurnsLeft/Value and SkillStatusIcon by path under this transform, and the gauge on hpforeground,
 * so the prefab must provide them. The HP bar sprite follows weaponType through
 * ChangeHitPointsColor. TurnLeftAnimation pulses the counter with a yoyo scale tween, and
 * SetStatusIcon passes the icon list on to UIEnemyStatusIcon.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

/// <summary>
/// 敵のステータス情報を管理するクラス
/// </summary>
public class UIEnemyStatus : MonoConstructable
{
    /// <summary>
    /// ステータスアイコン
    /// </summary>
    protected UIEnemyStatusIcon _statusIcon;
    
    /// <summary>
    /// 属性
    /// </summary>
    protected uint _weaponType;

    /// <summary>
    /// ステータス情報（HPゲージ）
    /// </summary>
    protected ChangingFilledSprite _hpGauge;

    /// <summary>
    /// HPゲージのFilledSprite
    /// </summary>
    public UIFilledSprite hpforeground;

    /// <summary>
    /// ターン数の表示情報（前景イメージ：inの画像）
    /// </summary>
    protected UISprite _labelTurnsLeftIn;

    /// <summary>
    /// ターン数の表示情報（数値はこちらの値を利用して表示する）
    /// </summary>
    protected UILabel _labelTurnsLeftValue;

    /// <summary>
    /// ターン数が残りｎ（残り1だった場合のターン数の表示色）
    /// </summary>
    public Color TurnsLeftLastOneValueColor;

    /// <summary>
    /// ターン数変更時の演出時のふるまい定義
    /// </summary>
    protected Sequence _turnsLeftPerformSeq;

    /// <summary>
    /// ターン数の標示にあたる場所の初期スケール
    /// </summary>
    protected Vector3 _labelTurnsLeftValueInitialScale;

    /// <summary>
    /// ターン数変更時の演出用拡大倍率
    /// </summary>
    public Vector3 turnLeftPerformScale = new Vector3( 1.3f, 1.3f, 1f );

    /// <summary>
    /// ターン数変更時の演出の時間
    /// </summary>
    public float turnLeftPerformTime = 0.3f;

    /// <summary>
    /// HP獲得時のゲージの画像（水）
    /// </summary>
    public string blueBarSpriteName;

    /// <summary>
    /// HP獲得時のゲージの画像（闇）
    /// </summary>
    public string purpleBarSpriteName;

    /// <summary>
    /// HP獲得時のゲージの画像（火）
    /// </summary>
    public string orangeBarSpriteName;

    /// <summary>
    /// HP獲得時のゲージの画像（風）
    /// </summary>
    public string greenBarSpriteName;

    public float HitPointsAmount
    {
        // Set-only; the value goes straight to the gauge's Amount.
        set{ Construct(); _hpGauge.Amount = value; }
    }

    public uint weaponType
    {
        get{ return _weaponType; }
        // Setting the type does not recolour the bar; ChangeHitPointsColor or Reset must run
        // afterwards.
        set{ Construct(); _weaponType = value; }
    }

    public uint TurnsLeft
    {
        set{
            Construct();
            if ( value < 0 ) {
                _labelTurnsLeftIn.enabled = false;
                _labelTurnsLeftValue.text = string.Empty;
            }
            else{
                // Both 0 and 1 use TurnsLeftLastOneValueColor; 2 and above are white.
                if ( value <= 1 ) {
                    _labelTurnsLeftValue.color = TurnsLeftLastOneValueColor;
                }
                else{
                    _labelTurnsLeftValue.color = Color.white;;
                }
                _labelTurnsLeftIn.enabled = true;
                _labelTurnsLeftValue.text = value.ToString();
                _labelTurnsLeftValue.MakePixelPerfect();
                // The base scale is re-read after MakePixelPerfect so TurnLeftAnimation pulses
                // from the new text's size.
                _labelTurnsLeftValueInitialScale = _labelTurnsLeftValue.transform.localScale;
            }
        }
    }
    public bool TurnsLeftView
    {
        set{
            // Does not call Construct, so the labels must already have been fetched by another
            // member or by construction.
            _labelTurnsLeftIn.gameObject.SetActive( value );
            _labelTurnsLeftValue.gameObject.SetActive( value );
        }
    }
    public UILabel LabelTurnsLeftValue
    {
        get{return _labelTurnsLeftValue;}
    }

    /// <summary>
    /// The colour is applied here while weaponType may still be the default 0, which matches no
    /// case and leaves the sprite unchanged; Reset applies it again.
    /// </summary>
    protected override bool OnConstruct()
    {
        // UI表示のためのコンポーネントをPrefabから取得する
        ChangeHitPointsColor();
        _hpGauge = hpforeground.GetComponent<ChangingFilledSprite>();
        _hpGauge.Amount = 1f;
        _hpGauge.Reset();

        _labelTurnsLeftIn = _transform.Find("TurnsLeft/In").GetComponent<UISprite>();
        _labelTurnsLeftValue = _transform.Find("TurnsLeft/Value").GetComponent<UILabel>();
        _labelTurnsLeftValueInitialScale = _labelTurnsLeftValue.transform.localScale;

        _statusIcon = _transform.Find("SkillStatusIcon").GetComponent<UIEnemyStatusIcon>();

        return(true);
    }

    public void Reset()
    {
        Construct();
        // Recolouring here picks up a weaponType assigned after construction.
        ChangeHitPointsColor();
        _hpGauge.StatusRenew();
        _hpGauge.Reset();
        
        _statusIcon.Reset();

        // Resets the counter to 100, shown in white.
        TurnsLeft = 100;
    }

    /// <summary>
    /// 属性に合わせてゲージの色を変える
    /// </summary>
    public void ChangeHitPointsColor()
    {
        // 武器タイプのIDからゲージ表示画像を決める
        switch ( weaponType ) {
            // Types 1 to 4 each choose one bar sprite; any other value keeps the current sprite.
            case 3:
                hpforeground.spriteName = blueBarSpriteName;
                break;
            case 2:
                hpforeground.spriteName = purpleBarSpriteName;
                break;
            case 1:
                hpforeground.spriteName = orangeBarSpriteName;
                break;
            case 4:
                hpforeground.spriteName = greenBarSpriteName;
                break;
        }
    }

    /// <summary>
    /// ターン数を変更する時の演出を表示する
    /// </summary>
    public void TurnLeftAnimation()
    {
        // Two yoyo loops play the grow once and then back again, each half taking
        // turnLeftPerformTime / 2.
        Sequence seq = new Sequence( new SequenceParms().Loops(2, LoopType.Yoyo ) );

        // pos holds a scale delta that is applied relatively. A base scale of (1, 1, 1) with the
        // default (1.3, 1.3, 1) gives (0.3, 0.3, 0), so the label grows to 1.3 and returns within
        // 0.3 s.
        Vector3 pos = new Vector3(
            _labelTurnsLeftValueInitialScale.x * turnLeftPerformScale.x,
            _labelTurnsLeftValueInitialScale.y * turnLeftPerformScale.y,
            _labelTurnsLeftValueInitialScale.z * turnLeftPerformScale.z
        ) - _labelTurnsLeftValueInitialScale;

        TweenParms tp;

        tp = new TweenParms().NewProp("localScale", new PlugVector3( pos, EaseType.EaseOutQuad, true));
        seq.Insert( 0, HOTween.To(_labelTurnsLeftValue.transform, (turnLeftPerformTime / 2), tp ) );
        
        // Only one pulse runs at a time, because a second relative tween on the same transform
        // would add its delta on top of the first.
        HOTweenUtils.Kill( ref _turnsLeftPerformSeq );
        _turnsLeftPerformSeq = seq;

        _turnsLeftPerformSeq.Play();
    }

    /// <summary>
    /// 現在のターンで表示すべき記号を登録する
    /// </summary>
    /// <param name="iconTypeList">スキル演出記号のIDリスト</param>
    public void SetStatusIcon( List<EnemySkillStatusIconType> iconTypeList )
    {
        _statusIcon.SetIcon( iconTypeList );
    }
}

/*
 * Turns a tap on an ally's skill-boot button into a confirmation popup and, on confirmation, a
 * skill launch. OnClickSkillBoot checks the quest's skill-UI and super-chain flags and asks the
 * team to disable skill-boot UI. It then builds a SkillFirePopup from skillPopupPrefab, lets
 * OnBeforePopup subscribers see it, and shows it. The popup's callback either runs Execute or
 * re-enables the team's buttons, and OnWillExecute reports which. EnableUI and Reset create and
 * tear down the charge particle and its follower, and Initialize must supply the ally and team
 * before any click.
 */
using UnityEngine;

/// <summary>
/// スキル発動処理の仕様
/// スキル発動Btnを押す
/// ・押したときにスキルポップアップを出現させる（AllySkillRootに参照Prefabをいれておく）
/// ・ポップアップを出現するときの処理として、スキル発動可能な敵をPickOut仕様にする（SkillFirePopupがやってくれる）
/// 
/// ポップアップがTapボタンを押したとき
/// ・味方ポップアップの実行処理を呼び出す
/// ・スキルPickOut仕様を解除する
/// ・スキル発動Bootボタンを使用不可にする
/// ・スキルの発動をする（敵の攻撃前に）
/// ・味方の攻撃はスキルの発動した後に始める（味方の発動処理の時には、後処理でスキル発動時の後処理をする）
/// Ally側でスキル発動処理をして、スキル発動効果が終わった段階で、攻撃開始
/// 
/// ポップアップが閉じるボタンを押したとき
/// ・スキルPickOut仕様を解除する
/// スキル発動Btnを使用可能な状態に戻す
/// 
/// ポップアップの強制閉じを実行した時（エネミーターンへ切り替わったときの処理とか）
/// ・スキルPickOut仕様を解除する
/// スキル発動Btnを使用可能な状態に戻す
/// </summary>
public class UIAllySkill : MonoConstructable
{
    public delegate void OnBeforePopupHandler(SkillFirePopup popup);
    /// <summary>
    /// isConfirmed is true when called from Execute and false when the popup was dismissed without
    /// confirming.
    /// </summary>
    public delegate void OnWillExecuteHandler(bool isConfirmed, AllyController ally);
    public delegate void OnDidSkillAttackHandler();

    public event OnBeforePopupHandler OnBeforePopup;
    public event OnWillExecuteHandler OnWillExecute;

    protected UIButtonMessage _buttonMessage;

    // アビリティ発動待機/発動チャージ時のエフェクト
    public ParticleController _effectFront;
    public BattlePositionFollower _effectFrontFollower;

    // スキル発動ポップアップのプレハブ
    public GameObject skillPopupPrefab;

    protected BattleController _battle;
    protected AllyController _ally;
    protected AlliesController _allies;
    protected AllyMove _move;


    /// <summary>
    /// Holds the popup opened by OnClickSkillBoot; it is set to null whenever that popup is closed
    /// through this class, and IsOpen reports exactly this.
    /// </summary>
    private SimplePopup popupSkillFire;

    protected override bool OnConstruct()
    {
        _buttonMessage = gameObject.GetComponent<UIButtonMessage>();
        _buttonMessage.target = gameObject;
        // The click is delivered by method name, so OnClickSkillBoot must keep this exact name.
        _buttonMessage.functionName = "OnClickSkillBoot";

        // Leaving the charge effect null makes the first EnableUI(true) build it.
        _effectFront = null;
        _effectFrontFollower = null;

        return(true);
    }

    public void Initialize( AllyController ally, AlliesController team )
    {
        _ally = ally;
        _allies = team;
    }

    public void CloseSkillFirePopup()
    {
        if ( popupSkillFire != null ) {
            popupSkillFire.Close();
            popupSkillFire = null;
        }
    }

    public bool IsOpen
    {
        get{
            if ( popupSkillFire != null ) return true;
            return(false);
        }
    }

    public void OnClickSkillBoot()
    {
        if ( QuestController.Instance.IsEnableSkillUI == false ) return;
        if ( QuestController.Instance.IsSuperChainMode ) return;
        _allies.DisableUISkillBoot();
        // The cast below requires skillPopupPrefab to carry a SkillFirePopup, since CreateTopPopup
        // hands it back as a SimplePopup.
        popupSkillFire = ScreenController.Instance.CreateTopPopup( skillPopupPrefab, true );
        SkillFirePopup p = popupSkillFire as SkillFirePopup;
        p.Initialize(_ally, (bool clicked)=>{
           
            if ( popupSkillFire.enabled == false ) return;

            popupSkillFire.Close();
            popupSkillFire = null;

            // A confirmed tap launches the skill and leaves the buttons disabled; a dismissal
            // restores them and reports false.
            if ( clicked ) {
                Execute();
            }
            else{
                _allies.EnableUISkillBoot();
                OnWillExecute( false, _ally );
            }
        });
        // Subscribers receive the popup after Initialize and before Show, so their changes are in
        // place when it appears.
        OnBeforePopup( p );
        popupSkillFire.Show();
    }

    public void EnableUI( bool withEffect )
    {
        _buttonMessage.enabled = true;
        if ( withEffect == false ) return;

        // The charge effect is built once and kept until Reset. The prefab array is indexed from a
        // 1-based weapon type, so WeaponTypeNumber 1 selects skillChargePrefabs[0].
        if ( _effectFront == null ) {
            GameObject prefab = _allies.skillChargePrefabs[_ally.Proxy.WeaponTypeNumber-1];
            ParticleController p = BattleUIController.InstantiateParticle( prefab.name, prefab );
            _effectFront = p;
            _effectFrontFollower = p.gameObject.AddComponent<BattlePositionFollower>();
            _effectFrontFollower.Setup( _ally.TransformSkillEffect, false, false );
        }
    }

    public void DisableUI()
    {
        _buttonMessage.enabled = false;
    }

    public void Reset()
    {
        DisableUI();
        if ( _effectFront != null ) {
            if ( _effectFrontFollower != null ) {
                // The follower is destroyed before the particle is recycled, because EnableUI adds
                // a fresh BattlePositionFollower to each particle it takes and the pooled object
                // would otherwise carry the old one.
                GameObject.Destroy( _effectFrontFollower );
                _effectFrontFollower = null;
            }
            _effectFront.Stop();
            ObjectPool.SafeRecycle( _effectFront.gameObject );
            _effectFront = null;
        }
    }

    protected void Execute()
    {
        // Skill turns are zeroed and the charge effect cleared before the boot effect plays and
        // subscribers are told to start the attack.
        _ally.SkillTurns = 0;
        Reset();
        EmitBootEffect();
        OnWillExecute( true, _ally );
    }

    public void EmitBootEffect()
    {
        GameObject prefab = _allies.skillBootPrefabs[_ally.Proxy.WeaponTypeNumber-1];
        ParticleController p = BattleUIController.InstantiateParticle( prefab.name, prefab );
        // The effect sits at half the body's height. A body localScale of (2, 3, 1) gives an
        // offset of (0, 1.5, 1), which is added to the skill-effect anchor's local position,
        // converted to world space through the ally's Transform, and then given the particle's own
        // z.
        Vector3 center = _ally.TransformBody.localScale;
        center.x = 0f;
        center.y -= center.y * 0.5f;
        Vector3 worldPos = _ally.TransformSkillEffect.localPosition;
        worldPos += center;
        worldPos = _ally.Transform.TransformPoint( worldPos );
        worldPos.z = p.transform.position.z;
        p.transform.position = worldPos;
    }


}

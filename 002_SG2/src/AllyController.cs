/*
 * Drives one party member in battle: it loads the character bundle, takes stats from the proxy and
 * the saved quest state, splits its child weapons into normal and skill sets, and plays the
 * tweened motions and sprite animations for running, attacking, skills, knockback, dying,
 * recovering and posing. Create loads the bundle and, in its callback, fills the data fields,
 * calls Load and builds the abilities. Setup calls that assign the fields the battle methods use
 * without null checks are InitializeWeapons, FixMotions, InitializeTrail, InitializeUI,
 * CreateStatusUI and InitializeState. Attack and skill methods use
 * CallbackUtils.CompleteCountDelegate so the caller's callback runs only after weapons, body
 * animation and motion events have all reported. Writes to checked state fields sit between
 * CheckSum and UpdateCheckSum on a Checksumable registered with QuestController.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using HOTween = Holoville.HOTween;

/// <summary>
/// Relies on members inherited from TeamUnitController such as _idlePos, _body, _base, _transform,
/// _buff, _moveToSeq and _skillEffect, which this class reads but never declares.
/// </summary>
public class AllyController : TeamUnitController
{
    /// <summary>
    /// Receives the weapon that produced a hit; AttackWithWeapon and FireWeaponAt wrap it in a
    /// parameterless callback because WeaponController takes a TweenCallback.
    /// </summary>
    public delegate void DamageHandler(WeaponController weapon);
    public delegate void LogisticsHandler();
    /// <summary>
    /// Create passes null here when the bundle handle comes back null, so handlers must accept a
    /// null ally.
    /// </summary>
    public delegate void OnDidCreateHandler(AllyController ally);
    
    /// <summary>
    /// Pattern names given to AlliesController.FixMotion in FixMotions to build the matching
    /// HOTMotionSeq for each reaction.
    /// </summary>
    protected string _knockBackMotionPattern = "knock_back";
    protected string _winPoseMotionPattern = "win_pose";
    protected string _dieMotionPattern = "die";
    protected string _recoverMotionPattern = "recover";
    protected string _dodgeMotionPattern = "dodge";
    
    /// <summary>
    /// Used as a speed rather than a duration: it is passed to MoveTo together with SpeedBased
    /// parms by RunToAttack's fallback path and by every *CenterRun, EnemiesFrontRun and
    /// AtPositionRun call.
    /// </summary>
    public float attackRunSpeed = 1000.0f;
    /// <summary>
    /// Fraction of the vector from the idle spot to the target that the attack run covers, per
    /// axis; with idle (0,0), target (200,100), this (0.8,1) and pixel offset (0,0), RunToAttack
    /// gives (160,100), then y &gt; 0 subtracts 5 to reach (160,95).
    /// </summary>
    public Vector2 attackRunRelativeDistance = Vector2.one;
    public Vector2 attackRunPixelDistance = Vector2.zero;
    
    /// <summary>
    /// This class only stores skillBootPosition and skillTargetPosition; nothing here branches on
    /// these values.
    /// </summary>
    public enum SkillPosition
    {
        EnemyFront,
        EnemiesCenter,
        EnemiesFront,
        AllyIdle,
        PartyCenter,
        DisplayLeft
    }
    
    public SkillPosition skillBootPosition = SkillPosition.EnemiesCenter;
    public SkillPosition skillTargetPosition = SkillPosition.EnemiesCenter;
    /// <summary>
    /// Index into Effects that selects the skill particle prefab; a negative value leaves no prefab
    /// so InstantiateSkillEffectParticle returns early, and a non-negative value must be below the
    /// Effects length because InitializeWeapons indexes the array directly.
    /// </summary>
    public int skillEffectIndex = -1;
    
    /// <summary>
    /// Start animation BackToIdle uses for a normal attack; skillBackToIdleAnimationName replaces
    /// it when skillback is true.
    /// </summary>
    public string attackBackToIdleAnimationName = "back";
    public string skillBackToIdleAnimationName = "back";
    
    /// <summary>
    /// Comma-separated list; the property splits it on each get, so each read allocates a new
    /// array, and a null or empty field yields an empty array rather than null.
    /// </summary>
    [SerializeField] protected string _letterEffects = "99/1/1,99/1/2,99/1/3";
    public string[] LetterEffects
    {
        get
        {
            string[] letterEffects = new string[0];
            if(!string.IsNullOrEmpty(_letterEffects))
            {
                letterEffects = _letterEffects.Split(',');
            }
            return letterEffects;
        }
    }
    
    /// <summary>
    /// Parsed the same way as _letterEffects: split on commas per read, empty array when null or
    /// empty.
    /// </summary>
    [SerializeField] protected string _skillLetterEffects = "99/1/7";
    public string[] SkillLetterEffects
    {
        get
        {
            string[] skillLetterEffects = new string[0];
            if(!string.IsNullOrEmpty(_skillLetterEffects))
            {
                skillLetterEffects = _skillLetterEffects.Split(',');
            }
            return skillLetterEffects;
        }
    }
    
    /// <summary>
    /// Builds the bundle path from the character id, for example 1203 gives
    /// "characters/1203/battle.u3d"; Create and CreateForChaban both load from it.
    /// </summary>
    public static string GetResourceId(uint characterId)
    {
        return string.Format("characters/{0}/battle.u3d", characterId);
    }
    
    /// <summary>
    /// Wraps an effect name into its bundle path, for example "hit" gives "effects/hit.u3d".
    /// </summary>
    public static string GetEffectResourceId(string effect)
    {
        return string.Format("effects/{0}.u3d", effect);
    }
    
    /// <summary>
    /// Starts the bundle load and adds the operation to ops so the caller can wait on it;
    /// everything else happens in the load callback, which instantiates the prefab through
    /// battle.UI, binds the ally to slot unitIndex of participation.battleStateData.allyData,
    /// spawns its skill-name balloon, restores saved buffs and finally reports the ally through
    /// complete.
    /// </summary>
    public static void Create(SG2.UserCharacterProxy proxy, BattleController battle, string goName, int unitIndex, SG2.IUserCurrentQuestParticipationData participation, bool asyncRead, bool asyncLoad, ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList ops, OnDidCreateHandler complete)
    {
        var resourceId = GetResourceId(proxy.characterId);
        var op = AssetBundleManager.Instance.Load(resourceId, "character", typeof(GameObject), asyncRead, asyncLoad, delegate(AssetBundleHandle handle)
        {
            // A null handle means the load produced nothing; complete gets null and no object is
            // instantiated.
            if(handle==null) { complete(null); return; }
            
            var prefab = (GameObject)handle.Obj;
            var go = battle.UI.InstantiateUnit(prefab, goName);
            var ally = go.GetComponent<AllyController>();
            var allyData = participation.battleStateData.allyData[unitIndex];
            
            ally.allyIndex = unitIndex;
            ally._bundleHandle = handle;
            ally._proxy = proxy;
            ally._allyData = allyData;
            ally._state = ally._allyData.allyStateData;
            ally.Load(battle);
            // Runs after _proxy is assigned because createAbilityData returns with an empty
            // dictionary when _proxy is null.
            ally.createAbilityData();
            
            var balloon = (GameObject)Instantiate(battle.Allies.skillNamePrefab);
            balloon.transform.parent = ally.transform.parent;
            balloon.transform.localScale = Vector3.one;
            // Places the balloon 15 units below the parent origin and 500 units lower on z than
            // the ally's world z, under the same parent as the ally.
            balloon.transform.localPosition = new Vector3(0.0f, -15.0f, -500.0f + ally.transform.position.z);
            ally.balloonSkillName = balloon.GetComponent<AllySkillName>();
            ally.balloonSkillName.SetRef(ally);
            
            // Buffs saved in the quest data are replayed into _buff one by one in list order; a
            // null list adds none.
            if(allyData.allyBuff != null)
            {
                for(int i=0; i<allyData.allyBuff.Count; i++) ally._buff.AddBuff(allyData.allyBuff[i]);
            }
            
            complete(ally);
        });
        ops.Add(op);
    }
    
    /// <summary>
    /// Loads the same character bundle as Create, with both async flags false, and hands the
    /// resulting handle straight to loadHander; the other parameters are not read here.
    /// </summary>
    public static void CreateForChaban(uint characterId, AllyController ally, UISpriteAnimator bodyAnimator, bool isLoadEnd, Transform parent, ResourceManager<AssetBundleHandle>.OnDidLoadHandler loadHander)
    {
        var resourceId = GetResourceId(characterId);
        AssetBundleManager.Instance.Load(resourceId, "character", typeof(GameObject), false, false, loadHander);
    }
    
    /// <summary>
    /// Per-ally quest record assigned in Create; _state below is its allyStateData and holds the
    /// boosts and skill turns that the stat properties add to the proxy values.
    /// </summary>
    protected SG2.UserQuestAllyData _allyData;
    protected SG2.UserQuestAllyStateData _state;
    
    /// <summary>
    /// Party slot from Create; IsEnableLeaderSkill compares it with 0 and with the room's
    /// sub-leader index in multiplayer.
    /// </summary>
    protected int allyIndex;

    /// <summary>
    /// Bounds for the random letter-effect offset in InstantiateSkillEffectParticle: x in [-80, 80]
    /// and y in [0, 50] around the particle.
    /// </summary>
    private const float SKILL_LETTER_EFFECT_OFFSET_RANGE_X = 80.0f;
    private const float SKILL_LETTER_EFFECT_OFFSET_RANGE_Y = 50.0f;
    
    /// <summary>
    /// Total hits a normal attack produces: weapons that fire automatically plus "damage" events in
    /// the attack motion; it stays 0 until InitializeWeapons and FixMotions have both run.
    /// </summary>
    public int DamageCount { get { return _attackWeaponDamageCount + _attackMotionDamageCount; } }
    protected WeaponController[] _weapons;
    protected WeaponController[] _skillWeapons;
    /// <summary>
    /// Falls back to the normal weapons when there are no skill weapons, so skill code always gets
    /// some array; the skill methods read index 0, so the ally needs at least one weapon in total.
    /// </summary>
    public WeaponController[] SkillWeapons { get { if (_skillWeapons != null && _skillWeapons.Length > 0) return _skillWeapons; else return _weapons; } }
    /// <summary>
    /// Same fallback rule as SkillWeapons: with no skill weapons the normal attack's count is
    /// reported.
    /// </summary>
    public int SkillDamageCount { get { if(_skillWeapons!=null && _skillWeapons.Length>0) return _skillAttackWeaponDamageCount + _skillAttackMotionDamageCount; else return DamageCount;} }
    
    public string effects;
    /// <summary>
    /// Proxy effects win when present; otherwise the serialized string is split on commas, and null
    /// or empty gives an empty array.
    /// </summary>
    public string[] Effects 
    {
        get
        {
            if(_proxy!=null && _proxy.effects != null) return _proxy.effects;
            
            if(string.IsNullOrEmpty(effects)) return new string[0];
            
            return effects.Split(new char[]{','});
        }
    }
    /// <summary>
    /// Fixed at 4 regardless of configuration.
    /// </summary>
    public int TrailLineCount { get {return 4;} }
    protected Transform _trailAnchor;
    protected AllyTrailController _trail;
    
    protected UIAllySkill _uiSkill;
    
    /// <summary>
    /// _origKnockBackMotion keeps an untouched copy of the fixed knockback sequence so KnockBack
    /// can rebuild positions from the original values each time instead of adding _idlePos onto
    /// already shifted values.
    /// </summary>
    protected HOTMotionSeq _knockBackMotion;
    protected HOTMotionSeq _origKnockBackMotion;
    protected HOTMotionSeq _winPoseMotion;
    protected HOTMotionSeq _dieMotion;
    protected HOTMotionSeq _recoverMotion;
    protected HOTMotionSeq _dodgeMotion;
    protected HOTMotionSeq _attackPoseMotion;
    
    /// <summary>
    /// Found among child components in OnConstruct; null when the ally has no mount, which is what
    /// HasVehicle tests.
    /// </summary>
    protected VehicleController _vehicle;
    
    /// <summary>
    /// Keyed by each ability's AbilityId; HasAbility and GetAbility read it without a null check,
    /// so they need createAbilityData to have run and UnloadAll not to have cleared it.
    /// </summary>
    protected Dictionary<string, QuestAbility> _questAbilities;
    
    public Dictionary<string, QuestAbility> QuestAbilities { get { return _questAbilities; } }
    
    protected SG2.UserCharacterProxy _proxy;
    public SG2.UserCharacterProxy Proxy { get { return _proxy; } }
    
    /// <summary>
    /// Released once in UnloadAll.
    /// </summary>
    protected AssetBundleHandle _bundleHandle;
    
    protected UISpriteAnimator _bodyAnimator;
    protected Transform _status;
    protected UIAllyStatus _uiStatus;
    
    /// <summary>
    /// Assigned in Create and used by ShowTextBalloon without a null check.
    /// </summary>
    protected AllySkillName balloonSkillName;
    
    /// <summary>
    /// Base stat from the proxy plus the buff boost computed in UpdateBuffState, for example
    /// hitPoints 1000 with boostHitPoints 200 gives 1200; the next two properties follow the same
    /// rule.
    /// </summary>
    public override uint MaxHitPoints { get { return _proxy.hitPoints + _state.boostHitPoints; } }
    public override uint AttackPoints { get { return _proxy.attackPoints + _state.boostAttackPoints; } }
    public uint RecoveryPoints { get { return _proxy.recoveryPoints + _state.boostRecoveryPoints; } }
    public uint Luck { get { return _proxy.luck; } }
    public uint CriticalDamageMultiplier { get { return _proxy.criticalDamageMultiplier; } }
    
    public uint weaponType { get { return _proxy.weaponType; } }
    
    //武器種の番号を返す
    public int WeaponTypeNumber { get { return _proxy.WeaponTypeNumber; }}
    
    /// <summary>
    /// The setter clamps to the required count, so with 5 required, setting 7 stores 5; the value
    /// is mirrored to the status UI when it exists, and the write is bracketed by the checksum
    /// calls, which needs InitializeState to have created _checksumable.
    /// </summary>
    public uint SkillTurns 
    {
        get { return _state.skillTurns; }
        set 
        { 
            _checksumable.CheckSum();
            _state.skillTurns = value;
            if (_state.skillTurns >= _proxy.skillTurnsRequired)
                _state.skillTurns = _proxy.skillTurnsRequired;
            if (_uiStatus != null) _uiStatus.SkillPoints = _state.skillTurns;
            _checksumable.UpdateCheckSum();
        } 
    }
    public uint RequiredSkillTurns {get { return _proxy.skillTurnsRequired; } }
    /// <summary>
    /// Subtracts only when points are below the requirement because the values are unsigned; with 5
    /// required and 3 held it returns 2, and with 5 or more held it returns 0.
    /// </summary>
    public uint TurnsUntilSkillCharged { get { var points = SkillTurns; var required = RequiredSkillTurns; if (points >= required) return 0; return required - points; } }
    public bool IsSkillCharged { get { return TurnsUntilSkillCharged == 0; } }

    public UIAllySkill UISkill { get { return _uiSkill; } }
    
    /// <summary>
    /// Allies always report alive here, independent of hit points.
    /// </summary>
    public override bool IsAlive { get { return true; } }
    
    public bool IsHelper { get; set; }
    public bool IsFriend { get; set; }

    public bool IsEnableSkillCharge { get; set; }

    public bool IsAttackMotioning { get; set; }
    public bool IsAttackPose { get; set; }
    
    /// <summary>
    /// No leader skill means false. In single player only a helper who is not a friend is excluded.
    /// In multiplayer only slot 0 and the room's sub-leader slot qualify, whatever the helper flags
    /// say.
    /// </summary>
    public bool IsEnableLeaderSkill
    {
        get
        {
            if (!Proxy.HasLeaderSkill) return false;
            
            QuestController controller = QuestController.Instance;
            
            if (!controller.IsMultiplayer)
            {
                if (IsHelper && !IsFriend) return false;
            }
            else
            {
                if (allyIndex == controller.gameRoomManager.GetSubLeaderIndex()) return true;
                if (allyIndex == 0) return true;
                return false;
            }
            return true;
        }
    }
    

    /// <summary>
    /// Caches the body animator and subscribes CallBackBodyAnimation to its stop event, looks up
    /// the Trail anchor under _base and the Status node under _transform, and creates empty
    /// reaction sequences so KillTweens and FixMotions always have non-null objects to work on.
    /// </summary>
    protected override bool OnConstruct()
    {
        base.OnConstruct();
        
        _bodyAnimator = _body.GetComponent<UISpriteAnimator>();
        _bodyAnimator.OnDidStop += CallBackBodyAnimation;
        
        _trailAnchor = _base.Find("Trail");
        _status = _transform.Find("Status");
        if(_status==null) _status = _body; //ステータス未定義のアライはボディ
        
        _vehicle = base.gameObject.GetComponentInChildren<VehicleController>();
        
        // Start from the serialized sequences; FixMotions later replaces both with fixed versions.
        _attackMotion = attackMotion;
        _skillMotion = skillMotion;
        _knockBackMotion = new HOTMotionSeq();
        _winPoseMotion = new HOTMotionSeq();
        _dodgeMotion = new HOTMotionSeq();
        _dieMotion = new HOTMotionSeq();
        _recoverMotion = new HOTMotionSeq();

        IsFriend = false;
        IsHelper = false;
        IsEnableSkillCharge = true;
        IsAttackMotioning = false;
        IsAttackPose = false;
        
        return true;
    }
    /// <summary>
    /// Tears down in dependency order: trail, weapon sets, bundle handle, then data references
    /// before the base unload; afterwards the stat properties cannot be used because they read
    /// _proxy.
    /// </summary>
    public override void UnloadAll(bool destroy)
    {
        if(_trail!=null) { _trail.Hide(destroy); _trail = null; }
        
        if(_weapons!=null)
        {
            foreach(var weapon in _weapons) weapon.UnloadAll();
            _weapons = null;
        }

        if(_skillWeapons!=null)
        {
            foreach(var weapon in _skillWeapons) weapon.UnloadAll();
            _skillWeapons = null;
        }
        
        if(_bundleHandle!=null)
        {
            // The field is cleared before Release so a reentrant call during Release finds null
            // and does not release the same handle again.
            var handle = _bundleHandle;
            _bundleHandle = null;
            handle.Release();
        }
        
        _proxy = null;

        if(_checksumable != null)
        {
            _checksumable = null;
        }
        
        _questAbilities = null;
        
        base.UnloadAll(destroy);
    }
    
    /// <summary>
    /// Stops the base tweens first, then each motion sequence that exists.
    /// </summary>
    protected override void KillTweens()
    {
        base.KillTweens();
        
        if(_attackMotion!=null) _attackMotion.Kill();
        if(_skillMotion!=null) _skillMotion.Kill();
        if(_knockBackMotion != null) _knockBackMotion.Kill();
        if(_winPoseMotion != null) _winPoseMotion.Kill();
        if(_dodgeMotion != null) _dodgeMotion.Kill();
        if(_dieMotion != null) _dieMotion.Kill();
        if(_recoverMotion != null) _recoverMotion.Kill();
        // The attack pose sequence is completed before it is killed, so it jumps to its final
        // state instead of freezing part way.
        if(_attackPoseMotion != null) { _attackPoseMotion.Complete(); _attackPoseMotion.Kill(); }
    }
    
    protected SG2.Checksumable _checksumable;
    
    /// <summary>
    /// Feeds the checker the attack and hit and recovery base stats plus the attack boost and skill
    /// turns; these are the values the checksum covers.
    /// </summary>
    protected void OnChecksumable(SG2.Checksumable checker)
    {
        checker.Check(_state.boostAttackPoints);
        checker.Check(_state.skillTurns);
        checker.Check(_proxy.attackPoints);
        checker.Check(_proxy.hitPoints);
        checker.Check(_proxy.recoveryPoints);
    }
    
    /// <summary>
    /// Creates and registers the Checksumable only on the first call, then recomputes the stored
    /// sum on every call, so calling it again after state edits is allowed.
    /// </summary>
    public override void InitializeState(BattleController battle)
    {
        if(_checksumable == null)
        {
            _checksumable = new SG2.Checksumable(OnChecksumable, this.name);
            QuestController.Instance.ChecksumableManager.Add(_checksumable);            
        }

        _checksumable.UpdateCheckSum();
    }
    
    /// <summary>
    /// Adds a trail component anchored at the Trail child; RunToAttack, Attack, BackToIdle, the run
    /// helpers and the skill attacks call _trail without a null check, so this must run before
    /// them.
    /// </summary>
    public void InitializeTrail(AllyTrailController.Config config)
    {
        _trail = this.gameObject.AddComponent<AllyTrailController>();
        _trail.Initialize(_trailAnchor,config);
    }
    
    protected int _attackMotionDamageCount;
    protected int _attackWeaponDamageCount;
    
    protected int _skillAttackMotionDamageCount;
    protected int _skillAttackWeaponDamageCount;
    /// <summary>
    /// Number of "damage" plus "logistics" events in the skill motion, set in FixMotions; both
    /// skill attacks add it to their completion count because each such event reports once.
    /// </summary>
    protected int _skillMotionActionCount;
    /// <summary>
    /// Makes two passes over the child weapons: the first counts skill weapons to size both arrays,
    /// the second fills them in child order and counts weapons that fire automatically as damage
    /// hits. With three weapons of which one is an automatic skill weapon, _weapons gets 2 entries,
    /// _skillWeapons gets 1 and _skillAttackWeaponDamageCount becomes 1. It then resolves the skill
    /// effect prefab and defaults the skill body animation.
    /// </summary>
    public void InitializeWeapons(AlliesController allies)
    {
        var allweapons = this.GetComponentsInChildren<WeaponController>();
        int skillLength = 0, skillIndex = 0, attackIndex = 0;
        foreach(var weapon in allweapons)
        {
            if(weapon.isSkillWeapon) skillLength++;
        }
        _weapons = new WeaponController[allweapons.Length - skillLength];
        _skillWeapons = new WeaponController[skillLength];
        _attackWeaponDamageCount = _skillAttackWeaponDamageCount = 0;
        foreach(var weapon in allweapons)
        {
            if(weapon.isSkillWeapon)
            {
                _skillWeapons[skillIndex++] = weapon;
                if(weapon.fireAuto) _skillAttackWeaponDamageCount++;
            }
            else
            {
                _weapons[attackIndex++] = weapon;
                if(weapon.fireAuto) _attackWeaponDamageCount++;
            }
            weapon.Initialize(this, allies);
        }

        var effects = Effects;
        _skillEffectPrefabName = null;
        _skillEffectPrefab = null;
        if(skillEffectIndex>=0)
        {
            _skillEffectPrefabName = effects[skillEffectIndex];
            _skillEffectPrefab = allies.GetUnitEffectPrefabByName(_skillEffectPrefabName);
        }
        // With no configured skill animation, skills play the same "attack1" clip as normal
        // attacks.
        if(string.IsNullOrEmpty(skillBodyAnimationName)) skillBodyAnimationName = "attack1";
    }
    
    /// <summary>
    /// Same splitting and counting as InitializeWeapons, but weapons and the effect prefab go
    /// through the TestCharacter_ initializers of WeaponController and AlliesController.
    /// </summary>
    public void TestCharacter_InitializeWeapons(AlliesController allies)
    {
        var allweapons = this.GetComponentsInChildren<WeaponController>();
        int skillLength = 0, skillIndex = 0, attackIndex = 0;
        foreach(var weapon in allweapons)
        {
            if(weapon.isSkillWeapon) skillLength++;
        }
        _weapons = new WeaponController[allweapons.Length - skillLength];
        _skillWeapons = new WeaponController[skillLength];
        _attackWeaponDamageCount = _skillAttackWeaponDamageCount = 0;
        foreach(var weapon in allweapons)
        {
            if(weapon.isSkillWeapon)
            {
                _skillWeapons[skillIndex++] = weapon;
                if(weapon.fireAuto) _skillAttackWeaponDamageCount++;
            }
            else
            {
                _weapons[attackIndex++] = weapon;
                if(weapon.fireAuto) _attackWeaponDamageCount++;
            }
            weapon.TestCharacter_Initialize(this, allies);
        }
        var effects = Effects;
        _skillEffectPrefabName = null;
        _skillEffectPrefab = null;
        if(skillEffectIndex>=0)
        {
            _skillEffectPrefabName = effects[skillEffectIndex];
            _skillEffectPrefab = allies.TestCharacter_GetUnitEffectPrefabByName(_skillEffectPrefabName);
        }
        if(string.IsNullOrEmpty(skillBodyAnimationName)) skillBodyAnimationName = "attack1";
    }
    
    /// <summary>
    /// Creates the skill-boot UI under this transform and builds the skill effect transform only
    /// when the base has none yet, so repeated calls keep the first one.
    /// </summary>
    public void InitializeUI(BattleController battle, AlliesController allies)
    {
        var skillboot = battle.UI.InstantiateAllySkill(transform);
        
        _uiSkill = skillboot.GetComponent<UIAllySkill>();
        _uiSkill.Initialize(this, allies);

        if (_skillEffect == null)
        {
            CreateSkillEffectTransform(allies.skillEffectPosOffset);
        }
    }
    
    /// <summary>
    /// Names the shadow after the object and picks the panel by weapon type, for example weapon
    /// type number 2 gives "panel2".
    /// </summary>
    protected override void CreateShadowSprite(BattleController battle)
    {
        var name = this.gameObject.name + "Shadow";
        
        // 影
        var panel = "panel" + _proxy.WeaponTypeNumber;
        
        battle.UI.CreateUnitShadow(name, panel, _shadow);
    }
    
    /// <summary>
    /// Instantiates the status UI under _status (the body when no Status child exists) and seeds it
    /// with current and required skill turns, after which the SkillTurns setter keeps it updated.
    /// </summary>
    public void CreateStatusUI(BattleController battle, GameObject prefab)
    {
        var name = this.gameObject.name + "Status";
        var status = battle.UI.InstantiateStatus(prefab, name, _status);
        _uiStatus = status.GetComponent<UIAllyStatus>();
        _uiStatus.Initialize( SkillTurns, RequiredSkillTurns );
        
        UpdateStateUI();
    }
    
    /// <summary>
    /// Assigns _uiStatus before SetSkillPointsViewMode because that method does nothing while the
    /// status UI is null; the gauge starts at 0 with uint.MaxValue as the requirement.
    /// </summary>
    public void TestCharacter_CreateStatusUI(BattleController battle, GameObject prefab)
    {
        var name = this.gameObject.name + "Status";
        var status = battle.UI.InstantiateStatus(prefab, name, _status);

        _uiStatus = status.GetComponent<UIAllyStatus>();
        SetSkillPointsViewMode(UIAllyStatus.SkillPointsViewModeType.Simple);
        _uiStatus.Initialize( 0, uint.MaxValue );
        
        UpdateStateUI();
    }
    
    /// <summary>
    /// Converts the line's duration from milliseconds to seconds, for example 2500 becomes 2.5;
    /// values below 1 leave 0, and the balloon is anchored 30 units left of this transform.
    /// </summary>
    public void CreateSpeechBalloon(BattleController battle, SG2.MasterQuestDialogLineData targetLine, Action onComplete)
    {
        // 吹き出し維持時間計算
        float duration = 0;
        
        // 0以下がおかしいのでチェック入れた
        if( targetLine.duration >= 1 )
        {
            duration = (float)(targetLine.duration) / 1000F;
        }
        
        battle.UI.ShowSpeechBalloon(targetLine.actor.type,(string)targetLine.line, duration, _transform, new UnityEngine.Vector3(-30,0,0), onComplete);
    }
    
    public void UpdateStateUI()
    {
    }
    
    /// <summary>
    /// Always replaces the dictionary, even when there is no proxy or no ability data, so lookups
    /// never see a previous ally's abilities. Only "footwork" and "mine_sweeper" ids create
    /// abilities; other ids are skipped before SetUp. When two entries share an AbilityId the first
    /// one kept wins.
    /// </summary>
    protected void createAbilityData()
    {
        _questAbilities = new Dictionary<string, QuestAbility>();

        if (_proxy == null) return;
        if(_proxy.abilityDatas == null) return;
        if(_proxy.abilityDatas.Length <= 0) return;
        foreach (var data in _proxy.abilityDatas)
        {
            QuestAbility work = null;
            switch (data.abilityId)
            {
                case "footwork":
                    work = new QuestAbilityFootWork(); break;
                case "mine_sweeper":
                    work = new QuestAbilityMineSweeper(); break;
                default :
                    continue;
            }
            work.SetUp(data, this);
            // The key is read from work.AbilityId after SetUp rather than from data.abilityId.
            if (!_questAbilities.ContainsKey( work.AbilityId ))
            {
                _questAbilities.Add(work.AbilityId, work);                
            } else {
                work = null;
            }
        }
    }
    
    public bool HasAbility(string abilityId)
    {
        if (_questAbilities.ContainsKey(abilityId)) return true;
        return false;
    }
    
    public QuestAbility GetAbility(string abilityId)
    {
        if (_questAbilities.ContainsKey(abilityId)) return _questAbilities[abilityId];
        return null;
    }
    
    /// <summary>
    /// This and SetSkillPointsExtension silently do nothing until a status UI has been created.
    /// </summary>
    public void SetSkillPointsViewMode(UIAllyStatus.SkillPointsViewModeType mode)
    {
        if(_uiStatus!=null)
        {
            _uiStatus.SkillPointsViewMode = mode;
        }
    }
    
    public void SetSkillPointsExtension(uint points)
    {
        if(_uiStatus!=null)
        {
            _uiStatus.SkillPointsExtension = points;
        }
    }
    
    public void ShowTextBalloon(string text)
    {
        balloonSkillName.ShowUI(text);
    }
    
    /// <summary>
    /// Recomputes every boost from scratch as a percentage of the base stat, so old boosts are
    /// replaced rather than added to; attackPoints 1200 with attackPointsIncrease 25 gives 1200 *
    /// 0.25 = 300, and fractional results are truncated by the uint cast.
    /// </summary>
    public void UpdateBuffState()
    {
        _checksumable.CheckSum();

        var adjust = _buff.UpdateBuffState();
        _state.boostAttackPoints  = (uint)( _proxy.attackPoints   * (adjust.attackPointsIncrease  /100f));
        _state.boostHitPoints     = (uint)( _proxy.hitPoints      * (adjust.hitPointsIncrease     /100f));
        _state.boostRecoveryPoints= (uint)( _proxy.recoveryPoints * (adjust.recoveryPointsIncrease/100f));

        _checksumable.UpdateCheckSum();
    }
    
    /// <summary>
    /// Builds every motion from its pattern through AlliesController.FixMotion relative to this
    /// transform, then counts the events that the attack and skill completion counters depend on.
    /// With no skill pattern the skill motion is the very same object as the attack motion, so
    /// handlers attached for skills and attacks land on one sequence.
    /// </summary>
    public void FixMotions(AlliesController allies)
    {
    	_attackMotion = allies.FixMotion(attackMotion, attackMotionPattern, _transform);
    	if(string.IsNullOrEmpty(skillMotionPattern))
            _skillMotion = _attackMotion; //skill_motionを定義してない場合はattack_motionを利用する
    	else 
            _skillMotion = allies.FixMotion(skillMotion, skillMotionPattern, _transform);
        
        _attackMotionDamageCount = _attackMotion.GetEventNameCount("damage");
        _skillAttackMotionDamageCount = _skillMotion.GetEventNameCount("damage");
        _skillMotionActionCount = _skillAttackMotionDamageCount;
        _skillMotionActionCount += _skillMotion.GetEventNameCount("logistics");
        _knockBackMotion = allies.FixMotion(_knockBackMotion, _knockBackMotionPattern, _transform);
        // Snapshot taken after fixing so KnockBack has the unshifted tween values to rebase from.
        _origKnockBackMotion = new HOTMotionSeq(_knockBackMotion, _transform);
        _winPoseMotion = allies.FixMotion(_winPoseMotion, _winPoseMotionPattern, _transform);
        _dodgeMotion = allies.FixMotion(_dodgeMotion, _dodgeMotionPattern, _transform);
        _dieMotion = allies.FixMotion(_dieMotion, _dieMotionPattern, _transform);
        _recoverMotion = allies.FixMotion(_recoverMotion, _recoverMotionPattern, _transform);
        
        // The attack pose is built from no template, only from the "attack_pose" pattern.
        _attackPoseMotion = allies.FixMotion(null, "attack_pose", _transform);
        
    }
    
    /// <summary>
    /// Subscribes a handler before starting the clip so an immediate play event is not missed; the
    /// handler removes itself on its first call, so complete runs at most once per AnimateOnce even
    /// when the clip plays again.
    /// </summary>
    protected void AnimateOnce(string animationName, bool restart, HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        UISpriteAnimator.OnDidPlayHandler onDidPlay = null;
        onDidPlay = animator => 
        {
            _bodyAnimator.OnDidPlay -= onDidPlay;
            onDidPlay = null;
            if(complete!=null) complete();
        };
        
        _bodyAnimator.OnDidPlay += onDidPlay;
        
        PlayBodyAnimation(animationName, restart);
    }
    
    public string attackMotionPattern;
    public HOTMotionSeq attackMotion;
    protected HOTMotionSeq _attackMotion;
    
    public string skillMotionPattern;
    public HOTMotionSeq skillMotion;
    protected HOTMotionSeq _skillMotion;
    
    public string skillBodyAnimationName;
    
    /// <summary>
    /// Returns the body and both weapon sets to idle; it needs InitializeWeapons to have filled
    /// both arrays.
    /// </summary>
    public override void StayIdle()
    {
        base.StayIdle();
        
        PlayBodyAnimation("idle", false);
        foreach(var weapon in _weapons) weapon.StayIdle();
        foreach(var weapon in _skillWeapons) weapon.StayIdle();
    }
    
    /// <summary>
    /// Wraps the move tween in a sequence and kills the previous _moveToSeq first, so only one
    /// movement drives the transform at a time.
    /// </summary>
    public void RunTo(Vector2 pos, float duration, HOTween.Core.TweenDelegate.TweenCallback complete = null)
    {
        var tweenner = CreateMoveTo(pos, duration, complete, null);
        var seq = HOTweenUtils.TweenerToSequence(tweenner);
        
        PlayBodyAnimation("run", false);
        HOTweenUtils.Kill(ref _moveToSeq);
        _moveToSeq = seq;
        
        _moveToSeq.Play();
    }
    
    /// <summary>
    /// The start animation plays at once while the tween runs; when the move ends the end animation
    /// plays, then complete. IsAttackPose is cleared because any move leaves the attack pose.
    /// </summary>
    public void MoveTo(string startAnimation, Vector2 pos, float duration, string endAnimation = null, HOTween.Core.TweenDelegate.TweenCallback complete = null, HOTween.TweenParms parms = null)
    {
        HOTween.Core.TweenDelegate.TweenCallback onComplete = delegate() 
        { 
            if(!string.IsNullOrEmpty(endAnimation)) PlayBodyAnimation(endAnimation, false); 
            if(complete!=null) complete(); 
        };
        
        IsAttackPose = false;
        var seq = new HOTween.Sequence();
        
        seq.Append(CreateMoveTo(pos, duration, onComplete, parms));
        
        if(!string.IsNullOrEmpty(startAnimation)) PlayBodyAnimation(startAnimation, false);
        
        HOTweenUtils.Kill(ref _moveToSeq);
        _moveToSeq = seq;
        
        _moveToSeq.Play();
    }
    
    /// <summary>
    /// Moves in two stages: first to pos + offset over duration with the caller's parms, then back
    /// to pos over 1 second with EaseOutBack. Completion is inserted at duration + complateAddTime
    /// and is independent of the settle stage; with duration 0.5 and complateAddTime 0.3 it fires
    /// at 0.8 s while the settle runs until 1.5 s.
    /// </summary>
    public void SoftMoveTo(string startAnimation, Vector2 pos, Vector2 offset, float duration, HOTween.TweenParms parms, string endAnimation = null, HOTween.Core.TweenDelegate.TweenCallback complete = null, float complateAddTime = 0.0f)
    {

        
        HOTween.Core.TweenDelegate.TweenCallback completeMove = delegate()
        {
            if(endAnimation != null) PlayBodyAnimation(endAnimation, false);
            if(complete!=null) complete(); 
        };
        
        IsAttackPose = false;
        var seq = new HOTween.Sequence();

        //              移動時間   フェードアウト時間   
        seq.InsertCallback(duration + complateAddTime, delegate()
        {
            completeMove();
        });
        
        //指定位置から特定の方向に移動   指定の位置を多少奥にズラす
        seq.Append(CreateMoveTo(pos + offset, duration, complete:null, parms: parms));
        
        // A fresh TweenParms is used for the settle stage; the caller's parms apply only to the
        // first stage.
        parms = new HOTween.TweenParms();
        parms.Ease(HOTween.EaseType.EaseOutBack);
        //ズラした際の座標補正
        seq.Append(CreateMoveTo(pos, 1.0f ,complete:null,parms:parms));
        
        if(startAnimation != null) PlayBodyAnimation(startAnimation, false);
        
        HOTweenUtils.Kill(ref _moveToSeq);
        _moveToSeq = seq;
        
        _moveToSeq.Play();
    }
    
    /// <summary>
    /// Returns to the idle spot with an x overshoot of softness. With a mount, the first run starts
    /// in "ride" and starts the mount's run animation, while later runs start on foot and remount
    /// through Admission. Both end with "ride_out" and exit the mount after its extra ride-out
    /// time; without a mount it is a plain run to idle.
    /// </summary>
    public void RunToIdle(float duration, float softness, HOTween.Core.TweenDelegate.TweenCallback complete = null)
    {
        var offset = new Vector2(softness,0);
        if(HasVehicle())
        {
            HOTween.Core.TweenDelegate.TweenCallback exitVehicle = delegate()
            {
                _vehicle.Exit();
                if(complete != null) complete();
            };

            //出撃獣に乗っている場合
            if(_isFirstRun) //最初
            {
                SoftMoveTo( "ride" , _idlePos, offset, duration, null, endAnimation:"ride_out" , complete:exitVehicle, complateAddTime:_vehicle.GetRideOutAddTime());
                //ここで出撃獣の走行アニメーションの再生をスタートさせる
                _vehicle.RestartMoveAnimation();
                _isFirstRun = false;
            }
            else //2回目以降
            {
                SoftMoveTo( "run" , _idlePos, offset, duration, null, endAnimation:"ride_out" , complete:exitVehicle, complateAddTime:_vehicle.GetRideOutAddTime());
                _vehicle.Admission(delegate()  //出撃獣の再度乗車動作
                {
                    // Switches to the mounting clip only if the ally is still running; if the run
                    // already ended and another clip played, the remount is skipped.
                    if(_lastAnimationName == "run") PlayBodyAnimation("ride_on", true);
                });
            }
            
            
        }
        else
        {
        	SoftMoveTo( "run" , _idlePos, offset, duration, null, endAnimation:"idle" , complete:complete);           
        }
    }
    
    /// <summary>
    /// Chains clips when the body animator stops: "ride_on" continues into "ride" and restarts the
    /// mount's run, and "ride_out" settles into "idle"; other clips are left as they are.
    /// </summary>
    protected void CallBackBodyAnimation(UISpriteAnimator animator)
    {
        if(_lastAnimationName == "ride_on")
        {
            PlayBodyAnimation("ride", true);
            _vehicle.RestartMoveAnimation();
        }
        else if(_lastAnimationName == "ride_out")
        {
            PlayBodyAnimation("idle", true);
        }
    }
    
    protected bool HasVehicle()
    {
        if(_vehicle != null) return true;
        return false;
    }
    
    /// <summary>
    /// Spawns the charge particle at the idle position and calls complete when the particle
    /// finishes. A finite maxTime adds a timer; a maxTime of zero or less calls complete at once,
    /// so complete must not be null in that case. With the default infinite maxTime complete is
    /// handed to the particle unchanged.
    /// </summary>
    public void Charge(GameObject chargePrefab, float maxTime = float.PositiveInfinity, HOTween.Core.TweenDelegate.TweenCallback complete = null)
    {
        ParticleController particle = null;
        
        HOTween.Sequence timeoutSeq = null;

        var onComplete = complete;

        if(maxTime != float.PositiveInfinity)
        {
            if(maxTime <= 0.0f)
            {
                complete();
                return;
            }
            
            var timeout = false;
            var seqParms = new HOTween.SequenceParms().OnComplete(delegate()
            {
                // The timer only stops the particle and never calls complete itself; the shared
                // flag stops it from acting after the particle has already finished.
                if(!timeout) { timeout = true; particle.Stop(true); }
            });
            
            timeoutSeq = new HOTween.Sequence(seqParms);
            
            timeoutSeq.AppendInterval(maxTime);

            
            timeoutSeq.Play();
            
            // When the particle finishes first, the flag is set and the timer killed, so the
            // timeout branch above does nothing later.
            onComplete = delegate()
            {
                timeout = true;
                HOTweenUtils.Kill(ref timeoutSeq);
                complete();
            };
        }
        
        particle = BattleUIController.InstantiateParticle("charge"+chargePrefab.name, chargePrefab, false, onComplete);
        
        var obj = particle.gameObject;
        
        var pos = new Vector3(_idlePos.x, _idlePos.y, 0);
        obj.transform.localPosition = pos;
        
        NGUIUtils.SetActiveDownwards(obj, true);
        
        if(timeoutSeq!=null) timeoutSeq.Play();
    }

    /// <summary>
    /// Cancels running tweens, then plays the knockback motion with the "damaged" clip and returns
    /// to "idle" before calling complete, which must not be null. The handler sits on both start
    /// and complete events but reacts only to "complete".
    /// </summary>
    public void KnockBack(HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        KillTweens();
        
        HOTMotionSeq.OnEventHandler motionHandler = null;
        motionHandler = delegate(string parameter)
        {
            if(parameter == "complete")
            {
                _knockBackMotion.OnDidStart -= motionHandler;
                _knockBackMotion.OnDidComplete -= motionHandler;
                motionHandler = null;
                PlayBodyAnimation("idle", true);
                complete();
            }
        };

        _knockBackMotion.OnDidStart += motionHandler;
        _knockBackMotion.OnDidComplete += motionHandler;
        
        // Absolute localPosition tweens on the root are rebased onto the idle spot from the
        // original values; an original x of -30 with idle x 100 becomes 70, and relative tweens or
        // those on named children keep their values.
        for(int i=0; i<_knockBackMotion.tweens.Length; i++)
        {
            var orig = _origKnockBackMotion.tweens[i];
            var obj = _knockBackMotion.tweens[i];
            if(!orig.isRelative && string.IsNullOrEmpty(orig.targetName) && orig.property == "localPosition")
            {
                obj.vector3Value.x = orig.vector3Value.x + _idlePos.x;
                obj.vector3Value.y = orig.vector3Value.y + _idlePos.y;
            }
        }
        
        PlayBodyAnimation("damaged", true);
        
        _knockBackMotion.Play();
    }
    
    /// <summary>
    /// Like KnockBack but without the return to idle; the "damaged" clip stays on screen and a null
    /// complete is allowed.
    /// </summary>
    public void Die(HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        KillTweens();
        
        HOTMotionSeq.OnEventHandler motionHandler = null;
        motionHandler = delegate(string parameter)
        {
            if(parameter == "complete")
            {
                _dieMotion.OnDidStart -= motionHandler;
                _dieMotion.OnDidComplete -= motionHandler;
                motionHandler = null;
                if(complete != null) complete();
            }
        };

        _dieMotion.OnDidStart += motionHandler;
        _dieMotion.OnDidComplete += motionHandler;
        
        PlayBodyAnimation("damaged", true);
        
        _dieMotion.Play();
    }
    
    /// <summary>
    /// Plays the recover motion without a body clip at the start, then returns the body to "idle"
    /// and calls complete if given.
    /// </summary>
    public void Recover(HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        KillTweens();
        
        HOTMotionSeq.OnEventHandler motionHandler = null;
        motionHandler = delegate(string parameter)
        {
            if(parameter == "complete")
            {
                _recoverMotion.OnDidStart -= motionHandler;
                _recoverMotion.OnDidComplete -= motionHandler;
                motionHandler = null;
                PlayBodyAnimation("idle", true);
                if(complete != null) complete();
            }
        };

        _recoverMotion.OnDidStart += motionHandler;
        _recoverMotion.OnDidComplete += motionHandler;
        
        _recoverMotion.Play();
    }
    
    /// <summary>
    /// Target point is the idle spot plus a fraction of the vector to the enemy plus a pixel
    /// offset; see the worked example on attackRunRelativeDistance. A positive timeBased with a
    /// real displacement gives a fixed-duration run, otherwise the run uses attackRunSpeed as a
    /// speed. "boost" replaces "run" when the body has that clip.
    /// </summary>
    public void RunToAttack(EnemyController target, float timeBased, HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        var dir = target.IdlePos - _idlePos;
        var pos = Vector2.zero;
        
        pos.x = _idlePos.x + dir.x * attackRunRelativeDistance.x + attackRunPixelDistance.x;
        pos.y = _idlePos.y + dir.y * attackRunRelativeDistance.y + attackRunPixelDistance.y;
        
        if(attackRunRelativeDistance.y > 0) pos.y -= 5.0f; // move in front of weapons.
        
        var parms = new HOTween.TweenParms();
        parms.Ease(HOTween.EaseType.Linear);
        
        
        var anim = "run";
        if(_bodyAnimator.GetAnimationByName("boost")!=null)
            anim = "boost";
        
        if(timeBased > 0 && _idlePos != pos) MoveTo(anim, pos, timeBased, complete:complete, parms:parms);
        else { parms.SpeedBased(); MoveTo(anim, pos, attackRunSpeed, complete:complete, parms:parms); }
        
        _trail.Show();
    }
    
    /// <summary>
    /// completeOne is given to every AttackOnce as its finish callback, so each finished round
    /// calls it again; together with the first call below that makes loops + 1 calls, which is the
    /// count the counter was built with, and the passed count is handed to AttackOnce as nextCount.
    /// </summary>
    public void Attack(EnemyController target, int loops, DamageHandler damage, HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        HOTween.Core.TweenDelegate.TweenCallback completeOne = null;
        completeOne = CallbackUtils.CompleteCountDelegate(complete, nextCount => AttackOnce(target, nextCount, loops, damage, completeOne), loops + 1);
        
        _trail.Hide(false);
        
        completeOne();
    }

    /// <summary>
    /// One round finishes after weapons.Length + 2 + _attackMotionDamageCount reports: one per
    /// weapon attack, one for the motion's "complete" event, one for the body clip's play event,
    /// and one per "damage" event, which hands completeOne to weapon.FireAt. Motion-driven shots
    /// use _weapons[0], so at least one normal weapon is required.
    /// </summary>
    protected void AttackOnce(EnemyController target, int nextCount, int loopCount, DamageHandler damage, HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        HOTween.Core.TweenDelegate.TweenCallback completeOne = null;
        HOTMotionSeq.OnEventHandler motionHandler = null;
        
        completeOne = CallbackUtils.CompleteCountDelegate(delegate()
        {
            _attackMotion.OnDidStart -= motionHandler;
            _attackMotion.OnDidComplete -= motionHandler;
            motionHandler = null;
            complete();
        }, _weapons.Length + 2 + _attackMotionDamageCount);

        motionHandler = CreateAttackHOTMotionSeqHandler(target, target.transform.localPosition, _weapons[0], damage, completeOne);

        _attackMotion.OnDidStart += motionHandler;
        _attackMotion.OnDidComplete += motionHandler;
        
        foreach(var weapon in _weapons)
        {
            AttackWithWeapon(weapon, target, target.BodyAimPos, nextCount, loopCount, damage, completeOne);
        }
        
        var anim = "attack1";
        // Rounds other than nextCount 1 use "attack_delay" when the body has that clip.
        if( _bodyAnimator.GetAnimationByName("attack_delay")!=null && nextCount!=1)
            anim = "attack_delay";
            
        AnimateOnce(anim, true, completeOne);
        
        _attackMotion.Play();
    }
    
    /// <summary>
    /// Tells RunToIdle whether the mount entrance or the remount sequence should play.
    /// </summary>
    protected bool _isFirstRun = true;
    /// <summary>
    /// Written only by PlayBodyAnimation and read by CallBackBodyAnimation and RunToIdle to decide
    /// which clip follows.
    /// </summary>
    protected string _lastAnimationName = string.Empty;
    
    /// <summary>
    /// Runs to pos over 1 second into "idle", then cancels tweens, plays the win-pose motion and,
    /// when it completes, resets rotation and plays "win_pose" once (or "attack_pose" when the body
    /// lacks it) before calling complete.
    /// </summary>
    public void WinPose(Vector2 pos, HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        HOTween.Core.TweenDelegate.TweenCallback running = delegate()
        {
            KillTweens();

            System.Action winPose = delegate()
            {
                _transform.localRotation = Quaternion.identity;
                var anim = "attack_pose";
                if(_bodyAnimator.GetAnimationByName("win_pose")!=null) anim = "win_pose";
                
                AnimateOnce(anim, true, delegate(){ if(complete != null) complete(); });
            };
            
            HOTMotionSeq.OnEventHandler motionHandler = null;
            motionHandler = delegate(string parameter)
            {
                if(parameter == "complete")
                {
                    _winPoseMotion.OnDidStart -= motionHandler;
                    _winPoseMotion.OnDidComplete -= motionHandler;
                    motionHandler = null;
                    winPose();
                }
            };

            _winPoseMotion.OnDidStart   += motionHandler;
            _winPoseMotion.OnDidComplete+= motionHandler;
            
            _winPoseMotion.Play();
        };
        
        MoveTo("run", pos, 1.0f, endAnimation:"idle", complete:running);
    }
    
    /// <summary>
    /// Cancels tweens, clears rotation, plays the dodge motion and returns everything to idle
    /// through StayIdle when it completes.
    /// </summary>
    public void DodgeAnimation()
    {
        KillTweens();
        _transform.localRotation = Quaternion.identity;
        
        HOTMotionSeq.OnEventHandler motionHandler = null;
        motionHandler = delegate(string parameter)
        {
            if(parameter == "complete")
            {
                _dodgeMotion.OnDidStart -= motionHandler;
                _dodgeMotion.OnDidComplete -= motionHandler;
                motionHandler = null;
                StayIdle();
            }
        };

        _dodgeMotion.OnDidStart += motionHandler;
        _dodgeMotion.OnDidComplete += motionHandler;

        _dodgeMotion.Play();
    }
    
    /// <summary>
    /// Plays the attack-pose motion like AttackPose but does not check or set IsAttackPose; on
    /// completion it starts the pose clip, calls complete, then calls StayIdle.
    /// </summary>
    public void GimmickBuffPose(HOTween.Core.TweenDelegate.TweenCallback complete = null)
    {
        
        KillTweens();
        _transform.localRotation = Quaternion.identity;
        
        HOTMotionSeq.OnEventHandler motionHandler = null;
        motionHandler = delegate(string parameter)
        {
            if(parameter == "complete")
            {
                _attackPoseMotion.OnDidStart -= motionHandler;
                _attackPoseMotion.OnDidComplete -= motionHandler;
                motionHandler = null;
                AnimateOnce("attack_pose", true, null);
                if(complete!=null) complete();
                StayIdle();
            }
        };

        _attackPoseMotion.OnDidStart += motionHandler;
        _attackPoseMotion.OnDidComplete += motionHandler;
        _attackPoseMotion.Play();
    }

    /// <summary>
    /// Translates motion event names into actions: "damage" fires the weapon once at the stored
    /// position and counts its completion, "logistics" applies damage directly and counts once,
    /// "complete" counts once, and "se" and "se2" play the weapon's sounds. Other names are
    /// ignored.
    /// </summary>
    protected HOTMotionSeq.OnEventHandler CreateAttackHOTMotionSeqHandler(EnemyController target, Vector2 targetPosition, WeaponController weapon, AllyController.DamageHandler damage, HOTween.Core.TweenDelegate.TweenCallback completeOne)
    {
        HOTMotionSeq.OnEventHandler motionHandler = null;
        motionHandler = delegate(string parameter)
        {
            if(parameter == "damage")
            {
                FireWeaponAt(weapon, target, targetPosition, 1, 1, damage, completeOne);
            }
            else if(parameter == "logistics")
            {
                if(damage != null) damage(weapon);
                completeOne();
            }
            else if(parameter == "complete")
            {
                completeOne();
            }
            else if(parameter == "se")
            {
                PlayDamageSE(weapon);
            }
            else if( parameter == "se2" )
            {
                PlaySkillSE(weapon);
            }
        };
        return motionHandler;
    }
    
    
    /// <summary>
    /// Adapts the weapon-aware damage callback to the parameterless form WeaponController.Attack
    /// takes; damage must not be null because the wrapper calls it directly.
    /// </summary>
    protected void AttackWithWeapon(WeaponController weapon, EnemyController target, Vector2 targetPosition, int nextCount, int loopCount, DamageHandler damage, HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        HOTween.Core.TweenDelegate.TweenCallback damageHandler = delegate() { damage(weapon); };
        weapon.Attack(target, targetPosition, nextCount, loopCount, damageHandler, complete);
    }

    protected void FireWeaponAt(WeaponController weapon, EnemyController target, Vector2 targetPosition, int nextCount, int loopCount, DamageHandler damage, HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        HOTween.Core.TweenDelegate.TweenCallback damageHandler = delegate() { damage(weapon); };
        weapon.FireAt(target, targetPosition, nextCount, loopCount, damageHandler, complete);
    }
    
    protected void PlayDamageSE(WeaponController weapon)
    {
        SimpleSE.Play(weapon.damageSE, string.Empty);
    }
    
    protected void PlaySkillSE(WeaponController weapon)
    {
        SimpleSE.Play(weapon.skillSE, string.Empty);
    }
    
    /// <summary>
    /// Returns both weapon sets to idle, destroys the trail visuals and tweens back to _idlePos
    /// over 0.2 s with EaseOutCubic. For a normal attack, complete is not passed on and this method
    /// never calls it.
    /// </summary>
    public void BackToIdle(bool skillback, HOTween.Core.TweenDelegate.TweenCallback complete, bool isNormalAttack)
    {
        var parms = new HOTween.TweenParms();
        parms.Ease(HOTween.EaseType.EaseOutCubic);
        
        foreach(var weapon in _weapons) weapon.StayIdle();
        foreach(var weapon in _skillWeapons) weapon.StayIdle();
        
        _trail.Hide(true);
        
        var anim = attackBackToIdleAnimationName;
        if(skillback) anim = skillBackToIdleAnimationName;
        
        if(!isNormalAttack) MoveTo(anim, _idlePos, 0.2f, endAnimation:"idle", complete:complete, parms:parms);
        else MoveTo(anim, _idlePos, 0.2f, endAnimation:"idle", parms:parms);
    }
    
    /// <summary>
    /// Runs at attackRunSpeed to the centre computed by SkillAlliesPlan from the enemies, 5 units
    /// lower when the relative y distance is positive.
    /// </summary>
    public void EnemiesCenterRun(EnemiesController enemies, HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        Vector2 pos = SkillAlliesPlan.CalculatePositionEnemiesCenter(enemies);
        if(attackRunRelativeDistance.y > 0) pos.y -= 5.0f; // move in front of weapons.
        
        var parms = new HOTween.TweenParms();
        parms.Ease(HOTween.EaseType.Linear);
        parms.SpeedBased();
        
        MoveTo("run", pos, attackRunSpeed, complete:complete, parms:parms);
        
        _trail.Show();
    }
    
    /// <summary>
    /// Only x is scaled toward the enemies' front point; y is taken directly. With idle x 0, front
    /// x 300, relative x 0.5 and pixel x 20, the target x is 0 + 300 * 0.5 + 20 = 170.
    /// </summary>
    public void EnemiesFrontRun(EnemiesController enemies, HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        Vector2 pos = SkillAlliesPlan.CalculatePositionEnemiesFront(enemies);
        Vector2 targetPos = new Vector2();
        
        targetPos.x = _idlePos.x + (pos.x - _idlePos.x) * attackRunRelativeDistance.x + attackRunPixelDistance.x;
        targetPos.y = pos.y;
        
        if(attackRunRelativeDistance.y > 0) targetPos.y -= 5.0f; // move in front of weapons.
        
        var parms = new HOTween.TweenParms();
        parms.Ease(HOTween.EaseType.Linear);
        parms.SpeedBased();
        
        MoveTo("run", targetPos, attackRunSpeed, complete:complete, parms:parms);
        
        _trail.Show();
    }
    
    /// <summary>
    /// Same speed-based run as EnemiesCenterRun, toward the centre of the allies.
    /// </summary>
    public void AlliesCenterRun(AlliesController allies, HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        Vector2 pos = SkillAlliesPlan.CalculatePositionAlliesCenter(allies);
        if(attackRunRelativeDistance.y > 0) pos.y -= 5.0f; // move in front of weapons.
        
        var parms = new HOTween.TweenParms();
        parms.Ease(HOTween.EaseType.Linear);
        parms.SpeedBased();
        
        MoveTo("run", pos, attackRunSpeed, complete:complete, parms:parms);
        
        _trail.Show();
    }

    /// <summary>
    /// Speed-based run to a caller-given point with the same 5-unit y adjustment.
    /// </summary>
    public void AtPositionRun(Vector2 targetPos, HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        Vector2 pos = targetPos;
        if(attackRunRelativeDistance.y > 0) pos.y -= 5.0f; // move in front of weapons.

        var parms = new HOTween.TweenParms();
        parms.Ease(HOTween.EaseType.Linear);
        parms.SpeedBased();

        MoveTo("run", pos, attackRunSpeed, complete:complete, parms:parms);

        _trail.Show();
    }
    
    /// <summary>
    /// Returns at once when already posed, so repeated calls do not restart the motion. The flag is
    /// set right after Play, before the motion completes; MoveTo, SoftMoveTo and IdlePose clear it.
    /// </summary>
    public void AttackPose(HOTween.Core.TweenDelegate.TweenCallback complete = null)
    {
        if(IsAttackPose) return;
        
        KillTweens();
        _transform.localRotation = Quaternion.identity;
        
        HOTMotionSeq.OnEventHandler motionHandler = null;
        motionHandler = delegate(string parameter)
        {
            if(parameter == "complete")
            {
                _attackPoseMotion.OnDidStart -= motionHandler;
                _attackPoseMotion.OnDidComplete -= motionHandler;
                motionHandler = null;
                AnimateOnce("attack_pose", true, null);
                if(complete!=null) complete();
            }
        };

        _attackPoseMotion.OnDidStart += motionHandler;
        _attackPoseMotion.OnDidComplete += motionHandler;
        
        _attackPoseMotion.Play();
        
        IsAttackPose = true;
    }

    
    /// <summary>
    /// Cancels tweens, clears rotation, returns body and weapons to idle and clears the pose flag
    /// before calling complete synchronously.
    /// </summary>
    public void IdlePose(HOTween.Core.TweenDelegate.TweenCallback complete = null)
    {
        KillTweens();
        _transform.localRotation = Quaternion.identity;

        StayIdle();

        IsAttackPose = false;

        if(complete != null) complete();
    }

    /// <summary>
    /// Does nothing without a skill prefab. The particle keeps its own z and takes the given x and
    /// y; the letter effect goes to a random offset around the particle's local position and is
    /// created by the first skill weapon.
    /// </summary>
    public void InstantiateSkillEffectParticle(Vector3 pos)
    {
        if(_skillEffectPrefab == null) return;
        
        var particle = BattleUIController.InstantiateParticle("skill"+_skillEffectPrefabName, _skillEffectPrefab, false);
        pos.z = particle.transform.position.z;
        particle.transform.position = pos;
        
        NGUIUtils.SetActiveDownwards(particle.gameObject, true);

        Vector3 letterEffectOffsetPosition = new Vector3(UnityEngine.Random.Range(-SKILL_LETTER_EFFECT_OFFSET_RANGE_X, SKILL_LETTER_EFFECT_OFFSET_RANGE_X),
                                                         UnityEngine.Random.Range(0f,SKILL_LETTER_EFFECT_OFFSET_RANGE_Y), 0f);
        letterEffectOffsetPosition += particle.transform.localPosition;
        
        var weapon = SkillWeapons[0];
        weapon.InstantiateSkillEffect(letterEffectOffsetPosition);
    }

    /// <summary>
    /// Completion needs one report per weapon, one for the motion's "complete" event, one per
    /// "damage" or "logistics" event and, for a non-looping body clip, one for its play event. With
    /// 2 skill weapons, a non-looping clip, 3 damage and 1 logistics events that is 2 + 2 + 4 = 8.
    /// attackStart is attached to the motion's complete event and removed when all reports are in.
    /// </summary>
    public void SkillAttack(EnemyController target, Vector2 targetPosition, DamageHandler damage, bool trailHide, HOTMotionSeq.OnEventHandler attackStart, HOTween.Core.TweenDelegate.TweenCallback complete)
    {

        HOTween.Core.TweenDelegate.TweenCallback completeOne = null;

        var weapons = SkillWeapons;

        // GetAnimationByName's result is dereferenced, so skillBodyAnimationName must name a clip
        // the body has.
        bool isSkillAnimationLoop = _bodyAnimator.GetAnimationByName(skillBodyAnimationName).loop;

        
        
        
        HOTMotionSeq.OnEventHandler motionHandler = null;
        completeOne = CallbackUtils.CompleteCountDelegate(
            delegate()
            {
                _skillMotion.OnDidStart -= motionHandler;
                _skillMotion.OnDidComplete -= motionHandler;

                if (attackStart != null)
                {
                    _skillMotion.OnDidComplete -= attackStart; 
                }

                motionHandler = null;
                if (complete != null) complete();
            }
            , weapons.Length + (isSkillAnimationLoop == false ? 2 : 1 ) + _skillMotionActionCount //モーションのイベント回数が多すぎるとゲームが終了しない場合あり
        );

        motionHandler = CreateAttackHOTMotionSeqHandler(target, targetPosition, weapons[0], damage, completeOne);
        
        _skillMotion.OnDidStart += motionHandler;
        _skillMotion.OnDidComplete += motionHandler;
        
        if (attackStart != null)
        {
            _skillMotion.OnDidComplete += attackStart;
        }

        foreach (var weapon in weapons)
        {
            AttackWithWeapon(weapon, target, targetPosition, 1, 1, damage, completeOne);
        }

        // A looping clip is not given completeOne, which is why the count above subtracts one for
        // it.
        AnimateOnce(skillBodyAnimationName, true, isSkillAnimationLoop == false ? completeOne : null);
        _skillMotion.Play();
        if (trailHide) _trail.Hide(false);
        
    }
    
    
    protected string _skillEffectPrefabName;
    protected GameObject _skillEffectPrefab;
    
    
    /// <summary>
    /// Same counting rule as SkillAttack, but each hit calls every handler in damage so one skill
    /// can hit several targets. With useWeapons false no weapon animates: damage is applied at once
    /// and each weapon's share of the count is reported right away.
    /// </summary>
    public void SkillAllAttack(EnemyController attacktarget, Vector2 targetPosition, BattleController.DamageInformation[] damageInfo, DamageHandler[] damage, bool useWeapons, HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        HOTween.Core.TweenDelegate.TweenCallback completeOne = null;

        var weapons = SkillWeapons;

        bool isSkillAnimationLoop = _bodyAnimator.GetAnimationByName(skillBodyAnimationName).loop;
        
        HOTMotionSeq.OnEventHandler motionHandler = null;
        completeOne = CallbackUtils.CompleteCountDelegate(
            delegate()
            {
                _skillMotion.OnDidStart -= motionHandler;
                _skillMotion.OnDidComplete -= motionHandler;
                motionHandler = null;
                if (complete != null) complete();
            }
            , weapons.Length + (isSkillAnimationLoop == false ? 2 : 1) + _skillMotionActionCount
        );

        motionHandler = CreateSkillAllAttackHOTMotionSeqHandler(attacktarget, targetPosition, damage, completeOne);

        _skillMotion.OnDidStart += motionHandler;
        _skillMotion.OnDidComplete += motionHandler;

        foreach(var weapon in weapons)
        {
            // Each closure captures this per-iteration copy.
            var eachwapon = weapon; //安全のためクロージャの配列は複製。
            
            HOTween.Core.TweenDelegate.TweenCallback eachHandler = delegate()
            {
                foreach (var aDamage in damage)
                {
                    aDamage(eachwapon);
                }
            };

            if (useWeapons)
            {
                weapon.Attack(attacktarget, targetPosition, 1, 1, eachHandler , completeOne);
            }
            else
            {
                eachHandler();
                completeOne();
            }
        }
        
        AnimateOnce(skillBodyAnimationName, true,  isSkillAnimationLoop == false ? completeOne : null);
        _skillMotion.Play();
        
        _trail.Hide(false);
        
    }
    
    /// <summary>
    /// "damage" and "logistics" events fan out to every handler in damage, and other events go to a
    /// base handler built with no target and damage[0], which still handles "complete", "se" and
    /// "se2"; damage must have at least one entry.
    /// </summary>
    protected HOTMotionSeq.OnEventHandler CreateSkillAllAttackHOTMotionSeqHandler(EnemyController target, Vector2 targetPosition, DamageHandler[] damage, HOTween.Core.TweenDelegate.TweenCallback completeOne)
    {
        var weapon = SkillWeapons[0];
        HOTMotionSeq.OnEventHandler motionRootHandle = CreateAttackHOTMotionSeqHandler(null, targetPosition, weapon,damage[0],completeOne);
        
        HOTMotionSeq.OnEventHandler motionHandler = null;
        motionHandler = delegate(string parameter)
        {
            if(parameter == "damage")
            {
                HOTween.Core.TweenDelegate.TweenCallback aeachHandler =  delegate()
                {
                    foreach (var eachDamage in damage)
                    {
                        eachDamage(weapon);
                    }
                };
                weapon.FireAt(target, targetPosition, 1, 1, aeachHandler, completeOne);
            }
            else if(parameter == "logistics")
            {
                foreach (var eachDamage in damage)
                {
                    eachDamage(weapon);
                }
                
                completeOne();
            }
            else
            {
                motionRootHandle(parameter);
            }
        };
        return motionHandler;
    }

    /// <summary>
    /// The skill button's enabled state follows IsSkillCharged.
    /// </summary>
    public void EnableUISkillBoot()
    {
        if ( IsSkillCharged )
        {
            _uiSkill.EnableUI( true );
        } else {
            _uiSkill.EnableUI( false );
        }
    }
    
    public void DisableUISkillBoot()
    {
        UISkill.DisableUI();
    }
    
    /// <summary>
    /// All body clips go through here so _lastAnimationName matches the clip CallBackBodyAnimation
    /// and RunToIdle see.
    /// </summary>
    protected void PlayBodyAnimation(string name, bool restart = true)
    {
        _bodyAnimator.Play(name, restart);
        _lastAnimationName = name;
    }
    
    /// <summary>
    /// Computes a point half the body's y scale above the skill effect's local position, with x set
    /// to 0, converts it to world space and lets the status UI decide when showBoot spawns the
    /// critical particle there; two sound effects play immediately.
    /// </summary>
    public void CriticalBoot(AlliesController allies)
    {
        // サイズを取得
        var pos = TransformBody.localScale;
        pos.x = 0.0f;
        pos.y = pos.y / 2f;
        
        var addPos = TransformSkillEffect.localPosition;
        
        var resultPos = pos + addPos;
        var boot = Transform.TransformPoint(resultPos);
        
        HOTween.Core.TweenDelegate.TweenCallback showBoot = delegate
        {
            var prefab = allies.criticalBootPrefab;
            var particle = BattleUIController.InstantiateParticle(prefab.name, prefab, true);
            boot.z = particle.transform.position.z;
            particle.transform.position = boot;
        };
        
        _uiStatus.ShowCriticalUI( boot, showBoot );

        SoundManager.Instance.PlaySE( "554", 1f, 1f, 0 );
        SoundManager.Instance.PlaySE( "571", 1f, 1f, 0 );
    }
    
    /// <summary>
    /// Spawns the critical-hit particle 0.1 higher and 0.2 lower on z than the given world
    /// position.
    /// </summary>
    public void CriticalHit( AlliesController allies, Vector3 pos )
    {
        var prefab = allies.criticalHitPrefab;
        var particle = BattleUIController.InstantiateParticle(prefab.name, prefab, true);
        
        pos.y += 0.1f;
        pos.z -= 0.2f;
        
        particle.transform.position = pos;
    }

    /// <summary>
    /// Forwards to the quest's AlliesController, reached through QuestController.Instance rather
    /// than a stored reference.
    /// </summary>
    public void InstantiateShieldBreakEffect(Vector3 pos, int sizeType)
    {
        AlliesController allies = QuestController.Instance.battle.Allies;
        allies.InstantiateShieldBreakEffect( pos, sizeType );
    }
}

/*
 * Animates one unit's weapon in battle. The weapon floats while idle. An attack tweens it to a
 * roll position, can fire a particle that flies to the target and triggers a damage callback, and
 * then tweens it back to where it started. Initialize or its test variant must run before any
 * attack or damage effect: it calls Construct, which records the start position, and it resolves
 * the ally's effect names into prefab arrays that match the names index for index. The idle, roll
 * and unroll tweens each kill the others before starting, so only one movement runs at a time,
 * while the fire sequence runs on its own. OnDamageEffect is a coroutine that spawns damage,
 * letter and blood particles at a hit position and fires its completion callback partway through
 * the last particle.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class WeaponController : MonoConstructable
{
    private const string DEFAULT_LETTER_PREFAB_NAME = "DefaultLetterPrefab";

    public bool isSkillWeapon;

    public bool idleEnabled;
    /// <summary>
    /// Local Y bounds of the idle float. idleFloatDuration is the time for one full sweep from min
    /// to max. The delay is applied only when positive, so -1 means no delay.
    /// </summary>
    public float idleFloatMax = 18f;
    public float idleFloatMin = -18f;
    public EaseType idleEaseType = EaseType.EaseInOutSine;
    public float idleFloatDuration = 1f;
    public float idleFloatDelay = -1;
    /// <summary>
    /// Direction of the current idle leg. It flips each time a leg completes.
    /// </summary>
    protected bool _isIdleFloatUp;
    protected Tweener _idleTween;

    public bool rollAttackEnabled;
    /// <summary>
    /// Local x and y the weapon moves to when an attack starts. The current z is kept.
    /// </summary>
    public Vector2 rollAttackPos;
    public float rollAttackDuration = 0.1f;
    public float rollAttackDelay = -1;
    public EaseType rollAttackEaseType;
    protected Tweener _rollAttackTween;

    public bool unrollAttackEnabled;
    public float unrollAttackDuration = 0.2f;
    public float unrollAttackDelay = 0.1f;
    public EaseType unrollAttackEaseType;
    protected Tweener _unrollAttackTween;

    public bool fireAuto;
    /// <summary>
    /// Index into _effects and _effectPrefabs for the projectile. A negative value makes FireAt
    /// skip the projectile and call its damage and complete callbacks at once.
    /// </summary>
    public int fireEffectIndex = -1;

    /// <summary>
    /// Interval lengths for the fire sequence. A value of zero or less leaves that step out. A
    /// fireMoveDuration of zero or less leaves out the flight, so the particle never leaves the
    /// weapon.
    /// </summary>
    public float fireDelayBeforeFire = 0.3f;
    public float fireMoveDelay = -1;
    public float fireMoveDuration = 0.1f;
    public EaseType fireMoveEase;
    public float fireDelayBeforeDamage = -1;
    public float fireDelayBeforeKill = 0.1f;

    protected Sequence _fireAtSeq;
    protected ParticleController _fireAtParticle;

    public int damageEffectIndex = 0;
    public int bloodEffectIndex = 2;
    public Vector2 damageEffectOffset = Vector2.zero;
    public SimpleSE damageSE;
    public SimpleSE skillSE;

    protected string[] _effects;
    protected GameObject[] _effectPrefabs;
    protected string[] _letterEffects;
    protected GameObject[] _letterPrefabs;

    protected string[] _skillLetterEffects;
    protected GameObject[] _skillLetterPrefabs;

    /// <summary>
    /// Reset to false at the start of OnDamageEffect. In this class only the public setter changes
    /// it otherwise.
    /// </summary>
    protected bool _isEndDamageEffect;

    /// <summary>
    /// Captured in OnConstruct. UnrollAttack returns the weapon here.
    /// </summary>
    protected Vector3 _defaultPos;

    protected GameObject DamageEffectPrefab { get { return _effectPrefabs[damageEffectIndex]; } }
    /// <summary>
    /// Slashes become underscores. The result is passed to InstantiateParticle together with the
    /// prefab.
    /// </summary>
    protected string DamageEffectPrefabName { get { return _effects[damageEffectIndex].Replace("/", "_"); } }

    protected GameObject BloodEffectPrefab
    {
        get
        {
            GameObject result = null;
            // Returns null when fewer than three effects exist, and OnDamageEffect then skips the
            // blood particle. With the default index 2, this guard covers exactly the third entry.
            if (_effectPrefabs.Length >= 3)
            {
                result = _effectPrefabs[bloodEffectIndex];
            }

            return result;
        }
    }

    protected string BloodEffectPrefabName
    {
        get
        {
            string result = string.Empty;
            if (_effects.Length >= 3)
            {
                result = _effects[bloodEffectIndex].Replace("/", "_");
            }

            return result;
        }
    }

    /// <summary>
    /// Throws for a negative index, which is why FireAt checks fireEffectIndex before
    /// CreateParticle reaches this.
    /// </summary>
    protected GameObject FirePrefab { get { return _effectPrefabs[fireEffectIndex]; } }
    protected string FirePrefabName { get { return _effects[fireEffectIndex].Replace("/", "_"); } }

    public bool IsEndDamageEffect { get { return _isEndDamageEffect; } set { _isEndDamageEffect = value; } }

    #region MonoConstructable

    protected override bool OnConstruct()
    {
        base.OnConstruct();

        // Recorded before any tween moves the transform, so it is the resting position.
        _defaultPos = _transform.localPosition;

        return true;
    }

    #endregion

    /// <summary>
    /// Construct runs first so _defaultPos is recorded. Each prefab array matches its name array
    /// index for index, and SetLetterEffect relies on this to pick a name and a prefab with one
    /// random index.
    /// </summary>
    public void Initialize(AllyController ally, AlliesController team)
    {
        Construct();

        _effects = ally.Effects;
        _effectPrefabs = new GameObject[_effects.Length];
        for (int i = 0; i < _effectPrefabs.Length; ++i)
        {
            string
            effectName = _effects[i];
            _effectPrefabs[i] = team.GetUnitEffectPrefabByName(effectName);
        }

        _letterEffects = ally.LetterEffects;
        _letterPrefabs = GetPrefabList(_letterEffects, team);

        _skillLetterEffects = ally.SkillLetterEffects;
        _skillLetterPrefabs = GetPrefabList(_skillLetterEffects, team);
    }

    /// <summary>
    /// Same setup as Initialize, but every lookup goes through the team's TestCharacter lookup. The
    /// loops are written inline because GetPrefabList is tied to the normal lookup.
    /// </summary>
    public void TestCharacter_Initialize(AllyController ally, AlliesController team)
    {
        Construct();

        _effects = ally.Effects;
        _effectPrefabs = new GameObject[_effects.Length];
        for (int i = 0; i < _effectPrefabs.Length; ++i)
        {
            string
            effectName = _effects[i];
            _effectPrefabs[i] = team.TestCharacter_GetUnitEffectPrefabByName(effectName);
        }

        _letterEffects = ally.LetterEffects;
        _letterPrefabs = new GameObject[_letterEffects.Length];
        for (int i = 0; i < _letterEffects.Length; ++i)
        {
            string
            effectName = _letterEffects[i];
            _letterPrefabs[i] = team.TestCharacter_GetUnitEffectPrefabByName(effectName);
        }

        _skillLetterEffects = ally.SkillLetterEffects;
        _skillLetterPrefabs = new GameObject[_skillLetterEffects.Length];
        for (int i = 0; i < _skillLetterEffects.Length; ++i)
        {
            string
            effectName = _skillLetterEffects[i];
            _skillLetterPrefabs[i] = team.TestCharacter_GetUnitEffectPrefabByName(effectName);
        }
    }

    protected GameObject[] GetPrefabList(string[] prefabNames, AlliesController team)
    {
        GameObject[] prefabs = new GameObject[prefabNames.Length];

        for (int i = 0; i < prefabs.Length; ++i)
        {
            string
            effectName = prefabNames[i];
            prefabs[i] = team.GetUnitEffectPrefabByName(effectName);
        }

        return prefabs;
    }

    /// <summary>
    /// Kills only the three movement tweens. The fire sequence and its particle go on, so a shot
    /// can still land while the weapon unrolls.
    /// </summary>
    protected void KillMotions()
    {
        HOTweenUtils.Kill(ref _idleTween);
        HOTweenUtils.Kill(ref _rollAttackTween);
        HOTweenUtils.Kill(ref _unrollAttackTween);
    }

    /// <summary>
    /// With kill, the particle object is recycled to the pool at once. Otherwise it is only stopped
    /// and left in place. Either way the reference is cleared, so a second call does nothing.
    /// </summary>
    protected void StopFireParticle(bool kill)
    {
        if (_fireAtParticle != null)
        {
            if (kill)
            {
                ObjectPool.SafeRecycle(_fireAtParticle.gameObject);
            }
            else
            {
                _fireAtParticle.Stop(false);
            }
            _fireAtParticle = null;
        }
    }

    public virtual void UnloadAll()
    {
        KillMotions();
        StopFireParticle(true);
        HOTweenUtils.Kill(ref _fireAtSeq);
    }

    protected void OnDestroy()
    {
        UnloadAll();
    }

    #region DamageEffect

    /// <summary>
    /// Waits the given time, then calls the callback if there is one.
    /// </summary>
    private IEnumerator DamageCallBackFromParticleDuration(float particle_time, TweenDelegate.TweenCallback complete)
    {
        yield return new WaitForSeconds(particle_time);
        if (complete != null)
        {
            complete();
        }
    }

    /// <summary>
    /// Runs effectCount hits. It is 1 unless dmgInfo gives a value other than -1, and the hits are
    /// spaced by battle.bloodEffectInterval. The completion callback is scheduled only on the last
    /// hit.
    /// </summary>
    public IEnumerator OnDamageEffect(
        BattleController battle,
        EnemyController targetEnemy,
        AllyController ally,
        BattleController.DamageInformation dmgInfo,
        Vector3 pos,
        bool isEnemyInvincible,
        TweenDelegate.TweenCallback complete = null)
    {
        int effectCount = 1;

        _isEndDamageEffect = false;

        if (dmgInfo.effectCount != -1)
        {
            effectCount = dmgInfo.effectCount;
        }

        for (int i = 0; i < effectCount; ++i)
        {
            // Random spread around the hit, biased toward +x. For example, with
            // damageEffectRange.x = 50 the x offset falls in [-10, 50].
            Vector3 effectOffset = new Vector3(
                UnityEngine.Random.Range(-battle.damageEffectRange.x * 0.2f, battle.damageEffectRange.x),
                UnityEngine.Random.Range(-battle.damageEffectRange.y, battle.damageEffectRange.y),
                0f);

            ParticleController instantiate = null;

            if (i == effectCount - 1)
            {
                if (isEnemyInvincible == false)
                {
                    instantiate = BattleUIController.InstantiateParticle(DamageEffectPrefabName, DamageEffectPrefab, false, null);
                    // Completion fires at 38% of the particle's average play time, so for a 2s
                    // particle it fires after 0.76s, while the particle is still playing.
                    StartCoroutine(DamageCallBackFromParticleDuration(instantiate.PlayDurationAvg * 0.38f, complete));
                }
                else
                {
                    // An invincible enemy gets no particles, so this fixed 0.38s stands in for the
                    // particle time. No wait is yielded for such hits, because the wait sits
                    // inside the instantiate block.
                    StartCoroutine(DamageCallBackFromParticleDuration(0.38f, complete));
                }
            }
            else
            {
                if (isEnemyInvincible == false)
                {
                    instantiate = BattleUIController.InstantiateParticle(DamageEffectPrefabName, DamageEffectPrefab, false, null);
                }
            }

            if (instantiate != null)
            {
              GameObject go = instantiate.gameObject;
              Vector3 offset = damageEffectOffset;
              go.transform.localPosition = pos + offset + effectOffset;
              NGUIUtils.SetActiveDownwards(go, true);

              PlayDamageSE();

              // Compares against dmgInfo.effectCount, not effectCount. With 4 hits, a letter
              // appears on i=0 and i=2. With 3 hits, only on i=0, because i=2 is the last. With
              // -1, the single hit i=0 gets one. A skill weapon adds a letter on every hit.
              if ((i % 2 == 0 && i + 1 != dmgInfo.effectCount) || isSkillWeapon)
              {
                  // Letter

                  string letterPrefabName;
                  GameObject letterEffectPrefab;
                  SetLetterEffect(out letterPrefabName, out letterEffectPrefab);

                  if (letterEffectPrefab != null)
                  {
                      // The letter sits at the hit position plus the battle's character offset.
                      // LetterEffectController, when present, also receives that point as its
                      // BasePosition.
                      Vector3 characterEffectPos = go.transform.localPosition + battle.CharacterEffectOffset;
                      ParticleController letterEffect = BattleUIController.InstantiateParticle(letterPrefabName, letterEffectPrefab, false, null);
                      letterEffect.gameObject.transform.localPosition = characterEffectPos;

                      LetterEffectController letterEffectScript = letterEffect.GetComponent<LetterEffectController>();

                      if (letterEffectScript != null)
                      {
                          letterEffectScript.BasePosition = characterEffectPos;
                      }

                      NGUIUtils.SetActiveDownwards(letterEffect.gameObject, true);
                  }
              }

              // Blood

              if (BloodEffectPrefab != null)
              {
                  // Placed at the same point as the damage particle, offsets included.
                  ParticleController bloodEffect = BattleUIController.InstantiateParticle(BloodEffectPrefabName, BloodEffectPrefab, false, null);
                  bloodEffect.gameObject.transform.localPosition = go.transform.localPosition;
                  NGUIUtils.SetActiveDownwards(bloodEffect.gameObject, true);
              }

              // Wait for next effect
              yield return new WaitForSeconds(battle.bloodEffectInterval);
            }
        }
    }

    /// <summary>
    /// Picks from the skill or the normal letter set, depending on isSkillWeapon. The integer
    /// Random.Range excludes its upper bound, so idx stays inside the prefab array and indexes the
    /// name array at the same slot. An empty set yields an empty name and a null prefab, which
    /// callers test before spawning.
    /// </summary>
    protected void SetLetterEffect(out string effectName, out GameObject effectPrefab)
    {
        int idx = 0;
        effectName = string.Empty;
        effectPrefab = null;

        if (isSkillWeapon)
        {
            if (_skillLetterEffects.Length > 0)
            {
                idx = UnityEngine.Random.Range(0, _skillLetterPrefabs.Length);
                effectName = _skillLetterEffects[idx];
                effectPrefab = _skillLetterPrefabs[idx];
            }
        }
        else
        {
            if (_letterEffects.Length > 0)
            {
                idx = UnityEngine.Random.Range(0, _letterPrefabs.Length);
                effectName = _letterEffects[idx];
                effectPrefab = _letterPrefabs[idx];
            }
        }
    }

    /// <summary>
    /// Draws only from the normal letter prefabs, whatever isSkillWeapon is.
    /// </summary>
    protected GameObject GetLetterEffectPrefab()
    {
        int idx = UnityEngine.Random.Range(0, _letterPrefabs.Length);
        return _letterPrefabs[idx];
    }

    /// <summary>
    /// Spawns one letter exactly at basePosition. No damage offset or random spread is added.
    /// </summary>
    public void InstantiateSkillEffect(Vector3 basePosition)
    {
        string letterEffectPrefabName;
        GameObject letterEffectPrefab;
        SetLetterEffect(out letterEffectPrefabName, out letterEffectPrefab);

        if (letterEffectPrefab != null)
        {
            ParticleController letterEffect = BattleUIController.InstantiateParticle(letterEffectPrefabName, letterEffectPrefab, false, null);
            letterEffect.gameObject.transform.localPosition = basePosition;
            NGUIUtils.SetActiveDownwards(letterEffect.gameObject, true);
        }
    }

    private void PlayDamageSE()
    {
        SimpleSE.Play(damageSE, string.Empty);
    }

    #endregion

    /// <summary>
    /// Killing the other motions first stops a roll or unroll from fighting the float.
    /// </summary>
    public void StayIdle()
    {
        if (!idleEnabled)
        {
            return; // allies with no idle stays still
        }

        KillMotions();

        IdleFloatResume();
    }

    /// <summary>
    /// Called as the OnComplete of each leg, so the float loops up and down until something kills
    /// _idleTween.
    /// </summary>
    protected void IdleFloatReverse()
    {
        _isIdleFloatUp = !_isIdleFloatUp;
        IdleFloatResume();
    }

    protected void IdleFloatResume()
    {
        Transform t = _transform;

        // Duration scales with the distance left. For example, with bounds 18 and -18 (a range of
        // 36) and a duration of 1, a leg upward from y=0 covers 18 units and takes 0.5s.
        var targetY = _isIdleFloatUp? idleFloatMax : idleFloatMin;
        var range = idleFloatMax - idleFloatMin;
        var distance = Mathf.Abs(t.localPosition.y - targetY);
        var duration = distance * idleFloatDuration / range;

        // Tweens only the Y of localPosition, leaving x and z where they are.
        var vy = new PlugVector3Y(targetY, idleEaseType, false);
        TweenParms tp = new TweenParms().Prop("localPosition", vy);
        if (idleFloatDelay > 0f)
        {
            tp.Delay(idleFloatDelay);
        }
        tp.OnComplete(IdleFloatReverse);

        // Drops the previous idle tween so that legs never stack.
        HOTweenUtils.Kill(ref _idleTween);
        _idleTween = HOTween.To(t, duration, tp);
    }

    /// <summary>
    /// Keeps the current z and replaces only x and y. The delay is applied only when positive.
    /// Callers store the returned tweener so KillMotions can stop it.
    /// </summary>
    protected Tweener MoveTo(Vector2 pos, EaseType easeType, float duration, float delay, TweenDelegate.TweenCallback complete)
    {
        Transform t = _transform;
        Vector3 targetPos = t.localPosition;
        TweenParms tp = new TweenParms();
        targetPos.x = pos.x;
        targetPos.y = pos.y;
        tp.Prop("localPosition", targetPos);
        tp.Ease(easeType);
        if (delay > 0f)
        {
          tp.Delay(delay);
        }
        tp.OnComplete(complete);
        return HOTween.To(t, duration, tp);
    }

    /// <summary>
    /// Runs RollAttack first. When the roll finishes, it fires only if fireAuto is set, then
    /// UnrollAttack, then complete. Without fireAuto, the damage callback is never called here.
    /// </summary>
    public void Attack(EnemyController target, Vector2 targetPosition, int nextCount, int loopCount, TweenDelegate.TweenCallback damage, TweenDelegate.TweenCallback complete)
    {
        TweenDelegate.TweenCallback onFireOver = delegate {
            UnrollAttack(complete);
        };

        TweenDelegate.TweenCallback rollOver = delegate {
            if (!fireAuto)
            {
                onFireOver();
            }
            else
            {
                FireAt(target, targetPosition, nextCount, loopCount, damage, onFireOver);
            }
        };

        RollAttack(rollOver);
    }

    protected void RollAttack(TweenDelegate.TweenCallback complete)
    {
        // A disabled roll calls the callback at once, in the same call, so the chain goes on
        // without a tween.
        if (!rollAttackEnabled)
        {
            complete();
            return;
        }

        KillMotions();

        var pos = new Vector2(rollAttackPos.x, rollAttackPos.y);
        _rollAttackTween = MoveTo(pos, rollAttackEaseType, rollAttackDuration, rollAttackDelay, complete);
    }

    /// <summary>
    /// The new particle is spawned before the previous _fireAtParticle is recycled, so it replaces
    /// the reference. It is placed at the weapon's world position, and then its local z is set to 0
    /// in its parent's space.
    /// </summary>
    protected Transform CreateParticle()
    {
        ParticleController p = BattleUIController.InstantiateParticle(FirePrefabName, FirePrefab, false, null);

        GameObject go = p.gameObject;
        Transform t = go.transform;
        StopFireParticle(true);
        _fireAtParticle = go.GetComponent<ParticleController>();

        t.position = this._transform.position;
        Vector3 localPos = t.localPosition;
        localPos.z = 0.0f;
        t.localPosition = localPos;

        return t;
    }

    /// <summary>
    /// Steps in order: an optional wait and then activation, an optional move delay, the flight, an
    /// optional pre-damage wait, a callback that stops the particle and calls damage, and an
    /// optional trailing wait, after which OnComplete calls complete. With the defaults, damage
    /// lands at about 0.4s and complete runs at about 0.5s.
    /// </summary>
    public virtual void FireAt(EnemyController target, Vector2 targetPosition, int nextCount, int loopCount, TweenDelegate.TweenCallback damage, TweenDelegate.TweenCallback complete)
    {
        if (fireEffectIndex < 0)
        {
            if (damage != null)
            {
                damage();
            }

            if (complete != null)
            {
                complete();
            }

            return;
        }

        var t = CreateParticle();

        SequenceParms sp = new SequenceParms();

        sp.OnComplete(complete);

        Sequence seq = new Sequence(sp);

        if (fireDelayBeforeFire > 0f)
        {
            seq.AppendInterval(fireDelayBeforeFire);
            seq.AppendCallback(delegate
            {
                // Activating after the wait keeps the particle hidden until the fire moment.
                // Without a wait, it is activated before the sequence plays.
                NGUIUtils.SetActiveDownwards(t, true);
            });
        }
        else
        {
            NGUIUtils.SetActiveDownwards(t, true);
        }

        var fireTargetPosition = new Vector3(targetPosition.x, targetPosition.y, 0f);
        if (fireMoveDuration > 0f)
        {
            if (fireMoveDelay > 0f)
            {
                seq.AppendInterval(fireMoveDelay);
            }
            AppendFireAtTween(t, target, fireTargetPosition, seq);

        }

        if (fireDelayBeforeDamage > 0f)
        {
            seq.AppendInterval(fireDelayBeforeDamage);
        }

        seq.AppendCallback(delegate
        {
            StopFireParticle(false);
            damage();
        });

        if (fireDelayBeforeKill > 0f)
        {
            seq.AppendInterval(fireDelayBeforeKill);
        }

        // Replaces any previous fire sequence before playing the new one.
        HOTweenUtils.Kill(ref _fireAtSeq);
        _fireAtSeq = seq;
        _fireAtSeq.Play();
    }

    protected void AppendFireAtTween(Transform t, EnemyController target, Vector3 targetPos, Sequence seq)
    {
        TweenParms tp = new TweenParms();
        // Flies in the particle's local space to the target's x and y, with z 0.
        tp.Prop("localPosition", targetPos);
        tp.Ease(fireMoveEase);

        seq.Append(HOTween.To(t, fireMoveDuration, tp));
    }

    protected void UnrollAttack(TweenDelegate.TweenCallback complete)
    {
        if (!unrollAttackEnabled)
        {
            complete();
            return;
        }

        KillMotions();
        // _defaultPos is passed as a Vector2, so only its x and y are used. MoveTo keeps the
        // current z. With the defaults, the return starts after 0.1s and lasts 0.2s.
        _unrollAttackTween = MoveTo(_defaultPos, unrollAttackEaseType, unrollAttackDuration, unrollAttackDelay, complete);
    }
}

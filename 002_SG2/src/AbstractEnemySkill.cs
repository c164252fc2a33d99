/*
 * Base class for enemy skills. Initialize loads the master skill record and its metadata by id,
 * stores the condition and then calls Setup, so it must run before any member that reads those
 * fields. CanExecute refuses a skill once its use limit is reached and otherwise asks the
 * condition. Execute raises the executing flag and starts _Execute on the enemy. _Execute counts
 * the use, then either runs ExecuteProcess at once (passive) or shows the name, plays the motion
 * and, from the motion callback, emits the boot effect before ExecuteProcess. Subclasses clear the
 * flag through FinishExecute or WaitForFinish.
 */
using SG2;
using Holoville.HOTween.Core;
using System.Collections;

public abstract class AbstractEnemySkill : IEnemySkill
{
	protected uint _skillId;
	protected uint _weight;
	/// <summary>
	/// Set by Execute and cleared only by FinishExecute; IsExecuting exposes it so callers can wait
	/// for a skill to finish.
	/// </summary>
	protected bool _isExecuting;
	protected IMasterEnemySkillData _enemySkill;
	protected IMasterEnemySkillMetaData _enemySkillMeta;

	/// <summary>
	/// Decides passive, preemptive and counterattack status as well as per-turn eligibility; every
	/// IEnemySkill query below delegates to it.
	/// </summary>
	protected IEnemySkillCondition _condition;

	protected AbstractEnemySkill()
	{}

	/// <summary>
	/// Subclass hook for the skill's effect; when called from _Execute, complete is already the
	/// null-safe wrapper.
	/// </summary>
	virtual protected void ExecuteProcess(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, TweenDelegate.TweenCallback complete )
	{ }

	protected virtual void OnDamageProcess(EnemyController enemy, AllyController ally, BattleController.DamageInformation dmgInfo, BattleController battle, TweenDelegate.TweenCallback complete)
	{ }

	protected virtual void OnEndTurnProcess(EnemyController enemy, BattleController battle, TweenDelegate.TweenCallback complete)
	{ }

#region common process
	public bool IsExecuting
	{
		get
		{
			return _isExecuting;
		}
	}

	protected void FinishExecute()
	{
		_isExecuting = false;
	}

	/// <summary>
	/// Clears the executing flag after wait_time seconds; it has effect only when started as a
	/// coroutine.
	/// </summary>
	protected IEnumerator WaitForFinish(float wait_time)
	{
		yield return new UnityEngine.WaitForSeconds(wait_time);
		FinishExecute();
	}


	public void Initialize(uint skillId, uint weight, IEnemySkillCondition condition)
	{
		_isExecuting = false;
		_skillId = skillId;
		_weight = weight;
		_condition = condition;
		_enemySkill = EnemySkillUtils.GetEnemySkill(skillId);
		_enemySkillMeta = EnemySkillUtils.GetEnemySkillMeta(skillId);
		// Setup runs last, so overrides can already read _enemySkill, _enemySkillMeta and
		// _condition.
		Setup();
	}

	protected virtual void Setup()
	{}

	protected virtual void StartSkillNameAnimation(EnemyController enemy, BattleController battle)
	{
		battle.UI.ShowEnemySkillName((string)this.Name, enemy);
	}

	protected virtual void EmitBootEffect(EnemyController enemy, BattleController battle)
	{
		EnemiesController e = battle.Enemies;
		// weaponType is used as a 1-based index: a weaponType of 3 picks skillBootPrefabs[2].
		UnityEngine.GameObject bootEffect = e.skillBootPrefabs[(enemy.Proxy.weaponType - 1)];
		var effect = BattleUIController.InstantiateParticle(bootEffect.name, bootEffect, true);
		if( effect == null )
		{
			Dbg.Error("EmitBootEffect - Effect Is NULL");
			return;
		}
		var pos = enemy.transform.position;
		effect.transform.localScale = UnityEngine.Vector3.one;
		// x and y come from the enemy, but the effect keeps its own z, so its draw depth does not
		// change.
		pos.z = effect.transform.position.z;
		effect.transform.position = pos;
		
		UnityEngine.Vector3 localPos = effect.transform.localPosition;
		// Shifts the effect by half the inner rectangle of the enemy's atlas sprite; a 200 by 100
		// inner rectangle moves it +100 in x and +50 in y in local units.
		localPos.x += enemy.BodySprite.GetAtlasSprite().inner.width * 0.5f;
		localPos.y += enemy.BodySprite.GetAtlasSprite().inner.height * 0.5f;
		effect.transform.localPosition = localPos;
		
		NGUIUtils.SetActiveDownwards(effect.gameObject, true);
	}

	protected virtual void StartSkillMotion(EnemyController enemy, BattleController battle, TweenDelegate.TweenCallback complete)
	{
		complete = EnemySkillUtils.CreateNullSafeCallback(complete);

		/*
		 * 敵の攻撃演出が複雑化して一部がBattle側に取られてしまった。
		 * 今後同じようなケースが発生したら、アニメーションにイベントキーを仕込むか
			 * 専用の敵攻撃アニメーションを作るか考えてくること。
		 */

		HOTMotionSeq.OnEventHandler onComp = null;
		// Shared flag so complete runs at most once, whichever of the "effect" or "complete"
		// events arrives first, even if both arrive.
		bool effect = false;
		onComp = (string parameter) => {
			if( parameter == "effect" )
			{
				if( !effect )
				{
					effect = true;
					complete();
				}
			}
			else if( parameter == "complete" )
			{
				if( !effect )
				{
					effect = true;
					complete();
				}
			}
		};

		// The same handler serves both event slots; if the motion cannot play, complete is called
		// right away so the skill chain still continues.
		bool successMotion = enemy.PlaySkillMotion(this.SkillType, onComp, onComp);
		if( !successMotion )
		{
			complete();
		}
	}

	/// <summary>
	/// Passive and preemptive skills may be used only once, so any nonzero count is over the limit.
	/// For other skills a limit of 0 means unlimited; otherwise, with a limit of 2, a count of 2 is
	/// already over.
	/// </summary>
	protected virtual bool IsUseCountLimitOver(EnemyController enemy)
	{
		uint useCount = enemy.GetUseSkillCount(_skillId);
		if( IsPassive() || IsPreemptive() )
		{
			return useCount != 0;
		}

		uint useCountLimit = _enemySkillMeta.useCountLimit;
		if( useCountLimit == 0 )
		{
			return false;
		}
		
		return useCountLimit <= useCount;
	}
#endregion

	// interface realization

#region IEnemySkill
	public bool IsPassive()
	{
		return _condition.IsPassive();
	}

	public bool IsPreemptive()
	{
		return _condition.IsPreemptive();
	}

	public bool IsCounterattack()
	{
		return _condition.IsCounterattack();
	}

	public virtual bool CanExecute(EnemyController enemy, EnemiesController enemies)
	{
		// The limit check runs before the condition, so a spent skill never reaches the
		// condition's check.
		if( IsUseCountLimitOver(enemy) )
		{
			return false;
		}

		return (_condition.CanSkillExecute(enemy, enemies));
	}

	public uint SkillType
	{
		get
		{
			return _enemySkillMeta.skillType;
		}
	}

	public uint SkillId
	{
		get
		{
			return _skillId;
		}
	}

	public uint Weight
	{
		get
		{
			return _weight;
		}
	}
	
	public TranslatedString Name
	{
		get
		{
			return _enemySkill.name;
		}
	}

	public virtual void Execute(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, TweenDelegate.TweenCallback complete )
	{
		_isExecuting = true;
		// A dead enemy skips the coroutine; complete runs directly and the flag is cleared here
		// instead of by a subclass.
		if( enemy.IsAlive )
		{
			enemy.StartCoroutine(this._Execute(ePlan, enemy, battle, complete));
		}
		else if( complete != null )
		{
			complete();
			FinishExecute();
		}
	}

	protected IEnumerator _Execute(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, TweenDelegate.TweenCallback complete )
	{
		complete = EnemySkillUtils.CreateNullSafeCallback(complete);

		// The use is counted before any effect runs, so the next IsUseCountLimitOver check already
		// sees it.
		enemy.AddUseSkillCount(_skillId);
		if( IsPassive() )
		{
			ExecuteProcess(ePlan, enemy, battle, complete);
		}
		else
		{
			StartSkillNameAnimation(enemy, battle);
			// Active skills run in this order: name banner, then motion, then boot effect and
			// effect process, both started from the motion callback.
			StartSkillMotion(enemy, battle,
			() =>
			{
				EmitBootEffect(enemy, battle);
				ExecuteProcess(ePlan, enemy, battle, complete);
			});
		}
		// The coroutine yields only once; everything after the start is driven by callbacks.
		yield return null;
	}
#endregion

#region effect values
	protected int EffectValue1
	{
		get
		{
			// The metadata values are cast to int; the targeting helpers read EffectValue1 as a
			// position filter and EffectValue2 as a weapon filter.
			return (int)_enemySkillMeta.effectValue1;
		}
	}

	protected int EffectValue2
	{
		get
		{
			return (int)_enemySkillMeta.effectValue2;
		}
	}

	protected int EffectValue3
	{
		get
		{
			return (int)_enemySkillMeta.effectValue3;
		}
	}

	protected int EffectValue4
	{
		get
		{
			return (int)_enemySkillMeta.effectValue4;
		}
	}

	protected int EffectValue5
	{
		get
		{
			return (int)_enemySkillMeta.effectValue5;
		}
	}
#endregion

#region targeting
	/// <summary>
	/// On a null or empty result, targets keeps its incoming value and the method returns false.
	/// </summary>
	protected bool TryGetEnemyTarget(EnemyController enemy, EnemiesController enemies, ref EnemyController[] targets)
	{
		EnemyController[] tmpTargets = GetEnemyTarget(enemy, enemies);
		if( tmpTargets == null || tmpTargets.Length == 0 )
		{
			return false;
		}
		targets = tmpTargets;
		return true;
	}

	/// <summary>
	/// Filters in two stages: first by position (EffectValue1) over all enemy units, then by weapon
	/// (EffectValue2) over those survivors. A null or empty first stage is returned unchanged.
	/// </summary>
	protected virtual EnemyController[] GetEnemyTarget(EnemyController selfEnemy, EnemiesController enemies)
	{
		int positionValue = this.EffectValue1;
		var positionTargetData = new SkillTargetData(SkillTargetData.SkillTargetType.Position, positionValue);
		var positionTargets = EnemySkillUtils.GetEnemyTarget(selfEnemy, enemies.Units, positionTargetData);
		if( positionTargets == null || positionTargets.Length == 0 )
		{
			return positionTargets;
		}

		int weaponValue = this.EffectValue2;
		var weaponTargetData = new SkillTargetData(SkillTargetData.SkillTargetType.Weapon, weaponValue);
		positionTargets = EnemySkillUtils.GetEnemyTarget(selfEnemy, positionTargets, weaponTargetData);
		return positionTargets;
	}

	protected bool TryGetAllyTarget(AlliesController allies, ref AllyController[] targets)
	{
		AllyController[] tmpTargets = GetAllyTarget(allies);
		if( tmpTargets == null || tmpTargets.Length == 0 )
		{
			return false;
		}
		targets = tmpTargets;
		return true;
	}

	/// <summary>
	/// The same two-stage position-then-weapon filter as GetEnemyTarget, run over the ally units
	/// with no self enemy.
	/// </summary>
	protected AllyController[] GetAllyTarget(AlliesController allies)
	{
		int positionValue = this.EffectValue1;
		var positionTargetData = new SkillTargetData(SkillTargetData.SkillTargetType.Position, positionValue);
		var positionTargets = EnemySkillUtils.GetAllyTarget(allies.Units, positionTargetData);
		if( positionTargets == null || positionTargets.Length == 0 )
		{
			return positionTargets;
		}
		
		int weaponValue = this.EffectValue2;
		var weaponTargetData = new SkillTargetData(SkillTargetData.SkillTargetType.Weapon, weaponValue);
		positionTargets = EnemySkillUtils.GetAllyTarget(positionTargets, weaponTargetData);
		return positionTargets;
	}
#endregion

#region ai

	/// <summary>
	/// The default plan is an empty string; subclasses override it to describe their plan.
	/// </summary>
	public virtual string CreatePlan( EnemyController enemy, BattleController battle, BattleTurnAlliesPlan.PlanEnemyInfomation eInfo)
	{
		string planStr = string.Empty;
		return planStr;
	}
#endregion
}

/*
 * Relays battle events across the scene. Game code calls the On methods, and each one forwards its
 * arguments unchanged to the subscribers of the matching OnDid event, or does nothing when there
 * are none. Instance looks up the GameObject named "BattleEventNotifier" on first access, caches
 * its component and constructs it. OnDestroy clears that cache so the next access searches again.
 * The class keeps no battle state, so handlers see only the arguments passed at the moment of the
 * call.
 */
using UnityEngine;
using System.Collections.Generic;
using SG2;

public class BattleEventNotifier : MonoConstructable
{
	/// <summary>
	/// Does nothing; setup runs through Construct, which Instance calls when it first finds the
	/// component.
	/// </summary>
	public BattleEventNotifier()
	{

	}

	/// <summary>
	/// These signatures fix exactly what each event's subscribers receive.
	/// </summary>
	public delegate void OnDidErasePanelHandler(uint weaponType, uint count, uint biggestCheinCount);
	public delegate void OnDidChangePuzzleHandler(List<uint> cells);
	public delegate void OnDidStartSuperChainModeHandler();
	public delegate void OnDidEndSuperChainModeHandler(Dictionary<int, List<int>> chains, uint allWeaponTypeCount);
	public delegate void OnDidDisplaySuperChainTotalChainHandler(uint totalChain);
	public delegate void OnDidDisplaySuperChainTotalDamageHandler(uint totalDamage);
	public delegate void OnDidExecuteAllySkillHandler();
	public delegate void OnDidAllyDamageHandler(uint damage);
	public delegate void OnDidAllyHealHandler(uint heal, bool isSuperChainMode);
	public delegate void OnDidEnemyDamageHandler(uint damage, bool isCritical, WeaponAffinity weaponAffinity, bool isBossBattle);
	public delegate void OnDidDefeatEnemyHandler(uint enemyId, bool isCritical, bool isSkillAttack, bool isLastAttack);
	public delegate void OnDidAlliesAttackHandler(uint totalDamage, uint criticalCount);
	public delegate void OnDidSufferEnemySkillHandler(uint enemySkillId);
	public delegate void OnDidStepTurnHandler(bool isBossBattle, float progressRealtimeCount);
	public delegate void OnDidClearQuestHandler(uint remainingHitPoint, uint maxHitPoint, List<UserCharacterProxy> allyProxies);

	public event OnDidErasePanelHandler OnDidErasePanel;
	public event OnDidChangePuzzleHandler OnDidChangePuzzle;
	public event OnDidStartSuperChainModeHandler OnDidStartSuperChainMode;
	public event OnDidEndSuperChainModeHandler OnDidEndSuperChainMode;
	public event OnDidDisplaySuperChainTotalChainHandler OnDidDisplaySuperChainTotalChain;
	public event OnDidDisplaySuperChainTotalDamageHandler OnDidDisplaySuperChainTotalDamage;
	public event OnDidExecuteAllySkillHandler OnDidExecuteAllySkill;
	public event OnDidAllyDamageHandler OnDidAllyDamage;
	public event OnDidAllyHealHandler OnDidAllyHeal;
	public event OnDidEnemyDamageHandler OnDidEnemyDamage;
	public event OnDidDefeatEnemyHandler OnDidDefeatEnemy;
	public event OnDidAlliesAttackHandler OnDidAlliesAttack;
	public event OnDidSufferEnemySkillHandler OnDidSufferEnemySkill;
	public event OnDidStepTurnHandler OnDidStepTurn;
	public event OnDidClearQuestHandler OnDidClearQuest;


	#region static accesor
	
	/// <summary>
	/// Stays null when no object with that name and component exists, so Instance can return null
	/// and callers have to check for it.
	/// </summary>
	protected static BattleEventNotifier _instance = null;
	public static BattleEventNotifier Instance {
		get {
			if (_instance == null) {
				// GameObject.Find matches by name and only sees active objects. The search repeats
				// on each access while nothing has been cached.
				GameObject go = GameObject.Find ("BattleEventNotifier");

				if (go != null) {
					_instance = go.GetComponent<BattleEventNotifier> ();

					if (_instance != null) {
						_instance.Construct ();
					}
				}
			}
			
			return _instance;
		}
	}
	
	protected void OnDestroy ()
	{
		// Comparing with this means that destroying some other copy does not clear the cached
		// instance.
		if (_instance == this) {
			_instance = null;
		}
	}
	
	#endregion

	public void OnErasePanel(uint weaponType, uint count, uint biggestChainCount)
	{
		// Raising an event that has no subscribers would throw, hence the null check. Every relay
		// method below follows the same pattern.
		if (OnDidErasePanel != null) {
			OnDidErasePanel (weaponType, count, biggestChainCount);
		}
	}

	public void OnChangePuzzle(List<uint> cells)
	{
		if (OnDidChangePuzzle != null) {
			OnDidChangePuzzle (cells);
		}
	}

	public void OnStartSuperChainMode()
	{
		if (OnDidStartSuperChainMode != null) {
			OnDidStartSuperChainMode ();
		}
	}

	public void OnEndSuperChainMode(Dictionary<int, List<int>> chains, uint allWeaponTypeCount)
	{
		// The dictionary and lists are reference types, so handlers receive the caller's own
		// collections and can change them.
		if (OnDidEndSuperChainMode != null) {
			OnDidEndSuperChainMode (chains, allWeaponTypeCount);
		}
	}

	public void OnDisplaySuperChainTotalChain(uint totalChain)
	{
		if (OnDidDisplaySuperChainTotalChain != null) {
			OnDidDisplaySuperChainTotalChain (totalChain);
		}
	}

	public void OnDisplaySuperChainTotalDamage(uint totalDamage)
	{
		if (OnDidDisplaySuperChainTotalDamage != null) {
			OnDidDisplaySuperChainTotalDamage (totalDamage);
		}
	}

	public void OnExecuteAllySkill()
	{
		if (OnDidExecuteAllySkill != null) {
			OnDidExecuteAllySkill ();
		}
	}

	public void OnAllyDamage(uint damage)
	{
		if (OnDidAllyDamage != null) {
			OnDidAllyDamage (damage);
		}
	}

	public void OnAllyHeal(uint heal, bool isSuperChainMode)
	{
		if (OnDidAllyHeal != null) {
			OnDidAllyHeal (heal, isSuperChainMode);
		}
	}

	public void OnEnemyDamage(uint damage, bool isCritical, WeaponAffinity weaponAffinity, bool isBossBattle)
	{
		// Handlers run in the order they subscribed. If one throws, the later ones are skipped and
		// the exception reaches the caller of this method.
		if (OnDidEnemyDamage != null) {
			OnDidEnemyDamage (damage, isCritical, weaponAffinity, isBossBattle);
		}
	}

	public void OnDefeatEnemy(uint enemyId, bool isCritical, bool isSkillAttack, bool isLastAttack)
	{
		if (OnDidDefeatEnemy != null) {
			OnDidDefeatEnemy (enemyId, isCritical, isSkillAttack, isLastAttack);
		}
	}

	public void OnAlliesAttack(uint totalDamage, uint criticalCount)
	{
		if (OnDidAlliesAttack != null) {
			OnDidAlliesAttack (totalDamage, criticalCount);
		}
	}

	public void OnSufferEnemySkill(uint enemySkillId)
	{
		if (OnDidSufferEnemySkill != null) {
			OnDidSufferEnemySkill (enemySkillId);
		}
	}

	public void OnStepTurn(bool isBossBattle, float progressRealtimeCount)
	{
		if (OnDidStepTurn != null) {
			OnDidStepTurn (isBossBattle, progressRealtimeCount);
		}
	}

	public void OnClearQuest(uint remainingHitPoint, uint maxHitPoint, List<UserCharacterProxy> allyProxies)
	{
		// The ally proxy list is handed over as-is, without a copy.
		if (OnDidClearQuest != null) {
			OnDidClearQuest (remainingHitPoint, maxHitPoint, allyProxies);
		}
	}
}

/*
 * Abstract base for an ally ability used during a quest. SetUp stores the ability record and the
 * ally, and caches the quest controller and its gimmick controller. Active, the particle helpers
 * and AbilityId all read these fields, so SetUp must be called first. Active plays a skill boot
 * effect near the ally, and subclasses add their own behaviour on top of it. Every delayed effect
 * runs as a coroutine started on the ally's MonoBehaviour, so it is tied to that object's
 * lifetime.
 */
using SG2;
using UnityEngine;
using System.Collections;

/// <summary>
/// Three numeric effect values handed to Active for a subclass to interpret.
/// </summary>
public class QuestAbilityParam
{
    public float	effectValue1;
	public float	effectValue2;
	public float	effectValue3;
}

public abstract class QuestAbility : IQuestAbility
{
	protected IMasterCharacterAbility _ability;
	protected AllyController          _ally;
	protected GimmickController       _gimmick;
	protected QuestController         _quest;

	protected QuestAbility()
	{
	}

	public string AbilityId
	{
		get { return _ability.abilityId; }
	}

	public AllyController Ally
	{
		get { return _ally; }
	}

	/// <summary>
	/// Sets up the fields that the other members use; the gimmick controller is read from
	/// QuestController.Instance at this moment.
	/// </summary>
	public void SetUp( IMasterCharacterAbility ability, AllyController ally )
	{
		_ability = ability;
		_ally    = ally;

		_quest   = QuestController.Instance;
		_gimmick = _quest.gimmick;
	}

	public virtual void Active( QuestAbilityParam param, ActiveCallBack call_back=null)
	{
		_ally.StartCoroutine( _emitBootEffecteDelay( 0.0f ) );
	}

	protected void EmitParticleDelay( GimmickEffectData.KIND kind, Vector3 pos, float delay )
	{
		_ally.StartCoroutine(_emitParticleDelay(kind,pos,delay,null,Vector3.zero));
	}
	
	protected void EmitParticleDelay( GimmickEffectData.KIND kind, Vector3 pos, float delay, Transform sync_transform, Vector3 sync_offs )
	{
		_ally.StartCoroutine(_emitParticleDelay(kind,pos,delay,sync_transform,sync_offs));
	}
	
	/// <summary>
	/// After the delay it emits a particle through the gimmick controller and then sets up
	/// following: it reuses the particle's ParticleSyncTransform or adds one. A null sync_transform
	/// stops any sync component that a returned particle already carries, so it no longer follows
	/// an earlier target.
	/// </summary>
	private	IEnumerator _emitParticleDelay( GimmickEffectData.KIND kind, Vector3 pos, float delay, Transform sync_transform, Vector3 sync_offs )
	{
		yield return new WaitForSeconds(delay);
		
		ParticleController	particle = _gimmick.EmitParticle( kind, pos );
		
		if( particle != null )
		{
			if( sync_transform != null )
			{
				ParticleSyncTransform	sync = particle.GetComponent<ParticleSyncTransform>();
				
				if( sync == null )
				{
					sync = particle.gameObject.AddComponent<ParticleSyncTransform>();
				}
				
				sync.SetUp( sync_transform, sync_offs, true );
			}
			else
			{
				ParticleSyncTransform	sync = particle.GetComponent<ParticleSyncTransform>();
				
				if( sync )
				{
					sync.StopSync();
				}
			}
		}
	}
	
	protected IEnumerator _emitBootEffecteDelay( float delay )
	{
		yield return new WaitForSeconds( delay );

		// WeaponTypeNumber is treated as 1-based, so weapon type 1 selects element 0 of
		// skillBootPrefabs.
		GameObject prefab = QuestController.Instance.battle.Allies.skillBootPrefabs[_ally.Proxy.WeaponTypeNumber-1];
		
		ParticleController	particle = BattleUIController.InstantiateParticle( prefab.name, prefab, true, null );
		
		// The local offset uses x = 0, y = half the body's scale and z = the body's scale z, then
		// adds the skill-effect offset. For example, a body scale of (1, 2, 1) and an offset of
		// (0.2, 0.3, 0) give (0.2, 1.3, 1), which is then converted to world space.
		Vector3	lpos = _ally.TransformBody.localScale;
		lpos.x = 0.0f;
		lpos.y = lpos.y - lpos.y * 0.50f;
		lpos  += _ally.TransformSkillEffect.localPosition;
		Vector3	wpos = _ally.Transform.TransformPoint(lpos);
		// Keeps the particle's own depth so its draw order is not taken from the ally.
		wpos.z = particle.transform.position.z;
		
		particle.transform.position = wpos;
	}
	
	private	IEnumerator _showTextBaloonDelay( string text, float delay )
	{
		yield return new WaitForSeconds( delay );
		
		_ally.ShowTextBalloon( text );
	}
	
	public delegate void ActiveCallBack();
}

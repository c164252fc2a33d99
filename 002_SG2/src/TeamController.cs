/*
 * Abstract base for a team of unit controllers. Load constructs it, creates a buff controller, and
 * lets the subclass initialize state; _units must exist after that, because each index is then
 * loaded and the state UI refreshed. PrepareBattle places each unit at the idle position listed
 * for the team's size and stores their average as the team position. A motion sequence can be
 * swapped for a copy of an inspector-set pattern matched by id. Unloading cancels pending loads,
 * unloads every unit, and drops the array.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Plugins;
using TweenDelegate = Holoville.HOTween.Core.TweenDelegate;

[Serializable]
public abstract class TeamController<T> : MonoConstructable, ITeamController, ITeamController<T> where T : class, ITeamUnitController
{
	public TeamPositionGroup[]		teamPositionGroup;
	
	public float delayBetweenAttacks = 0.4f;
	
	public Vector2[]				hitPointsPos;
	
	//ここに動きをパターンを記述する MEMO : 開発効率のために今はinspector上で管理しているが、実際はデータパックで管理するのが良さそう
	public HOTMotionSeqPattern[] motionPatterns;

	protected Vector2 _pos = Vector2.zero;

	public T[]	Units { get { return _units; } }

	protected T[] _units;

	public abstract bool IsAlive { get; }

	protected abstract void InitializeState(BattleController battle);
	public abstract void UpdateStateUI();

	protected abstract void LoadUnit(int i, BattleController battle);

	protected ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList _resourceLoadOps = null;
	protected ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList ResourceLoadOps
	{
		get
		{
			if(_resourceLoadOps == null)
			{
				// Created lazily, so UnloadAll has pending loads to cancel only if something has
				// used this list.
				_resourceLoadOps = new ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList(8);
			}
			return _resourceLoadOps;
		}
	}

	protected BuffController _buff;
	public    BuffController Buff
	{
		get { return _buff; }
	}
	
	protected TweenDelegate.TweenCallback CompleteAllDelegate(TweenDelegate.TweenCallback complete)
	{
		return CallbackUtils.CompleteCountDelegate(complete, _units.Length);
	}

	public virtual void Load(BattleController battle)
	{
		Construct();
		
		_buff = new BuffController();
		
		// チームの状態を初期化しておく
		InitializeState(battle);
		
		// メンバー生成
		for(int i = 0; i < _units.Length; ++i)
		{
			LoadUnit(i, battle);
		}

		UpdateStateUI();
	}

	// HOTMotionSeqのPattern表記があるなら、それをモーション文字列にセットして返す
	public HOTMotionSeq FixMotion(HOTMotionSeq seq, string pattern, Transform reference)
	{
		// A null or empty pattern, or an id with no match, returns the given sequence unchanged.
		if(string.IsNullOrEmpty(pattern)) return seq;

		HOTMotionSeq newSeq = InstantiateMotionPattern(pattern, reference);
		if(newSeq == null)
			return seq;

		return newSeq;
	}

	public HOTMotionSeq InstantiateMotionPattern(string pattern, Transform reference)
	{
		// Linear scan: the first entry with a matching id wins, so later duplicates are never
		// used.
		foreach(var mp in motionPatterns) {
			if(mp.id == pattern) {
				return new HOTMotionSeq(mp.motion, reference);
			}
		}
		return null;
	}

	public void PrepareBattle(BattleController battle)
	{
		_pos = Vector2.zero;
		
		for(int i = 0; i < _units.Length; ++i)
		{
			// Groups are indexed by team size, so a 3-unit team uses teamPositionGroup[2], and
			// unit i takes that group's idlePos[i].
			_units[i].IdlePos = battle.GetFieldPosition(teamPositionGroup[_units.Length-1].idlePos[i]);
			
			_pos += _units[i].IdlePos;
		}
		
		// For example, idle positions (0,0), (100,0) and (50,90) average to (50,30).
		_pos /= (float)_units.Length;
	}

	public virtual void UnloadAll(bool destroy, bool destroyUnits)
	{
		if( _resourceLoadOps != null) {
			_resourceLoadOps.CancelPendingLoads();
		}

		_UnloadAll(destroyUnits);
		
		if(destroy) {
			UnityEngine.Object.Destroy(gameObject);
		}
	}
	
	protected virtual void _UnloadAll(bool destroyUnits)
	{
		if(_units != null) {
			foreach(var unit in _units)
			{
				if(unit != null)
					unit.UnloadAll(destroyUnits);
			}
			// Nulling the array makes a later unload, such as the one from OnDestroy, skip the
			// units.
			_units = null;
		}
	}

	protected virtual void OnDestroy()
	{
		// Nothing is destroyed here because the object is already being destroyed.
		UnloadAll(false, false);
	}
}

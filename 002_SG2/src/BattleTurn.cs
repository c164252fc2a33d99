/*
 * Records the chains made in one turn as lists of chain lengths keyed by weapon type, and derives
 * counts, summed lengths and an attack multiplier from them. Next moves to the following turn,
 * advancing both the overall and relative turn numbers and clearing all chain data.
 * ResetCurrentChainInfo clears the same data without advancing. NextBattle only restarts the
 * relative number. OverwriteChain and CombineChain take chain data from another turn.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleTurn {
	protected int _number;
	protected int _relativeNumber;
	uint _totalChainCount;
	int _bloodBurstChainCnt;
	uint _biggestChainCount;
	
	// 몇개로이루어진 무슨속성의 체인이 몇번?
	protected Dictionary<int, List<int>> _chains;
	public BattleTurn(int beginNumber = 0, int beginRelativeNumber = 0)
	{
		_chains = new Dictionary<int, List<int>>(5); // 5 웨폰 타입 갯수
		_number = beginNumber;
		_relativeNumber = beginRelativeNumber;
		_totalChainCount = 0;
		BloodBurstChainCut = 0;
		BiggestChainCount = 0;
	}
	
	// turn의 숫자 0 ~.
	public int Number { get { return _number; } }
	
	// 배틀이벤트가 다수인 매치 2다.(각 매치마다 몬스터 타입/공량이 달라진다) 3다
    // 각 매치에 의해 시작한 turn번호.
    // 3다의 첫번째 배틀은 0, 여기서 둘러싸는 suround어빌리티를 사용하면 0을 유지하지만
    // 다음 배틀로 넘어가면 0으로 다시 시작한다.
	public int RelativeNumber { get { return _relativeNumber; } }
	public Dictionary<int,List<int>> Chains { get { return _chains; } }
	public int ChainCount {  
		get {
			// key는 타입, list<int>는 개수 ==> key ==list<int>
			int count = 0;
			foreach( int key in _chains.Keys)
			{
				// Counts chains, not cells: {1:[3,4], 2:[5]} gives 3.
				count += _chains[key].Count;
				
			}
			return count;
		}
	}
	
	public int BloodBurstChainCut
	{
		get { return _bloodBurstChainCnt; }
		set { _bloodBurstChainCnt = value; }
	}
	
	public uint TotalChainCount
	{
		get { return _totalChainCount; }
		set { _totalChainCount = value; }
	}
	
	public uint BiggestChainCount
	{
		get { return _biggestChainCount; }
		set { _biggestChainCount = value; }
	}
	
	public int HealCount
	{
		get
		{
            // Key 5 is read as the heal type, and the result is the summed lengths of its chains.
            int healType = 5;
            if (!_chains.ContainsKey(healType))
                return 0;

            int count = 0;
            foreach(int wormSize in _chains[healType])
            {
            	count += wormSize;
            }
            return count;
		}
	}
	
	public void AddChain(int weaponType, int count)
	{
		List<int> chain;
		
		if(!_chains.ContainsKey(weaponType))
		{
			// A key's list is created on its first chain, so every stored list holds at least one
			// entry.
			chain = new List<int>(3); // 3 == 한 타입의 몬스터 종류갯수 
			_chains[weaponType] = chain;
		}
		else
		{
			chain = _chains[weaponType];
		}
		
		chain.Add(count);
	}
	
	public int GetCellTypeCount(int weaponType)
	{
		if( !_chains.ContainsKey(weaponType) )
		{
			return 0;
		}
		
		return _chains[weaponType].Count;
	}
	
	public int GetCellTypeLength(int weaponType)
	{
		if (!_chains.ContainsKey(weaponType))
        {
            return 0;
        }

        int length = 0;
        foreach(int count in _chains[weaponType])
        {
            length += count;
        }
        return length;
	}
	
	public uint GetCellTypeAttackMultiplier(int weaponType)
	{
		if (!_chains.ContainsKey(weaponType))
        {
            return 0;
        }

        uint comboMultiply = 0;
        // Each int length is cast to uint here. For lengths 3 and 4 the result is 7; a missing key
        // returns 0, while lengths that sum to 0 return 1.
        foreach (uint count in _chains[weaponType])
        {
            comboMultiply += count;
        }
        return (comboMultiply <= 0 ? 1 : comboMultiply);
		
		
	}
	
	public bool CanAllyAttack(AllyController ally)
	{
        // An ally can attack only if at least one chain of its weapon type was made this turn.
        return GetCellTypeCount(ally.WeaponTypeNumber) > 0;
    }
	
	public void Next()
	{
		_number++;
		_relativeNumber++;
		_chains.Clear();
		_totalChainCount = 0;
		BloodBurstChainCut = 0;
		BiggestChainCount = 0;
	}
	
	public void ResetCurrentChainInfo()
	{
		_chains.Clear();
		_totalChainCount = 0;
		BloodBurstChainCut = 0;
		BiggestChainCount = 0;
	}
	
	public void NextBattle()
    {
		this._relativeNumber = 0;
	}
	
	public void OverwriteChain(BattleTurn other)
	{
		_chains.Clear();
		this.BloodBurstChainCut = other.BloodBurstChainCut;
		this.BiggestChainCount = other.BiggestChainCount;
		
		foreach (var kvp in other.Chains)
        {
			// The other turn's list objects are stored as they are, so a later AddChain on either
			// turn also changes the other. TotalChainCount is not taken from the other turn.
			_chains.Add(kvp.Key, kvp.Value);
		}
	}
	
	public void CombineChain(BattleTurn other)
    {
		this.BloodBurstChainCut += other.BloodBurstChainCut;
		// The biggest count becomes the larger of the two, while blood burst counts add up.
		this.UpdateBiggestChainCount(other.BiggestChainCount);
		
		foreach (var kvp in other.Chains)
        {
			foreach(int item in kvp.Value)
			{
				this.AddChain(kvp.Key, item);
			}
		}
	}
	
	public void DumpChainInfo()
	{
		Debug.Log("############################# DumpChainInfo #############################");
		
		Debug.Log("BloodBurstChainCut:"+this.BloodBurstChainCut);
		Debug.Log("UpdateBiggestChainCount:"+this.BiggestChainCount);
		
		foreach (var kvp in _chains)
        {
			foreach( int item in kvp.Value)
			Debug.Log( string.Format("Chain Wepon {0} - Count {1}",kvp.Key,item) );
		}
		
		Debug.Log("############################# END #############################");
	}
		
		
	public int GetTotalConsumePuzzles()
	{
		int total = 0;
		
		// Sums every chain length over all types: {1:[3,4], 2:[5]} gives 12.
		foreach (var kvp in _chains)
        {
			foreach( int item in kvp.Value)
			{
				total += item;
			}
		}
		
		return total;
	}
	
	public void UpdateBiggestChainCount( uint chainCount )
	{
		// Only ever raises the value. A smaller or equal count leaves it unchanged until Next or a
		// reset sets it back to 0.
		if( chainCount > this.BiggestChainCount )
		{
			this._biggestChainCount = chainCount;
		}
			
	}
}

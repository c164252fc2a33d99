/*
 * Keeps a fixed number of party slots with a current selection, and for each party the member
 * thumbnails, overlays and box proxies plus summed stats. Party adds attack into four buckets by
 * weapon type and sums hit points, recovery, cost and luck. InitializeParameters adds into the
 * "pre" fields and UpdateParameters rebuilds the current fields from scratch, so the two sets can
 * be compared after an edit. The lookup helpers scan the slots by id or by reference and return -1
 * or null when nothing matches.
 */
using SG2;
public class Parties {
	protected uint _currentIndex = 0u;

	public Party[] parties;

	public int Length {
		get {
			return this.parties.Length;
		}
	}

	public uint CurrentIndex {
		get {
			return this._currentIndex;
		}
		// Out-of-range values are ignored without error; with Length 3, setting 3 leaves the index
		// where it was.
		set {
			if (value >= (long)Length)
				return;
			this._currentIndex = value;
		}
	}

	/// <summary>
	/// The constructor only allocates the array, so this returns null until a Party is stored in
	/// that slot.
	/// </summary>
	public Party CurrentParty {
		get {
			return this.parties[this._currentIndex];
		}
	}

	/// <summary>
	/// The argument is the number of parties, not an index; every slot starts null.
	/// </summary>
	public Parties(int index) {
		this.parties = new Party[index];
	}
}
public class Party {
	public CharacterThumb[] PartyThumb { get; set; }

	public CharacterThumbOverlay[] PartyOverlay { get; set; }

	public UserCharacterProxy[] BoxPartyProxy { get; set; }

	public uint[] PrePartyAttackPoints {
		get {
			return this._preAttackPoints;
		}
	}

	public uint PrePartyHitPoints {
		get {
			return this._preHitPoints;
		}
	}

	public uint PrePartyRecoveryPoints {
		get {
			return this._preRecoveryPoints;
		}
	}

	public uint PrePartyCost {
		get {
			return this._prePartyCost;
		}
	}

	public uint[] PartyAttackPoint {
		get {
			return this._attackPoints;
		}
	}

	public uint PartyHitPoints {
		get {
			return this._hitPoints;
		}
	}

	public uint PartyRecoveryPoints {
		get {
			return this._recoveryPoints;
		}
	}

	public uint PartyCost {
		get {
			return this._partyCost;
		}
	}

	public int PartySize {
		get {
			return this._partySize;
		}
	}

	public uint PartyLuck {
		get {
			return this._partyLuck;
		}
	}

	public uint PrePartyLuck {
		get {
			return this._prePartyLuck;
		}
	}

	public uint MaxLuck {
		get {
			return this.maxLuck;
		}
	}

	public uint PreMaxLuck {
		get {
			return this.preMaxLuck;
		}
	}

	protected int _partySize;

	protected uint[] _preAttackPoints;

	protected uint _preHitPoints;

	protected uint _preRecoveryPoints;

	protected uint _prePartyCost;

	protected uint _prePartyLuck;

	protected uint[] _attackPoints;

	protected uint _hitPoints;

	protected uint _recoveryPoints;

	protected uint _partyCost;

	protected uint _partyLuck;

	protected uint maxLuck;

	protected uint preMaxLuck;

	/// <summary>
	/// size fixes the length of the three per-member arrays, while both attack arrays always hold
	/// four buckets, indexed by WeaponTypeNumber minus one, so weapon type numbers are expected to
	/// lie in 1..4.
	/// </summary>
	public Party(int size) {
		this._partySize = size;
		this.PartyThumb = new CharacterThumb[this._partySize];
		this.PartyOverlay = new CharacterThumbOverlay[this._partySize];
		this.BoxPartyProxy = new UserCharacterProxy[this._partySize];
		this._preAttackPoints = new uint[4];
		this._preHitPoints = 0u;
		this._preRecoveryPoints = 0u;
		this._prePartyCost = 0u;
		this._prePartyLuck = 0u;
		this.preMaxLuck = 0u;
		this._attackPoints = new uint[4];
		for (int i = 0; i < this._attackPoints.Length; i++)
			this._attackPoints[i] = 0u;
		this._hitPoints = 0u;
		this._recoveryPoints = 0u;
		this._partyCost = 0u;
		this._partyLuck = 0u;
		this.maxLuck = 0u;
	}

	/// <summary>
	/// Adds onto the pre fields, which the constructor zeroes, and skips empty slots or slots
	/// without a proxy; the closing GetMaxLuck call requires every PartyThumb slot to be non-null.
	/// </summary>
	public void InitializeParameters() {
		CharacterThumb[] array = this.PartyThumb;
		foreach (CharacterThumb characterThumb in array) {
			if (characterThumb == null || characterThumb.Proxy == null)
				continue;
			UserCharacterProxy userCharaProxy = characterThumb.Proxy;
			// For example, a member with weapon type 2 and 120 attack adds 120 to bucket index 1.
			this._preAttackPoints[(int)(userCharaProxy.WeaponTypeNumber - 1)] += userCharaProxy.attackPoints;
			this._preHitPoints += userCharaProxy.hitPoints;
			this._preRecoveryPoints += userCharaProxy.recoveryPoints;
			this._prePartyCost += userCharaProxy.partyCost;
			this._prePartyLuck += userCharaProxy.luck;
		}
		this.preMaxLuck = GetMaxLuck();
	}

	/// <summary>
	/// Matches by string equality on Id and returns the first hit; every slot must be non-null
	/// because Id is read without a check.
	/// </summary>
	public CharacterThumb GetPartyCharacterById(string id) {
		foreach (CharacterThumb characterThumb in this.PartyThumb) {
			if (characterThumb.Id == id)
				return characterThumb;
		}
		return null;
	}

	public int GetPartyCharacterIndexById(string id) {
		for (int i = 0; i < PartySize; i++) {
			if (this.PartyThumb[i].Id == id)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Returns the PartyThumb slot holding this exact object, compared by reference, not by Id.
	/// </summary>
	public int GetBoxCharacterIndexByPartyThumb(CharacterThumb thumb) {
		for (int i = 0; i < PartySize; i++) {
			if (this.PartyThumb[i] == thumb)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Empty proxy slots are skipped, so a null entry never matches.
	/// </summary>
	public int GetBoxCharacterIndexById(string id) {
		UserCharacterProxy[] boxPartyProxy = this.BoxPartyProxy;
		for (int i = 0; i < PartySize; i++) {
			UserCharacterProxy userCharacterProxy = boxPartyProxy[i];
			if (userCharacterProxy != null && userCharacterProxy.userCharacterId == id)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Totals are built in locals and assigned at the end, so each call replaces the current stats
	/// instead of adding to them; thumbs must be non-null, though their Proxy may be null.
	/// </summary>
	public void UpdateParameters() {
		uint[] array = new uint[4];
		for (int i = 0; i < array.Length; i++)
			array[i] = 0u;
		uint hitPoints = 0u;
		uint recoveryPoints = 0u;
		uint partyCost = 0u;
		uint luck = 0u;
		CharacterThumb[] array2 = this.PartyThumb;
		foreach (CharacterThumb characterThumb in array2) {
			UserCharacterProxy proxy = characterThumb.Proxy;
			if (proxy == null)
				continue;
			array[(int)(proxy.WeaponTypeNumber - 1)] += proxy.attackPoints;
			hitPoints += proxy.hitPoints;
			recoveryPoints += proxy.recoveryPoints;
			partyCost += proxy.partyCost;
			luck += proxy.luck;
		}
		this._attackPoints = array;
		this._hitPoints = hitPoints;
		this._recoveryPoints = recoveryPoints;
		this._partyCost = partyCost;
		this._partyLuck = luck;
		this.maxLuck = GetMaxLuck();
	}

	/// <summary>
	/// Slot 0 is treated as the leader; null is returned when the array or that slot is empty.
	/// </summary>
	public CharacterThumb GetLeaderCharacter() {
		if (this.PartyThumb != null && this.PartyThumb[0] != null)
			return this.PartyThumb[0];
		return null;
	}

	public UserCharacterProxy GetLeaderBoxCharacter() {
		if (this.BoxPartyProxy != null && this.BoxPartyProxy[0] != null)
			return this.BoxPartyProxy[0];
		return null;
	}

	/// <summary>
	/// Returns the highest single luck among members with a proxy, or 0 if none; luck values 5, 12
	/// and 8 give 12.
	/// </summary>
	protected uint GetMaxLuck() {
		uint result = 0u;
		CharacterThumb[] array = this.PartyThumb;
		foreach (CharacterThumb characterThumb in array) {
			if (characterThumb.Proxy == null)
				continue;
			if (characterThumb.Proxy.luck > result)
				result = characterThumb.Proxy.luck;
		}
		return result;
	}
}

/// <summary>
/// Previews a character's level and experience as fortify material characters are fed into it,
/// without writing anything back to the proxy. Assigning a different Proxy reloads level, max level
/// and experience through Reset. AddExperiencePoints then adds each material's experience,
/// amplified when weapon types match, and rolls levels up until the max level is reached or the
/// experience falls short of the next requirement.
/// </summary>
public class PartyFortifyCharacter
{
	protected SG2.MasterCommonDefinitionsData _commonDefinitions;

	protected SG2.UserCharacterProxy _proxy;

	protected uint _level;
	protected uint _maxLevel;
	protected uint _totalExperiencePoints;
	protected uint _experiencePoints;

	/// <summary>
	/// Percentage multiplier, where 100 leaves material experience unchanged; the constructor takes
	/// the master data value when that data exists.
	/// </summary>
	protected uint _fortifyWeaponTypeMatchedAmplification = 100;

	public PartyFortifyCharacter()
	{
		this._commonDefinitions = SG2Instance.Master.Data.commonDefinitions;

		this._proxy = null;
		this._level = 1;
		this._maxLevel = 1;
		this._totalExperiencePoints = 0;
		this._experiencePoints = 0;

		if(this._commonDefinitions != null)
		{
			this._fortifyWeaponTypeMatchedAmplification = this._commonDefinitions.fortifyWeaponTypeMatchedAmplification;
		}
		else
		{
			this._fortifyWeaponTypeMatchedAmplification = 100;
		}
	}

	public SG2.UserCharacterProxy Proxy
	{
		get { return this._proxy; }
		set
		{
			if(this._proxy != value)
			{
				this._proxy = value;
				this.Reset();
			}
		}
	}

	public uint Level
	{
		get { return this._level; }
	}

	public uint TotalExperiencePoints
	{
		get { return this._totalExperiencePoints; }
	}

	public uint ExperiencePoints
	{
		get { return this._experiencePoints; }
	}

	public uint ExperiencePointsRequired
	{
		get { return this._proxy.GetExperiencePointsRequiredForLevel(this._level); }
	}

	public void Reset()
	{
		if(this._proxy == null) return;

		this._level = this._proxy.level;
		this._maxLevel = this._proxy.maxLevel;
		this._totalExperiencePoints = this._proxy.experiencePoints;
		this._experiencePoints = this._proxy.experiencePoints;
	}

	public void AddExperiencePoints(SG2.UserCharacterProxy proxy)
	{
		if(this._proxy == null || proxy == null) return;

		uint exp = 0;

		exp = proxy.fortifyExperiencePoints;

		// Only weapon types 1 to 4 that equal the target's type are amplified; for example, 200
		// experience at 150 becomes 300.
		if(0 < proxy.weaponType && proxy.weaponType < 5 && this._proxy.weaponType == proxy.weaponType)
		{
			exp = (uint)((float)exp * (float)this._fortifyWeaponTypeMatchedAmplification / 100.0f );
		}

		this._totalExperiencePoints += exp;

		// Each pass adds the remaining experience to the current level's progress and carries any
		// excess into the next level. For example, with 80 of 100 and 50 gained, the level rises
		// with 30 carried over. At max level the leftover still counts in the total but not in
		// _experiencePoints.
		while(this._level < this._maxLevel && 0 < exp)
		{
			uint target = this.ExperiencePointsRequired;

			this._experiencePoints += exp;

			if(this._experiencePoints < target)
			{
				break;
			}

			exp = this._experiencePoints - target;
			this._experiencePoints = 0;

			this._level ++;
		}
	}
}

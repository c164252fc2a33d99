/*
 * Fills and animates a character detail panel from a UserCharacterProxy. LoadCharacter sets every
 * label, gauge, stat bar, skill text, material icon, texture and lock button, and records the
 * starting values in the pre* fields. For an enhancement preview, FortifySetup wraps the character
 * in a FortifyCharacterData and its own proxy. FortifyAnimation and SkillLevelUp then step that
 * data toward the "after" proxy, colouring anything that differs from the recorded values. IsFix
 * and FixFortify track or force the end of those animations. The lock buttons go through a veto
 * delegate and then a notify event, and a small state machine driven by backgroundAnimator's
 * completion shows or hides the ability detail panel.
 */
using System.Collections;
using UnityEngine;
using SG2;

public class CharacterDetailInfo : MonoConstructable
{
	/// <summary>
	/// States of the ability detail panel; Move means a slide is in progress, and nextAbilityState
	/// holds the state it will settle into.
	/// </summary>
	public enum AbilityStateKind : int
	{
		HideDetail = 0,
		ShowDetail,
		Move,
	}

	/// <summary>
	/// Seconds FortifyAnimationDelay waits before it starts the level and skill animations.
	/// </summary>
	private const float LV_MAX_FORTIFY_WAIT_TIME	= 0.5f;

	public enum VisibilityState : int
	{
		CompletelyHidden	= 0,	// 完全に隠れている
		PartiallyVisible			,	// 一部が見える
		CompletelyVisible			,	// 完全に見える
	}

	/// <summary>
	/// After FortifySetup this is a proxy built over _fortify, so the fortify animations change
	/// what it reports by writing to _fortify.
	/// </summary>
	protected UserCharacterProxy _character;
	/// <summary>
	/// Current lock state; the two lock button handlers overwrite it after the veto delegate allows
	/// the change.
	/// </summary>
	protected bool _isFavorite;
	/// <summary>
	/// Copied into each stat label's showFirstLevelSprite, both on load and whenever StatusUp
	/// refreshes a stat.
	/// </summary>
	protected bool _isCatalog;
	public I18n.LocalizableBase localizedName;
	public I18n.LocalizableBase localizedNameKana;
	public I18n.LocalizableBase localizedLevel;
	public I18n.LocalizableBase localizedMaxLevel;
	public LocalizedUILabelHelper localizedExp;
	public LocalizedUILabelHelper localizedSkillTurn;
	public UISprite xpBarBG;
	public ChangingFilledSprite experienceGauge;
	public CharacterStatusLabel hitPoints;
	public CharacterStatusLabel attackPoints;
	public CharacterStatusLabel recoveryPoints;
	public CharacterStatusLabel partyCost;
	public CharacterStatusLabel luck;
	public LocalizedUILabelHelper criticalDamageMultiplier;
	public LocalizedUISysFontLabelHelper localizedSkill; //  used I18nParameters
	public LocalizedUISysFontLabelHelper localizedSkillLevel;
	public LocalizedUISysFontLabelHelper localizedMaxSkillLevel;
	public I18n.LocalizableBase localizedSkillExplanation;
	public I18n.LocalizableBase localizedLeaderSkill;
	public I18n.LocalizableBase localizedLeaderSkillExplanation;
	public I18n.LocalizableBase localizedNoneLeaderSkill;
	[SerializeField]
	private I18n.LocalizableBase	flavorText;
	[SerializeField]
	private I18n.LocalizableBase	characterType;
	public LocalizedUISpriteHelper fortifyMaterial;
	public LocalizedUISpriteHelper fortifySkillAllMaterial;
	public LocalizedUISpriteHelper fortifySkillGunMaterial;
	public LocalizedUISpriteHelper fortifySkillBitMaterial;
	public LocalizedUISpriteHelper fortifySkillSwordMaterial;
	public LocalizedUISpriteHelper fortifySkillShieldMaterial;
	public LocalizedUISpriteHelper evolutionMaterial;
	public LocalizedUISpriteHelper sellMaterial;
	public UISlicedSprite weaponType;
	public UITiledSprite rareStars;
	public UITiledSprite rareStarsOut;
	public UISprite skillTurnIcon;
	public CharacterSDTexture characterSD;

	/// <summary>
	/// Null until FortifySetup runs; FortifyAnimation, _SkillLevelUp and SetSkillLevel dereference
	/// it, so FortifySetup must come first.
	/// </summary>
	public FortifyCharacterData _fortify;

	/// <summary>
	/// Read only inside LoadCharacter, so it must be set before loading to take effect.
	/// </summary>
	protected bool _lockEnabled = true;

	public bool LockEnabled
	{
		get { return _lockEnabled; }
		set { _lockEnabled = value; }
	}

	/// <summary>
	/// Raised after a lock toggle has been applied, with the new _isFavorite value.
	/// </summary>
	public delegate void OnDidChangeIsFavoriteHandler (UserCharacterProxy character, bool state);
	public event OnDidChangeIsFavoriteHandler OnDidChangeIsFavorite;

	/// <summary>
	/// A single veto hook rather than an event: if it returns false, the toggle is dropped before
	/// the icons or _isFavorite change.
	/// </summary>
	public delegate bool OnWillChangeIsFavoriteHandler (UserCharacterProxy character, bool state);
	protected OnWillChangeIsFavoriteHandler _onWillChangeIsFavorite = null;
	public OnWillChangeIsFavoriteHandler OnWillChangeIsFavorite
	{
		get { return _onWillChangeIsFavorite; }
		set { _onWillChangeIsFavorite = value; }
	}

	public GameObject lockButton;
	public GameObject unlockButton;

	/// <summary>
	/// These five are resolved by path in OnConstruct and driven together by informationAnimator,
	/// flavorTextAnimator and illustAnimator.
	/// </summary>
	protected UIAnchorExAnimator _animator;
	protected UIAnchorExAnimator _statusAnimator;
	protected UIAnchorExAnimator _leftAnimator;
	protected UIAnchorExAnimator _materialIconAnimator;
	protected UIAnchorExAnimator _flavorTextAnimator;

	public VisibilityState Visibility
	{
		get {	return _visibility;	}
	}

	// 能力値表示関連
	[SerializeField]
	protected Transform	transAbilityHeader;
	[SerializeField]
	protected Transform	transAbilityNone;
	[SerializeField]
	protected Transform transAbilityName;
	[SerializeField]
	protected Transform transAbilityExp;
	/// <summary>
	/// Its OnComplete callback advances abilityState; ShowAbilityDetail does nothing unless this,
	/// parameterAnimator and parameterAnchor are all assigned.
	/// </summary>
	[SerializeField]
	protected UIAnchorExAnimator	backgroundAnimator;
	[SerializeField]
	protected UIAnchorExAnimator	parameterAnimator;
	[SerializeField]
	protected UIAnchorEx			parameterAnchor;
	[SerializeField]
	protected UIAnchorExAnimator	abilityDtlAnimator;
	/// <summary>
	/// The two fields together form the ability panel state; both start at HideDetail, which lets
	/// the first ShowAbilityDetail call open the panel.
	/// </summary>
	protected AbilityStateKind		abilityState		= AbilityStateKind.HideDetail;
	protected AbilityStateKind		nextAbilityState	= AbilityStateKind.HideDetail;

	/// <summary>
	/// Cached when LoadCharacter wires the lock buttons, so OnDestroy can unsubscribe and the
	/// ChangeLockIcon methods can toggle them.
	/// </summary>
	protected SimpleButton _lockSimpleButton;
	protected SimpleButton _unlockSimpleButton;

	/// <summary>
	/// Baselines taken in LoadCharacter. StatusUp, StatusUpForLuck and SetSkillLevel compare
	/// against these values, not against the previous animation step.
	/// </summary>
	protected uint preLevel;
	protected uint preSkillLevel;
	protected uint preSkillTurn;

	protected uint preHitPoints;
	protected uint preAttackPoints;
	protected uint preRecoveryPoints;
	protected uint prePartyCost;
	protected uint preLuck;

	protected VisibilityState	_visibility	= VisibilityState.CompletelyHidden;
	/// <summary>
	/// Completion flags for the skill and level animations; IsFix is true only when both are set.
	/// </summary>
	protected bool _isSkillLevelFix;
	protected bool _isLevelFix;

	/// <summary>
	/// Transform.Find returns null for a missing path, and calling GetComponent on that null
	/// throws, so the prefab must contain all five children.
	/// </summary>
	protected override bool OnConstruct()
	{
		_animator = _transform.Find("Background").GetComponent<UIAnchorExAnimator>();
		_statusAnimator = _transform.Find("Status/ParameterAnchor").GetComponent<UIAnchorExAnimator>();
		_leftAnimator = _transform.Find("Status/TopLeftAnchor").GetComponent<UIAnchorExAnimator>();
		_materialIconAnimator = _transform.Find("Status/CenterLeftAnchor").GetComponent<UIAnchorExAnimator>();
		_flavorTextAnimator = _transform.Find("FlavorText").GetComponent<UIAnchorExAnimator>();
		
		if (backgroundAnimator != null)
		{
			// Without this subscription abilityState would stay at Move and ShowAbilityDetail
			// would stop toggling.
			backgroundAnimator.OnComplete += OnCompleteAbilityDetailSwitch;
		}

		abilityState = AbilityStateKind.HideDetail;
		nextAbilityState = AbilityStateKind.HideDetail;
		
		return true;
	}

	protected void OnDestroy()
	{
		if (_lockSimpleButton != null) _lockSimpleButton.OnPressDelegate -= OnPressLockButton;
		if (_unlockSimpleButton != null) _unlockSimpleButton.OnPressDelegate -= OnPressUnlockButton;
	}

	public void LoadCharacter(UserCharacterProxy character, bool isFavorite, bool isCatalog)
	{
		// Runs construction first so the cached animators exist, even if this is the first call on
		// the component.
		Construct();

		_character = character;
		_isFavorite = isFavorite;
		_isCatalog = isCatalog;

		localizedName.SetTranslated(_character.name.ToString());
		localizedNameKana.SetTranslated(string.Format("({0})", _character.ruby));
		localizedLevel.SetTranslated(_character.level.ToString());
		localizedMaxLevel.SetTranslated(_character.maxLevel.ToString());

		preLevel = _character.level;

		// Only the player's own characters show experience. At max level the gauge is full and the
		// text is hidden; otherwise, for example, 300 of 1200 points gives a fill of InverseLerp =
		// 0.25.
		if (_character.IsSelf)
		{
			if (_character.IsLevelMax)
			{
				localizedExp.Label.enabled = false;
				experienceGauge.InitialAmount = 1.0f;
			}
			else
			{
				localizedExp.Label.enabled = true;
				// Slot 0 holds the current points and slot 1 the required points; FortifyAnimation
				// and StatusUp later overwrite these slots, so they need this array to exist.
				localizedExp.I18nParameters = new string[] { _character.experiencePoints.ToString(), _character.ExperiencePointsRequired.ToString() };
				localizedExp.UpdateTranslation();
				experienceGauge.InitialAmount = Mathf.InverseLerp(0.0f, _character.ExperiencePointsRequired, _character.experiencePoints);
			}
		}
		else
		{
			// Other players' characters hide the whole experience bar, including its background
			// and label.
			xpBarBG.enabled = false;
			experienceGauge.enabled = false;
			experienceGauge.Sprite.enabled = false;
			localizedExp.Label.enabled = false;
		}

		characterType.SetTranslated(I18nInstance.Translate(_character.GetCharacterTypei18nKey()));

		// The maximum is set before the current value for each stat, so the value is shown against
		// the right cap.
		hitPoints.showFirstLevelSprite = _isCatalog;
		hitPoints.MaxStatusPoints = _character.maxHitPoints;	// 表示キャップ適用（ステータスを決めるだけの事前計算が入ってるので、見えない所で計算が発生してそこはちょっと無駄かも。。ロードの方で初回に一回MaxPointを設定してるからそちらは必要なく安価になるケース）
		hitPoints.StatusPoints = _character.hitPoints;
		preHitPoints = _character.hitPoints;

		attackPoints.showFirstLevelSprite = _isCatalog;
		attackPoints.MaxStatusPoints = _character.maxAttackPoints;
		attackPoints.StatusPoints = _character.attackPoints;
		preAttackPoints = _character.attackPoints;

		recoveryPoints.showFirstLevelSprite = _isCatalog;
		recoveryPoints.MaxStatusPoints = _character.maxRecoveryPoints;
		recoveryPoints.StatusPoints = _character.recoveryPoints;
		preRecoveryPoints = _character.recoveryPoints;

		// Party cost has no separate maximum, so its own value is used for both and the max-level
		// sprite is turned off.
		partyCost.showMaxLevelSprite = false;
		partyCost.MaxStatusPoints = _character.partyCost;
		partyCost.StatusPoints = _character.partyCost;
		prePartyCost = _character.partyCost;

		luck.showFirstLevelSprite = _isCatalog;
		luck.MaxStatusPoints = _character.maxLuck;
		luck.StatusPoints = _character.luck;
		preLuck = _character.luck;

		// 会心ダメージ倍率のセット.
		if (criticalDamageMultiplier != null && _character != null)
		{
			// Ensures at least one parameter slot before writing index 0.
			if (criticalDamageMultiplier.I18nParameters == null || criticalDamageMultiplier.I18nParameters.Length < 1)
			{
		    	criticalDamageMultiplier.I18nParameters = new object[1];
			}

			// Integer division by 10 truncates, so a stored 155 is shown as 15.
			uint multiplier = _character.criticalDamageMultiplier / 10u;
			criticalDamageMultiplier.I18nParameters[0] = multiplier;
			criticalDamageMultiplier.UpdateTranslation();
		}

		if (_character.HasSkill)
		{
			// Slot 0 takes the skill name and slot 1 is blanked; the array is only created when
			// missing, so an existing one is reused.
			if (localizedSkill.I18nParameters == null)
			{
				localizedSkill.I18nParameters = new string[2];
			}
			localizedSkill.I18nParameters[0] = _character.skillName.ToString();
			localizedSkill.I18nParameters[1] = string.Empty;
			localizedSkill.UpdateTranslation();
			localizedSkillExplanation.SetTranslated(_character.SkillExplanation);
			localizedSkillLevel.SetTranslated(_character.skillLevel.ToString());
			if(localizedMaxSkillLevel.I18nParameters == null)
			{
				localizedMaxSkillLevel.I18nParameters = new string[1];
			}
    		localizedMaxSkillLevel.I18nParameters[0] = _character.maxSkillLevel.ToString();
			localizedMaxSkillLevel.UpdateTranslation();

			// Set only when a skill exists; without one, preSkillLevel keeps whatever value it
			// held before.
			preSkillLevel = _character.skillLevel;
		}
		else
		{
			localizedSkill.SetTranslated(string.Empty);
			localizedSkillLevel.SetTranslated(string.Empty);
			localizedMaxSkillLevel.SetTranslated(string.Empty);
			localizedSkillExplanation.SetTranslated(string.Empty);
		}

		if (_character.HasLeaderSkill)
		{
			localizedLeaderSkill.SetTranslated(_character.leaderSkillName.ToString());
			localizedLeaderSkillExplanation.SetTranslated(_character.LeaderSkillExplanation);
			localizedNoneLeaderSkill.SetTranslated(string.Empty);
		}
		else
		{
			localizedLeaderSkill.SetTranslated(string.Empty);
			localizedLeaderSkillExplanation.SetTranslated(string.Empty);
			// With no leader skill, the fixed localisation key replaces the empty name and
			// explanation.
			localizedNoneLeaderSkill.I18nKey = "menu.character_info.not_leaderskill";
			localizedNoneLeaderSkill.UpdateTranslation();
		}

		if (_character.HasSkill)
		{
			if(localizedSkillTurn.I18nParameters == null)
			{
				localizedSkillTurn.I18nParameters = new string[1];
			}
			localizedSkillTurn.I18nParameters[0] = _character.skillTurnsRequired.ToString();
			localizedSkillTurn.UpdateTranslation();
			// The turn icon is picked by weapon type number; for example, type 2 selects
			// "attribute_2".
			skillTurnIcon.spriteName = "attribute_" + _character.WeaponTypeNumber.ToString();
			preSkillTurn = _character.skillTurnsRequired;
		}
		else
		{
			localizedSkillTurn.SetTranslated(string.Empty);
			// Without a skill, the turn label and icon are disabled and the turn baseline is reset
			// to 0.
			localizedSkillTurn.enabled = false;
			skillTurnIcon.enabled = false;
			preSkillTurn = 0;
		}

		UIPartsCreator.Instance.CreateAbilityIcon(transAbilityHeader, _character, null, 
											transAbilityNone, false, true);

		weaponType.spriteName = "bg_charaDetail_" + _character.WeaponTypeNumber.ToString();
		// The tiled star sprites are widened by 59 units per star; for example, rarity 4 gives an
		// x scale of 236. The outline row is sized the same way from the remaining evolution
		// count.
		rareStars.transform.localScale = new Vector3(59 * _character.rarityLevel, rareStars.transform.localScale.y, rareStars.transform.localScale.z);
		rareStarsOut.transform.localScale = new Vector3(59 * _character.EvolutionRemainingCount, rareStarsOut.transform.localScale.y, rareStarsOut.transform.localScale.z);

		// The previous texture is unloaded before the new load, whose callback mirrors it once it
		// arrives.
		characterSD.Unload();
		characterSD.Load(_character, false, true, OnDidLoadHandler_SDTexture);
		characterSD.Texture.pivot = UIWidget.Pivot.Bottom;

		UpdateMaterialSprite(fortifyMaterial, _character.isFortifyMaterial);
		UpdateMaterialSprite(evolutionMaterial, _character.isEvolutionMaterial);
		UpdateMaterialSprite(sellMaterial, _character.isSellMaterial);
		UpdateSkillMaterialSprites();

		// Lock buttons appear only when locking is enabled, the character is the player's own, and
		// both button objects are assigned.
		if (_lockEnabled && _character.IsSelf && lockButton != null && unlockButton != null)
		{
			// 自身のキャラクターの場合にロックボタンを表示する		
			lockButton.SetActive(true);
			unlockButton.SetActive(true);

			Transform trsLockBG = lockButton.transform.Find("Background");
			if( trsLockBG != null )
			{
				SimpleButton b = trsLockBG.GetComponent<SimpleButton>();
				// Removing the handler before adding it keeps a single subscription when
				// LoadCharacter runs again on the same buttons.
				b.OnPressDelegate -= OnPressLockButton;
				b.OnPressDelegate += OnPressLockButton;
				_lockSimpleButton = b;
			}
			Transform trsUnlockBG = unlockButton.transform.Find("Background");
			if( trsUnlockBG != null )
			{
				SimpleButton b = trsUnlockBG.GetComponent<SimpleButton>();
				b.OnPressDelegate -= OnPressUnlockButton;
				b.OnPressDelegate += OnPressUnlockButton;
				_unlockSimpleButton = b;
			}

			// The visible button is the one that switches to the opposite state. When the
			// character is not a favourite, the unlock object is shown, and pressing it sets
			// _isFavorite to true.
			if (!_isFavorite)
			{
				ChangeLockIconLock();
			}
			else
			{
				ChangeLockIconUnlock();
			}
		}
		else
		{
			// キャラクターリストなどのそれ以外は隠す
			if (lockButton != null) lockButton.SetActive(false);
			if (unlockButton != null) unlockButton.SetActive(false);
		}
	}

	/// <summary>
	/// Mirrors the texture horizontally. With x = 0 and width = 1, the rect becomes x = 1 and width
	/// = -1, so sampling runs right to left; Repeat wrap mode keeps that range valid.
	/// </summary>
	private void OnDidLoadHandler_SDTexture(ResourceUITexture t, bool success)
	{
		characterSD.transform.localScale = characterSD.transform.localScale;
		characterSD.Texture.mainTexture.wrapMode = TextureWrapMode.Repeat;
		var uvRect = characterSD.Texture.uvRect;
		uvRect.x = uvRect.width;
		uvRect.width = -uvRect.width;
		characterSD.Texture.uvRect = uvRect;
	}

	public void FortifySetup(UserCharacterProxy proxy, FortifyCharacterData.OnLevelUpAction lvAction, FortifyCharacterData.OnSkillLevelUpAction skillLvAction, FortifyCharacterData.OnDidLevelUpAction didLvAction, FortifyCharacterData.OnDidSkillLevelUpAction didSkillLvAction)
	{
		// Copies the level, experience, skill level, favourite flag and luck into fresh data,
		// along with the four callbacks the animations fire.
		_fortify = new FortifyCharacterData();
		_fortify.characterId = proxy.characterId;
		_fortify.level = proxy.level;
		_fortify.experiencePoints = proxy.experiencePoints;
		_fortify.skillLevel = proxy.skillLevel;
		_fortify.isFavorite = proxy.isFavorite;
		_fortify.luck = proxy.luck;
		_fortify.onLevelUpAction = lvAction;
		_fortify.onSkillLevelUpAction = skillLvAction;
		_fortify.onDidLevelUpAction = didLvAction;
		_fortify.onDidSkillLevelUpAction = didSkillLvAction;

		UserCharacterProxy data = UserCharacterProxy.CreateUserCharacterProxy(proxy.userCharacterId, _fortify);
		// Loading the proxy built over _fortify makes the pre* baselines match the starting
		// values, and the panel always loads in non-catalog mode.
		LoadCharacter(data, data.isFavorite, false);
	}

	public bool IsLevelMax()
	{
		return _character.IsLevelMax;
	}

	/// <summary>
	/// 要件合成用のアニメーションです。キャラクターの現在の情報から
	/// 合成後の情報までにレベルアップをアニメーションを追加します。
	/// </summary>
	public void FortifyAnimation(UserCharacterProxy after)
	{
		// レベルが最大値であれば実行しない。
		if (_character.IsLevelMax)
		{
			// At max level only luck can still change, so the level animation is marked finished
			// at once.
			StatusUpForLuck(after);
			_isLevelFix = true;
			return;
		}

		// The level gap is how many times the gauge refills; 12 to 15 gives 3 repeats. With no
		// gap, the gauge fills straight to the final fraction.
		int levelDif = (int)(after.level - _fortify.level);
		if (levelDif != 0)
		{
			// 変更後のレベルが上がっていた場合、レベルが上がるアニメーションを実行する。
			experienceGauge.repeatCount = levelDif;
		}
		else
		{
			// 上がらなかった場合は、経験値が増加するアニメーションを実行する。
			experienceGauge.Amount = Mathf.InverseLerp(0.0f, after.ExperiencePointsRequired, after.experiencePoints);
		}

		// Runs on each full refill. It steps _fortify.level and takes the final experience on the
		// last level, or otherwise the current level's requirement read through _character. It
		// then refreshes the stats and fires onLevelUpAction.
		experienceGauge.OnRepeatDelegate = () =>
		{
			_fortify.level++;
			_fortify.experiencePoints = _fortify.level == after.level ? after.experiencePoints : _character.ExperiencePointsRequired;
			StatusUp(_character, after);
			_fortify.onLevelUpAction();
		};

		// 経験値アニメーション中のレベルアップの表記
		experienceGauge.OnChangeDelegate = () =>
		{
			// Keeps the experience text in step with the gauge; for example, 1000 required at a
			// fill of 0.437 shows "437".
			if (!_character.IsLevelMax)
			{
				localizedExp.I18nParameters[0] = Mathf.Round((float)_character.ExperiencePointsRequired * experienceGauge.Sprite.fillAmount).ToString();
				localizedExp.UpdateTranslation();
			}
		};

		// 飛ばし
		experienceGauge.OnSkipDelegate = () =>
		{
			// Cleared first so the skip runs once. It jumps stats, luck and experience text
			// straight to the final values, and fires onLevelUpAction once if any level-up was
			// pending.
			experienceGauge.OnSkipDelegate = null;
			StatusUp(after);
			StatusUpForLuck(after);
			localizedExp.I18nParameters[0] = after.experiencePoints.ToString();
			localizedExp.UpdateTranslation();
			if (experienceGauge.repeatCount > 0)
			{
				_fortify.onLevelUpAction();
			}
		};

		// 終了
		experienceGauge.OnStopDelegate = () =>
		{
			// Cleared first so it runs once. On stop it applies luck, fires onDidLevelUpAction,
			// fills the gauge and hides the text if the result is max level, and marks the level
			// animation done.
			experienceGauge.OnStopDelegate = null;
			StatusUpForLuck(after);
			_fortify.onDidLevelUpAction();
			// 完了時にもう一度スキップ関数を実行すると、Repeat分２回上がった様になるので注意。
			if (after.IsLevelMax)
			{
				// 最大までいったパターンで、Afterのデータに反映させる
				experienceGauge.InitialAmount = 1.0f;
				localizedExp.Label.enabled = false;
			}
			_isLevelFix = true;
		};	
	}
	
	/// <summary>
	/// A coroutine, so the caller must start it with StartCoroutine; after the wait it launches the
	/// level and skill animations together.
	/// </summary>
	public IEnumerator FortifyAnimationDelay( UserCharacterProxy after)
	{
		yield return new WaitForSeconds(LV_MAX_FORTIFY_WAIT_TIME);
		
		FortifyAnimation(after);
		SkillLevelUp(after);
	}
	
	/// <summary>
	/// Differences are measured from the LoadCharacter baselines. Casting the uint difference to
	/// int turns a wrapped result back into a negative value, so 10 - 12 gives -2, and that selects
	/// the red "[ff0000]" colour code for the level.
	/// </summary>
	protected void StatusUp(UserCharacterProxy character, UserCharacterProxy afterCharacter = null)
	{
		string upColor = "[00ffff]";
		string downColor = "[ff0000]";

		int levelDif = (int)(character.level - preLevel);
		int hitPointsDif = (int)(character.hitPoints - preHitPoints);
		int attackPointsDif = (int)(character.attackPoints - preAttackPoints);
		int recoveryPointsDif = (int)(character.recoveryPoints - preRecoveryPoints);

		if (levelDif != 0)
		{
			localizedLevel.SetTranslated((levelDif > 0 ? upColor : downColor) + character.level.ToString());
		}

		if (hitPointsDif != 0)
		{
			hitPoints.StatusUpAction(character.hitPoints);	// レベルアップで種族値に変化が出てくる可能性があるので一応アサイン.
			hitPoints.StatusPoints = character.hitPoints;
			hitPoints.showFirstLevelSprite = _isCatalog;
		}

		if (attackPointsDif != 0)
		{
			attackPoints.StatusUpAction(character.attackPoints);
			attackPoints.StatusPoints = character.attackPoints;
			attackPoints.showFirstLevelSprite = _isCatalog;
		}
	
		if (recoveryPointsDif != 0)
		{
			recoveryPoints.StatusUpAction(character.recoveryPoints);
			recoveryPoints.StatusPoints = character.recoveryPoints;
			recoveryPoints.showFirstLevelSprite = _isCatalog;
		}

		//　ここはfortified時の処理を行う。
		localizedExp.I18nParameters[1] = character.ExperiencePointsRequired.ToString();
		localizedExp.UpdateTranslation();
		experienceGauge.InitialAmount = Mathf.InverseLerp(0.0f, character.ExperiencePointsRequired, character.experiencePoints);
	}

	/// <summary>
	/// Uses afterCharacter's luck when one is given; every call in this class passes one argument,
	/// so character's luck is the value compared.
	/// </summary>
	protected void StatusUpForLuck(UserCharacterProxy character, UserCharacterProxy afterCharacter = null)
	{
		string upColor = "[00ffff]";
		string downColor = "[ff0000]";
		
		int luckDif = 0;
		uint value;
		if (afterCharacter != null) {
			luckDif = (int)(afterCharacter.luck - preLuck);
			value = afterCharacter.luck;
		} else {
			luckDif = (int)(character.luck - preLuck);
			value = character.luck;
		}
		
		if (luckDif != 0)
		{
			luck.StatusUpAction(value);
			luck.StatusPoints = value;
			luck.showFirstLevelSprite = _isCatalog;
		}
	}

	/// <summary>
	/// Only a nonzero difference is tested; if the skill level cannot rise, the coroutine's loop
	/// body never runs and it simply sets the done flag.
	/// </summary>
	public void SkillLevelUp(UserCharacterProxy after)
	{
		int skillLevelDif = (int)(_character.skillLevel - after.skillLevel);
		if (skillLevelDif != 0)
		{
			StartCoroutine(_SkillLevelUp(after));
		}
		else
		{
			_isSkillLevelFix = true;
		}

	}

	/// <summary>
	/// 強化演出が完了しているかどうかを判断する。
	/// </summary>
	/// <value><c>true</c> ならば完了済。<c>false</c>なら未完了。</value>
	public bool IsFix
	{
		get
		{
			// True only once both the level and skill animations have finished or been forced.
			return _isLevelFix && _isSkillLevelFix == true;
		}
		set
		{
			// Only flags that are still false are assigned, so setting true marks both done while
			// setting false changes nothing.
			if (!_isLevelFix)
			{
				_isLevelFix = value;
			}
			if (!_isSkillLevelFix)
			{
				_isSkillLevelFix = value;
			}
		}
	}

	/// <summary>
	/// Raises the skill level one step every 1.5 seconds of RealTimeManager time. The loop reads
	/// _character but the body writes _fortify, so it depends on the proxy from FortifySetup
	/// reflecting those writes.
	/// </summary>
	protected IEnumerator _SkillLevelUp(UserCharacterProxy after)
	{

		// スキル強化の吸い込み開始.
		while (_character.skillLevel < after.skillLevel)
		{
			// Once _isSkillLevelFix becomes true, for example through FixFortify, the wait ends
			// early and the next pass jumps straight to the final skill level.
			if (!_isSkillLevelFix)
			{
				// スキルレベルのアニメーションを追加
				_fortify.skillLevel++; // カウントアップ
				// 上昇値でのスキル値を更新
				SetSkillLevel();
				_fortify.onSkillLevelUpAction();

				// チェック用の変数.
				// 経過時間.
				float startTime			= RealTimeManager.realTime;
				// 経過時間の設定.
				var	waitTime				= 1.5f;
				// スキップ状態の設定.
				while (!_isSkillLevelFix && !RealTimeManager.HasExceededTimeSpan(startTime, waitTime))
				{
					yield return null;
				}
			} else {
				// 強化数値が指定した最大値のステータスに設定する
				_isSkillLevelFix = true;
				_fortify.skillLevel = after.skillLevel;
				SetSkillLevel();
				_fortify.onSkillLevelUpAction();
			}
		}
		// Also reached when the loop never runs because the skill level was already at or above
		// the target.
		_isSkillLevelFix = true;

	}

	protected void SetSkillLevel()
	{
		// The cyan colour is set once the level differs from the baseline and is never reset here,
		// so it stays for the rest of the animation.
		if(_fortify.skillLevel != preSkillLevel)
		{
			localizedSkillLevel.Label.color = new Color32(0, 255, 255, 255);
			localizedSkillTurn.Label.color = new Color32(0, 255, 255, 255);
		}
		localizedSkillLevel.SetTranslated(_character.skillLevel.ToString());
		// Requires the turn parameter array, which LoadCharacter creates only for characters with
		// a skill.
		localizedSkillTurn.I18nParameters[0] = _character.skillTurnsRequired.ToString();
		localizedSkillTurn.UpdateTranslation();
	}

	/// <summary>
	/// 合成強化に対する割り込み処理.
	/// </summary>
	/// <param name="after"> 結果予想パラメータ.</param>
	public void FixFortify(UserCharacterProxy after)
	{
		// 既に完了していたら、何もしない。
		if (IsFix)
		{
			return;
		}
		// ゲージ取りまだならここで完了させる。
		if (experienceGauge.IsUpdating)
		{
			// A gauge that is still running is skipped first. IsFix = true then marks both flags
			// done, so a running _SkillLevelUp jumps to the final skill level on its next frame.
			experienceGauge.SkippingAnimation();
		}
		// FIXを完了にする
		IsFix = true;
	}
	
	/// <summary>
	/// キャラクター基本情報を表示座標へ移動させます。
	/// </summary>
	public void informationAnimator()
	{
		// Together with the next two methods, chooses one of three layouts: information anchors
		// in, flavour text in, or everything out so the illustration shows.
		Construct();
		_animator.Play(true);
		_statusAnimator.Play(true);
		_leftAnimator.Play(true);
		_materialIconAnimator.Play(true);
		_flavorTextAnimator.Play(false);
	}

	/// <summary>
	/// フレーバーテキストを表示座標へ移動させます。
	/// </summary>
	public void flavorTextAnimator(){
		Construct();
		_animator.Play(false);
		_statusAnimator.Play(false);
		_leftAnimator.Play(false);
		_materialIconAnimator.Play(false);
		_flavorTextAnimator.Play(true);
	}

	/// <summary>
	/// イラストを表示座標へ移動させます。
	/// </summary>
	public void illustAnimator(){
		Construct();
		_animator.Play(false);
		_statusAnimator.Play(false);
		_leftAnimator.Play(false);
		_materialIconAnimator.Play(false);
		_flavorTextAnimator.Play(false);
	}

	protected void OnPressLockButton(bool isDown, SimpleButton button)
	{
		// Acts on release only. This button clears the favourite flag, and the veto delegate sees
		// the proposed state before anything changes.
		if (!isDown)
		{
			 // lockState = lock state (false is Unlocked)
			bool lockState = false;
			if (_onWillChangeIsFavorite != null && !_onWillChangeIsFavorite(_character, lockState))
			{
				return;
			}

			ChangeLockIconLock();
			
			_isFavorite = lockState;
			
			if (OnDidChangeIsFavorite != null)
			{
				OnDidChangeIsFavorite(_character, _isFavorite);
			}
		}
	}

	protected void OnPressUnlockButton(bool isDown, SimpleButton button)
	{
		// The mirror of OnPressLockButton: on release it sets the favourite flag to true, unless
		// the veto delegate refuses.
		if (!isDown)
		{
			// lockState = lock state (true is Locked)
			bool lockState = true;
			if (_onWillChangeIsFavorite != null && !_onWillChangeIsFavorite(_character, lockState))
			{
				return;
			}

			ChangeLockIconUnlock();

			_isFavorite = lockState;

			if (OnDidChangeIsFavorite != null)
			{
				OnDidChangeIsFavorite(_character, _isFavorite);
			}
		}
	}

	/// <summary>
	/// Both cached buttons must be set, which requires each lock object to have a Background child
	/// with a SimpleButton.
	/// </summary>
	protected void ChangeLockIconLock()
	{
		_unlockSimpleButton.gameObject.SetActive(true);
		_lockSimpleButton.gameObject.SetActive(false);
	}

	protected void ChangeLockIconUnlock()
	{
		_lockSimpleButton.gameObject.SetActive(true);
		_unlockSimpleButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// A null sprite is skipped. A hidden icon is also collapsed to zero height, while a shown one
	/// is made pixel-perfect and refreshes its sprite name.
	/// </summary>
	protected void UpdateMaterialSprite(LocalizedUISpriteHelper materialSprite, bool isMaterial)
	{
		if (materialSprite != null)
		{
			materialSprite.enabled = isMaterial;

			if (isMaterial)
			{
				materialSprite.forcePixelPerfect = true;
				materialSprite.UpdateSpriteName();
			}
			else
			{
				materialSprite.transform.localScale = new Vector3(materialSprite.transform.localScale.x, 0, materialSprite.transform.localScale.z);
			}
		}
	}

	protected void UpdateSkillMaterialSprites()
	{
		// When all four skill flags are set, the single "all" icon replaces the four separate
		// icons.
		if (_character.fortifyGunSkill && _character.fortifyBitSkill && _character.fortifySwordSkill && _character.fortifyShieldSkill)
		{
			UpdateMaterialSprite(fortifySkillAllMaterial, true);
			UpdateMaterialSprite(fortifySkillGunMaterial, false);
			UpdateMaterialSprite(fortifySkillBitMaterial, false);
			UpdateMaterialSprite(fortifySkillSwordMaterial, false);
			UpdateMaterialSprite(fortifySkillShieldMaterial, false);
		}
		else
		{
			UpdateMaterialSprite(fortifySkillAllMaterial, false);
			UpdateMaterialSprite(fortifySkillGunMaterial, _character.fortifyGunSkill);
			UpdateMaterialSprite(fortifySkillBitMaterial, _character.fortifyBitSkill);
			UpdateMaterialSprite(fortifySkillSwordMaterial, _character.fortifySwordSkill);
			UpdateMaterialSprite(fortifySkillShieldMaterial, _character.fortifyShieldSkill);
		}
	}
	
	public void setFlavorText(UserCharacterProxy character)
	{
		// LoadCharacter does not call this, so the caller must set the flavour text separately.
		flavorText.SetTranslated(character.description);
	}

	// 能力顧らん
	//--------------------------------

	/// <summary>
	/// 能力値の選択時の演出を実行
	/// </summary>
	/// <param name="abilityData">表示対象能力値.</param>
	public void ShowAbilityDetail(IMasterCharacterAbility abilityData)
	{
		// 必須項目あることチェック（この後処理があるため）
		if (backgroundAnimator != null && parameterAnimator != null && parameterAnchor != null)
		{
			// The same call toggles the panel. From rest or while closing it opens and sets
			// Move→ShowDetail; a second call while opening reverses it to Move→HideDetail;
			// backgroundAnimator's completion then settles abilityState.
			if (IsPossibleShowAbilityDetail(abilityState, nextAbilityState))
			{
				backgroundAnimator.Play(true);
				parameterAnimator.Play(true);
				abilityDtlAnimator.Play(true);
				
				if (transAbilityName != null)
				{
					ShowUISysFontText(transAbilityName.gameObject, abilityData.caption);
				}
				
				if (transAbilityExp != null)
				{

					ShowUISysFontText(transAbilityExp.gameObject, abilityData.description);
				}

				// アニメーション中だけAnchor切る
				abilityState = AbilityStateKind.Move;
				nextAbilityState = AbilityStateKind.ShowDetail;
			}
			else if (IsPossibleHideAbilityDetail(abilityState, nextAbilityState))
			{
				// 移動が終わった時に隠すテキストを消したり切り替えが必要
				backgroundAnimator.Play(false);
				parameterAnimator.Play(false);
				abilityDtlAnimator.Play(false);

				// アニメーション中だけAnchor切る
				abilityState = AbilityStateKind.Move;
				nextAbilityState = AbilityStateKind.HideDetail;
			}
		}
	}

	/// <summary>
	/// UISysFontLabelのLabel.Textを設定するユーティリティメソッド
	/// </summary>
	/// <param name="targetObject">UISysFontLabelを持つオブジェクト</param>
	/// <param name="text">表示テキスト</param>
	protected void ShowUISysFontText(GameObject targetObject, string text)
	{
		// Activates the object before writing, and sets text only if it carries a UISysFontLabel.
		if (targetObject != null)
		{
			NGUIUtils.SetActiveSelf(targetObject, true);
			UISysFontLabel label = targetObject.GetComponent<UISysFontLabel>();
			if (label != null)
			{
				label.Text = text;
			}
		}	
	}
	
	/// <summary>
	/// アニメーションの完了時にスイッチを立てるイベント
	/// </summary>
	/// <param name="forward">If set to <c>true</c> forward.(これがないとイベント登録できない)</param>
	/// <param name="animator">Animator.(これがないとイベント登録できない)</param>
	protected void OnCompleteAbilityDetailSwitch(bool forward, UIAnchorExAnimator animator)
	{
		// Fires at the end of either direction; the arguments are unused and exist only to match
		// the event signature.
		abilityState = nextAbilityState;
	}

	/// <summary>
	/// 現在の状態からスイッチを操作する。
	/// （このクラス独自の仕様）
	/// </summary>
	protected bool IsPossibleShowAbilityDetail(AbilityStateKind abilityState, AbilityStateKind nextAbilityState)
	{
		bool state = false;
		// Opening is allowed while resting hidden or while moving toward hidden.
		if ((abilityState == AbilityStateKind.HideDetail && nextAbilityState == AbilityStateKind.HideDetail)
		    || (abilityState == AbilityStateKind.Move && nextAbilityState == AbilityStateKind.HideDetail))
		{
			state = true;
		}
		return state;
	}

	/// <summary>
	/// 現在の状態からスイッチを操作する。
	/// （このクラス独自の仕様）
	/// </summary>
	protected bool IsPossibleHideAbilityDetail(AbilityStateKind abilityState, AbilityStateKind nextAbilityState)
	{
		bool state = false;
		// Closing is allowed while resting shown or while moving toward shown.
		if ((abilityState == AbilityStateKind.ShowDetail && nextAbilityState == AbilityStateKind.ShowDetail)
		    || (abilityState == AbilityStateKind.Move && nextAbilityState == AbilityStateKind.ShowDetail))
		{
			state = true;
		}
		return state;
	}
	// -------------------------------
}

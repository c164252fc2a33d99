/*
 * Row layout for a pickup character in the gacha screen, built on CharacterThumbRowContents. Awake
 * looks up the name, skill and leader-skill text nodes under "UserData". Each Update method writes
 * one string into its node through the I18n localizable component, and does nothing if that node
 * was not found. UpdateNameBelt picks a belt sprite from the character's weapon type.
 * CopyThumbailPressedEvent stores a thumbnail and a handler so that presses on the background
 * button are forwarded as (thumb, isDown).
 */
using UnityEngine;
using SG2;

public class GachaPickupCharaThumbRowContents : CharacterThumbRowContents
{
	/// <summary>
	/// Receives the stored thumbnail together with the press state from the background button.
	/// </summary>
	public delegate void OnPressedThumbnailDelegate(CharacterThumb thumb, bool isDown);
	
	/// <summary>
	/// Ruby text target, passed to UIPartsCreator without a null check.
	/// </summary>
	[SerializeField]
	protected Transform transRuby;

	/// <summary>
	/// Name belt sprite holder; UpdateNameBelt skips its work when this is null.
	/// </summary>
	[SerializeField]
	protected  Transform transNameBelt;
	
	/// <summary>
	/// Holds the SimpleButton whose press is forwarded. SetOnPressedEvent does nothing when this is
	/// null.
	/// </summary>
	[SerializeField]
	protected  Transform transBackground;
	

	protected Transform _skillExplanation;
	
	protected Transform _leaderSkill;

	protected Transform _leaderSkillExplanation;
	
	protected Transform _leaderSkillNone;

	// Thumbailに対するタップイベントの保存先.固有情報になるためこちらで保存
	protected  OnPressedThumbnailDelegate onPressedHandler;
	
	// Thumbailに対するイベントに渡す情報
	protected  CharacterThumb targetCharaThumb;
	
	// ネームベルトのスプライト名
	protected const string NAME_BELT_SPRITE_NAME_TEMPLATE= "pickup_character_belt{0}";

	/// <summary>
	/// Runs the base Awake, then replaces the inherited name and skill transforms with this
	/// layout's own paths. Any path that is not found leaves its field null.
	/// </summary>
	protected override void Awake(){
		base.Awake();
	
		_nickNameTrans = _transform.Find("UserData/CharacterName/Name");
		_skillTrans = _transform.Find("UserData/Skill/Title");
	
		_skillExplanation = _transform.Find("UserData/Skill/Explanation");
		
		_leaderSkill = _transform.Find("UserData/LeaderSkill/Title");
		
		_leaderSkillExplanation = _transform.Find("UserData/LeaderSkill/Explanation");
		
		_leaderSkillNone = _transform.Find("UserData/LeaderSkill/TitleNone");
	}
	
	public override void SetThumb(uint characterId, uint level, uint skillLevel, UISimpleGrid grid)
	{
		base.SetThumb (characterId, level, skillLevel, grid);
	}
	
	public void SetThum(UserCharacterData characterData, UISimpleGrid grid){
		// ThumbへのNamebeltの設定は行わない
	
		
	}
	
	public override void UpdateNickName (string nickName)
	{
		// Writes the name through UIPartsCreator into the name node found in Awake.
		UIPartsCreator.SetUISysFontText(_nickNameTrans , nickName);
	}
	
	public void UpdateNickNameRuby(string ruby)
	{
		UIPartsCreator.SetUISysFontText(transRuby, ruby);
	}

	public void UpdateLeaderSkill(string title)
	{
		if (_leaderSkill == null) {
			return;
		}
		
		I18n.LocalizableBase local = _leaderSkill.GetComponent<I18n.LocalizableBase>();
		local.SetTranslated(title);
	}
	
	public void UpdateLeaderSkillExplanation(string desc)
	{
		if (_leaderSkillExplanation == null) {
			return;
		}
		
		I18n.LocalizableBase local = _leaderSkillExplanation.GetComponent<I18n.LocalizableBase>();
		local.SetTranslated(desc);
	}
	

	
	public void UpdateLeaderSkillNone(string title)
	{
		if (_leaderSkillNone == null) {
			return;
		}
		
		I18n.LocalizableBase local = _leaderSkillNone.GetComponent<I18n.LocalizableBase>();
		local.SetTranslated(title);
	}
	
	public void UpdateSkillExplanation(string desc)
	{
		if (_skillExplanation == null) {
			return;
		}
		
		I18n.LocalizableBase local = _skillExplanation.GetComponent<I18n.LocalizableBase>();
		local.SetTranslated(desc);
	}
	
	public void UpdateSkill(string title, uint level)
	{
		if (_skillTrans == null) {
			return;
		}

		I18n.LocalizableBase local = _skillTrans.GetComponent<I18n.LocalizableBase> ();
		// A two-slot array is created only when there is none. An existing array is reused and its
		// first two entries overwritten, so it needs at least two slots. Example: title "Slash" at
		// level 3 gives the parameters {"Slash", "3"}.
		if (local.I18nParameters == null) {
			local.I18nParameters = new string[2];
		}

		local.I18nParameters[0] = title;
		local.I18nParameters[1] = level.ToString();
		local.UpdateTranslation();
	}
	
	/// <summary>
	/// ネームベルトのスプライトを更新
	/// </summary>
	/// <param name="characterData"></param>
	public void UpdateNameBelt(MasterCharacterData characterData) {
		
		if (transNameBelt != null && characterData != null) {

			UISprite nameSprite =transNameBelt.gameObject.GetComponent<UISprite>();
			
			if (nameSprite != null) {
			
				// weaponType's string form fills {0}. If it prints as "2", the sprite becomes
				// "pickup_character_belt2".
				string spriterName = string.Format( NAME_BELT_SPRITE_NAME_TEMPLATE ,characterData.weaponType.ToString());
				nameSprite.spriteName = spriterName;
			}
		}
	}
				
				

	
	/// <summary>
	/// Forwards the press to the stored handler with the stored thumbnail. CopyThumbailPressedEvent
	/// must have run first so that the handler is set.
	/// </summary>
	protected void OnPressedEvent(bool isDown, SimpleButton button) {
		
		onPressedHandler.Invoke(targetCharaThumb, isDown);
	}
	
	
	/// <summary>
	/// Later calls replace the stored thumbnail, the stored handler and the button's delegate.
	/// </summary>
	public void CopyThumbailPressedEvent(OnPressedThumbnailDelegate thumbPressedEvent, CharacterThumb characterThumbnail) {
		
		// 引数の情報を保持しておく
		targetCharaThumb = characterThumbnail;
		onPressedHandler = thumbPressedEvent;
		
		// 保存されたイベントの再登録を行う
		SetOnPressedEvent(new SimpleButton.OnPressHandler(OnPressedEvent));
	}
	
	
	protected void SetOnPressedEvent(SimpleButton.OnPressHandler onPressedEvent)
	{
		// The button's delegate is replaced rather than added to, so only the latest handler
		// fires.
		if ((transBackground != null) && transBackground.gameObject != null)
		{
			SimpleButton button = transBackground.gameObject.GetComponent<SimpleButton>();
			if (button != null)
			{
				button.OnPressDelegate = onPressedEvent;
			}
		}
	}
}

/*
 * Fills a friend popup's labels by finding children by path: points granted, the player's total
 * friend points, and the helper's leader character thumbnail, name, rank, leader skill, skill and
 * abilities. Each part is filled only if its path is found, so a prefab can leave parts out.
 */
using UnityEngine;
using SG2;

public class MissionFriendPopup : SimpleMessagePopup
{
	public GameObject thumbPrefab;
	public GameObject infoPrefab;


	[SerializeField]	protected Transform		transAbilityHeader;
	[SerializeField]	protected Transform		transAbilityNoneText;

	public void Setup(int friendPointsGrant, SG2.UserPublicProfileProxy helperProxy)
	{
		// Friend Points Granted & Info
		var friendPointsGrantLabelTrans = transform.Find("Point/Get/Value");
		var friendPointsInfoLabelTrans = transform.Find("Point/Total/Value");
		var helperInfoTrans = transform.Find("Helper");
		
		if(friendPointsGrantLabelTrans != null)
		{
			var friendPointsGrantLabel = friendPointsGrantLabelTrans.GetComponent<UILabel>();
			// "{0:#,0}" adds group separators and keeps at least one digit: 12345 becomes "12,345"
			// in a culture that uses commas, and 0 becomes "0".
			friendPointsGrantLabel.text		= string.Format("{0:#,0}", friendPointsGrant);
		}
		
		if(friendPointsInfoLabelTrans != null)
		{
			var userProxy = new SG2.UserProxy();
			if(userProxy != null)
			{
				var friendPointsInfoLabel = friendPointsInfoLabelTrans.GetComponent<UILabel>();
				friendPointsInfoLabel.text			= string.Format("{0:#,0}", userProxy.friendPoints);
			}
		}

		if(helperInfoTrans != null){
			var thumbTrans 	= helperInfoTrans.transform.Find("Thumbnail");
			var nameTrans 	= helperInfoTrans.transform.Find("Profile/Name");
			var rankTrans 	= helperInfoTrans.transform.Find("Profile/Rank");
			var skillLeaderNameTrans 	= helperInfoTrans.transform.Find("LeaderSkill/Name");
			var skillLeaderDescTrans 	= helperInfoTrans.transform.Find("LeaderSkill/Effect");
			var skillLeaderNoneTrans 	= helperInfoTrans.transform.Find("LeaderSkill/NameNone");
			
			var skillNameTrans	 	= helperInfoTrans.transform.Find("Skill/Name");
			var skillDescTrans 	= helperInfoTrans.transform.Find("Skill/Effect");
			if(thumbTrans != null){
				var charaThumbTrans = thumbTrans.transform.Find("CharacterThumb");
				var charaThumb = charaThumbTrans.GetComponent<CharacterThumb>();
				
				// Builds character data holding only the helper leader's id and level, with
				// experience set to zero, just to drive the thumbnail.
				var data = new UserCharacterData();
				data.characterId = helperProxy.Leader.characterId;
				data.level = helperProxy.Leader.level;
				data.experiencePoints = 0;
				charaThumb.LoadCharacter(new SG2.UserCharacterProxy(null,data,null), null, true, CharacterThumb.ParameterType.Level, false);
				
				// The thumbnail's button is turned off so pressing it does nothing here.
				charaThumb.button.enabled = false;
			}	
			
			if(nameTrans != null)
			{
				var l = nameTrans.GetComponent<I18n.LocalizableBase>();
				l.SetTranslated(helperProxy.nickName);
			}
			if(rankTrans != null)
			{
				var l = rankTrans.GetComponent<I18n.LocalizableBase>();
				l.SetTranslated(helperProxy.rank.ToString());
			}
			// With a leader skill, the name and effect are filled. Without one, only the none
			// label is set from a fixed key, and the name and effect labels keep their prefab
			// text.
			if(helperProxy.Leader.HasLeaderSkill)
			{
				if(skillLeaderNameTrans != null)
				{
					var l = skillLeaderNameTrans.GetComponent<I18n.LocalizableBase>();
					l.SetTranslated((string)helperProxy.Leader.leaderSkillName);
				}
				if(skillLeaderDescTrans != null)
				{
					var l = skillLeaderDescTrans.GetComponent<I18n.LocalizableBase>();
					l.SetTranslated(helperProxy.Leader.LeaderSkillExplanation);
				}	
			}else if(skillLeaderNoneTrans != null)
			{
				var l = skillLeaderNoneTrans.GetComponent<I18n.LocalizableBase>();
				l.i18nKey = "menu.character_info.not_leaderskill";
				l.UpdateTranslation();
			}

			if(skillNameTrans != null)
			{
				var l = skillNameTrans.GetComponent<I18n.LocalizableBase>();
				// An existing parameter array is reused and must have at least two slots: the
				// skill name goes in slot 0 and the skill level in slot 1.
				if(l.I18nParameters == null){l.I18nParameters = new string[2];}
				l.I18nParameters[0] = helperProxy.Leader.skillName.ToString();
				l.I18nParameters[1] = helperProxy.Leader.skillLevel.ToString();
				l.UpdateTranslation();
			}

			if(skillDescTrans != null)
			{
				var l = skillDescTrans.GetComponent<I18n.LocalizableBase>();
				l.SetTranslated(helperProxy.Leader.SkillExplanation);
			}

			// Ability icons are made only when both the header and none-text transforms are set in
			// the inspector.
			if( transAbilityHeader != null && transAbilityNoneText != null )
			{
				UIPartsCreator.Instance.CreateAbilityIcon( transAbilityHeader, helperProxy.Leader, null, transAbilityNoneText, true, true );
			}
		}
	}
}

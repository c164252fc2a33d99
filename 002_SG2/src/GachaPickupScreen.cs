/*
 * Shows the characters of one gacha pickup as a scrolling grid of rows. Tapping a thumbnail in a
 * row opens a character detail screen for that character. Load must run first: it stores the gacha
 * id, the gacha data and the pickup index, then calls the base setup. BuildCells fills each row
 * from a virtual character made from the pickup entry's level, skill level and luck, and adds
 * master character data when that table exists. OnThumbPressed disables the screen before it
 * pushes the detail screen.
 */
using System.Collections.Generic;
using UnityEngine;

public class GachaPickupScreen : SimpleListMenuScreen
{
	[SerializeField]
	protected GameObject pickUpCharaPrefab;

	[SerializeField]
	protected GameObject characterDetailPrefab;

	protected uint targetGachaId;

	protected SG2.MasterGachaData targetGachaData;

	protected int pickupIndex;

	/// <summary>
	/// Empty override, so setup happens only through Load, after the target fields are filled.
	/// </summary>
	public override void Instantiate()
	{
	}

	public override void PopContext()
	{
		base.PopContext();
	}

	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.gacha.pickup";
		localizedHeader.UpdateTranslation();
	}

	public void Load(uint gachaId, SG2.MasterGachaData gachaData, int pickupIndex)
	{
		targetGachaId = gachaId;
		targetGachaData = gachaData;
		this.pickupIndex = pickupIndex;
		Debug.Log("GachaPickupScreen Load:gachaId" + gachaId);
		// gachaData must not be null, because it is dereferenced here.
		Debug.Log("GachaPickupScreen Load:name" + gachaData.name);
		// Base setup runs only after targetGachaData and pickupIndex are set, since BuildCells
		// reads them.
		base.Instantiate();
	}

	protected override void InitializeGrid()
	{
		Debug.Log("GachaPickupScreen InitializeGrid");
		_grid.showScrollBars = UISimpleGrid.ShowCondition.WhenDragging;
		base.InitializeGrid();
	}

	/// <summary>
	/// Lazily yields one cell per entry of pickupCharacters[pickupIndex].value, so pickupIndex must
	/// be a valid index.
	/// </summary>
	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		Debug.Log("GachaPickupScreen BuildCells");
		Transform prefabTrans = pickUpCharaPrefab.transform;
		SG2.MasterCommonDefinitionsData commonDefinitions = SG2Instance.Master.Data.commonDefinitions;
		foreach (SG2.MasterPickupGachaCharacterData tmpPickupGachaChara in targetGachaData.pickupCharacters[pickupIndex].value)
		{
			SG2.MasterCharacterData tmpCharaData = null;
			// If the characters table is null, tmpCharaData stays null and the name and ruby
			// updates are skipped, but the rest of the row is still filled.
			if (SG2Instance.Master.Data.characters != null)
			{
				tmpCharaData = SG2Instance.Master.Data.characters[tmpPickupGachaChara.characterId];
			}
			SG2.UserCharacterProxy virtualProxy = SG2.UserCharacterProxy.CreateVirtualUserCharacterProxy(tmpPickupGachaChara.characterId, tmpPickupGachaChara.level, tmpPickupGachaChara.skillLevel, tmpPickupGachaChara.luck);
			GameObject go = NGUIUtils.InstantiateFarAway(pickUpCharaPrefab, t, prefabTrans);
			Transform trans = go.transform;
			UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
			GachaPickupCharaThumbRowContents row = go.GetComponent<GachaPickupCharaThumbRowContents>();
			row.SetThumb(virtualProxy, _grid);
			row.Thumb.OnPressDelegate = OnThumbPressed;
			row.CopyThumbailPressedEvent(OnThumbPressed, row.Thumb);
			if (tmpCharaData != null)
			{
				row.UpdateNameBelt(tmpCharaData);
				row.UpdateNickName(tmpCharaData.name);
				// For example, a ruby of "abc" is shown as "(abc)".
				row.UpdateNickNameRuby(string.Format("({0})", tmpCharaData.ruby));
			}
			row.SetAbilityIcon(virtualProxy, _grid, false, true);
			string leaderSkillTitle;
			string leaderSkillExplanation;
			string leaderSkillTitleNone;
			// Exactly one of the skill title or the "none" text is non-empty, so the row shows
			// either the leader skill or the no-leader-skill message.
			if (virtualProxy.HasLeaderSkill)
			{
				leaderSkillTitle = virtualProxy.leaderSkillName;
				leaderSkillExplanation = virtualProxy.LeaderSkillExplanation;
				leaderSkillTitleNone = string.Empty;
			}
			else
			{
				leaderSkillTitle = string.Empty;
				leaderSkillExplanation = string.Empty;
				leaderSkillTitleNone = I18nInstance.Translate("menu.character_info.not_leaderskill");
			}
			row.UpdateLeaderSkill(leaderSkillTitle);
			row.UpdateLeaderSkillExplanation(leaderSkillExplanation);
			row.UpdateLeaderSkillNone(leaderSkillTitleNone);
			row.UpdateSkill(virtualProxy.skillName, virtualProxy.skillLevel);
			row.UpdateSkillExplanation(virtualProxy.SkillExplanation);
			yield return cell;
		}
	}

	/// <summary>
	/// Returns the level of the first matching entry in targetGachaData.characters, or 1 when the
	/// list is null or has no match.
	/// </summary>
	protected uint GetCharacterDefaultLevel(uint targetCharacterId)
	{
		uint result = 1u;
		if (targetGachaData.characters != null)
		{
			foreach (SG2.MasterGachaCharacterData character in targetGachaData.characters)
			{
				if (character.characterId == targetCharacterId)
				{
					result = character.level;
					break;
				}
			}
		}
		return result;
	}

	protected void OnThumbPressed(CharacterThumb thumb, bool isDown)
	{
		// Acts only on release while enabled. Disabling first stops a second press from pushing
		// another detail screen. The callback casts to CharacterDetailSliderScreen, so
		// characterDetailPrefab must produce that type.
		if (base.enabled && !isDown)
		{
			base.enabled = false;
			ScreenController.Instance.PushScreen(characterDetailPrefab, delegate(SimpleScreen screen)
			{
				CharacterDetailSliderScreen characterDetailSliderScreen = (CharacterDetailSliderScreen)screen;
				characterDetailSliderScreen.LoadCharacter(thumb.Proxy, false);
			});
		}
	}
}

/*
 * Scrolling list of the player's friends built from a UserFriendListProxy created in Instantiate.
 * Cells are yielded lazily: one description cell first, then one row per friend, each filled with
 * leader thumbnail, name, rank, last play and skill texts. CalculateScroll sizes the scroll range
 * from the prefab heights and the friend count rather than from built cells. Row background and
 * thumbnail presses both lead to OnThumbPressed, which disables the screen and pushes a character
 * detail screen. Subclasses override OnFriendPressed and UpdateAction to give rows other actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I18n;
using SG2;

public class FriendsListScreen : SimpleListMenuScreen
{
	protected UserFriendListProxy _friends;
	public GameObject descriptionPrefab;
	public GameObject rowPrefab;
	public GameObject infoPrefab;

	protected bool _needsReload = true;

	public override void Instantiate()
	{
		// The proxy must exist before base.Instantiate, because grid setup and CalculateScroll
		// read _friends.All.
		_friends = new UserFriendListProxy();
		base.Instantiate();
	}

	protected override void InitializeGrid()
	{
		// Set before base.InitializeGrid runs, so the base sees it during setup.
		_delayBuildEnabled = true;
		base.InitializeGrid();
	}

	/// <summary>
	/// The range runs from minus the top margin to the bottom margin plus the description and rows.
	/// Example: margin.y 10, description 100, row 80, padding.y 4, three friends, margin.w 20 gives
	/// min -10 and max 20 + 100 + 84×3 = 372.
	/// </summary>
	protected override void CalculateScroll()
	{
		// Top
		var top = _grid.margin.y * -1;

		// Contents Height
		var topDescriptionHeight = 0.0f;
		if (descriptionPrefab != null) {
			var cell = descriptionPrefab.GetComponent<UISimpleGridCell>();
			topDescriptionHeight = cell.size.y;
			if (cell.stretch != null) {
				// A stretch child's y scale is added to the cell's base height, so stretched
				// prefabs count at full size.
				topDescriptionHeight += cell.stretch.gameObject.transform.localScale.y;
			}
		}
		var rowHeight = 0.0f;
		if (rowPrefab != null) {
			var rowCell = rowPrefab.GetComponent<UISimpleGridCell>();
			rowHeight = rowCell.size.y;
			if (rowCell.stretch != null) {
				rowHeight += rowCell.stretch.gameObject.transform.localScale.y;
			}
		}
		var listHeight = topDescriptionHeight + (rowHeight + _grid.padding.y) * _friends.All.Count;

		// Bottom
		var bottom = _grid.margin.w;

		var minScroll = new Vector2(0, Mathf.RoundToInt(top));
		var maxScroll = new Vector2(0, Mathf.RoundToInt(bottom + listHeight));
		_grid.useCalculateScroll = true;
		_grid.calculatedMinScroll = minScroll;
		_grid.calculatedMaxScroll = maxScroll;
	}

	protected override void BuildLocalizedHeader(LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.friends.list";
		localizedHeader.UpdateTranslation();
	}

	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		// The description is always the first cell, even when the list is empty.
		yield return CreateTopDescription(t);

		var prefabTrans = rowPrefab.transform;
		foreach (var friend in _friends.All) {
			// Every row is cloned from rowPrefab, passing the prefab's own transform.
			var go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);
			var cell = go.GetComponent<UISimpleGridCell>();
			var trans = go.transform;

			var row = go.GetComponent<FriendThumbRowContents>();
			row.SetThumb(friend.leader.characterId, friend.leader.level, friend.leader.skillLevel, _grid);
			row.UpdateNickName(friend.nickName);
			row.UpdateRank(friend.rank);
			row.UpdateLastPlay(friend.LastAccessAtRelative);
			row.SetAbilityIcon(friend.Leader, _grid, false, true, 0.0f);
			var leader = friend.Leader;
			string leaderSkillTitle;
			string leaderSkillExplanation;
			string leaderSkillTitleNone;
			// Exactly one of the title/explanation pair or the "no leader skill" text is
			// non-empty. The other labels get empty strings so a reused row shows nothing stale.
			if (leader.HasLeaderSkill) {
				leaderSkillTitle = (string)leader.leaderSkillName;
				leaderSkillExplanation = leader.LeaderSkillExplanation;
				leaderSkillTitleNone = string.Empty;
			} else {
				leaderSkillTitle = string.Empty;
				leaderSkillExplanation = string.Empty;
				leaderSkillTitleNone = I18nInstance.Translate("menu.character_info.not_leaderskill");
			}
			row.UpdateLeaderSkill(leaderSkillTitle);
			row.UpdateLeaderSkillExplanation(leaderSkillExplanation);
			row.UpdateLeaderSkillNone(leaderSkillTitleNone);
			row.UpdateSkill((string)leader.skillName, leader.skillLevel);
			row.UpdateSkillExplanation(leader.SkillExplanation);
			row.Thumb.OnPressDelegate = OnThumbPressed;

			// Virtual hook; subclasses change what a row tap does.
			UpdateAction(trans, friend.userId);

			yield return cell;
		}
	}

	protected UISimpleGridCell CreateTopDescription(Transform t)
	{
		var go = NGUIUtils.InstantiateFarAway(descriptionPrefab, t);
		var cell = go.GetComponent<UISimpleGridCell>();
		var label = go.transform.Find("Label");
		var sysLabel = label.GetComponent<UISysFontLabel>();
		// With friends, the count is formatted into the text; with zero friends a separate
		// empty-list message is used.
		if (_friends.All.Count > 0) {
			sysLabel.Text = I18nInstance.Translate("menu.screen.description.friends.list.format", new string[]{_friends.All.Count.ToString()});
		} else {
			sysLabel.Text = I18nInstance.Translate("menu.screen.description.friends.list.empty");
		}
		sysLabel.enabled = true;

		return cell;
	}

	protected virtual void UpdateAction(Transform trans, string friendUserId)
	{
		var bg = trans.Find("Background");
		var btn = bg.GetComponent<SimpleButton>();
		btn.Data = friendUserId;
		btn.OnPressDelegate = OnFriendPressed;
	}

	protected virtual void OnFriendPressed(bool isDown, SimpleButton button)
	{
		// The row is the button's parent; a press on the background is forwarded as if the
		// thumbnail had been tapped.
		var thumb = button.transform.parent.GetComponent<CharacterThumbRowContents>().Thumb;
		if (thumb != null) {
			OnThumbPressed(thumb, isDown);
		}
	}

	protected void OnThumbPressed(CharacterThumb thumb, bool isDown)
	{
		if (!enabled) return;
		if (isDown) return;

		// Disabled before pushing, so further taps do nothing until this screen is enabled again.
		enabled = false;
		ScreenController.Instance.PushScreen(
			infoPrefab,
			delegate(SimpleScreen screen) {
				var s = (CharacterDetailSliderScreen)screen;
				s.LoadCharacter(thumb.Proxy, false);
			}
		);
	}

	protected override void OnBackPressed(bool isDown, SimpleButton button)
	{
		if (!enabled) return;
		if (isDown) return;

		enabled = false;
		// Disabling first keeps a second back press from popping twice.
		ScreenController.Instance.PopScreen();
	}
}

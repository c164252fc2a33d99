/*
 * Builds the in-quest menu as a list screen. Depending on play mode it shows achievement list,
 * general options and forfeit rows, followed by a half-width back row. Each handler for these rows
 * disables the screen before acting so repeated presses are ignored. It then pushes a screen, pops
 * this one or opens the forfeit popup. The screen must be built through Load, since Load sets the
 * tutorial flag that decides whether forfeit appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class QuestMainMenuScreen : StandardListMenuScreen
{
	public GameObject optionPrefab;
	public GameObject achievementListPrefab;
	public GameObject miniRowPrefab;
	protected string _context = "quest.options";
	protected bool _isTutorial;
	public UIFont archievementMenuFont;

	/// <summary>
	/// Left empty so that building only happens through Load, after the tutorial flag is stored.
	/// </summary>
	public override void Instantiate()
	{
	}

	public void Load(bool isTutorial)
	{
		this._isTutorial = isTutorial;
		base.Instantiate();
	}

	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "quest.screen.header.main";
		localizedHeader.UpdateTranslation();
	}

	protected override string ListKey
	{
		get
		{
			return "quest";
		}
	}

	protected override StandardListMenuScreen.Menu[] BuildMenuListData()
	{
		List<StandardListMenuScreen.Menu> menus = new List<StandardListMenuScreen.Menu>();
		QuestController quest_controller = QuestController.Instance;
		// Achievements are listed in single play and for the room master in multiplayer. A
		// non-master member outside the tutorial sees only options and forfeit.
		bool can_watch_list = false;
		if (quest_controller.IsMultiplayer)
		{
			if (quest_controller.gameRoomManager.IsMaster)
			{
				can_watch_list = true;
			}
		}
		else
		{
			can_watch_list = true;
		}
		
		if (can_watch_list)
		{
			menus.Add(new StandardListMenuScreen.Menu(new SimpleListMenuScreen.OnPressHandler(this.OnAchievementListPressed), "main.achievement_list", null, null, null, null, null));
		}
		menus.Add(new StandardListMenuScreen.Menu(new SimpleListMenuScreen.OnPressHandler(this.OnOptionsPressed), "main.general_options", null, null, null, null, null));
		if (!this._isTutorial)
		{
			menus.Add(new StandardListMenuScreen.Menu(new SimpleListMenuScreen.OnPressHandler(this.OnForfeitPressed), "main.forfeit", null, null, null, null, null));
		}
		return menus.ToArray();
	}

	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		foreach (UISimpleGridCell cell in base.BuildCells(t))
		{
			yield return cell;
		}
		// The back row comes after every base row, so it is always last.
		yield return this.CreateBackMenu(t);
		yield break;
	}

	protected UISimpleGridCell CreateBackMenu(Transform t)
	{
		Transform prefabTransform = this.miniRowPrefab.transform;
		StandardListMenuScreen.Menu data = new StandardListMenuScreen.Menu(new SimpleListMenuScreen.OnPressHandler(this.OnBackPressed), "main.back", null, string.Empty, null, "icon_backTitle", null);
		GameObject cellObject = NGUIUtils.InstantiateFarAway(this.miniRowPrefab, t, prefabTransform);
		UISimpleGridCell cell = cellObject.GetComponent<UISimpleGridCell>();
		Transform cellTransform = cellObject.transform;
		this.UpdateTitle(cellTransform, data);
		this.UpdateIcon(cellTransform, data);
		SimpleButton sb = cellTransform.Find("Background").GetComponent<SimpleButton>();
		data.button = sb;
		sb.Data = data.data;
		if (data.onPressHandler != null)
		{
			this.UpdateAction(sb, data.onPressHandler);
		}
		data.OnCreate(cellObject);
		UIStretchEx stretch = cellTransform.Find("Background").GetComponent<UIStretchEx>();
		// Sets the back row's background to half relative width, then forces the stretch to apply
		// now.
		stretch.relativeSize.x = 0.5f;
		stretch.ForceUpdate();
		return cell;
	}

	protected override void UpdateTitle(Transform trans, string key, object[] prms)
	{
		LocalizedUILabelHelper lb = trans.Find("Title").GetComponent<LocalizedUILabelHelper>();
		// Only the achievement list title gets the alternate font, set before the base class
		// writes the text.
		if (key.Equals("main.achievement_list"))
		{
            lb.Label.font = archievementMenuFont;
		}
        base.UpdateTitle(trans, key, prms);
	}

	protected void OnOptionsPressed(SimpleButton button)
	{
		if (!base.enabled)
		{
			return;
		}
		// Disabling first makes further presses return early until something re-enables the
		// screen.
		base.enabled = false;
		ScreenController.Instance.PushScreen(this.optionPrefab, delegate(SimpleScreen screen)
		{
			GeneralOptionsScreen instance = (GeneralOptionsScreen)screen;
			instance.Load(this._context);
			instance.Show();
		});
	}

	protected void OnAchievementListPressed(SimpleButton button)
	{
		if (!base.enabled)
		{
			return;
		}
		base.enabled = false;
		ScreenController.Instance.PushScreen(this.achievementListPrefab, delegate(SimpleScreen screen)
		{
			// Once the pushed screen is ready, reads the current quest's dungeon, quest and
			// achievement condition state from the user data.
			SG2.UserCurrentQuestParticipationData quest_data = SG2Instance.User.Data.currentQuestParticipation;
			SG2.UserBattleAchievementConditionStateDataMap state_data = quest_data.battleStateData.battleAchievementData.conditionState;
			QuestAchievementMainScreen instance = (QuestAchievementMainScreen)screen;
			instance.Load(quest_data.request.dungeonId, quest_data.request.questId, state_data);
		});
	}

	protected void OnCharactersConfirmationPressed(SimpleButton button)
	{
	}

	protected void OnBackPressed(SimpleButton button)
	{
		if (!base.enabled)
		{
			return;
		}
		base.enabled = false;
		ScreenController.Instance.PopScreen(null);
	}

	protected void OnForfeitPressed(SimpleButton button)
	{
		if (!base.enabled)
		{
			return;
		}
		base.enabled = false;
		this.ShowForfeitConfirmationPopup();
	}

	protected void ShowForfeitConfirmationPopup()
	{
		string title_key = "quest_forfeit_confirmation_title";

		QuestController quest_controller = QuestController.Instance;
		// The popup text depends on role: single play, multiplayer room master or multiplayer
		// member.
		if (quest_controller.IsMultiplayer)
		{
			if (quest_controller.gameRoomManager.IsMaster)
			{
				title_key = "quest_forfeit_confirmation_multi_owner";
			}
			else
			{
				title_key = "quest_forfeit_confirmation_multi_member";
			}
		}

		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup(title_key, null);
		popup.SetupLeftButton("no_", delegate(bool isDown, SimpleButton button)
		{
			// Both buttons act on release and only while the popup is enabled; No closes the popup
			// and gives control back to this screen.
			if (isDown)
			{
				return;
			}
			if (popup.enabled)
			{
				popup.Close();
				base.enabled = true;
			}
		});
		popup.SetupRightButton("yes_", delegate(bool isDown, SimpleButton button)
		{
			if (isDown)
			{
				return;
			}
			if (popup.enabled)
			{
				// The popup is disabled rather than closed, so a second Yes release cannot call
				// Forfeit again; this screen stays disabled.
				popup.enabled = false;
				QuestController.Instance.Forfeit();
			}
		});
		popup.Show();
	}
}

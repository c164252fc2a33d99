/*
 * Builds the hunt-event dungeon screen. Instantiate finds the current hunt event, records its
 * dungeon id, event id and publish status in _detail, and picks banner textures from that status.
 * It downloads those textures and only then runs LazyInstantiate to size and fill the grid.
 * BuildCells yields a banner slider cell and, for Publishing or After events, a reward row wired
 * to the point-reward and trophy-exchange screens. Pressing the banner goes through the
 * OnWillSelectRow hook and a publish-status check before the quest selection screen is pushed. On
 * PopContext and after the term-end popup, the screen compares _detail with fresh data and
 * replaces itself if the event has changed.
 */
using SG2;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HuntDungeonSelectionScreen : SimpleListMenuScreen {
	public delegate void OnDidAddRowHandler ();
	public delegate bool OnWillSelectRowHandler (UserDungeonParticipationListProxy.DungeonParticipation	participation);
	public delegate bool OnWillSwitchModeHandler (uint type);

	/// <summary>
	/// Snapshot of the event taken in Instantiate; NeedsReloadScreen compares each of its three
	/// fields with fresh master data to decide whether to rebuild.
	/// </summary>
	protected class DungeonDetailInfo
	{
		public uint dungeonId;
		public uint dungeonEventId;
		public uint publishStatus;
	}

	protected const string huntURL = "http://hunt-info.example/hunt/";

	public	GameObject			rowPrefab;
	public	GameObject			normalModeButton;
	public	GameObject			bannerPrefab;
	public	GameObject			dungeonAchievementPrefab;
	public	GameObject			selectQuestPrefab;
	public	GameObject			rewordListPrefab;
	public	GameObject			exchangeListPrefab;
	public	float				minPaddingY;
	/// <summary>
	/// True only for Publishing or After status; it decides whether the reward row is built and
	/// whether its height counts in the padding and scroll sums.
	/// </summary>
	protected bool					_isPublished;
	/// <summary>
	/// Null when no current hunt event exists; the banner slider and reward row are loaded with it
	/// either way.
	/// </summary>
	protected UserDungeonParticipationListProxy.DungeonParticipation	_proxy;
	/// <summary>
	/// Optional veto hooks: when set and returning false, the selection or mode switch stops before
	/// any state changes.
	/// </summary>
	public	OnDidAddRowHandler	OnDidAddRow;
	public	OnWillSelectRowHandler	OnWillSelectRow;
	public	OnWillSwitchModeHandler	OnWillSwitchMode;
	protected	uint			_type = (uint)MasterDungeonProxy.DungeonType.Hunt;

	protected	SimpleButton		_changeNormalModeButton;

	protected string			_context = "hunt_dungeon_screen";
	protected List<BannerSlider.IBannerInfo>	_huntBannerInfo;
	protected HuntDungeonSelectionRow	_rewardDetailRow;
	protected HuntBannerSlider			_huntBannerslider;
	protected	DungeonDetailInfo	_detail;
	
	protected string GetBeforeResourceId()
	{
		return "dungeons/hunt/before.png";
	}
	
	protected string GetAfterResourceId()
	{
		return "dungeons/hunt/after.png";
	}
	
	protected string GetClosedResourceId()
	{
		return "dungeons/hunt/closed.png";
	}

	protected string GetDungeonResourceId(uint dungeonId, uint bannerIndex)
	{
		return string.Format("dungeons/hunt/{0}/{1}.png", dungeonId, bannerIndex);
	}
	
	protected string GetDungeonBeforeResourceId(uint dungeonId)
	{
		return string.Format("dungeons/hunt/{0}/before.png", dungeonId);
	}
	
	protected string GetDungeonAfterResourceId(uint dungeonId)
	{
		return string.Format("dungeons/hunt/{0}/after.png", dungeonId);
	}
	
	/// <summary>
	/// For dungeon 12, event 3 and banner 2 this gives "dungeons/hunt/12/3/2.png";
	/// CreateBannerResourceList probes these indices from 1 upward.
	/// </summary>
	protected string GetDungeonEventResourceId(uint dungeonId, uint dungeonEventId, uint bannerIndex)
	{
		return string.Format("dungeons/hunt/{0}/{1}/{2}.png", dungeonId, dungeonEventId, bannerIndex);
	}

	/// <summary>
	/// Runs when the screen is shown again. If the current event no longer matches _detail, it
	/// hides the slider and asks the controller to replace this screen with itself. Otherwise it
	/// reloads the slider, rebinds its buttons and refreshes the row's score.
	/// </summary>
	public override void PopContext()
	{
		base.PopContext();

		if (NeedsReloadScreen())
		{
			NGUIUtils.SetActiveDownwards(_huntBannerslider.gameObject, false);
			ScreenController.Instance.PushAndReplaceScreenWithSelf(this);
		}
		else
		{
			if (_huntBannerslider != null)
			{
				_huntBannerslider.Load (_proxy);
				UpdateAction ();
			}
			if (_rewardDetailRow != null)
			{
				_rewardDetailRow.UpdateUserHuntScore();
			}
		}
	}

	/// <summary>
	/// The base Instantiate is deferred to LazyInstantiate, which runs only once the banner
	/// textures chosen here have been downloaded.
	/// </summary>
	public override void Instantiate()
	{
		_type = (uint)MasterDungeonProxy.DungeonType.Hunt;

		_detail = new DungeonDetailInfo();
		// With no current event, _detail keeps zeros and the OutSide branch of
		// CreateBannerResourceList decides the banners.
		UserDungeonParticipationListProxy proxyNew = new UserDungeonParticipationListProxy(_type, tutorialCheckOnly:false);
		_proxy = proxyNew.GetCurrentPublishHuntEvent();
		MasterDungeonProxy masterProxy = null;
		if (_proxy != null)
		{
			masterProxy = _proxy.proxy;
			_detail.dungeonId = masterProxy.DungeonId;
			_detail.dungeonEventId = masterProxy.CurrentEventId;
			_detail.publishStatus = masterProxy.GetPublishStatus();
		}
		_isPublished = IsDungeonPublished ();

		List<string> resourceIds = new List<string>(4);
		_huntBannerInfo = CreateBannerResourceList(_detail);

		foreach (BannerSlider.IBannerInfo bannerInfo in _huntBannerInfo)
		{
		    resourceIds.Add(bannerInfo.TextureResourceId);
		}
		
		// The callback ignores resourceError, so layout goes ahead even if a download failed; the
		// popup is closed first when one was shown.
		ScreenController.Instance.DownloadResourcesWithPopup(resourceIds,
		 	true,
		 	true,
		 	(resourceError, downloadStates, popup) => {
				if (popup != null)
				{
					popup.Close();
				}
				
				LazyInstantiate();
			}
		);
	}

	/// <summary>
	/// Splits the grid's free height into cellCount+1 equal gaps: above, between and below the
	/// cells. Example: area height 800, margins 20 and 20, banner 400, published row 200 gives
	/// 800-40-600 = 160, floor(160/3) = 53, raised to minPaddingY if smaller. That gap is added to
	/// the top margin and also used as the spacing between cells.
	/// </summary>
	protected void LazyInstantiate()
	{
		base.Instantiate ();

		_grid.Initialize();

		Vector2 cellUsedSize = Vector2.zero;

		int cellCount = 0;

		if (bannerPrefab != null)
		{
			cellUsedSize.y += bannerPrefab.GetComponent<UISimpleGridCell>().size.y;
			cellCount++;
		}

		if (rowPrefab != null && _isPublished)
		{
			cellUsedSize.y += rowPrefab.GetComponent<UISimpleGridCell>().size.y;
			cellCount++;
		}

		Vector2 padding = _grid.Area;
		padding -= new Vector2(0, _grid.margin.y + _grid.margin.w);
		padding -= cellUsedSize;
		Vector2 paddingTmp = Vector2.zero;
		paddingTmp.y = Mathf.Floor(padding.y / (cellCount+1));
		paddingTmp.y = Mathf.Max(paddingTmp.y, minPaddingY);
		_grid.margin.y += paddingTmp.y;
		_grid.padding = paddingTmp;
		
		// Because the InitializeGrid override is empty, this explicit base call is what builds the
		// cells, and it comes after the padding has been set.
		base.InitializeGrid();
		
		// UpdateAction dereferences _huntBannerslider, so it must run after CreateBanner has built
		// the banner cell.
		UpdateAction ();
	}
		
	/// <summary>
	/// Left empty so that any virtual InitializeGrid call does nothing; LazyInstantiate builds the
	/// grid itself through the base method.
	/// </summary>
	protected override void InitializeGrid()
	{
	}

	/// <summary>
	/// Shows the normal-mode button and binds the SimpleButton on its "Background" child to
	/// OnSwitchModePressed.
	/// </summary>
	protected override void InitializeActions()
	{
		base.InitializeActions();

		NGUIUtils.SetActiveDownwards(normalModeButton, true);		

		GameObject button = normalModeButton.transform.Find("Background").gameObject;
		_changeNormalModeButton = button.GetComponent<SimpleButton>();
		_changeNormalModeButton.OnPressDelegate = OnSwitchModePressed;
		_changeNormalModeButton.enabled = true;
	}	
	
	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.quest.dungeon_selection_hunt";
		localizedHeader.UpdateTranslation();
	}

	/// <summary>
	/// Scroll bounds come from prefab sizes, not from the instantiated cells. Each cell's stretch
	/// localScale.y is added to its height. Example: top margin 73, bottom margin 20, banner 400
	/// without stretch, row 200 gives a min scroll of -73 and a max of 620.
	/// </summary>
	protected override void CalculateScroll()
	{
		float scrollY = _grid.margin.y * -1;

		float cellHeight = 0;

		UISimpleGridCell cell = null;

		if (bannerPrefab != null)
		{
			cell = bannerPrefab.GetComponent<UISimpleGridCell>();
			cellHeight += cell.size.y;

			if (cell.stretch != null)
			{
				cellHeight += cell.stretch.gameObject.transform.localScale.y;
			}
		}

		if (rowPrefab != null && _isPublished)
		{
			cell = rowPrefab.GetComponent<UISimpleGridCell>();
			cellHeight += cell.size.y;

			if (cell.stretch != null)
			{
				cellHeight += cell.stretch.gameObject.transform.localScale.y;
			}
		}

		float scrollYMax = _grid.margin.w + cellHeight;

		Vector2 minScroll = new Vector2(0, Mathf.RoundToInt(scrollY));
		Vector2 maxScroll = new Vector2(0, Mathf.RoundToInt(scrollYMax));

		_grid.useCalculateScroll = true;
		_grid.calculatedMinScroll = minScroll;
		_grid.calculatedMaxScroll = maxScroll;
	}

	/// <summary>
	/// The banner is always the first cell; the reward row follows only when _isPublished. The
	/// row's reward and exchange buttons are wired here.
	/// </summary>
	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		yield return CreateBanner(t);

		if (!_isPublished)
			yield break;

		Transform prefabTrans = rowPrefab.transform;
		GameObject go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);
		UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
		_rewardDetailRow = go.GetComponent<HuntDungeonSelectionRow>();
		_rewardDetailRow.Load(_proxy);
		
		_rewardDetailRow.rewardListButton.OnPressDelegate = OnPressRewordButton;
		_rewardDetailRow.exchangeListButton.OnPressDelegate = OnPressExchangerButton;
		yield return cell;
	}
	
	/// <summary>
	/// Lazy loading starts off. Either the first drag turns it on, or DelayedEnableLazyLoad turns
	/// it on after 0.5 seconds, whichever comes first.
	/// </summary>
	protected UISimpleGridCell CreateBanner(Transform t)
	{
		Transform prefabTrans = bannerPrefab.transform;
		GameObject go = NGUIUtils.Instantiate(bannerPrefab, t, prefabTrans);
		_huntBannerslider = go.GetComponent<HuntBannerSlider>();
		_huntBannerslider.Load(_proxy);
		
		_huntBannerslider.AllowLazyLoad = false;
		_huntBannerslider.OnWillDrag += () =>
		{
			_huntBannerslider.AllowLazyLoad = true;
		};
		_huntBannerslider.LoadBanners(_huntBannerInfo);
		UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
		StartCoroutine(DelayedEnableLazyLoad());
		return cell;
	}

	/// <summary>
	/// Acts on release only, and only while the screen is enabled; the screen stays disabled until
	/// something re-enables it after the push.
	/// </summary>
	protected void OnPressRewordButton(bool isDown, SimpleButton button)
	{
		if (enabled && !isDown)
		{
			// Point rewards and trophy exchange stay open after the event ends (After),
			// unlike starting quests.
			if (!OnPressExchangePublishingCheck(_proxy))
			{
				return;
			}

			enabled = false;
			ScreenController.Instance.PushScreen(rewordListPrefab, screen => {
				HuntPointRewardScreen rewardScreen = screen as HuntPointRewardScreen;
				rewardScreen.Load(_proxy.proxy.DungeonId);
			});
		}
	}

	protected void OnPressExchangerButton(bool isDown, SimpleButton button)
	{
		if (enabled && !isDown)
		{
			if (!OnPressExchangePublishingCheck(_proxy))
			{
				return;
			}
			
			enabled = false;
			ScreenController.Instance.PushScreen(exchangeListPrefab, screen => {
				HuntTrophyExchangeScreen rewardScreen = screen as HuntTrophyExchangeScreen;
				rewardScreen.Load(_proxy.proxy.DungeonId);
			});
		}
	}

	protected void OnSwitchModePressed(bool isDown, SimpleButton button)
	{
		if (enabled && !isDown)
		{
			SwitchMode();
		}
	}

	/// <summary>
	/// Public and callable directly, so it checks enabled again. The OnWillSwitchMode hook can
	/// cancel before the normal-dungeon quest screen is requested.
	/// </summary>
	public void SwitchMode()
	{
		if (!enabled)
			return;

		if (OnWillSwitchMode != null && !OnWillSwitchMode(_type))
			return;

		enabled = false;
		MenuController.Instance.ShowQuestScreenFromDungeonType((uint)MasterDungeonProxy.DungeonType.Normal, forceShow:false, autoDungeonSelect:false, dungeonId:0, forceSelect:false);
	}
	
	/// <summary>
	/// Looks up the participation by id and ignores cleared dungeons unless force is set. Each of
	/// these gates returns silently: the veto hook, the publishing check, a disabled screen and an
	/// unknown id.
	/// </summary>
	public void SelectDungeon(uint dungeonId, bool force=false)
	{
		UserDungeonParticipationListProxy.DungeonParticipation participation = MissionUtils.GetDungeonParticipationFromDungeonId(dungeonId);
		if ( enabled && participation != null )
		{
			if (force || participation.clearState != UserDungeonParticipationListProxy.ClearState.Cleared)
			{
				if (OnWillSelectRow != null && !OnWillSelectRow(participation))
				{
					return;
				}
				if (!OnPressPublishingCheck(participation))
				{
					return;
				}
				SelectDungeonAnalytics(participation);
				enabled = false;
				ScreenController.Instance.PushScreen(selectQuestPrefab, screen => {
					QuestSelectionScreen selectScreen = screen as QuestSelectionScreen;
					selectScreen.LoadQuests(participation);
				});
			}
		}
	}	
	/// <summary>
	/// Skips the switch if the slider is gone or disabled by the time the delay ends.
	/// </summary>
	protected IEnumerator DelayedEnableLazyLoad()
	{
		yield return new WaitForSeconds(.5f);
		
		if (_huntBannerslider != null && _huntBannerslider.enabled)
		{
			_huntBannerslider.AllowLazyLoad = true;
		}
	}

	/// <summary>
	/// Returns one banner for Before, After and OutSide. Before and After use the dungeon-specific
	/// image when it exists and fall back to the generic one. For Publishing it probes indices 1,
	/// 2, … and stops at the first missing id; event-specific images are used only if banner 1 of
	/// the event exists. Example: if 5/2/1 and 5/2/2 exist, both are listed and probing stops at 3.
	/// A status outside these cases, or Publishing with no banner 1, yields an empty list.
	/// </summary>
	protected List<BannerSlider.IBannerInfo> CreateBannerResourceList(DungeonDetailInfo detail)
	{
		List<string> resourceList = new List<string>();

		uint dungeonId = 0;
		uint publishStatus = 0;
		if (detail != null)
		{
			dungeonId = detail.dungeonId;
			publishStatus = detail.publishStatus;
		}
		switch (publishStatus)
		{
		case (uint)MasterDungeonProxy.PublishStatus.Before:
		{
			string resourceKey = GetDungeonBeforeResourceId(dungeonId);
			if (!HasBannerResource(resourceKey))
			{
				resourceKey = GetBeforeResourceId();
			}
			resourceList.Add(resourceKey);
		}
			break;
		case (uint)MasterDungeonProxy.PublishStatus.Publishing:
		{
			uint dungeonEventId = detail.dungeonEventId;
			uint bannerIndex = 0;
			string resourceKey = string.Empty;

			bool isEventMode = HasBannerResource(GetDungeonEventResourceId(dungeonId, dungeonEventId, 1));

			while (true)
			{
				bannerIndex++;
				resourceKey = isEventMode ? GetDungeonEventResourceId(dungeonId, dungeonEventId, bannerIndex) : GetDungeonResourceId(dungeonId, bannerIndex);
				if (!HasBannerResource(resourceKey))
				{
					break;
				}
				resourceList.Add(resourceKey);
			}
		}
			break;
		case (uint)MasterDungeonProxy.PublishStatus.After:
		{
			string resourceKey = GetDungeonAfterResourceId(dungeonId);
			if (!HasBannerResource(resourceKey))
			{
				resourceKey = GetAfterResourceId();
			}
			resourceList.Add(resourceKey);
		}
			break;
		case (uint)MasterDungeonProxy.PublishStatus.OutSide:
		{
			resourceList.Add(GetClosedResourceId());
		}
			break;
		}

		List<BannerSlider.IBannerInfo> bannerResourceInfoList = new List<BannerSlider.IBannerInfo>(4);
		foreach (string resource in resourceList)
		{
			bannerResourceInfoList.Add(new HuntBannerInfo(resource));
		}
		return bannerResourceInfoList;
	}

	/// <summary>
	/// Valid means the client resource catalogue knows the id; this does not say the file is
	/// downloaded.
	/// </summary>
	protected bool HasBannerResource(string resourceId)
	{
		return SG2Instance.ClientResource.IsValidResourceId(resourceId);
	}

	/// <summary>
	/// Same flow as SelectDungeon, but for _proxy and without the cleared-state filter.
	/// </summary>
	protected void OnDungeonPressed()
	{
		if (OnWillSelectRow != null && !OnWillSelectRow(_proxy))
		{
			return;
		}
		if (!OnPressPublishingCheck(_proxy))
		{
			return;
		}
		SelectDungeonAnalytics(_proxy);
		enabled = false;
		ScreenController.Instance.PushScreen(selectQuestPrefab, screen => {
			QuestSelectionScreen selectScreen = screen as QuestSelectionScreen;
			selectScreen.LoadQuests(_proxy);
		});
	}

	/// <summary>
	/// Binds the quest button and texture taps to OnDungeonPressed, and the detail button to the
	/// event web view. It runs after LazyInstantiate and on each PopContext without a reload.
	/// </summary>
	protected void UpdateAction()
	{		
		_huntBannerslider.questButton.OnPressDelegate = (isDown, button) => {
			if (!isDown && enabled)
			{
				OnDungeonPressed();
			}
		};
		
		_huntBannerslider.OnDidPressTexture += bannerInfo => {
			if (enabled)
			{
				OnDungeonPressed();
			}
		};
		
		_huntBannerslider.detailButton.OnPressDelegate = OpenWebViewWithHuntEventDetail;
	}

	/// <summary>
	/// Appends the dungeon and event ids to the standard query string, e.g.
	/// "&amp;dungeonId=5&amp;eventId=2". The screen stays disabled until the popup's close callback
	/// sets enabled back to true.
	/// </summary>
	protected void OpenWebViewWithHuntEventDetail(bool isDown, SimpleButton button)
	{
		if (!isDown && enabled)
		{
			string queryParameter = WebViewUtils.GetStandardQueryParameters() + string.Format("&dungeonId={0}&eventId={1}", _proxy.proxy.DungeonId, _proxy.proxy.CurrentEventId);

			string lableKey = "popup.main.loading_gacha_details";

			enabled = false;
			ScreenController.Instance.ShowAlertPopup(huntURL + queryParameter, lableKey, _context, () => enabled = true);
		}
	}

	protected bool IsDungeonPublished()
	{
		if ((_proxy != null) && (_proxy.proxy != null))
		{
			uint status = _proxy.proxy.GetPublishStatus();
			if ((status == (uint)MasterDungeonProxy.PublishStatus.Publishing) || (status == (uint)MasterDungeonProxy.PublishStatus.After))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns true whenever no current hunt event is found now, even if none existed when _detail
	/// was filled. Otherwise it returns true if the dungeon id, event id or publish status differs
	/// from _detail.
	/// </summary>
	protected bool NeedsReloadScreen()
	{
		UserDungeonParticipationListProxy proxyNew = new UserDungeonParticipationListProxy(_type, tutorialCheckOnly:false);
		UserDungeonParticipationListProxy.DungeonParticipation proxyCurrent = proxyNew.GetCurrentPublishHuntEvent();
		MasterDungeonProxy masterProxy = null;
		if(proxyCurrent != null)
		{
			masterProxy = proxyCurrent.proxy;
		}
		if ((_detail == null) 
		   || (masterProxy == null) 
		   || (_detail.dungeonId != masterProxy.DungeonId) 
		   || (_detail.dungeonEventId != masterProxy.CurrentEventId) 
		   || (_detail.publishStatus != masterProxy.GetPublishStatus()) )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Both checks read _proxy, not the participation argument. The exchange check accepts
	/// Publishing and After; the quest check accepts only Publishing. A term-end popup
	/// appears only for the statuses listed.
	/// </summary>
	protected bool OnPressExchangePublishingCheck(UserDungeonParticipationListProxy.DungeonParticipation participation)
	{
		if ((_proxy == null) || (_proxy.proxy == null))
		{
			return false;
		}

		uint status = _proxy.proxy.GetPublishStatus();
		if ( (status == (uint)MasterDungeonProxy.PublishStatus.Publishing) 
		    || (status == (uint)MasterDungeonProxy.PublishStatus.After) )
		{
			return true;
		}
		if (status == (uint)MasterDungeonProxy.PublishStatus.OutSide)
		{
			HuntMissionTermEndPopup();
		}
		
		return false;
	}

	protected bool OnPressPublishingCheck(UserDungeonParticipationListProxy.DungeonParticipation participation)
	{
		if ((_proxy == null) || (_proxy.proxy == null))
		{
			return false;
		}
		
		uint status = _proxy.proxy.GetPublishStatus();
		if (status == (uint)MasterDungeonProxy.PublishStatus.Publishing)
		{
			return true;
		}
		if ( (status == (uint)MasterDungeonProxy.PublishStatus.After) 
		    || (status == (uint)MasterDungeonProxy.PublishStatus.OutSide) )
		{
			HuntMissionTermEndPopup();
		}
		
		return false;
	}

	/// <summary>
	/// The OK button closes the popup, then either replaces the screen when the event data has
	/// changed or re-enables the screen.
	/// </summary>
	protected void HuntMissionTermEndPopup()
	{
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup("hunt_quest_term_end", "hunt_quest_term_end", null, null);
		popup.SetupMiddleButton("ok", (isDown, popupButton) => {
			if (!isDown && popup.enabled)
			{
				popup.Close();
				
				if (NeedsReloadScreen())
				{
					NGUIUtils.SetActiveDownwards(_huntBannerslider.gameObject, false);
					ScreenController.Instance.PushAndReplaceScreenWithSelf(this);
				}
				else
				{
					enabled = true;
				}
			}
		});
		popup.Show();
	}

	/// <summary>
	/// In the tutorial the event name embeds the dungeon id, e.g. "tutorial_dungeon_7.select".
	/// Otherwise user segmentation is added first and dungeon_id is set afterwards.
	/// </summary>
	protected void SelectDungeonAnalytics(UserDungeonParticipationListProxy.DungeonParticipation participation)
	{
		uint dungeonId = participation.proxy.DungeonId;
		
		Dictionary<string, string> segmentation = new Dictionary<string, string>();
		segmentation["clear_state"] = participation.clearState.ToString();
		
		if (MenuController.IsTutorialEnabled)
		{
			CountlyManager.Emit("tutorial_dungeon_" + dungeonId + ".select", 1, segmentation);
		}
		else
		{
			SG2Instance.AddUserSegmentation(segmentation);
			segmentation["dungeon_id"] = dungeonId.ToString();
			
			CountlyManager.Emit("dungeon.select", 1, segmentation);
		}
	}
}

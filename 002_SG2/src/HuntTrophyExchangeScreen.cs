/*
 * Lists the trophy exchanges for one dungeon and performs an exchange when the user confirms it.
 * Load builds the master exchange list and runs UpdateProxy, which reads the user's trophies and
 * copies each reward's past exchange count from the user's history, and then runs the base build.
 * InitializeGrid sizes the frame and creates _trophyRows. BuildCells fills _trophyRows so that
 * each exchange proxy maps to its row. Pressing a row opens a popup, and confirming it checks
 * trophies and the character limit before ExecuteExchange calls the API. On success a message
 * popup leads to UpdateRows, which refreshes data in place. If the user's hunt dungeon is no
 * longer this one, PublishExpired sends the user back to the hunt quest screen.
 */
using System.Collections;
using System.Collections.Generic;
using SG2;
using UnityEngine;

public class HuntTrophyExchangeScreen : SimpleListMenuScreen {

	// Instance Fields (external)
	protected uint _dungeonId = 0;
	public float marginTop = 0f;
	public float frameMarginBottom = 0f;
	public GameObject framePrefab;
	public GameObject headerPrefab;
	public GameObject rowPrefab;

	// Instance Fields (internal)
	protected UISprite _background;
	protected uint _trophies = 0;
	protected SG2.UserProxy _userProxy;
	protected SG2.MasterDungeonProxy _dungeonProxy;
	protected LocalizedUILabelHelper _havePoint;
	protected SG2.MasterHuntTrophyExchangeListProxy _exchangeListProxy;
	public GameObject trophyExchangePopupPrefab;
	protected HuntTrophyExchangePopup _trophyExchangePopup;
	/// <summary>
	/// Filled by BuildCells and read by UpdateRows. Dictionary.Add throws if the same exchange
	/// proxy appears twice.
	/// </summary>
	protected Dictionary<SG2.MasterHuntTrophyExchangeProxy, HuntTrophyExchangeRow> _trophyRows;

	// Local Methods
	protected override void BuildLocalizedHeader (I18n.LocalizableBase localizedHeader) {
		localizedHeader.i18nKey = "menu.reward_list.header.hunt_exchange";
		localizedHeader.UpdateTranslation();
	}

	// Override to do nothing since initialization has to be delayed on load
	public override void Instantiate () {
		// Purposefully do nothing
	}

	protected override void InitializeGrid () {
		_grid.margin.y = marginTop;
		_delayBuildEnabled = true;
		_grid.Initialize();

		// Calc size
		float frameHeight = 0f;
		// Frame height is the header height, plus the row height times the exchange count, plus
		// the bottom margin; for example 100 + 80 * 4 + 20 = 440.
		int RowCount = _exchangeListProxy.All.Count;
		frameHeight += headerPrefab.GetComponent<UISimpleGridCell>().GetSize(false).y;
		frameHeight += rowPrefab.GetComponent<UISimpleGridCell>().GetSize(false).y * RowCount;
		frameHeight += frameMarginBottom;
		
		// Instantiate Frame
		CreateFrame(_grid.transform, frameHeight);
		// Created here, with the row count as its capacity, so that it exists before BuildCells
		// adds to it.
		_trophyRows = new Dictionary<SG2.MasterHuntTrophyExchangeProxy, HuntTrophyExchangeRow>(RowCount);
		
		base.InitializeGrid();
	}

	public void Load (uint dungeonId) {
		_dungeonId = dungeonId;
		_dungeonProxy = new SG2.MasterDungeonProxy(_dungeonId);
		_exchangeListProxy = new SG2.MasterHuntTrophyExchangeListProxy(_dungeonProxy.trophyExchange);
		
		// The result is not checked here, so the list is built either way; the expired path is
		// taken only from UpdateRows.
		UpdateProxy();

		// delegate and run base build
		base.Instantiate();
	}

	protected override void CalculateScroll() {
		float minScroll = _grid.margin.y * -1f;
		float prefabMaxScroll = _grid.margin.w;

		// calc world scroll
		// Important: sum of cell height need + padding.y (except fisrt cell)
		// bottom & top: get height from cell prefab has UIStretch component
		float startY = 0f;
		float endY = 0f;
		UISimpleGridCell cellTemp = null;

		// Title Row + Tdab
		if(headerPrefab != null) {
			cellTemp = headerPrefab.GetComponent<UISimpleGridCell>();

			// Height(before stretch) + stretch
			startY = startY + cellTemp.size.y;
			if(cellTemp.stretch != null) {
				startY = startY + cellTemp.stretch.gameObject.transform.localScale.y;
			}
		}

		// TrophyExchangeInfoRow
		if(rowPrefab != null) {
			cellTemp = rowPrefab.GetComponent<UISimpleGridCell>();
			
			// Height(before stretch) + stretch
			endY = endY + cellTemp.size.y;
			if(cellTemp.stretch != null) {
				endY = endY + cellTemp.stretch.gameObject.transform.localScale.y;
			}
		}
		// Same formula as the point reward screen: each row adds its height plus padding, then the
		// header, one more padding and the bottom margin are added.
		float worldMaxScroll = (endY + _grid.padding.y) * _exchangeListProxy.All.Count + startY + _grid.padding.y + frameMarginBottom;

		Vector2 minWorldScroll = new Vector2(0f, Mathf.RoundToInt(minScroll));
		Vector2 maxWorldScroll = new Vector2(0f, Mathf.RoundToInt(prefabMaxScroll + worldMaxScroll));

		this._grid.useCalculateScroll = true;
		this._grid.calculatedMinScroll = minWorldScroll;
		this._grid.calculatedMaxScroll = maxWorldScroll;
	}

	protected override IEnumerable<UISimpleGridCell> BuildCells (Transform t) {
		yield return CreateHeader(t);

		foreach(MasterHuntTrophyExchangeProxy exchangeRewardProxy in _exchangeListProxy.All) {
			Transform prefabTrans = rowPrefab.transform;
			GameObject go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);			
			UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
			HuntTrophyExchangeRow row = go.GetComponent<HuntTrophyExchangeRow>();
			// OnPressExchange casts the pressed button's Data to the exchange proxy, so Setup has
			// to put the proxy on the button.
			row.Setup(exchangeRewardProxy, OnPressExchange);

			// The row is kept by its proxy so that UpdateRows can re-run Setup on it without
			// rebuilding the list.
			_trophyRows.Add(exchangeRewardProxy, row);
			AddCell(go);

			yield return cell;
		}
	}

	protected bool UpdateProxy () {
		_userProxy = new SG2.UserProxy();

		// 受注中のダンジョン(不正なデータの場合は終了しているのと等しい)
		if (_userProxy.HuntDungeonId != _dungeonId) {
			// If the user's current hunt dungeon is another one, trophies and exchange counts are
			// left as they were.
			return false;
		}

		_trophies = _userProxy.GetHuntTrophies(_dungeonId);

		// User交換履歴Proxyを利用した交換実施回数確認
		foreach (MasterHuntTrophyExchangeProxy exchangeProxy in _exchangeListProxy.All) {
			UserHuntTrophyExchangeHistoryData data =_userProxy.GetHuntTrophyExchangeHistoryData(exchangeProxy.RewardId);
			// Rewards with no history keep their current LastTimes value.
			if (data == null) continue;

			// 交換済み数を合わせる
			exchangeProxy.LastTimes = data.count;
		}

		return true;
	}

	protected void UpdateRows() {
		if (!UpdateProxy()) {
			PublishExpired();
			return;
		}

		// Relies on CreateHeader having set _havePoint and its one parameter slot, so this only
		// works after the grid was built.
		_havePoint.I18nParameters[0] = _trophies;
		_havePoint.UpdateTranslation();

		MasterHuntTrophyExchangeProxy rewardProxy = null;
		HuntTrophyExchangeRow row = null;
		foreach (KeyValuePair<SG2.MasterHuntTrophyExchangeProxy, HuntTrophyExchangeRow> pair in _trophyRows) {

			rewardProxy = pair.Key;
			row = pair.Value;

			// Update if the data has changed
			if (row.RemainingTimes != rewardProxy.RemainingTimes) {
				row.Setup(rewardProxy, OnPressExchange);
			}
		}
	}

	protected void CreateFrame (Transform t, float frameHeight) {
		Transform prefabTrans = framePrefab.transform;
		GameObject go = NGUIUtils.Instantiate(framePrefab, t, prefabTrans);
		UIStretchEx uiStrecth = go.GetComponent<UIStretchEx>();
		uiStrecth.pixelOffset.y = frameHeight;

		_background = go.GetComponent<UISprite>();
	}

	protected UISimpleGridCell CreateHeader(Transform t) {
		Transform prefabTrans = headerPrefab.transform;
		GameObject go = NGUIUtils.Instantiate(headerPrefab, t, prefabTrans);
		UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();

		Transform havePointTrans = go.transform.Find("HaveHuntPoint/Value");
		_havePoint = havePointTrans.GetComponent<LocalizedUILabelHelper>();
		
		if(_havePoint.I18nParameters == null) {
			_havePoint.I18nParameters = new object[1];
		}

		_havePoint.I18nParameters[0] = _trophies;
		_havePoint.UpdateTranslation();


		AddCell(go);

		return cell;
	}

	protected void AddCell(GameObject go) {
		UIAnchorEx anchorEx = go.GetComponent<UIAnchorEx>();
		anchorEx.widgetContainer = _background;
		anchorEx.ForceUpdate();
	}

	protected void OnPressExchange(bool isDown, SimpleButton button) {
		// Acts only on release, and ignores the press while the screen is disabled.
		if(isDown || !enabled) {
			return;
		}

		MasterHuntTrophyExchangeProxy proxy = (MasterHuntTrophyExchangeProxy)button.Data;
		_trophyExchangePopup = (HuntTrophyExchangePopup)ScreenController.Instance.CreateTopPopup(trophyExchangePopupPrefab, true);
		_trophyExchangePopup.Setup(proxy);
		_trophyExchangePopup.SetupRightButton("exchange", delegate(bool isDown2, SimpleButton button2) {
			if(isDown2 || !_trophyExchangePopup.enabled) {
				return;
			}

			_trophyExchangePopup.Close();

			// Uses the trophies held right now, not the cached _trophies. Example: 30 trophies
			// against a cost of 50 shows the insufficient popup, and no request is sent.
			if(_userProxy.GetHuntTrophies(_dungeonId) < proxy.count) {
				TrophiesInsufficient();
				enabled = true;
				return;
			}

			// A character reward also needs room under the character limit; if the check fails,
			// the exchange stops here.
			if(proxy.type == REWARD_TYPE.CHAR
				&& !MenuController.Instance.CheckCharactersLimit()){
				enabled = true;
				return;
			}

			ExecuteExchange(proxy);
			// Each path through the confirm handler ends by enabling the screen again.
			enabled = true;
		});
		_trophyExchangePopup.SetupLeftButton("no_exchange", delegate(bool isDown2, SimpleButton button2) {
			if(isDown2 || !_trophyExchangePopup.enabled) {
				return;
			}

			_trophyExchangePopup.Close();
			enabled = true;
		});
		
		_trophyExchangePopup.Show();
	}

	protected void ExecuteExchange(MasterHuntTrophyExchangeProxy rewardProxy) {
		HuntTrophyExchangeRequest request = new HuntTrophyExchangeRequest();
		request.trophyRewardId = rewardProxy.RewardId;
		request.dungeonId      = _dungeonId;
		request.count          = rewardProxy.count;

		// Userの交換済み回数
		// 交換可能回数を取得後。余剰がないか介しても良いが、リクエスト時に交換済み回数の更新に失敗するので問題なし
		request.times          = rewardProxy.LastTimes;

		// 交換する報酬アイテムの情報
		request.reward         = rewardProxy.reward;


		// The request carries the reward id, dungeon, cost, the exchange count already made and
		// the reward itself.
		UserHuntTrophyExchangeAPI api = new UserHuntTrophyExchangeAPI(request);
		ScreenController.Instance.ExecuteClientAPI(api, "hunt_exchange", delegate(APIError error) {
			if(error == null) {
				HuntExchangeAnalytics(request.trophyRewardId);
				ExchangeSuccessfully();
			} else if(error.Code == "event_term_invalid") {
				PublishExpired();
			} else if (error.Code == "trophies_insufficient") {
				// NOTE: 現仕様交換可能回数のみチェックしているので発生しないように対応してゲームアップロード済み
				// 交換可能回数数チェック以外のチェックが入った場合にdialog_code=0: トロフィーが足りませんでした。に該当
				TrophiesInsufficient();
			}

			// The callback returns true on every path, error or not.
			return true;
		}, UserTrophyExchangeAPIErrorDialogTypeHandler, true, false);
	}

	/// <summary>
	/// Picks the error dialog style from the error code: the two codes the callback handles itself
	/// get HIDE_AND_CLOSE, the listed limit and state codes get OK, and any other code gets
	/// CANCEL_RETRY.
	/// </summary>
	protected ScreenController.APIErrorDialogType UserTrophyExchangeAPIErrorDialogTypeHandler(APIError error, string context) {
		// Default
		ScreenController.APIErrorDialogType dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
		
		// API Error dialog_code check.
		switch(error.Code) {
			case "event_term_invalid":
			case "trophies_insufficient": {
				dialogType = ScreenController.APIErrorDialogType.HIDE_AND_CLOSE;
				break;
			}
			case "max_times_restriction":
			case "master_invalid":
			case "already_executed":
			case "coins_limit":
			case "characters_limit":
			case "friend_points_limit":
			case "not_found":
			case "tickets_limit": {
				dialogType = ScreenController.APIErrorDialogType.OK;
				break;
			}
		}

		return dialogType;
	}

	// 交換報酬が全交換制限に達した場合にも呼ばれる
	protected void ExchangeSuccessfully() {
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("hunt_exchange.already_exchange", null);
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if(isDown || !popup.enabled) {
				return;
			}

			popup.Close();
			// 再表示処理
			// 報酬リストの再生成させると画面位置がズレて下に表示されてしまうので、Proxyを再設定してスプライト表示切り替えだけをUPDさせる
			UpdateRows();
		});
		popup.Show();
	}

	protected void TrophiesInsufficient() {
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("hunt_exchange.trophies_insufficient", null);
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if(isDown || !popup.enabled) {
				return;
			}
			
			popup.Close();
		});
		popup.Show();
	}

	// マスタデータ公開期間後に交換を実行
	protected void PublishExpired() {
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("hunt_exchange.expired_publish", null);
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if(isDown || !popup.enabled) {
				return;
			}
			
			popup.Close();
			// Leaves this screen for the hunt quest screen with no dungeon preselected.
			MenuController.Instance.ShowQuestScreenFromDungeonType(
				dungeonType: (uint) MasterDungeonProxy.DungeonType.Hunt,
				forceShow: false,
				autoDungeonSelect: false,
				dungeonId: 0,
				forceSelect: false);
		});
		popup.Show();
	}

	protected void HuntExchangeAnalytics(uint trophyRewardId) {
		// Reports the dungeon, its current event id and the exchanged reward id, with a count of 1
		// for each exchange.
		var param = new Dictionary<string,string>{
			{ "dungeon_id", _dungeonId.ToString() },
			{ "dungeon_event_id", _dungeonProxy.CurrentEventId.ToString() },
			{ "trophy_reward_id", trophyRewardId.ToString() }
		};

		CountlyManager.Emit("hunt_trophy.exchange", 1, param);
	}
}

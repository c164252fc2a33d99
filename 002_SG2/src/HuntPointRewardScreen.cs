/*
 * Shows the hunt-point rewards for one dungeon and marks which ones the user has already earned.
 * Load builds the dungeon's master reward list and runs UpdateProxy, which reads the user's hunt
 * points and flags each reward as received when its required points are at or below that total.
 * Load then runs the base build, because the Instantiate override does nothing. InitializeGrid
 * sizes a background frame from the prefab heights. BuildCells yields a header showing the user's
 * points and then one HuntPointRewardRow per reward, and AddCell anchors each of them to that
 * frame. CalculateScroll works out the scroll limits from the same prefab heights.
 */
using SG2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A single reward line in the list: it shows the points the reward needs, a received marker and a
/// hot icon, all driven by the proxy given to Setup.
/// </summary>
public class HuntPointRewardRow : HuntRewardRow {
	public LocalizedUILabelHelper requirePoint;
	public Transform recievedTrans;
	public Transform hotIconTrans;
	/// <summary>
	/// Stored only by a successful Setup; the Update methods below read it, so they need Setup to
	/// have run first with a valid proxy.
	/// </summary>
	protected SG2.MasterHuntPointRewardProxy _proxy;

	/// HuntRewardInfoプロパティがあるの用でポイント報酬情報もせってしたい場合は継承してそちらをOverride
	public void Setup (SG2.MasterHuntPointRewardProxy proxy) {
		// A null proxy, or one with no reward, leaves the row unchanged, including any earlier
		// _proxy.
		if(proxy == null || proxy.reward == null) {
			return;
		}

		_proxy = proxy;
		_Setup(_proxy);

		UpdateArchievementPointLabel();
		UpdateRecieveSprite();
		UpdateHotSprite();
	}

	protected void UpdateArchievementPointLabel() {
		if(requirePoint.I18nParameters == null) {
			// The parameter array is created with one slot when it is missing; slot 0 then carries
			// the required points as a string.
			requirePoint.I18nParameters = new string[1];
		}
		requirePoint.I18nParameters[0] = _proxy.points.ToString();
		requirePoint.UpdateTranslation();
	}

    public void UpdateRecieveSprite() {
		if (recievedTrans!=null) {
			// The received marker follows IsRecieve, which UpdateProxy on the screen sets from the
			// user's hunt points.
			NGUIUtils.SetActiveDownwards(recievedTrans,_proxy.IsRecieve);
		}
	}

	public void UpdateHotSprite() {
		if(hotIconTrans != null) {
			// A received reward never shows the hot icon; an unreceived one shows it only when
			// isHot is set.
			if(_proxy.IsRecieve) {
				NGUIUtils.SetActiveDownwards(hotIconTrans, false);
			} else {
				NGUIUtils.SetActiveDownwards(hotIconTrans, _proxy.isHot);
			}
		}
	}
}

public class HuntPointRewardScreen : SimpleListMenuScreen {
	public float marginTop = 0f;
	public float frameMarginBottom = 0f;
	
	protected uint _dungeonId = 0;
	public GameObject framePrefab;
	public GameObject headerPrefab;
	public GameObject rowPrefab;

	protected UISprite _background;
	protected uint _huntPoint = 0;
    protected SG2.UserProxy _userProxy;
	protected LocalizedUILabelHelper _havePoint;
	protected SG2.MasterHuntPointRewardListProxy _pointRewardListProxy;


	// Methods
	protected override void BuildLocalizedHeader (I18n.LocalizableBase localizedHeader) {
		localizedHeader.i18nKey = "menu.reward_list.header.hunt_point";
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
		int RowCount = _pointRewardListProxy.All(0).Count;
		frameHeight += headerPrefab.GetComponent<UISimpleGridCell>().GetSize(false).y;
		// Example: header 100, row 80, 5 rewards and a bottom margin of 20 give 100 + 400 + 20 =
		// 520.
		frameHeight += rowPrefab.GetComponent<UISimpleGridCell>().GetSize(false).y * RowCount;
		frameHeight += frameMarginBottom;
		
		// Instantiate Frame
		CreateFrame(_grid.transform, frameHeight);
		
		base.InitializeGrid();
	}

	/// <summary>
	/// Entry point for building the screen: it sets up the proxies, then calls base.Instantiate,
	/// which the local override skips.
	/// </summary>
	public void Load (uint dungeonId) {
		_dungeonId = dungeonId;
		SG2.MasterDungeonProxy masterProxy = new SG2.MasterDungeonProxy(_dungeonId);
		_pointRewardListProxy = new SG2.MasterHuntPointRewardListProxy(masterProxy.huntReward);

		// Runs before the build so that _huntPoint and the receive flags are ready when the header
		// and rows read them.
		UpdateProxy();

		// delegate and run base build
		base.Instantiate();
	}

    protected void UpdateProxy() {
        _userProxy = new SG2.UserProxy();
        _huntPoint = _userProxy.GetHuntPoint(_dungeonId);
		
		foreach(SG2.MasterHuntPointRewardProxy pointRewardProxy in _pointRewardListProxy.All(-1)) {
			// Example: with 150 points, rewards at 100 and 150 are received and one at 200 is not;
			// equality counts as received.
			pointRewardProxy.IsRecieve = (pointRewardProxy.points <= _huntPoint);
		}
    }

	public void CreateFrame (Transform t, float frameHeight) {
		Transform prefabTrans = framePrefab.transform;
		GameObject go = NGUIUtils.Instantiate(framePrefab, t, prefabTrans);
		UIStretchEx uiStrecth = go.GetComponent<UIStretchEx>();
		// The frame's vertical pixel offset is set to the total content height computed in
		// InitializeGrid.
		uiStrecth.pixelOffset.y = frameHeight;

		_background = go.GetComponent<UISprite>();
	}

	protected void AddCell(GameObject go) {
		UIAnchorEx anchorEx = go.GetComponent<UIAnchorEx>();
		// Each cell anchors to the frame sprite, so _background must already be set by
		// CreateFrame.
		anchorEx.widgetContainer = _background;
		anchorEx.ForceUpdate();
	}

	protected UISimpleGridCell CreateHeader(Transform t) {
		Transform prefabTrans = headerPrefab.transform;
		GameObject go = NGUIUtils.Instantiate(headerPrefab, t, prefabTrans);
		UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();

		Transform havePointTrans = go.transform.Find("HaveHuntPoint/Value");
		_havePoint = havePointTrans.GetComponent<LocalizedUILabelHelper>();

		if(_havePoint.I18nParameters == null) {
			// Lazily gives the header label one parameter slot, which holds the user's hunt
			// points.
			_havePoint.I18nParameters = new object[1];
		}

		_havePoint.I18nParameters[0] = _huntPoint;
		_havePoint.UpdateTranslation();
		AddCell(go);

		return cell;
	}

	protected override void CalculateScroll() {
		// The minimum scroll is the negative top margin, so the list can move up by exactly that
		// margin.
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
				// A cell's stretch object contributes its local Y scale as extra height on top of
				// the cell's base size.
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
		// Example: row 80 with no stretch, padding 10, 5 rewards, header 100, bottom margin 20
		// gives 90 * 5 + 100 + 10 + 20 = 580; margin.w is added to get the maximum.
		float worldMaxScroll = (endY + _grid.padding.y) * _pointRewardListProxy.All(0).Count + startY + _grid.padding.y + frameMarginBottom;

		Vector2 minWorldScroll = new Vector2(0f, Mathf.RoundToInt(minScroll));
		Vector2 maxWorldScroll = new Vector2(0f, Mathf.RoundToInt(prefabMaxScroll + worldMaxScroll));

		this._grid.useCalculateScroll = true;
		this._grid.calculatedMinScroll = minWorldScroll;
		this._grid.calculatedMaxScroll = maxWorldScroll;
	}
	
	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t) {		
		// The header is always the first cell, and the rows follow in list order.
		yield return CreateHeader(t);

		foreach(MasterHuntPointRewardProxy pointRewardProxy in _pointRewardListProxy.All(-1)) {
			Transform prefabTrans = rowPrefab.transform;
			// Rows are instantiated far away and positioned later; AddCell then anchors them to
			// the frame.
			GameObject go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);			
			UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
			HuntPointRewardRow row = go.GetComponent<HuntPointRewardRow>();
			row.Setup(pointRewardProxy);
			row.UpdateRecieveSprite();
			AddCell(go);

			yield return cell;
		}
	}
}

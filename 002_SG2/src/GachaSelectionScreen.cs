/*
 * Builds a scrolling list of the gachas that are open now, grouped under one header per gacha
 * kind. Load maps header prefabs, then BuildMenuListData filters master gacha data by time window
 * and eligibility, sorts it by header type and number, and prepares banner and button info per id.
 * GetResourcesAndInitialize downloads every banner texture first, and only in its callback does
 * LazyInitializeGrid measure the content and run the base grid setup. BuildCells yields a header
 * cell whenever the kind changes and a slider cell per banner, keeping the sliders and headers so
 * PopContext can refresh them. Button presses check currency or friend points before opening a
 * confirm popup, and banner presses push the pickup screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static BannerSlider;
using SG2;

public class GachaSelectionScreen : SimpleListMenuScreen
{
	#region Serialized consts
	/// <summary>
	/// Skipped in the main filter pass of BuildMenuListData; it is appended afterwards only when
	/// IsDisplayDefaultRareGacha allows it and it is inside its time window.
	/// </summary>
	protected const uint DEFAULT_GACHA_ID = 1U;
	/// <summary>
	/// When this id is among the valid gachas and exactly one type-1 entry exists, the default
	/// gacha is still appended.
	/// </summary>
	protected const uint TWELVE_CONTINUITY_GACHA_ID = 3U;
	#endregion

	#region Serialized fields
	public GameObject friendHeaderPrefab;
	public GameObject rareHeaderPrefab;
	public GameObject stepUpHeaderPrefab;
	public GameObject bannerPrefab;
	public GameObject gachaTopPrefab;
	public GameObject gachaConfirmContentPrefab;
	public GameObject pickUpScreenPrefab;
	public GameObject restTimePrefab;
	public GameObject friendGachaInfoPrefab;
	#endregion
	#region Member variables
	/// <summary>
	/// Master gacha table read in BuildMenuListData; when it is null the screen gets an empty id
	/// list.
	/// </summary>
	protected IMasterGachaDataMap _gachas;
	/// <summary>
	/// Display order of gacha ids, sorted by header type and then number, so each kind forms one
	/// contiguous run that HeaderTypes and BuildCells rely on.
	/// </summary>
	protected List<uint> _gachaIds;
	/// <summary>
	/// Ids whose banner lookup found no texture have no entry here, and CreateBanner then produces
	/// no cell for them.
	/// </summary>
	protected Dictionary<uint, List<BannerSlider.IBannerInfo>> _gachaBannerInfos;
	protected Dictionary<uint, List<BannerSlider.IBannerButtonInfo>> _gachaButtonInfos;	
	/// <summary>
	/// Reset each time BuildCells starts enumerating; PopContext walks it to refresh first-free
	/// state.
	/// </summary>
	protected List<GachaBannerSlider> _bannerList;
	private StepUpGachaDatas _stepUpGachaData = new StepUpGachaDatas();
	
	/// <summary>
	/// Set by CreateHeader to the last header of each kind; stays null when that kind has no gacha,
	/// hence the null checks in PopContext.
	/// </summary>
	protected GachaBannerHeaderBase _stepUpHeader;
	protected GachaBannerHeaderBase _premiumHeader;
	protected GachaBannerHeaderBase _friendHeader;
	/// <summary>
	/// Only ids that passed every filter in BuildMenuListData; the default gacha appended
	/// afterwards is absent, so it never gets a remaining-time label.
	/// </summary>
	protected Dictionary<uint, MasterGachaProxy> validGachaList;
	/// <summary>
	/// Lower bound for the padding between rows; it applies even when the content is taller than
	/// the grid area.
	/// </summary>
	public float minPaddingY = 50f;
	#endregion
	/// <summary>
	/// Filled in Load and read by GetHeaderTypeSize, so Load must run before LazyInitializeGrid
	/// measures headers.
	/// </summary>
	protected Dictionary<HeaderType, GameObject> _headerPrefabDic;

	// Common
	public override void PopContext(){

		// NEW表示状態を再計算
		base.PopContext();

		// Null until BuildCells has run, for example when the screen is popped back before its
		// grid was built.
		if(_bannerList != null){
			foreach(var bsl in _bannerList){
				bsl.IsFirstFreeBanner();
			}
		}

		// バッジ更新.
		if (_premiumHeader != null) {
			_premiumHeader.UpdatePoints();
		}
		if (_friendHeader != null) {
			_friendHeader.UpdatePoints();
		}
		if (_stepUpHeader != null) {
			_stepUpHeader.UpdatePoints();
		}
	}

	/// <summary>
	/// Flags are tested in order, so a gacha that is both step-up and premium counts as STEPUP;
	/// with none of the three flags, an error is logged and NONE is returned.
	/// </summary>
	protected HeaderType GetHeaderType(IMasterGachaData data) {
		if(data.IsStepUpGacha) {
			return HeaderType.STEPUP;
		}
		else if (data.IsPremiumGacha) {
			return HeaderType.RARE;
		}
		else if (data.IsFriendGacha) {
			return HeaderType.FRIEND;
		}

		Dbg.Error("Invalid MasterGachaData Type.", null);
		return HeaderType.NONE;
	}

	/// <summary>
	/// Yields a type each time it differs from the previous id's type, so with sorted ids each
	/// present kind appears once; e.g. ids typed STEPUP, RARE, RARE, FRIEND yield STEPUP, RARE,
	/// FRIEND. It is evaluated again on every enumeration.
	/// </summary>
	protected IEnumerable<HeaderType> HeaderTypes {
		get {
			var lastType = HeaderType.NONE;
			foreach(var gachaId in _gachaIds) {
				var data = _gachas[gachaId];
				var type = GetHeaderType(data);

				if(lastType != type) {
					lastType = type;
					yield return type;
				}
			}
		}
	}
	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.gacha.selection";
		localizedHeader.UpdateTranslation();
	}


	/// <summary>
	/// The numeric order of these values sets the section order used by the sort in
	/// BuildMenuListData: step-up first, then rare, then friend.
	/// </summary>
	protected enum HeaderType {
		NONE = -1,		
		STEPUP,
		RARE,
		FRIEND
	}


	/// <summary>
	/// Only configures scroll bars; the base grid initialization is deferred to LazyInitializeGrid,
	/// after banner textures have downloaded.
	/// </summary>
	protected override void InitializeGrid ()
	{
		// Show scroll bar
		_grid.showScrollBars = UISimpleGrid.ShowCondition.WhenDragging;
	}
	

	/// <summary>
	/// Order matters: the prefab map and the banner info lists must exist before the download list
	/// is built and before grid measurement.
	/// </summary>
	public void Load(System.Action failed)
	{
		_headerPrefabDic =  new Dictionary<HeaderType, GameObject>() {
			{ HeaderType.FRIEND, friendHeaderPrefab },
			{ HeaderType.RARE, rareHeaderPrefab },
			{ HeaderType.STEPUP, stepUpHeaderPrefab }
		};

		BuildMenuListData();

		// バナー読み込みNWレスポンスがあったら画面を表示する
		GetResourcesAndInitialize(failed);
	}
	
	protected void GetResourcesAndInitialize(System.Action failed)
	{
			// Collects the texture ids of every banner for every id that has banners; button and
			// frame textures are not part of this download.
			var banners = new List<string>(4);

			foreach(var gachaId in _gachaBannerInfos.Keys) {
				foreach(var banner in _gachaBannerInfos[gachaId]) {
					banners.Add(banner.TextureResourceId);   
				}
			}
			
			// The callback closes the popup and calls failed on an error; with an error but no
			// failed callback, it still proceeds to build the grid.
			ScreenController.Instance.DownloadResourcesWithPopup(
				banners
				, true
				, true
				, (resourceError, downloadStates, popup) => {
					if (popup != null) {
						popup.Close();
					}
					if(resourceError != null && failed != null) {
						failed();	
						return;
					}
					
					LazyInitializeGrid();
				}
			);
	}

	/// <summary>
	/// Spare height is the grid area minus the content and the top and bottom margins, split evenly
	/// over ids + headers + 1 gaps. E.g. area 1000, margins 20 and 30, two 60-high headers and
	/// three 200-high banners: content 720, spare 230, gaps 6, floor 38, raised to minPaddingY 50.
	/// </summary>
	protected void LazyInitializeGrid() {
		// for GridLayoutGroup
		_grid.Initialize();

		// グリッドの実スペースを計測
		Vector2 contentSize = Vector2.zero;
		int headerTypeCount = GetHeaderTypeCount();
		contentSize += GetHeadersSize();
		foreach (var gacha in _gachaIds) {
			contentSize += GetBannerSize(gacha);
		}

		// Only the y components matter; banner sizes carry zero width, and the x of the result is
		// never read.
		Vector2 spareSpace = - new Vector2(0f, _grid.margin.y + _grid.margin.w);
		spareSpace += _grid.Area - contentSize;

		Vector2 padding = Vector2.zero;
		padding.y = Mathf.Floor(spareSpace.y / (_gachaIds.Count + headerTypeCount + 1));
		padding.y = Mathf.Max(padding.y, minPaddingY);

		// 上を余った分だけずらす
		_grid.margin.y += padding.y;

		_grid.padding = padding;

		base.InitializeGrid();
	}

	protected void BuildMenuListData()
	{
		_gachas = SG2Instance.Master.Data.gachas;

		if(_gachas == null) {
			_gachaIds = new List<uint>();
			return;
		}

		_gachaIds = new List<uint>(_gachas.Count);
		var client = SG2Instance.Client;
		// Converts the server time into the same unsigned form as the master start and end dates
		// that IsActiveGacha compares against.
		var now = TimeUtils.LongToUint(client.CurrentRemoteTime);

		// Set from the same server time before any MasterGachaProxy below is created.
		MasterGachaProxy.DungeonJudgeDate = new JstDateTime(TimeUtils.FromUnixTime(SG2Instance.Client.CurrentRemoteTime));
		validGachaList = new Dictionary<uint, MasterGachaProxy>();

		// Each id must be within its time window, not the default id, spinnable if step-up or
		// passing IsValidGacha otherwise, and published by its proxy; only then is it listed.
		foreach(var item in _gachas) {
			var gacha = item.Value;
			if(IsActiveGacha(gacha, now)) {
				if(item.Key == DEFAULT_GACHA_ID) {
					continue;// ストーリー進行と無関係に開催されているガチャの処理
				}
				if(gacha.IsStepUpGacha && !GachaCommon.CanSpinStepUpGacha(gacha, item.Key)){
					continue; //全部回し終わった堅気のステップアップは非表示
				}
				if(! gacha.IsStepUpGacha && !SG2Instance.IsValidGacha(item.Key) ){
					continue;
				}


				var proxy = new MasterGachaProxy(item.Key);
				if(!proxy.IsPublish()) {
					continue; // N公開は非表示
				}
				validGachaList.Add(item.Key, proxy);

				_gachaIds.Add(item.Key);
				if(gacha.IsStepUpGacha) {
					// Step-up entries are also registered so their banner resource ids can be
					// stored per step later.
					_stepUpGachaData.AddStepUpGachaData(item.Key ,item.Value);
				}
			}
		}

		//レアガチャが無い場合に、デフォルトのレアガチャを追加する
		if(IsDisplayDefaultRareGacha(validGachaList)) {
			foreach(var item in _gachas) {
				var gacha = item.Value;
				if(item.Key == DEFAULT_GACHA_ID && IsActiveGacha(gacha, now)) {
					_gachaIds.Add(item.Key);
					break;
				}
			}
		}

		// Sorts by header type value, then by master number; List.Sort is not stable, so entries
		// equal on both keys can come in any order.
		_gachaIds.Sort((id1, id2) =>  {
			var data1 = _gachas[id1];
			var data2 = _gachas[id2];

			var type1 = (int)GetHeaderType(data1);
			var type2 = (int)GetHeaderType(data2);

			if(type1 > type2) {
				return 1;
			}
			else if(type1 < type2) {
				return -1;
			}

			// number順に並び変える
			if(data1.number > data2.number) {
				return 1;
			}
			else if(data1.number < data2.number) {
				return -1;
			}			

			return 0;
		});

		// Banner and button info are prepared per displayed id here, so CreateBanner only looks
		// them up.
		_gachaBannerInfos = new Dictionary<uint, List<BannerSlider.IBannerInfo>>(8);
		_gachaButtonInfos = new Dictionary<uint, List<BannerSlider.IBannerButtonInfo>>();
		foreach(var gachaId in _gachaIds) {
			List<BannerSlider.IBannerInfo> banners;
			if(_gachas[gachaId].IsStepUpGacha) {
				banners = CreateStepupBannerResouceList(gachaId);
			}
			else {
				banners = CreateBannerResourceList(gachaId);
			}

			if(banners!= null) {
				_gachaBannerInfos[gachaId] = banners;
			}

			// Button lists depend on the header kind; a NONE kind gets no buttons.
			if(SG2Instance.Master.Data.gachas.ContainsKey(gachaId)){
				var data = SG2Instance.Master.Data.gachas[gachaId];
				var type = GetHeaderType(data);

				List<BannerSlider.IBannerButtonInfo> buttons = null;
				if(type == HeaderType.RARE) {
					buttons = CreateButtonResourceListRare(gachaId, data);
            } else if(type == HeaderType.FRIEND) {
					buttons = CreateButtonResourceListFriend(gachaId, data);
				}
				else if(type == HeaderType.STEPUP) {
					buttons = CreateButtonResourceListStepup(gachaId, data);
				}

            if(buttons != null)
 {
                _gachaButtonInfos[gachaId] = buttons;
            }
			}
		}
	}

	/// <summary>
	/// Open window is half-open: with startDate 100 and endDate 200, now 100 is active and now 200
	/// is not. A null gacha is never active.
	/// </summary>
	protected bool IsActiveGacha(MasterGachaData gacha, uint now)
	{
		bool isActive = false;

		if(gacha != null && gacha.startDate <= now && now < gacha.endDate) {
			isActive = true;
		}

		return isActive;
	}	

	/// <summary>
	/// Counts proxies whose type field equals 1.
	/// </summary>
	protected uint GetRareGachaCount(Dictionary<uint, MasterGachaProxy> gachaList)
	{
		uint count = 0;
		
		foreach (uint id in gachaList.Keys) {
			if (gachaList [id].type == 1) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// True when no type-1 entry exists, or when exactly one exists and TWELVE_CONTINUITY_GACHA_ID
	/// is in the list, whichever id that single entry is.
	/// </summary>
	protected bool IsDisplayDefaultRareGacha(Dictionary<uint,MasterGachaProxy> validGachaList)
	{
		bool isDisplayDeafult = false;
		uint rareGachaCount = GetRareGachaCount(validGachaList);
		if (rareGachaCount == 0) {
			isDisplayDeafult = true;
		} else if (rareGachaCount == 1) {
			if (validGachaList.ContainsKey (TWELVE_CONTINUITY_GACHA_ID)) {
				//Gacha id : 3  12連gachaがあるので特別処理
				isDisplayDeafult = true;
			}	
		}
		return isDisplayDeafult;
	}

	/// <summary>
	/// Number of header runs in display order, which is one per present kind after sorting.
	/// </summary>
	protected int GetHeaderTypeCount()
	{
		int count = 0;
		foreach(var type in HeaderTypes) {
			count++;
		}
		return count;
	}
	
	/// <summary>
	/// Sums each present kind's cell size, read from the prefab's UISimpleGridCell without
	/// instantiating it.
	/// </summary>
	protected Vector2 GetHeadersSize()
	{
		Vector2 headerSize = Vector2.zero;

		foreach(var type in HeaderTypes) {
			headerSize += GetHeaderTypeSize(type);
		}
		
		return headerSize;
	}

	protected Vector2 GetHeaderTypeSize(HeaderType type) {
		var prefab = _headerPrefabDic[type];
		var cell = prefab.GetComponent <UISimpleGridCell>();
		return cell.size;
	}
	
	/// <summary>
	/// Height comes straight from master bannerHeight; width is zero so it adds nothing
	/// horizontally.
	/// </summary>
	protected Vector2 GetBannerSize(uint gachaId)
	{
		return new Vector2(0f, (float)_gachas[gachaId].bannerHeight);
	}
	
	/// <summary>
	/// Lazy iterator: a header is yielded before the first id of each kind's run, even if that id
	/// then yields no banner cell. The header uses the first id's data and remaining time.
	/// </summary>
	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		_bannerList = new List<GachaBannerSlider>();
		var lastHeaderType = HeaderType.NONE;
		foreach (var gachaId in _gachaIds) {
			var masterGachaData = _gachas[gachaId];
			var headerType = GetHeaderType(masterGachaData);
			
			if (lastHeaderType != headerType) {
				lastHeaderType = headerType;
				yield return CreateHeader(masterGachaData, gachaId, t);
			}

			// バナーを作成
			var bannerCell = CreateBanner(gachaId, t, masterGachaData);
			if (bannerCell != null) {
				yield return bannerCell;
			}		
		}
		
		yield break;
	}	

	protected bool HasBannerResource(string resourceId)
	{
		return SG2Instance.ClientResource.IsValidResourceId(resourceId);	
	}

	/// <summary>
	/// Returns null for ids that have no banner entry.
	/// </summary>
	protected List<BannerSlider.IBannerInfo> GetBannerResourceList(uint gachaId)
	{
		if(!_gachaBannerInfos.ContainsKey(gachaId)) {
			return null;
		}

		return _gachaBannerInfos[gachaId];
	}
	
	/// <summary>
	/// Returns null for ids without buttons; CreateBanner still builds the banner then.
	/// </summary>
	protected List<BannerSlider.IBannerButtonInfo> GetButtonResourceList(uint gachaId)
	{
		if(!_gachaButtonInfos.ContainsKey(gachaId)) {
			return null;
		}
		return _gachaButtonInfos[gachaId];
	}		

	// バナー情報準備
	protected List<BannerSlider.IBannerInfo> CreateBannerResourceList(uint gachaId)
	{
		List<BannerSlider.IBannerInfo> banners = null;

		string resourceId;
		uint idx = 0U;

		while(true) {
			idx++;
			resourceId = string.Format("gachas/{0}/{1}.png", gachaId, idx);
			if(!HasBannerResource(resourceId)) {
				break;
			}

			if(banners == null) {
				banners = new List<BannerSlider.IBannerInfo>(4);
			}

			banners.Add(new GachaBannerInfo(resourceId));	
		}

		return banners;
	}	

	/// <summary>
	/// Uses the bannerIndex list of the detail entry at the user's current step-up count. Missing
	/// textures are logged, and if any is missing the list is cut to its first found banner; e.g.
	/// indices 1, 2, 3 with 2 missing keep only banner 1.
	/// </summary>
	protected List<BannerSlider.IBannerInfo> CreateStepupBannerResouceList(uint gachaId)
	{
		List<BannerSlider.IBannerInfo> banners = null;

		var detailsData = _gachas[gachaId].stepupInfo.details;

		string resourceId;
		var hasInvalidResourceId = false;
			var spinCount = GachaCommon.GetStepUpCount(gachaId);
		
			var data = _gachas[gachaId].stepupInfo.details[spinCount].value;

			foreach(uint idx in data.bannerIndex) {
				resourceId = string.Format("gachas/{0}/{1}.png", gachaId, idx);
				if(!HasBannerResource(resourceId)) {
					Dbg.Error("NotFound GachaBanner Resouce:" + resourceId, null);
					hasInvalidResourceId = true;
				}
				else {
					if(banners == null) {
						banners = new List<BannerSlider.IBannerInfo>(4);
					}
					
					banners.Add(new GachaBannerInfo(resourceId));	

					// ガチャスロットMiss対応のためリソースIDを保存する
					_stepUpGachaData.AddBannerResouceID(gachaId, resourceId, spinCount);
				}
			}

		if (hasInvalidResourceId) {
			// When every texture was missing, banners is still null and null is returned.
			if(banners != null) {
				var fisrtElement = banners[0];
				banners.Clear();
				banners.Add(fisrtElement);
			}
		}

		return banners;
	}		

	// ガチャボタンを作成
	protected List<BannerSlider.IBannerButtonInfo> CreateButtonResourceListRare(uint gachaId, MasterGachaData gachaData)
	{
		List<BannerSlider.IBannerButtonInfo> buttons = null;
		
		string buttonImage;
		uint btnResourceIndex1 = 0U;
		uint btnResourceIndex10 = 10U;
		uint btnResourceIndex11 = 11U;
		
		var defaultButtonPos1Time = new Vector2(-90f, 75f);
		var defaultButtonPos1Times = new Vector2(-246f, 69f);
		
		if(gachaData.maxSpinTimes == 1) {
			buttons = new List<BannerSlider.IBannerButtonInfo>(2);
			buttonImage = string.Format("gachas/{0}/{1}.png", gachaId, btnResourceIndex10);
			var button2 = new GachaBannerButtonInfo(buttonImage, defaultButtonPos1Time, "Gacha/default1TimeButton");
			button2.OnDidPressButton = CallBackButtonPressed;
			button2.SetGachaInfo(gachaId, _gachas[gachaId], 1);			
			buttons.Add(button2);	
			
		}
		else if (gachaData.maxSpinTimes > 1 ) {
			buttons = new List<BannerSlider.IBannerButtonInfo>(2);
			buttonImage = string.Format("gachas/{0}/{1}.png", gachaId, btnResourceIndex10);
			var button1 = new GachaBannerButtonInfo(buttonImage, defaultButtonPos1Times, "Gacha/default1TimeButton");
			button1.OnDidPressButton = CallBackButtonPressed;
			button1.SetGachaInfo(gachaId, _gachas[gachaId], 1);			
			buttons.Add(button1);		
			
			buttonImage = string.Format("gachas/{0}/{1}.png", gachaId, btnResourceIndex11);
			var button2 = new GachaBannerButtonInfo(buttonImage, defaultButtonPos1Time, "Gacha/default10TimeButton");
			button2.OnDidPressButton = CallBackButtonPressed;
			button2.SetGachaInfo(gachaId, _gachas[gachaId], _gachas[gachaId].maxSpinTimes);
			buttons.Add(button2);		
		}
		
		return buttons;
	}

	/// <summary>
	/// Always two buttons. The second one's play count comes from GetMultiSpinCount for the current
	/// user; below 2 it is clamped to 2 and the button starts disabled. The default path follows
	/// the count, e.g. 5 gives "Gacha/friendSpin5".
	/// </summary>
	protected List<BannerSlider.IBannerButtonInfo> CreateButtonResourceListFriend(uint gachaId, MasterGachaData gachaData)
	{
		List<BannerSlider.IBannerButtonInfo> buttons = null;
		
		string buttonImage;
		uint btnResourceIndex1 = 0U;
		uint btnResourceIndex10 = 10U;
		uint btnResourceIndex11 = 11U;
		
		var defaultButtonPos1Time = new Vector2(-84f, 82f);
		var defaultButtonPos1Times = new Vector2(-227f, 74f);
		
		buttons = new List<BannerSlider.IBannerButtonInfo>(2);
		buttonImage = string.Format("gachas/{0}/{1}.png", gachaId, btnResourceIndex10);
		var button1 = new GachaBannerButtonInfo(buttonImage, defaultButtonPos1Times, "Gacha/friendSpin1");
		button1.OnDidPressButton = CallBackButtonPressed;
		button1.SetGachaInfo(gachaId, _gachas[gachaId], 1);			
		buttons.Add(button1);		
		
		buttonImage = string.Format("gachas/{0}/{1}.png", gachaId, btnResourceIndex11);
		var button2 = new GachaBannerButtonInfo(buttonImage, defaultButtonPos1Time, "Gacha/friendSpin1");
		button2.OnDidPressButton = CallBackButtonPressed;
		button2.SetGachaInfo(gachaId, _gachas[gachaId], _gachas[gachaId].maxSpinTimes);

		uint datafriendPointMultiSpinCount = button2.GetMultiSpinCount(new UserProxy());
		if(datafriendPointMultiSpinCount < 2) {
			datafriendPointMultiSpinCount = 2;
			button2.DefaultEnabled = false;
		}
		string button2Path = string.Format("Gacha/friendSpin{0}", datafriendPointMultiSpinCount);
		button2.PlayCount = datafriendPointMultiSpinCount;
		button2.DefaultResousePath = button2Path;

		buttons.Add(button2);		
		
		return buttons;
	}

	/// <summary>
	/// One button whose image index comes from the current step's buttonIndex, so it changes as the
	/// user advances through the steps.
	/// </summary>
	protected List<BannerSlider.IBannerButtonInfo> CreateButtonResourceListStepup(uint gachaId, MasterGachaData gachaData)
	{
		List<BannerSlider.IBannerButtonInfo> buttons = null;
		
		string buttonImage;

		var spinCount = GachaCommon.GetStepUpCount(gachaId);

		var idx = gachaData.stepupInfo.details[spinCount].value.buttonIndex;
		var defaultButtonPos1Time = new Vector2(-90f, 75f);

		buttons = new List<BannerSlider.IBannerButtonInfo>(2);
		buttonImage = string.Format("gachas/{0}/{1}.png", gachaId, idx);
		var button2 = new GachaBannerButtonInfo(buttonImage, defaultButtonPos1Time, "Gacha/default1TimeButton");
		button2.OnDidPressButton = CallBackButtonPressed;
		button2.SetGachaInfo(gachaId, _gachas[gachaId], 1);			
		buttons.Add(button2);	

		return buttons;
	}

	/// <summary>
	/// Prefab choice falls back to the friend header for anything neither step-up nor premium. Only
	/// friend headers get a badge count getter, and it reports 0 while the tutorial is on.
	/// </summary>
	protected UISimpleGridCell CreateHeader(IMasterGachaData masterGachaData, uint gachaId, Transform t)
	{
		GameObject headerObject;
		
		if(masterGachaData.IsStepUpGacha) {
			headerObject = stepUpHeaderPrefab;
		}
		else if(masterGachaData.IsPremiumGacha) {
			headerObject = rareHeaderPrefab;
		}
		else {
			headerObject = friendHeaderPrefab;
		}
		
		var anchorHeader = NGUIUtils.Instantiate(headerObject, t.transform, headerObject.transform);
		
		SetGachaRemainOpenTime(gachaId, anchorHeader);

		var gsCell = anchorHeader.GetComponent<UISimpleGridCell>();		
		
		// バッジ表示
		var header = anchorHeader.GetComponent<GachaBannerHeaderBase>();

		BadgeController.OnDidChangeBadgeCountHandler getCount = null;
		if (masterGachaData.IsFriendGacha) {
			getCount = (n) => {
				return MenuController.IsTutorialEnabled ? 0 : n.FriendGachaCount;
			};
		}

		header.Initialize(masterGachaData, gachaId, getCount);

		// Keeps the header reference so PopContext can refresh its points after returning to this
		// screen.
		if(masterGachaData.IsStepUpGacha) {
			_stepUpHeader = header;
		}
		else if(masterGachaData.IsPremiumGacha) {
			_premiumHeader = header;
		}
		else {
			_friendHeader = header;
		}

		return gsCell;
	}

	/// <summary>
	/// Shows the header's "Time" child only when RemainOpenTime is strictly between 0 and 1440. If
	/// the "Label" child or its helper is missing, the child is deactivated again; when out of
	/// range, it is left as the prefab set it.
	/// </summary>
	protected void SetGachaRemainOpenTime(uint gachaId, GameObject headerObject)
	{
		if (validGachaList.ContainsKey (gachaId)) {
			if(0 < validGachaList [gachaId].RemainOpenTime 
				&& validGachaList [gachaId].RemainOpenTime < 1440)
			{
				Transform timeObjctTransform = (Transform)headerObject.transform.Find ("Time");
				GameObject timeObjet = null;
				
				if(timeObjctTransform != null) {
					timeObjet = timeObjctTransform.gameObject;
					if(timeObjet != null) {
						NGUIUtils.SetActiveDownwards(timeObjet, true);
						bool labelSetResult = true;
						Transform labelObject = ((Transform)timeObjctTransform.Find ("Label"));
						if (labelObject != null) {
							LocalizedUISysFontLabelHelper label = labelObject.gameObject.GetComponent<LocalizedUISysFontLabelHelper> ();
							if (label != null) {
								ScheduleManager.SetRemainOpenTime (validGachaList [gachaId].RemainOpenTime, timeObjet, label);
							} else {
								labelSetResult = false; //Label set skip.	
							}
						} else {
							labelSetResult = false; //Label set skip.	
						}
						if (!labelSetResult) {
							NGUIUtils.SetActiveDownwards(timeObjet, false);
						}
					}
				}
			}
		}
	}
	
	// バナーにガチャテクスチャ・ガチャボタン・イベントハンドラー設定
	protected UISimpleGridCell CreateBanner(uint gachaId, Transform t, IMasterGachaData masterGachaData)
	{
		var banners = GetBannerResourceList(gachaId);
		if(banners == null) {
			Debug.Log("Banner is NULL:" + gachaId);
			return null;
		}

		var headerType = GetHeaderType(masterGachaData);

		List<BannerSlider.IBannerButtonInfo> buttons = null;
		buttons = GetButtonResourceList(gachaId);
		if(buttons == null) {
			Debug.Log("Button is NULL:" + gachaId);
		}

		var prefabTransform = bannerPrefab.transform;	
		var banner = NGUIUtils.Instantiate(bannerPrefab, t.transform, prefabTransform);
		
		var slider = banner.GetComponent<GachaBannerSlider>();
		slider.CreateGachaBanner(_gachas[gachaId], gachaId);
		slider.IsFirstFreeBanner();
		
		BannerSlider.IBannerInfo footer = null;
		if(headerType == HeaderType.RARE || headerType == HeaderType.STEPUP) {
			slider.OnDidPressTexture += (info) => {
				// ガチャバナーを選択した
				OnGachaSelected(gachaId, info.TextureResourceId);
			};

			// フレームをリソースを作る
			footer = GetFrameResource(gachaId);

			slider.OnDidLoadedBannder += OnDidRareBannerLoaded;
		}
		else if(headerType == HeaderType.FRIEND) {
			slider.OnDidLoadedBannder += OnDidFriendBannerLoaded;
		}

		// The detail button needs pickup data, which OnGachaSelected also requires before it
		// navigates.
		if(_gachas[gachaId].pickupCharacters != null && headerType != HeaderType.FRIEND) {
			slider.SetDetailButton((info) => {
				// ガチャバナーを選択した
				OnGachaSelected(gachaId, info.TextureResourceId);
			});
		}

		if(_gachas[gachaId].IsStepUpGacha){
			slider.SetStepUpLabel();
			slider.SetStepUpGachaBanner();
		}

		// Lazy loading stays off until the first drag or the 0.5 second delay below, whichever
		// comes first.
		slider.AllowLazyLoad = false;
		slider.OnWillDrag += () => {
			slider.AllowLazyLoad = true;
		};
		slider.LoadBanners(banners, buttons, footer);

		StartCoroutine(DelayedEnableLazyLoad(slider));

		_bannerList.Add(slider);

		return slider.Cell;
	}

	/// <summary>
	/// Unlike the header version, this hides the object first, so an out-of-range or unknown id
	/// leaves it hidden; the object passed in is itself the time object.
	/// </summary>
	protected void SetGachaRemainOpenTimeForBanner(uint gachaId, GameObject timeObject)
	{
		timeObject.SetActive(false);
		if (validGachaList.ContainsKey (gachaId)) {
			if(0 < validGachaList [gachaId].RemainOpenTime 
				&& validGachaList [gachaId].RemainOpenTime < 1440)
			{
				Transform timeObjctTransform = timeObject.transform;
				GameObject timeObjet = null;
				
				if(timeObjctTransform != null) {
					timeObjet = timeObjctTransform.gameObject;
					if(timeObjet != null) {
						NGUIUtils.SetActiveDownwards(timeObjet, true);
						bool labelSetResult = true;
						Transform labelObject = ((Transform)timeObjctTransform.Find ("Label"));
						if (labelObject != null) {
							LocalizedUISysFontLabelHelper label = labelObject.gameObject.GetComponent<LocalizedUISysFontLabelHelper> ();
							if (label != null) {
								ScheduleManager.SetRemainOpenTime (validGachaList [gachaId].RemainOpenTime, timeObjet, label);
							} else {
								labelSetResult = false; //Label set skip.	
							}
						} else {
							labelSetResult = false; //Label set skip.	
						}
						if (!labelSetResult) {
							NGUIUtils.SetActiveDownwards(timeObjet, false);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Attaches the rest-time prefab to the loaded slider and anchors it to the frame texture
	/// before filling in the remaining time.
	/// </summary>
	protected void OnDidRareBannerLoaded(BannerSlider slider) {

		var gSlider = (GachaBannerSlider)slider;
		Debug.Log("OnDidRareBannerLoaded " + gSlider.GachaId);

		// ガチャ開催残り時間を表示
		var timeObject = gSlider.InstancAndAttachObject(restTimePrefab, string.Empty);
		if(timeObject == null) {
			return;
		}

		var anchor = timeObject.GetComponent<UIAnchorEx>();
		anchor.widgetContainer = gSlider.FrameTexture;

		SetGachaRemainOpenTimeForBanner(gSlider.GachaId, timeObject);
	}

	/// <summary>
	/// Friend banners get their info prefab instead of a remaining-time label, set up with the
	/// slider's DummyAnchor.
	/// </summary>
	protected void OnDidFriendBannerLoaded(BannerSlider slider) {
		var gSlider = (GachaBannerSlider)slider;
		Debug.Log("OnDidFriendBannerLoaded " + gSlider.GachaId);

		//フレンドガチャバナーからガチャ開始するのでバナーが押された演出を追加しない
		gSlider.textureButton.playOnUp = string.Empty;


		var timeObject = gSlider.InstancAndAttachObject(friendGachaInfoPrefab, string.Empty);
		if(timeObject == null) {
			return;
		}
		var  friendGachBannerInfo = timeObject.GetComponent<FriendGachaBannerInfo>();
		friendGachBannerInfo.SetUp(gSlider.DummyAnchor, gSlider.DummyAnchor);
	}

	protected BannerSlider.IBannerInfo GetFrameResource(uint gachaId)
	{
		// フレームをリソースを作る
		var resourceId = string.Format("gachas/{0}/20.png", gachaId);
		var bannerInfo = new GachaBannerInfo(resourceId);
		return bannerInfo;
	}	
	
	/// <summary>
	/// Waits 0.5 seconds before turning lazy loading on; the check covers a slider destroyed or
	/// disabled during the wait.
	/// </summary>
	protected IEnumerator DelayedEnableLazyLoad(BannerSlider slider)
	{
		yield return new WaitForSeconds(0.5f);
		// 途中でMenuListが書き換わっている可能性を考えてチェック
		if(slider != null && slider.enabled) {
			slider.AllowLazyLoad = true;
		}
	}

	protected void CallBackButtonPressed(IBannerButtonInfo info, SimpleButton simpleButton)
	{
		// The enabled check drops presses while this screen is disabled, which OnGachaSelected
		// does before pushing the pickup screen.
		if (this.enabled) {

			if(!MenuController.Instance.CheckCharactersLimit()) return;

			var gachaInfo = (GachaBannerButtonInfo)info;
			var userProxy = new UserProxy();
			
			var spinData = gachaInfo.GetSpinData(userProxy);

			var spinCount = spinData.SpinCount;
			var freeBonus = spinData.FreeBonus;

			// Counts as first-free only when the gacha has the flag and the user has no history
			// for it.
			var isFirstFree = false;
			if(gachaInfo.GachaData.isFirstFree) {
			if(GachaCommon.GetGachaHistoryData(gachaInfo.GachaId) == null) {
						isFirstFree = true;
					}
			}

				GachaSpin _gachaSpin = GetComponent<GachaSpin>();
				uint price = 0;
				uint have = 0;

				if(gachaInfo.GachaData.IsPremiumGacha || gachaInfo.GachaData.IsStepUpGacha) {

					// Price and balance are computed inside the UpdateCurrency callback, so they
					// use the refreshed currency; the premium branch builds a fresh UserProxy for
					// the same reason.
					SG2Instance.Purchase.UpdateCurrency(() => {
						if(gachaInfo.GachaData.IsStepUpGacha) {
							price = GachaCommon.GetNextStepUpPrice(gachaInfo.GachaData, gachaInfo.GachaId);
							have = (uint)userProxy.GetDeviceCurrencyAmount();
							if(have >= price) {
								ShowGachaConfirmScreen(gachaInfo, userProxy, price, have, false, isFirstFree, spinCount, freeBonus);
							}
							else {
								_gachaSpin.ShowPointsInsufficientErrorPopup(gachaInfo.GachaData, price, have, spinCount, freeBonus);
							}
						}
						else {
							userProxy = new UserProxy();

							var ticketAmount = (uint)userProxy.GetTicketAmount();
							// E.g. price 50 and spinCount 10 give 500; a balance of 480 shows the
							// insufficient-points popup unless this spin is first-free.
							price = gachaInfo.GachaData.price * spinCount;
							have = (uint)userProxy.GetDeviceCurrencyAmount();

							if(isFirstFree) {
								// 1回目が完全無料の場合レアのチケット消費はない
								ShowGachaConfirmScreen(gachaInfo, userProxy, price, have, false, isFirstFree, spinCount, freeBonus);
							}
							else if(have >= price) {
								ShowGachaConfirmScreen(gachaInfo, userProxy, price, have, false, isFirstFree, spinCount, freeBonus);
							}
							else {
								_gachaSpin.ShowPointsInsufficientErrorPopup(gachaInfo.GachaData, price, have, spinCount, freeBonus);
							}
						}
					});
				}
				else {
					// フレンドガチャの場合
					price = gachaInfo.GachaData.price * spinCount;
					// Friend gachas are paid in friend points and skip the currency refresh.
					have = userProxy.friendPoints;
					
					if(have >= price) {
						ShowGachaConfirmScreen(gachaInfo, userProxy, price, have, false, isFirstFree, spinCount, freeBonus);
					}
					else {
						_gachaSpin.ShowPointsInsufficientErrorPopup(gachaInfo.GachaData, price, have, spinCount, freeBonus);
					}				
				}
		}
	}

	/// <summary>
	/// Creates the confirm popup from its prefab, passes every pricing value through, and shows it.
	/// </summary>
	protected void ShowGachaConfirmScreen(GachaBannerButtonInfo info, UserProxy userProxy, uint cost, uint have, bool isUseTicket, bool isFirstFree, uint spinCount, uint freeBonus)
	{
		var gachaConfirmContent = (GachaConfirmPopup)ScreenController.Instance.CreateTopFlexiblePopup(gachaConfirmContentPrefab, false);
		gachaConfirmContent.Setup(userProxy, info.GachaId, info.GachaData, cost, have, isUseTicket, isFirstFree, spinCount, freeBonus);			
		gachaConfirmContent.Show();
	}
	
	protected void OnGachaSelected(uint gachaId, string bannerResouceId)
	{
		// ガチャバナーを押下した＝ガチャ詳細画面への遷移
		// 誤タップとかの可能性を考えて送信が終わるまで再度この処理が呼ばれないように

		if(this.enabled) {
			if(!_gachas.ContainsKey(gachaId)){
				return;
			}
			var gachaData = _gachas[gachaId];

			if(gachaData == null || gachaData.pickupCharacters == null){
				return;
			}
			var pickupIndex = 0U;
			// Step-up gachas show pickup data for the user's current step; other kinds use index
			// 0.
			if(gachaData.IsStepUpGacha) {
				pickupIndex = GachaCommon.GetStepUpCount(gachaId);
				if(gachaData.pickupCharacters == null || gachaData.pickupCharacters[pickupIndex] == null) {
					return;
				}
				Debug.Log("################### pickupIndex:" + pickupIndex);
			}


			// Disabling before the push also makes CallBackButtonPressed ignore presses until the
			// screen is enabled again.
			this.enabled = false;
			ScreenController.Instance.PushScreen(pickUpScreenPrefab
				, (screen) => {
					GachaPickupScreen gachaPickList = (GachaPickupScreen)screen;
					gachaPickList.Load(gachaId, gachaData, (int)pickupIndex);
				}
			);
		}
	}
}

/*
 * Builds and refreshes a swipeable party-selection row. For each party in a UserPartyProxy it adds
 * one PartySlider cell holding a character thumbnail and overlay per slot, then fills the
 * thumbnails from the proxy. Load must run first, because Construct creates the thumbnail list and
 * proxy that CreateParties reads. _partyIndex picks the party whose leader skill, party-number
 * label and ConfirmPartyProxy are shown. Swipes change _partyIndex through the slider callback,
 * and RefreshParty reloads everything only when a freshly built proxy differs from the one held.
 */
using System.Collections.Generic;
using I18n;
using UnityEngine;

/// <summary>
/// クエスト/デイリーのパーティ選択行.
/// </summary>
public class MultiPlayPartySelectRow : MonoConstructable
{
	protected SG2.IMasterQuestRestrictionData _restriction;

	/// <summary>
	/// ダンジョン名.
	/// </summary>
	public UISysFontLabel dungeonTitle;
	/// <summary>
	/// クエスト名.
	/// </summary>
	public UISysFontLabel questTitle;
	
	public GameObject thumbPrefab;
	/// <summary>
	/// Cached transform of thumbPrefab, set on the first InstantiateCharacter call and passed to
	/// every NGUIUtils.Instantiate of a thumbnail.
	/// </summary>
	protected Transform _thumbTrans;

	public GameObject overlayPrefab;
	protected Transform _overlayTrans;

	public Transform helperThumbContainer;

	public GameObject slotsPrefab;
	public PartySlider slider;
	
	/// <summary>
	/// Pairs a slot's thumbnail with the overlay instantiated under it, so favorite changes can
	/// show or hide the icon on the right slot.
	/// </summary>
	protected class ThumbnailData {
		public CharacterThumb thumb;
		public CharacterThumbOverlay overlay;
	}
	
	protected SG2.UserPartyProxy _userPartyProxy;
	protected uint _partyIndex;
	/// <summary>
	/// Outer index is the party in creation order, inner index the slot from 0 to PartySize - 1;
	/// slot 0 is read as the leader by UpdateLeaderSkill.
	/// </summary>
	protected List<List<ThumbnailData>> _partiesThumbs;

	protected ThumbnailData _friendThumb;

	public I18n.LocalizableBase partiesLabel;

	protected SG2.UserDeckProxy _needsReloadCheckDeckProxy;

	/// <summary>
	/// リーダースキル名
	/// </summary>
	public I18n.LocalizableBase leaderSkillName;
	/// <summary>
	/// リーダースキル説明
	/// </summary>
	public I18n.LocalizableBase leaderSkillExplanation;
	/// <summary>
	/// リーダースキルなし
	/// </summary>
	public I18n.LocalizableBase noneLeaderSkill;

	/// <summary>
	/// このクエストに挑戦するボタン.
	/// </summary>
	public SimpleButton confirmButton;
	/// <summary>
	/// パーティ編成ボタン.
	/// </summary>
	public SimpleButton partyEditButton;

	#region Externals
	/// <summary>
	/// 現在のパーティからパーティのプロキシを作って返す.
	/// </summary>
	public List<SG2.UserCharacterProxy> ConfirmPartyProxy 
	{
		get {
			// Each slot adds its thumbnail's Proxy in slot order, empty slots included, and the
			// friend thumbnail's Proxy is appended last.
			var proxys = new List<SG2.UserCharacterProxy>(5);
			
			foreach (var td in _partiesThumbs[(int)_partyIndex]) {
				proxys.Add(td.thumb.Proxy);
			}
			proxys.Add(_friendThumb.thumb.Proxy);

			return proxys;
		}
	}

	/// <summary>
	/// 現在のパーティ番号を取得.
	/// </summary>
	public uint PartyIndex {
		get {
			return _partyIndex;
		}
	}

	public void RefreshParty()
	{
		// UpdatedPartyProxy has already swapped in the new proxy when it returns true, and
		// UpdateParty must run before the label updates because it resets _partyIndex from that
		// proxy.
		if (UpdatedPartyProxy()) {
			UpdateParty();
			UpdateLeaderSkill();
			UpdatePartiesLabel();
			RestrictionPassage();
		}
	}
	#endregion
	
	#region implementation of MonoConstructable
	protected override bool OnConstruct()
	{
		// The new UserPartyProxy's Parties list decides how many slider cells CreateParties
		// builds.
		_partiesThumbs = new List<List<ThumbnailData>>();
		_userPartyProxy = new SG2.UserPartyProxy();
		return true;
	}
	
	public void Load()
	{
		Construct();
		// Construct must come first; CreateParties reads the list and proxy it creates.
		CreateParties();
		RestrictionPassage();
	}
	#endregion
	
	/// <summary>
	/// ダンジョン名、クエスト名の更新.
	/// </summary>
	/// <param name="questInfo">Quest info.</param>
	public void UpdateTitle(SG2.QuestStartDetailInfo questInfo)
	{
		dungeonTitle.Text = questInfo.dungeon.name.ToString();
		questTitle.Text = questInfo.quest.name.ToString();
	}

	/// <summary>
	/// パーティを生成を生成して PartySlider に追加.
	/// </summary>
	protected void CreateParties()
	{
		foreach (List<SG2.UserCharacterProxy> party in _userPartyProxy.Parties) {
			// Cells and _partiesThumbs entries are appended in the same order, so slider index i
			// matches _partiesThumbs[i].
			GameObject slots = slider.CreateCell(slotsPrefab, null);
			CreatePartySlot(slots.transform, party);
		}
		
		// Runs after all cells exist because UpdateParty indexes _partiesThumbs for every i below
		// MaxParties, so at least MaxParties parties must have been created.
		UpdateParty();
		slider.Reposition();
		
		// The swipe handler is assigned only after the initial index and layout are set.
		slider.OnDidChangeIndexDelegate = OnDidChangeIndex;
		UpdateLeaderSkill();
		UpdatePartiesLabel();
	}
	
	/// <summary>
	/// 1パーティを生成.
	/// </summary>
	/// <param name="trans">Trans.</param>
	/// <param name="party">Party.</param>
	protected void CreatePartySlot(Transform trans, List<SG2.UserCharacterProxy> party)
	{
		List<ThumbnailData> thumbList = new List<ThumbnailData>();
		
		for (int i = 0; i < _userPartyProxy.PartySize; i ++) {
			// Slots are found by child name "Slot0", "Slot1" and so on inside the cell; each
			// thumbnail is also registered with the slider as a dragger.
			Transform tfSlot = trans.Find("Slot" + i);
			var thumb = InstantiateCharacter(tfSlot); slider.AddPartySliderDragger(thumb);
			var overlay = InstantiateThumbOverlay(thumb.transform);

			ThumbnailData td = new ThumbnailData();
			td.thumb = thumb;
			td.overlay = overlay;
			
			thumbList.Add(td);
		}
		_partiesThumbs.Add(thumbList);
	}
	
	/// <summary>
	/// UserPartyProxyからキャラクターを探して、パーティを更新.
	/// </summary>
	protected void UpdateParty()
	{
		// Takes the proxy's saved current party, so a refresh discards any swipe made before it.
		_partyIndex = _userPartyProxy.CurrentPartyIndex;
		slider.InitialIndex((int)_partyIndex);
	
		//全パーティを回って、キャラクターをセット
		for (int i = 0; i < _userPartyProxy.MaxParties; i ++) {
			List<SG2.UserCharacterProxy> party = _userPartyProxy.GetParty(i);
			List<ThumbnailData> thumbData = _partiesThumbs[i];
			
			for (int j = 0; j < _userPartyProxy.PartySize; j ++) {
				ThumbnailData td = thumbData[j];
				// Each party must hold at least PartySize entries; entries are passed to
				// LoadCharacter as they are, and the favorite icon shows only when the loaded
				// Proxy is non-null and marked favorite.
				SG2.UserCharacterProxy charProxy = party[j];

				td.thumb.RefreshUserDeck();
				td.thumb.LoadCharacter(charProxy, null, !MenuController.Instance.tutorial.IsEnabled);
				if (td.thumb.Proxy != null && td.thumb.Proxy.isFavorite) {
					td.overlay.ShowFavoriteIcon();
				} else {
					td.overlay.HideFavoriteIcon();
				}
			}
		}
	}
	
	/// <summary>
	/// スワイプした事による更新.
	/// </summary>
	protected void OnDidChangeIndex(uint didChangeIndex)
	{
		// Guards against a swipe callback arriving before Construct has created the list.
		if (_partiesThumbs == null) {
			return;
		}
		_partyIndex = didChangeIndex;
		
		UpdateLeaderSkill();
		UpdatePartiesLabel();
		RestrictionPassage();
	}

	/// <summary>
	/// リーダースキルの文字列更新.
	/// </summary>
	protected void UpdateLeaderSkill()
	{
		SG2.UserCharacterProxy leaderProxy = _partiesThumbs[(int)_partyIndex][0].thumb.Proxy;
		// When the leader slot holds no character, the skill labels keep whatever they showed
		// before.
		if (leaderProxy == null) {
			return;
		}
		bool hasSkill = leaderProxy.HasLeaderSkill;
		
		if (hasSkill) {
			string name = (string)leaderProxy.leaderSkillName;
			string expl = leaderProxy.LeaderSkillExplanation;
			leaderSkillName.SetTranslated(name);
			leaderSkillExplanation.SetTranslated(expl);
		} else {
			noneLeaderSkill.UpdateTranslation();
		}
		// Exactly one side is visible: the name and explanation labels when the leader has a
		// skill, otherwise the no-skill label.
		NGUIUtils.SetActiveSelf(leaderSkillName, hasSkill);
		NGUIUtils.SetActiveSelf(leaderSkillExplanation, hasSkill);
		NGUIUtils.SetActiveSelf(noneLeaderSkill, !hasSkill);
	}
	
	/// <summary>
	/// パーティ番号の文字列更新.
	/// </summary>
	protected void UpdatePartiesLabel()
	{
		if (partiesLabel.I18nParameters == null) {
			partiesLabel.I18nParameters = new string[1];
		}
		// The label shows the party number counting from 1, e.g. _partyIndex 0 gives "1".
		partiesLabel.I18nParameters[0] = (_partyIndex + 1).ToString();
		partiesLabel.UpdateTranslation();
	}
	
	/// <summary>
	/// キャラクター.
	/// </summary>
	protected CharacterThumb InstantiateCharacter(Transform parent)
	{
		if (_thumbTrans == null) {
			_thumbTrans = thumbPrefab.transform;
		}
		var thumbObject = NGUIUtils.Instantiate(thumbPrefab, parent, _thumbTrans);
		var thumb = thumbObject.GetComponent<CharacterThumb>();
		thumb.gameObject.name = "Character";
		// Each thumbnail starts empty and locked, and its detail and favorite callbacks point back
		// at this row.
		thumb.LockEnabled = true;
		thumb.LoadCharacter(null, null, true);
		thumb.OnWillOpenCharacterDetailInfo = OnWillOpenCharacterDetailInfo;
		thumb.OnDidChangeIsFavorite = OnDidChangeIsFavorite;
		SetThumbnailDisplayOrder(thumbObject);
		return thumb;
	}

	/// <summary>
	/// 表示順序を変更します。
	/// </summary>
	/// <param name="thumbnailObject">Thumbnail object.</param>
	protected void SetThumbnailDisplayOrder(GameObject thumbnailObject)
	{
		// Sets the children's z values: Character -2, Loading and Empty -3, Level -4. Any child
		// missing from the prefab is skipped.
		SetPositionZ(thumbnailObject, "Character", -2.0f);
		SetPositionZ(thumbnailObject, "Loading", -3.0f);
		SetPositionZ(thumbnailObject, "Empty", -3.0f);
		SetPositionZ(thumbnailObject, "Level", -4.0f);
	}

	/// <summary>
	/// 親オブジェクトを含めた、パスから指定された子オブジェクトのz座標を取得します。
	/// </summary>
	/// <returns>The position Z.</returns>
	/// <param name="parent">Parent.</param>
	/// <param name="objectPath">Object path.</param>
	protected float GetPositionZ(GameObject parent, string objectPath)
	{
		// Gives 0 when the path finds no child, the same result as a child placed at z 0.
		float resultZ = 0.0f;
		Transform child = parent.transform.Find(objectPath);
		if (child != null) {
			resultZ = child.localPosition.z;
		}
		return resultZ;
	}
	
	/// <summary>
	/// 親オブジェクトを含めた、パスから指定された子オブジェクトのz座標を指定します。
	/// </summary>
	/// <param name="parent">Parent.</param>
	/// <param name="objectPath">Object path.</param>
	/// <param name="positionZ">Position z.</param>
	protected void SetPositionZ(GameObject parent, string objectPath, float positionZ)
	{
		Transform child = parent.transform.Find(objectPath);
		if (child != null) {
			// Only z changes; x and y keep their local values.
			child.localPosition = new Vector3(child.localPosition.x, child.localPosition.y, positionZ);
		}
	}

	/// <summary>
	/// サムネイルオーバーレイ.
	/// </summary>
	protected CharacterThumbOverlay InstantiateThumbOverlay(Transform parent)
	{
		if (_overlayTrans == null) {
			_overlayTrans = overlayPrefab.transform;
		}
		var thumbOverlayObject = NGUIUtils.Instantiate(overlayPrefab, parent, _overlayTrans);
		var thumbOverlay = thumbOverlayObject.GetComponent<CharacterThumbOverlay>();
		thumbOverlayObject.name = "Overlay";
		var pTrans = thumbOverlayObject.transform;
		Vector3 pos = pTrans.localPosition;
		// The overlay sits at local z -3 under its thumbnail.
		pos.z = -3f;
		pTrans.localPosition = pos;
		return thumbOverlay;
	}

	/// <summary>
	/// キャラクター詳細情報を開く際の処理を行います。
	/// </summary>
	protected virtual void OnWillOpenCharacterDetailInfo() {
		// Before a detail view opens, the base version takes a deck snapshot; subclasses can
		// override it.
		SetNeedsReloadCheckDeckProxy();
	}

	/// <summary>
	/// サムネイルのお気に入り状態に変更があった際のコールバック.
	/// </summary>
	protected void OnDidChangeIsFavorite(CharacterThumb thumb, bool state) {
		// The same character can sit in several parties, so the favorite state is mirrored on
		// every thumbnail with a matching Id; thumbnails with no Proxy are skipped.
		foreach (List<ThumbnailData> tdl in _partiesThumbs) {
			foreach (ThumbnailData td in tdl) {
				if (td.thumb.Proxy != null && td.thumb.Id == thumb.Id) {
					if (state) {
						td.overlay.ShowFavoriteIcon();
					} else {
						td.overlay.HideFavoriteIcon();
					}
				}
			}
		}
	}

	/// <summary>
	/// 現在の自分のパーティ情報を変更があったか確認に使用する為に保持します。
	/// </summary>
	protected void SetNeedsReloadCheckDeckProxy() {
		_needsReloadCheckDeckProxy = new SG2.UserDeckProxy();
	}

	/// <summary>
	/// パーティ情報に更新があったか
	/// </summary>
	protected bool UpdatedPartyProxy() {
		// A fresh proxy is built on each call. It counts as unchanged only if IsEqual holds and
		// its current index equals _partyIndex. Example: saved index 0, user swiped to 2, so
		// _partyIndex is 2, the check fails, the method returns true and UpdateParty puts the row
		// back at 0.
		SG2.UserPartyProxy party = new SG2.UserPartyProxy();
		bool isEqual = false;
		if (SG2.UserPartyProxy.IsEqual(_userPartyProxy, party) && party.CurrentPartyIndex == _partyIndex) {
			isEqual = true;
		}
		if (!isEqual) {
			_userPartyProxy = party;
		}
		return !isEqual;
	}

	/// <summary>
	/// クエストの条件にあったパーティ以外は確定押せなくする
	/// </summary>
	protected void RestrictionPassage() {
	}
}

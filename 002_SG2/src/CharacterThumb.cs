/*
 * Drives one character thumbnail cell. LoadCharacter chooses between an empty cell, a closed
 * catalog cell and an asynchronous thumbnail load, and OnCharacterLoaded swaps the button's
 * placeholder sprite for the loaded texture. RefreshLabel writes the selected parameter from the
 * current proxy into the localized level label. Presses go to the OnPressDelegate handler, and a
 * long press opens the character detail screen when _isDetail is set. From OnConstruct until
 * OnDestroy the cell listens for deck changes and, when LockEnabled, copies the deck's version of
 * the character into its proxy.
 */
using UnityEngine;
using SG2;

/**
 * @class CharacterThumb
 * @brief キャラクター表示をするオブジェクトへアタッチする。
 */
public class CharacterThumb : MonoConstructable
{
	public UISprite emptyThumb; //!< 空サムネ
	public UISprite loadingThumb; //!< ロード中
	public ResourceUITexture character; //!< キャラクター表示用
	public SimpleButton button; //!< ボタン
	public LocalizedUILabelHelper localizedLevel; //!< レベル表示用
	public GameObject infoPrefab; //!< キャラクター詳細情報スクリーン

	protected UserCharacterProxy _proxy = null; //!< ユーザーキャラクター
	/// <summary>
	/// Payload owned by the caller; reset to null for empty and closed cells.
	/// </summary>
	protected object _data = null; //!< 所有する用のデータ
	protected OnPressHandler _onPressHandler = null; //!< 押下時
	protected BoxCollider buttonCollider;
	/// <summary>
	/// When set, characters not in the collection show the closed thumb, and their stats read as
	/// unavailable.
	/// </summary>
	protected bool _isCatalog; //!< カタログ保有か
	/// <summary>
	/// Turns on deck-change syncing in OnDidChangeUserDeck and is passed to the detail screen.
	/// </summary>
	protected bool _lockEnabled = false; //!< 編成キャラのロック
	protected OnWillOpenCharacterDetailInfoHandler _onWillOpenCharacterDetailInfo; //!< キャラクター詳細スクリーンの開く直前
	protected CharacterDetailInfo.OnWillChangeIsFavoriteHandler _onWillChangeIsFavorite; //!< お気に入り変更直前
	protected OnDidChangeIsFavoriteHandler _onDidChangeIsFavorite; //!< お気に入り変更後
	protected OnDidLoadThumbailHandler onDidLoadThumbnailEvent;
	protected MatchingManager _matchingManager; //!<マッチング
	/// <summary>
	/// Parameter currently shown in the label; RefreshLabel overwrites it.
	/// </summary>
	protected ParameterType _paramType = ParameterType.Level;

	/// <summary>
	/// Returned from the button's OnWillLongPress, so it decides whether a long press opens the
	/// detail screen.
	/// </summary>
	protected bool _isDetail = true; //!< キャラクター詳細情報が確認できるか

	// ================================================================ //

	// Properties

	/**
	 * @brief サムネ用のリソースIDを取得する
	 * @param characterId キャラクターID
	 * @return リソースID
	 */
	public static string GetResourceId(uint characterId)
	{
		// For id 42 this yields "characters/thumbs/42.png".
		return string.Format("characters/thumbs/{0}.png", characterId);
	}

	/// <summary>
	/// Null while no proxy is held, for example after ShowEmptyCharacter.
	/// </summary>
	public string Id { get { return _proxy != null ? _proxy.userCharacterId : null; } }
	public ParameterType ParamType { get { return _paramType; } set { _paramType = value; } }

	public UserCharacterProxy Proxy { get { return _proxy; } }
	public object Data { get { return _data; } set { _data = value; } }

	public OnPressHandler OnPressDelegate { set { _onPressHandler = value; } }

	/**
	 * @brief ボタンのコライダー
	 */
	public BoxCollider ButtonCollider {
		get {
			// Looked up on first access and then cached; the button's collider must be a
			// BoxCollider or the cast throws.
			if (buttonCollider == null)
			{
				buttonCollider = (BoxCollider)button.collider;
			}
			return buttonCollider;
		}
	}

	/**
	 * @brief レベルラベルの表示を切り替える
	 */
	public bool LevelVisible {
		get { return localizedLevel.Label.enabled; }
		// Writes only when the value changes.
		set { if (localizedLevel.Label.enabled != value) localizedLevel.Label.enabled = value; }
	}

	/**
	 * @brief キャラクター画像(キャラクターやロード中の状態など状態で切り替わる)
	 */
	public UIWidget CharacterSprite {
		get {
			// Checked in this order: empty placeholder, then loading placeholder, else the loaded
			// texture widget.
			if (emptyThumb.enabled) {
				return emptyThumb;
			}
			if (loadingThumb.enabled) {
				return loadingThumb;
			}

			return character.Texture;
		}
	}

	/**
	 * @brief キャラクター詳細情報が確認できるか
	 */
	public bool OnDetail
	{
		get { return _isDetail; }
		set { _isDetail = value; }
	}
	/**
	 * @brief カタログで使用するか(未所有状態を管理する)
	 */
	public bool IsCatalog
	{
		get { return _isCatalog; }
		set { _isCatalog = value; }
	}

	/**
	 * @brief 編成キャラのロック
	 */
	public bool LockEnabled {
		get { return _lockEnabled; }
		set { _lockEnabled = value; }
	}

	/**
	 * @brief キャラクター詳細スクリーンの開く直前に発火するイベント
	 */
	public OnWillOpenCharacterDetailInfoHandler OnWillOpenCharacterDetailInfo {
		get { return _onWillOpenCharacterDetailInfo; }
		set { _onWillOpenCharacterDetailInfo = value; }
	}

	/**
	 * @brief お気に入り設定を変更する直前に発火するイベント
	 */
	public CharacterDetailInfo.OnWillChangeIsFavoriteHandler OnWillChangeIsFavorite {
		get { return _onWillChangeIsFavorite; }
		set { _onWillChangeIsFavorite = value; }
	}

	/**
	 * @brief お気に入り設定を変更した後に発火するイベント
	 */
	public OnDidChangeIsFavoriteHandler OnDidChangeIsFavorite {
		get { return _onDidChangeIsFavorite; }
		set { _onDidChangeIsFavorite = value; }
	}

	/**
	 * @brief サムネイルロード完了時に呼ばれるイベント
	 */
	public OnDidLoadThumbailHandler OnDidLoadThumbnailEvent
	{
		get { return this.onDidLoadThumbnailEvent; }
		set { this.onDidLoadThumbnailEvent = value; }
	}

	/**
	 * @brief マッチングマネージャ
	 */
	public MatchingManager MatchingMngr {
		get { return _matchingManager; }
		set { _matchingManager = value; }
	}

	// ================================================================ //

	// MonoBehaviour

	protected override bool OnConstruct()
	{
		// Gives the texture the same scale as the empty placeholder, so swapping between them
		// keeps the cell size.
		character.Texture.cachedTransform.localScale = emptyThumb.cachedTransform.localScale;
		button.OnPressDelegate = OnButtonPressed;
		button.OnLongPressDelegate = ShowCharacterDetailScreen;
		button.OnWillLongPress = () => { return _isDetail; };

		UserDeckManager manager = UserDeckManager.Instance;
		if (manager != null){
			// Removing before adding leaves a single subscription even if OnConstruct runs again.
			manager.OnDidChangeUserDeck -= OnDidChangeUserDeck;
			manager.OnDidChangeUserDeck += OnDidChangeUserDeck;
		}

		return true;
	}

	protected void OnDestroy()
	{
		UserDeckManager manager = UserDeckManager.Instance;
		if (manager != null){
			// Drops the deck subscription added in OnConstruct.
			manager.OnDidChangeUserDeck -= OnDidChangeUserDeck;
		}
	}

	// ================================================================ //

	public void LoadCharacter(CharacterThumb thumb, bool isDetail = true)
	{
		// Copies another thumb's proxy, data and label parameter, reading that thumb's protected
		// _paramType directly.
		LoadCharacter(thumb.Proxy, thumb.Data, isDetail, thumb._paramType);
	}

	public void LoadCharacter(UserCharacterProxy proxy, object data, bool isDetail = true, ParameterType defaultParameter = ParameterType.Level, bool noUnload = false)
	{
		// The inner LoadCharacter clears _proxy, so _proxy is assigned after that call in both
		// branches.
		if (proxy != null)
		{
			if (_isCatalog)
			{
				// Catalog cells load the image only for characters in the collection, and they
				// skip RefreshUserDeck.
				if(proxy.IsInCollection == true)
				{
					LoadCharacter(proxy.characterId, data, isDetail, noUnload);
				}
				else
				{
					ShowUncatalogedCharacter();
				}
				_proxy = proxy;
				RefreshLabel(defaultParameter);
			}
			else
			{
				LoadCharacter(proxy.characterId, data, isDetail, noUnload);
				_proxy = proxy;
				RefreshLabel(defaultParameter);
				RefreshUserDeck();
			}
		}
		else
		{
			// A null proxy yields an empty cell with a plain label.
			ShowEmptyCharacter();
		}
	}

	/**
	 * キャラクター情報からキャラクターを更新する
	 * @see CharacterThumb::LoadCharacter(UserCharacterProxy proxy, object data, bool isDetail)
	 */
	protected void LoadCharacter(uint characterId, object data, bool isDetail = true, bool noUnload = false)
	{
		_proxy = null;
		_data = data;

		// Unless noUnload is set, both placeholders are enabled and the current texture is
		// unloaded before the new load starts.
		if (!noUnload)
		{
			loadingThumb.enabled = true;
			emptyThumb.enabled = true;
			// 画像クリア
			character.Unload();
		}
		// The button is reset to the empty sprite with no texture; OnCharacterLoaded switches it
		// to the texture later.
		button.Construct();
		button.Sprite = emptyThumb;
		button.Texture = null;
		button.ForceUpdate();
		character.Texture.color = Color.white;

		character.Load(GetResourceId(characterId), true, true, OnCharacterLoaded);

		_isDetail = isDetail;
	}

	/// <summary>
	/// Shows the closed thumb: the empty sprite becomes "thumbClosed", the button is disabled and
	/// the long press to details is turned off. _proxy is left for the caller to set.
	/// </summary>
	public void ShowUncatalogedCharacter()
	{
		_data = null;
		loadingThumb.enabled = false;
		button.Sprite = null;
		emptyThumb.spriteName = "thumbClosed";
		_isDetail = false;
		button.enabled = false;
	}

	/**
	 * @brief 空のキャラクター読んだ時
	 */
	protected void ShowEmptyCharacter()
	{
		// Clears proxy and data, shows only the empty placeholder and unloads any image; the label
		// falls back to the plain format.
		_proxy = null;
		_data = null;

		loadingThumb.enabled = false;
		emptyThumb.color = Color.white;
		emptyThumb.enabled = true;
		// 画像クリア
		character.Unload();
		_isDetail = false;

		// カラー調整
		button.Construct();
		button.Sprite = emptyThumb;
		button.Texture = null;
		button.ForceUpdate();

		RefreshLabel(ParameterType.None);
	}

	protected void OnCharacterLoaded(ResourceUITexture texture, bool success)
	{
		// On failure only the loading placeholder is hidden, so the empty placeholder stays
		// visible.
		if (success) {
			// 読み込みが終了したら
			// 読み込むまで色調や角丸を適用出来ないので、後付け
			if (OnDidLoadThumbnailEvent != null)
			{
				// Listeners run before the button takes the texture and receive the level label as
				// well.
				OnDidLoadThumbnailEvent(button, texture, localizedLevel, success);
			}
			button.Sprite = null;
			button.Texture = texture.Texture;
			button.ForceUpdate();

			emptyThumb.enabled = false;
		}
		loadingThumb.enabled = false;
	}

	/**
	 * @brief DragPanelContentsを追加する
	 */
	public void AddDragPanelContents(UIDraggablePanel panel = null)
	{
		// The component goes on the texture's object; a null panel leaves draggablePanel unset.
		UIDragPanelContents dragPanelContents = character.gameObject.AddComponent<UIDragPanelContents>();
		if (panel != null) {
			dragPanelContents.draggablePanel = panel;
		}
	}

	/**
	 * @brief GridDraggableを追加する
	 */
	public void AddGridDraggable(UISimpleGrid grid)
	{
		UISimpleGridDraggable simpleGridDraggable = character.gameObject.AddComponent<UISimpleGridDraggable>();
		if (grid != null) {
			// A null grid leaves the grid field unset.
			simpleGridDraggable.grid = grid;
		}
	}

	protected void OnButtonPressed(bool isDown, SimpleButton button)
	{
		// Forwarded only while this component is enabled and a handler has been set.
		if (enabled && _onPressHandler != null)
		{
			_onPressHandler.Invoke(this, isDown);
		}
	}

	/**
	 * @brief キャラクター詳細情報画面へ移動
	 **/
	public void ShowCharacterDetailScreen()
	{
		// Nothing opens when no proxy is held or when a CharacterDetailSliderScreen already exists
		// in the scene.
		if (_proxy == null) {
			return;
		}

		if (GameObject.FindObjectOfType(typeof(CharacterDetailSliderScreen)))
		{
			Debug.LogWarning("Already Instantiate CharacterDetailSliderScreen. Skip ToCharacterDetailScreen().");
			return;
		}

		if (_onWillOpenCharacterDetailInfo != null)
		{
			OnWillOpenCharacterDetailInfo();
		}

		//次の画面をロード
		ScreenController.Instance.PushScreen(infoPrefab, delegate(SimpleScreen screen) {
			CharacterDetailSliderScreen detailInfoScreen = (CharacterDetailSliderScreen)screen;
			// The lock flag, the favorite handler and catalog mode go to the new screen before it
			// loads the proxy.
			detailInfoScreen.LockEnabled = _lockEnabled;
			detailInfoScreen.OnWillChangeIsFavorite = _onWillChangeIsFavorite;
			detailInfoScreen.LoadCharacter(_proxy, _isCatalog);

			if (MatchingMngr != null && detailInfoScreen.MatchingMngr != null)
			{
				// 前の画面で片側のイベントを監視している場合は，両方に引き継ぐ
				detailInfoScreen.MatchingMngr.onPhotonCustomRoomPropertiesChanged += MatchingMngr.onPhotonCustomRoomPropertiesChanged;
				// Any player property change also sends the detail screen back. The handlers added
				// are the previous manager's delegate values at this moment; later changes to them
				// are not carried over.
				detailInfoScreen.MatchingMngr.onPhotonPlayerPropertiesChanged += detailInfoScreen.BackToPreviousScreen;   // マッチングチェック用コールバック追加
				detailInfoScreen.MatchingMngr.onPhotonPlayerPropertiesChanged += MatchingMngr.onPhotonPlayerPropertiesChanged;
				detailInfoScreen.MatchingMngr.onPhotonPlayerConnected += MatchingMngr.onPhotonPlayerConnected;
				detailInfoScreen.MatchingMngr.onPhotonPlayerDisconnected += MatchingMngr.onPhotonPlayerDisconnected;
			}
		});
	}

	protected string GetParameterText(string defaultString, UserCharacterProxy proxy)
	{
		// Checks the thumb's own _proxy. A catalog cell for an uncollected character reads as
		// unavailable instead of showing the number.
		if (IsCatalog == true && _proxy.IsInCollection == false)
		{
			return I18nInstance.Translate("menu.character_thumb.unavailable");
		}
		return defaultString;
	}

	/**
	 * @brief ラベルを更新する
	 */
	public void RefreshLabel(ParameterType type)
	{
		_paramType = type;

		// Makes sure the single parameter slot exists before it is written below.
		if (localizedLevel.I18nParameters == null)
		{
			localizedLevel.I18nParameters = new string[1];
		}
		string levelFormat = string.Empty;
		string levelNumber = string.Empty;

		if (_proxy != null)
		{
			switch (_paramType)
			{
			case ParameterType.None:
				levelFormat = "menu.character_thumb.plain.format";
				levelNumber = string.Empty;
				break;
			case ParameterType.Level:
				// Example: a level 35 proxy not at max gives key
				// "menu.character_thumb.level.format" with parameter "35".
				levelFormat = _proxy.IsLevelMax ? "menu.character_thumb.level_max.format" : "menu.character_thumb.level.format";
				levelNumber = _proxy.level.ToString();
				break;
			case ParameterType.HitPoint:
				levelFormat ="menu.character_thumb.hp.format";
				levelNumber = GetParameterText(_proxy.hitPoints.ToString(), _proxy);
				break;
			case ParameterType.AttackPoint:
				levelFormat ="menu.character_thumb.attack.format";
				levelNumber = GetParameterText(_proxy.attackPoints.ToString(), _proxy);
				break;
			case ParameterType.RecoveryPoint:
				levelFormat ="menu.character_thumb.recovery.format";
				levelNumber = GetParameterText(_proxy.recoveryPoints.ToString(), _proxy);
				break;
			case ParameterType.Luck:
				levelFormat ="menu.character_thumb.luck.format";
				levelNumber = GetParameterText(_proxy.luck.ToString(), _proxy);
				break;
			case ParameterType.Cost:
				levelFormat ="menu.character_thumb.cost.format";
				levelNumber = GetParameterText(_proxy.partyCost.ToString(), _proxy);
				break;
			case ParameterType.Number:
				levelFormat ="menu.character_thumb.number.format";
				levelNumber = _proxy.number.ToString();
				break;
			case ParameterType.CreatedAt:
				levelFormat ="menu.character_thumb.createdAt.format";
				// The Unix createdAt is converted, wrapped in JstDateTime, and its date is
				// formatted as yyyy/MM/dd.
				levelNumber = new JstDateTime(TimeUtils.FromUnixTime(_proxy.createdAt)).Date.ToString("yyyy/MM/dd");
				break;
			}
		}
		else
		{
			// With no proxy, every type gives the plain format and an empty parameter.
			levelFormat = "menu.character_thumb.plain.format";
			levelNumber = string.Empty;
		}

		localizedLevel.I18nKey = levelFormat;
		localizedLevel.I18nParameters[0] = levelNumber;
		localizedLevel.UpdateTranslation();

	}

	/**
	 * @brief 編成中のキャラクターを更新する
	 * @param userDeckManager ユーザーデッキ
	 */
	protected void OnDidChangeUserDeck(UserDeckManager userDeckManager)
	{
		// Deck changes apply only when LockEnabled; the public RefreshUserDeck goes through here
		// too, so the same check applies to it.
		if (_lockEnabled)
		{
			RefreshUserDeck(userDeckManager);
		}
	}

	/**
	 * @brief 編成中のキャラクターを更新する
	 * @param userDeckManager ユーザーデッキ
	 */
	protected void RefreshUserDeck(UserDeckManager userDeckManager)
	{
		// Only characters present in the deck map are updated; the favorite flag is saved first so
		// a change made by the copy can be detected.
		if (_proxy != null && _proxy.userCharacterId != null && userDeckManager.UserDeckMap.ContainsKey(_proxy.userCharacterId))
		{
			bool isFavorite = _proxy.isFavorite;
			_proxy.Copy(userDeckManager.UserDeckMap[_proxy.userCharacterId]);
			RefreshLabel(_paramType);

			if (isFavorite != _proxy.isFavorite && _onDidChangeIsFavorite != null)
			{
				// Fires only if the copied data flipped the favorite flag.
				_onDidChangeIsFavorite(this, _proxy.isFavorite);
			}
		}
	}

	/**
	 * @brief 編成中のキャラクターを更新する
	 */
	public void RefreshUserDeck()
	{
		UserDeckManager manager = UserDeckManager.Instance;
		if (manager != null){
			OnDidChangeUserDeck(manager);
		}
	}

	/**
	 * @enum ParameterType
	 * @brief レベルラベルに表示するパラメータの種類
	 */
	public enum ParameterType
	{
		/// <summary>
		/// Selects the label format in RefreshLabel; None shows the plain format with no number.
		/// </summary>
		None			= 0,
		Level			= 1,
		HitPoint		= 2, //!< HP
		AttackPoint		= 3, //!< ATK
		RecoveryPoint	= 4, //!< RCV
		Cost			= 5, //!< COST
		Luck			= 6, //!< 運
		Number			= 7,
		CreatedAt		= 8, //!<取得日
	}

	/**
	 * @brief CharacterThumb::OnDidChangeIsFavorite のハンドラ
	 */
	public delegate void OnDidChangeIsFavoriteHandler(CharacterThumb thumb, bool state);
	/**
	 * サムネイルロード完了時に呼ばれるデリゲート
	 */
	public delegate void OnDidLoadThumbailHandler(SimpleButton button, ResourceUITexture texture, LocalizedUILabelHelper label, bool success);

	/// <summary>
	/// Receives the thumb and whether the button is down.
	/// </summary>
	public delegate void OnPressHandler(CharacterThumb thumb, bool isDown);
	public delegate void OnWillOpenCharacterDetailInfoHandler ();

}

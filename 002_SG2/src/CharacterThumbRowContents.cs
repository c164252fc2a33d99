/*
 * Fills one row of a character list. Awake looks up named child transforms once, and each Update
 * method writes into one of them, returning early when that child was not found. SetThumb creates
 * a CharacterThumb under the "Thumbnail" child and loads it. The press handlers use that thumb, so
 * SetThumb must run before SetThumbnailPressEventForMultiPlay. A press then asks the server for
 * the owner's character by OwnerUserId and UserCharacterId, copies the returned luck onto the
 * thumb's proxy and opens the detail screen.
 */
using SG2;
using I18n;

public class CharacterThumbRowContents : MonoBehaviourBase {

	public UnityEngine.GameObject thumbPrefab;

	/// <summary>
	/// Null until SetThumb runs. Each SetThumb call creates a new thumbnail and replaces this
	/// reference, and this code does not destroy the earlier one.
	/// </summary>
	protected CharacterThumb _thumb;

	protected UnityEngine.Transform _thumbContainer;
	protected UnityEngine.Transform _nickNameTrans;
	protected UnityEngine.Transform _friendPointTrans;
	protected UnityEngine.Transform _rankTrans;
	protected UnityEngine.Transform _rankTitleTrans;
	protected UnityEngine.Transform _isFriendTrans;
	protected UnityEngine.Transform _lastPlayTrans;
	protected UnityEngine.Transform _skillTrans;	//NOT PUT IN DECL BCZ NEED TO SLIDE UI TO RIGHT

	// action when loading thumbnail
	protected CharacterThumb.OnDidLoadThumbailHandler onDidLoadThumbnailEvent;

	/// <summary>
	/// Set by SetThumbnailPressEventForMultiPlay and read by ShowCharacterDetailAfterGetLuck to
	/// build the server request.
	/// </summary>
	protected string _ownerUserId;
	protected uint _userCharacterId;

	#region PROPERTIES
	public CharacterThumb Thumb{ get{ return _thumb; } }
	public CharacterThumb.OnDidLoadThumbailHandler OnDidLoadThumbnailEvent{ get{ return onDidLoadThumbnailEvent; } set{ onDidLoadThumbnailEvent = value; } }
	
	public string OwnerUserId{ get{ return _ownerUserId; } set{ _ownerUserId = value; } }
	public uint UserCharacterId{ get{ return _userCharacterId; } set{ _userCharacterId = value; } }
	#endregion

    #region SERIALIZABLE MEMBERS
    [UnityEngine.SerializeField]
    protected UnityEngine.Transform transAbilityHeader;
    [UnityEngine.SerializeField]
    protected UnityEngine.Transform transAbilityNoneText;
    #endregion


	/// <summary>
	/// Transform.Find searches by name or path below this transform and gives null when nothing
	/// matches; every Update method checks for that null.
	/// </summary>
	protected override void Awake(){

		// do awake stuff
		base.Awake();

		// get child transforms
		_thumbContainer = _transform.Find( "Thumbnail" );
		_nickNameTrans = _transform.Find( "NickName" );
		_friendPointTrans = _transform.Find( "FriendPoint" );
		_rankTrans = _transform.Find( "Rank" );
		_rankTitleTrans = _transform.Find( "RankTitle" );
		_isFriendTrans = _transform.Find( "IsFriend" );
		_lastPlayTrans = _transform.Find( "LastPlay" );
		_skillTrans = _transform.Find( "Skill" );
	}

	/// <summary>
	/// Builds a new UserCharacterData from only an id, level and skill level, with experience zero.
	/// It wraps that data in a proxy whose other constructor arguments are null, then goes through
	/// the proxy overload.
	/// </summary>
	public virtual void SetThumb(uint characterId, uint level, uint skillLevel, UISimpleGrid grid ) {
		
		// early out
		if( _thumbContainer == null ){
			return;
		}
		
		// create dummy proxy
		UserCharacterData characterData = new UserCharacterData();
		characterData.characterId = characterId;
		characterData.level = level;
		characterData.experiencePoints = 0;
		characterData.skillLevel = skillLevel;
		UserCharacterProxy proxy = new UserCharacterProxy( null, characterData, null, null );
		
		// set thumb with proxy
		SetThumb( proxy, grid );
	}

	public virtual void SetThumb( UserCharacterProxy proxy, UISimpleGrid grid ){
		
		// early out
		if( _thumbContainer == null ){
			return;
		}
		
		// create thumbnail
		UnityEngine.GameObject thumbnailGo = NGUIUtils.Instantiate( thumbPrefab, _thumbContainer, null );
		_thumb = thumbnailGo.GetComponent<CharacterThumb>();

		// set delegate then load
		_thumb.OnDidLoadThumbnailEvent = OnDidLoadThumbnailEvent;
		_thumb.LoadCharacter( proxy, null, true, CharacterThumb.ParameterType.Level, false );
		
		// add to draggable uigrid if parameter not null
		if( grid != null ){
			_thumb.AddGridDraggable( grid );
		}
        _thumb.ButtonCollider.center = new UnityEngine.Vector3(0, 0, 10);
	}

	public virtual void UpdateNickName( string nickName ){

		// early out
		if( _nickNameTrans == null ){
			return;
		}

		// set text
		UISysFontLabel label = _nickNameTrans.GetComponent<UISysFontLabel>();
		label.Text = nickName;
		label.enabled = true;
	}

	public virtual void UpdateFriendPoints( uint points ){

		// early out
		if( _friendPointTrans == null ){
			return;
		}

		// set text
		LocalizableBase localizableBase = _friendPointTrans.GetComponent<LocalizableBase>();
		// The points are shown with a leading plus sign; 30 becomes the parameter "+30".
		localizableBase.I18nParameters = new string[]{ "+" + points.ToString() };
		localizableBase.UpdateTranslation();

	}

	public virtual void UpdateRank( uint rank ){
		
		// early out
		if( _rankTrans == null ){
			return;
		}

		// remove trans if rank is max
		if( rank == uint.MaxValue ){
			Destroy( _rankTitleTrans.gameObject );
			Destroy( _rankTrans.gameObject );
			return;
		}

		// set text
		LocalizableBase localizableBase = _rankTrans.GetComponent<LocalizableBase>();
		localizableBase.I18nParameters = new string[]{ rank.ToString() };
		localizableBase.UpdateTranslation();
	}

	public virtual void UpdateIsFriend( bool isFriend ){
		
		// remove mark if not a friend
		if( !isFriend && _isFriendTrans != null ){
			Destroy( _isFriendTrans.gameObject );
		}
	}

	public virtual void UpdateLastPlay( TimeUtils.RelativeTime relativeTime ){
		
		// early out
		if( _lastPlayTrans == null ){
			return;
		}

		// set text
		LocalizableBase localizableBase = _lastPlayTrans.GetComponent<LocalizableBase>();
		// The translation key ends with relativeTime.timeKey, and relativeTime.time is the only
		// parameter.
		localizableBase.I18nKey = "menu.character_thumb.last_play_format." + relativeTime.timeKey;
		localizableBase.I18nParameters = new string[]{ relativeTime.time.ToString() };
		localizableBase.UpdateTranslation();
	}

	public virtual void UpdateSkill( string title ){
		
		// early out
		if( _skillTrans == null ){
			return;
		}

		// set text
		UISysFontLabel label = _skillTrans.GetComponent<UISysFontLabel>();
		label.Text = title;
		label.enabled = true;
	}

    public bool SetAbilityIcon( SG2.UserCharacterProxy characterProxy, UISimpleGrid grid, bool hasParentPopup, bool isEnablePushEvent, float positionZ = 0.0f )
    {
        bool active = true;

        // Returns whatever CreateAbilityIcon reports, using the serialized header and none-text
        // transforms; the initial true is always overwritten.
        active = UIPartsCreator.Instance.CreateAbilityIcon(transAbilityHeader, characterProxy, grid, transAbilityNoneText, hasParentPopup, isEnablePushEvent, null, positionZ);

        return active;
    }

	#region ADDTIONAL THUMBNAIL FUNCTION
	/// <summary>
	/// Needs OwnerUserId set, because it calls ToString on it. Luck is copied and the detail screen
	/// opened only when the call returns no error. The callback returns true in either case, and
	/// errors also go to UsersStatusUpdateErrorHandler.
	/// </summary>
	protected void ShowCharacterDetailAfterGetLuck(){
		SG2.MultiPlayCharacterRequest request = new SG2.MultiPlayCharacterRequest ();
		request.characterId = UserCharacterId;
		request.userId = OwnerUserId.ToString ();
		SG2.MultiPlayCharacterAPI api = new SG2.MultiPlayCharacterAPI (request);
		ScreenController.Instance.ExecuteClientAPI (api, "multi_play_character"
			, delegate(APIError error) {
			if (error == null) {
				// set luck
				_thumb.Proxy.luck = api.Response.luck;

				// show detail
				_thumb.ShowCharacterDetailScreen ();
			}
			return true;
		}
		, ScreenController.Instance.UsersStatusUpdateErrorHandler, true, false);
	}

	/// <summary>
	/// _thumb is used without a null check, so SetThumb must have created the thumbnail first.
	/// </summary>
	public void SetThumbnailPressEventForMultiPlay(string userId,uint userCharacterId, MatchingManager matchingManager){
		OwnerUserId = userId;
		UserCharacterId = userCharacterId;

		// ADD BUTTON ACTION
		_thumb.button.OnPressDelegate = new SimpleButton.OnPressHandler (OnPressCharacterThumbnailForMultiPlay);
		_thumb.button.OnLongPressDelegate = new SimpleButton.OnLongPressHandler (OnLongPressCharacterThumbnailForMultiPlay);
		_thumb.MatchingMngr = matchingManager;
	}
	
	/// <summary>
	/// Makes a normal tap run whatever long-press delegate the button already holds. The long-press
	/// delegate is invoked without a null check, so one must be assigned.
	/// </summary>
	public void CopyLongPressEventToPress(){
		if (_thumb != null && _thumb.button != null) {
			_thumb.button.OnPressDelegate = new SimpleButton.OnPressHandler (CallOnLongPressEvent);
		}
	}

	protected void CallOnLongPressEvent(bool isDown, SimpleButton button)
	{
		// Acts on release (isDown false) and only while this component is enabled.
		if (!isDown && this.enabled) {
			if(_thumb != null && _thumb.button != null){
				_thumb.button.OnLongPressDelegate();
			}
		}
	}
	
	// called when finished pressing thumbnail
	protected void OnPressCharacterThumbnailForMultiPlay(bool isDown, SimpleButton button)
	{
		if (!isDown && this.enabled) {
			ShowCharacterDetailAfterGetLuck ();
		}
	}
	
	// called when finished long pressing thumbnail
	protected void OnLongPressCharacterThumbnailForMultiPlay()
	{
		ShowCharacterDetailAfterGetLuck ();
	}

	public void SetEnableThumbnailPress( bool isEnable ){
		if (_thumb != null) {
			if (_thumb.button != null) {
				_thumb.button.enabled = isEnable;
				if(!isEnable){
					// When disabling, the disabled background colour is set to fully opaque.
					_thumb.button.backgroundDisabledColor.a = 1.0f;
				}
			}
			if (_thumb.ButtonCollider != null) {
				_thumb.ButtonCollider.enabled = isEnable;
			}
		}
	}
	
	public void DisableOnPressThumbnailEvent(){
		if (_thumb != null && _thumb.button != null) {
			// Clears both handlers but leaves the button and collider enabled, unlike
			// SetEnableThumbnailPress.
			_thumb.button.OnPressDelegate = null;
			_thumb.button.OnLongPressDelegate = null;
		}
	}
	#endregion
}

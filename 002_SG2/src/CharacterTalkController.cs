/*
 * Represents one dialog line: its balloon, typed text, full character sprite, name label and a
 * chibi character loaded through a callback. Initialize hides the object, marks it Current and
 * starts the chibi load. IsEndLoad turns true only once that callback has run. Show reveals the
 * line and starts typing. ChangePast turns the line into a smaller Past entry that shows the chibi
 * instead of the full sprite, grays the balloon and re-anchors the name; Scroll then moves Past
 * entries upward.
 */
using UnityEngine;
using SG2;
using System;

public class CharacterTalkController : MonoBehaviour {
	public enum TalkState {
		Current = 0,
		Past
	}
	
	// Private Const
	private const float PAST_CHARACTER_NAME_OFFSET = 30f;
	
	// Public
	public GameObject chibiCharObject;
	public GameObject talkTextObject;
	public GameObject characterSpriteObject;
	public GameObject ballonObject;
	public GameObject charNameObject;
	
	
	// Private
	private CharacterSpriteController _childCharSpriteCtrl;
	private ChabanBalloonController _childBallonCtrl;
	private TalkTextController _talkTextCtrl;
	private AllyController _ally;
	private UISpriteAnimator _chibiCharAnimator;
	private bool _isShow;
	/// <summary>
	/// Current until ChangePast and Past from then on; ChabanController scrolls only Past entries.
	/// </summary>
	private TalkState _state;
	/// <summary>
	/// Guards ChangePast, which needs _ally and _chibiCharAnimator from the load callback.
	/// </summary>
	private bool _isEndLoad;
	private uint _actorType;
	private ChabanController _chabanCtrl;

	// Public Property	
	public TalkState State {
		get {
			return _state;
		}
	}
	
	public bool IsEndLoad {
		get {
			return _isEndLoad;
		}
	}
	
	// Unity method
	private void Start () {
		
	}
	
	private void Update () {

	}
	
	// Private method
	private void SetCharacterName (MasterQuestDialogLineData lineData) {
		UISysFontLabel label = charNameObject.GetComponent<UISysFontLabel>();
		string characterName = string.Empty;
		MasterCharacterDataMap charactes = SG2Instance.Master.Data.characters; 
		// An unknown actor id leaves the name empty.
		if ( charactes.ContainsKey(lineData.actor.id)) {
			characterName = (string)charactes[lineData.actor.id].name;
		}
		label.Text = characterName;
		
		ChabanController.SetAnchorPropertyByTeam(charNameObject, lineData.actor.type);
		// Foe names are also pivoted left, matching their mirrored anchor.
		if (lineData.actor.type == (uint)SG2.MasterCharacterDataUtils.Type.Foe) { //ENEMY
			UISysFontLabel labelEx = charNameObject.GetComponent<UISysFontLabel>();
			labelEx.pivot = UIWidget.Pivot.Left;
		}
	}
	
	private float GetScaleForBaseSize (float scale) {
		// Inverse of the parent's scale, so 0.5 gives 2 and a child scaled by it keeps its base
		// size.
		float ret = 1f / scale;
		
		return ret;
	}
	
	// Ppblic method
	public void Initialize (ChabanController chabanCtrl,
     MasterQuestDialogLineData lineData, Vector3 initialPosition, UIAtlas characterAtlas)
    {
		Hide();
		
		_state = TalkState.Current;
		_isEndLoad = false;
		_actorType = lineData.actor.type;
		_chabanCtrl = chabanCtrl;
		// Starts at scale 1, because ChangePast later shrinks it.
		transform.localScale = new Vector3(1f, 1f, 1f);
		transform.localPosition = initialPosition;
		
		_childCharSpriteCtrl = characterSpriteObject.GetComponent<CharacterSpriteController>();
		_childBallonCtrl = ballonObject.GetComponent<ChabanBalloonController>();
		_talkTextCtrl = talkTextObject.GetComponent<TalkTextController>();
        // Runs when the chibi asset bundle has loaded; everything that needs the loaded chibi is
        // done here.
        ResourceManager<AssetBundleHandle>.OnDidLoadHandler OnLoaded = (AssetBundleHandle handle) =>
        {
            GameObject prefab = (GameObject)handle.Obj;
            GameObject instance = NGUIUtils.Instantiate(prefab, chibiCharObject.transform, null);
            instance.transform.localPosition = new Vector3(0, 0, 0);
            _ally = instance.GetComponent<AllyController>();
            _chibiCharAnimator = _ally.TransformBody.GetComponent<UISpriteAnimator>();
			
            if (lineData.actor.type == (uint)SG2.MasterCharacterDataUtils.Type.Foe)
            { //ENEMY
                // Foe chibis are turned 180 degrees about Y, and their container is anchored as a
                // foe.
                instance.transform.Rotate(0, 180, 0);
                ChabanController.SetAnchorPropertyByTeam(chibiCharObject, lineData.actor.type);
            }
            // The chibi stays hidden until the line becomes Past.
            _ally.gameObject.SetActive(false);
            //默认循环
            for (int i = 0; i < _chibiCharAnimator.animations.Length; ++i)
            {
                _chibiCharAnimator.animations[i].loop = true;
            }
            // Set last, so IsEndLoad is true only after _ally and the animator are ready.
            _isEndLoad = true;
        };

        AllyController.CreateForChaban(lineData.actor.id, _ally, _chibiCharAnimator, _isEndLoad, transform, OnLoaded);
		
		_childBallonCtrl.Initialize(lineData);
		_talkTextCtrl.Initialize(lineData);
		_childCharSpriteCtrl.Initialize(lineData.actor.id, characterAtlas, lineData.actor.type);
		
		SetCharacterName(lineData);
	}
	
	public void Show () {
		gameObject.SetActive(true);
		_childCharSpriteCtrl.Show();
		_talkTextCtrl.StartShow();
	}
	
	public void Hide () {
		gameObject.SetActive(false);
	}
	
	public void ChangePast (float scale) {
		// Only a Current line changes, so a second call does nothing.
		if (_state == TalkState.Current) {
			transform.localScale = new Vector3(scale, scale, 1f);
			// オブジェクト全体にかかるスケールを、スケーリング後も調整する
			Vector2 offsetMargin = _chabanCtrl.GetPastBallonOffset(_actorType, ballonObject.transform.localScale.x * scale);
			// x is replaced rather than added, so past lines on one side line up, while y rises by
			// the margin. On a 960x640 screen a non-foe line moves to x 192 and rises 160.
			transform.localPosition = new Vector3(offsetMargin.x, transform.localPosition.y + offsetMargin.y, transform.localPosition.z);
			
			// チビキャラをスケールに合わせて調整
			float baseSizeScale = GetScaleForBaseSize(scale);
			// With scale 0.5 the chibi gets scale 2, so it stays at base size inside the halved
			// line.
			_ally.gameObject.transform.localScale = new Vector3(baseSizeScale, baseSizeScale, 1f);
			_ally.gameObject.SetActive(true);
			_chibiCharAnimator.Play("idle", true, null);
			
			// キャラクターのスプライトを非表示
			_childCharSpriteCtrl.Hide();
			// 吹き出しをグレーアウトする
			_childBallonCtrl.GrayOut();
			// 名前ラベルの大きさと位置を変更する
			Vector3 nameLabelScale = charNameObject.transform.localScale;
			// The name label grows by the same factor to undo the shrink.
			charNameObject.transform.localScale = new Vector3(nameLabelScale.x * baseSizeScale, nameLabelScale.y * baseSizeScale, nameLabelScale.z);
			UIAnchorEx anchorEx = charNameObject.GetComponent<UIAnchorEx>();
			if (anchorEx != null) {
				Transform baseTransform = _ally.gameObject.transform.Find("Base");
				if (baseTransform != null) {
					// The name is re-anchored to the chibi's Base panel, offset 30 pixels for
					// allies and -30 for any other type.
					anchorEx.widgetContainer = null;
					anchorEx.panelContainer = baseTransform.gameObject.GetComponent<UIPanel>();
					if (_actorType == (uint)MasterCharacterDataUtils.Type.Ally){ //ALLY
                        anchorEx.pixelOffset.x = PAST_CHARACTER_NAME_OFFSET;
					}else{
                        anchorEx.pixelOffset.x = -PAST_CHARACTER_NAME_OFFSET;
					}
				}
			}
			
			_state = TalkState.Past;
		}
		
	}
	
	public void Scroll(float scrollDistance) {
		// Adds to y only, so a positive distance moves the line up.
		transform.localPosition = new Vector3(
			transform.localPosition.x,
			transform.localPosition.y + scrollDistance,
			transform.localPosition.z
		);
	}
	
	public TalkTextController.TalkTextState GetTextState () {
		return _talkTextCtrl.TextState;
	}
	
	public void ShowFullText () {
		_talkTextCtrl.ShowFullText();
	}
}

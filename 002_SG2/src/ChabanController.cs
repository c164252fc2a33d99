/*
 * Drives a scripted character dialog during a quest battle. SetTalkData turns dialog event data
 * into one talk object per line, all created up front as children of the camera. StartTalk then
 * shows the first line, enables the next and skip buttons, and blocks puzzle input. Each release
 * of the next button either reveals the full text of a line still typing or advances, shrinking
 * the finished line into a scrolled-up past entry. After the last line, or on skip, EndChaban
 * destroys every talk object and hides the buttons.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public class ChabanController : MonoBehaviour {
	
	public enum BallonFigureType {
		Normal = 0,		// 通常の吹き出し
		Strong			// 強調した吹き出し
	}
	
	// Private Const
	private const float TALK_SHOW_TIME_INIT_VALUE = -1f;
	private const float BALLON_OFFSET_X = 0.15f;
	private const float BALLON_OFFSET_Y = 0.4f;
	private const float BALLON_OFFSET_Z = -600f;
	private const float PAST_TALK_SCALE = 0.5f;
	private const float PAST_BALLON_OFFSET_X = 0.2f;
	private const float PAST_BALLON_OFFSET_Y = 0.25f;
	private const float PAST_BALLON_SCROLL_DISTANCE = 0.14f;
	
	private const string NORMAL_ALLY_BALLON = "window_02";
	private const string NORMAL_ENEMY_BALLON = "window_01";
	private const string STRONG_ALLY_BALLON = "window_02";
	private const string STRONG_ENEMY_BALLON = "window_01";
	
	private const float NEXT_BUTTON_POSITION_Z = -200f;
	private const float talkShowInterval = 1.5f;
	
	/// <summary>
	/// Filled in Start and read statically by other classes, so GetBallonSpriteName fails until
	/// some instance has run Start.
	/// </summary>
	private static Dictionary<BallonFigureType, Dictionary<uint, string>> _ballonSpriteName;

	// Publid
	public QuestController questCtrl;
	public QuestMenuBarController questMenuBarCtrl;
	public BattleController battleCtrl;
	public BattleUIController battleUICtrl;
	public GameObject cameraObject;
	public GameObject characterTalkPrefab;
	public SimpleButton nextButton;
	public SimpleButton skipChabanButton;
	
	// Private
	private SG2.MasterQuestDialogWillStartBattleEventData talkDataWillStartBattle;
	/// <summary>
	/// Every line of the current dialog in display order; _currentTalkIndex is -1 until the first
	/// line shows.
	/// </summary>
	private List<CharacterTalkController> _talkList;
	private bool _isShow;
	private int _currentTalkIndex;

	// Unity method
	private void Start () {
		_talkList = new List<CharacterTalkController>();
		
		// 会話進行ボタンのコールバック指定
		nextButton.OnPressDelegate = OnPushNextButton;
		DisableNextTalkButton();
		
		skipChabanButton.OnPressDelegate = OnPushSkipChabanButtion;
		skipChabanButton.enabled = false;
		DisableSkipTalkButton();
		
		// 会話の吹き出しの種類別スプライト名を構築
		_ballonSpriteName = new Dictionary<BallonFigureType, Dictionary<uint, string>>();
		// Only actor types 1 and 2 get entries, and both figure types map to the same sprite
		// constants.
		Dictionary<uint, string> spriteCollection = new Dictionary<uint, string>();
		spriteCollection.Add(1, NORMAL_ALLY_BALLON);
		spriteCollection.Add(2, NORMAL_ENEMY_BALLON);
		_ballonSpriteName.Add(BallonFigureType.Normal, spriteCollection);
		
		spriteCollection = new Dictionary<uint, string>();
		spriteCollection.Add(1, STRONG_ALLY_BALLON);
		spriteCollection.Add(2, STRONG_ENEMY_BALLON);
		_ballonSpriteName.Add(BallonFigureType.Strong, spriteCollection);
	}
	
	/*
	 * 会話進行ボタンが押された
	 *
	 */
	private void OnPushNextButton (bool isDown, SimpleButton button) {
		// Acts on release only, and ignores releases while the button is disabled.
		if(!isDown && button.enabled == true) {
			UpdateTalk();
		}
	}
	
	private void OnPushSkipChabanButtion (bool isDown, SimpleButton button) {
		if(!isDown){
			EndChaban();
		}
	}
	
	private void Update () {
	
	}


	// Static method
	public static string GetBallonSpriteName (BallonFigureType figureType, uint actorType) {
		// A missing actor type throws KeyNotFoundException.
		return _ballonSpriteName[figureType][actorType];
	}
	
	/*
	 * 味方/敵の配置情報に沿ってアンカー情報を調整する
	 *
	 */
	public static void SetAnchorPropertyByTeam (GameObject targetObject, uint actorType) {
		// Mirrors the anchor for foes by negating its x pixel offset and anchoring to the left
		// side. Calling it twice on one object restores the original offset.
		if (actorType == (uint)SG2.MasterCharacterDataUtils.Type.Foe) { //ENEMY
			UIAnchorEx anchorEx = targetObject.GetComponent<UIAnchorEx>();
			anchorEx.pixelOffset.x = -anchorEx.pixelOffset.x;
			anchorEx.side = UIAnchorEx.Side.Left;
		}
	}

	// Private method
	/*
	 * 会話の進行
	 *
	 */
	private void UpdateTalk () {
		// Does nothing before StartTalk or after EndChaban.
		if (_isShow) {
			TalkTextController.TalkTextState textState = GetCurrentTalkState();
			
			switch (textState) {
			case TalkTextController.TalkTextState.UpdateText :
				_talkList[_currentTalkIndex].ShowFullText();
				break;
			case TalkTextController.TalkTextState.Complete :
				ShowNextTalk();
				break;
			// None, a line not yet started, is ignored.
			default :
				
				break;
			}
		}
	}
	
	/*
	 * 会話用オブジェクトを作る
	 *
	 */
	private void CreateTalkObjects (List<List<SG2.MasterQuestDialogLineData>> talkLineData) {
		// Flattens all groups in order, so lines from several events play as one sequence.
		foreach (List<SG2.MasterQuestDialogLineData> talks in talkLineData) {
			foreach (SG2.MasterQuestDialogLineData lineData in talks) {
				CreateTalkObject(lineData);
			}
		}
	}
	
	private Vector3 GetBallonInitialPosition (SG2.MasterQuestDialogLineData lineData) {
		Vector2 screenSize = battleCtrl.GetScreenSize();
		float zWidth = screenSize.y * 0.5f;  // オブジェクトのz座標が0なので、そのまま使うと半分ぐらいにztールされて表示されてしまう
		float offsetx = BALLON_OFFSET_X;
		// On a 960x640 screen a type 1 line starts at (-144, -64, -600), and any other at (144,
		// -64, -600).
		if (lineData.actor.type == 1) {
			offsetx = -offsetx;
		}
		return new Vector3(screenSize.x * offsetx, screenSize.y * BALLON_OFFSET_Y - zWidth, BALLON_OFFSET_Z);
	}
	
	private float GetPastBallonScrollDistance () {
		// On a screen 640 high, each scroll moves a past line up by 89.6.
		return battleCtrl.GetScreenSize().y * PAST_BALLON_SCROLL_DISTANCE;
	}
	
	private void EnableNextTalkButton () {
		nextButton.gameObject.SetActive(true);
		nextButton.enabled = true;
	}

	private void DisableNextTalkButton () {
		nextButton.gameObject.SetActive(false);
		nextButton.enabled = false;
	}
	
	private void EnableSkipTalkButton () {
		skipChabanButton.gameObject.SetActive(true);
		skipChabanButton.enabled = true;;
	}
	
	private void DisableSkipTalkButton () {
		skipChabanButton.gameObject.SetActive(false);
		skipChabanButton.enabled = false;
	}
	
	private void EndChaban () {
		// Clearing _isShow first makes later button releases do nothing in UpdateTalk.
		_isShow = false;
		Release();
		questMenuBarCtrl.SetBackGroundState(false);
		questCtrl.EnablePuzzle(false);
		DisableNextTalkButton();
		DisableSkipTalkButton();
	}
	
	// Public method
	public void SetTalkData (SG2.MasterQuestDialogDidShowEnemyEventData[] talkDataList) {
		List<List<SG2.MasterQuestDialogLineData>> talkLineData = new List<List<SG2.MasterQuestDialogLineData>>();
		
		
		// Each event keeps its own group of lines, and groups follow array order.
		foreach (SG2.MasterQuestDialogDidShowEnemyEventData data in talkDataList) {
			
			List<SG2.MasterQuestDialogLineData> talks = new List<SG2.MasterQuestDialogLineData>();
			
			foreach (SG2.MasterQuestDialogLineData lineData in data.lines) {
				talks.Add(lineData);
			}

			talkLineData.Add(talks);
		}
		
		CreateTalkObjects(talkLineData);
	}
	
	public void SetTalkData (SG2.MasterQuestDialogWillStartBattleEventData talkData) {
		List<List<SG2.MasterQuestDialogLineData>> talkLineData = new List<List<SG2.MasterQuestDialogLineData>>();
		List<SG2.MasterQuestDialogLineData> talks = new List<SG2.MasterQuestDialogLineData>();
		
		foreach (SG2.MasterQuestDialogLineData lineData in talkData.lines) {
			talks.Add(lineData);
		}
		
		talkLineData.Add(talks);
		CreateTalkObjects(talkLineData);
	}
	
	public Vector2 GetPastBallonOffset (uint actorType, float ballonWidth) {
		Vector2 screenSize = battleCtrl.GetScreenSize();
		// On a 960x640 screen the margin is (192, 160), with x negated to -192 for foes.
		Vector2 offsetMargin = new Vector2(screenSize.x * PAST_BALLON_OFFSET_X, screenSize.y * PAST_BALLON_OFFSET_Y);
		if (actorType == (uint)SG2.MasterCharacterDataUtils.Type.Foe) { //ENEMY
			offsetMargin.x = -offsetMargin.x;
		}		
		return offsetMargin;
	}
	
	public void StartTalk () {
		EnableNextTalkButton();
		EnableSkipTalkButton();

		//这里enable不行，造成skip不行
		questCtrl.DisablePuzzle(false);
		StartCoroutine(_disablePuzzle()); //延迟现实，有效解决NGUI焦点的bug
		
		questMenuBarCtrl.SetBackGroundState(true);
		_isShow = true;
		// -1 sends ShowNextTalk into its first-line branch, which shows index 0.
		_currentTalkIndex = -1;
		ShowNextTalk();
	}
	
	//延迟显示
	private IEnumerator _disablePuzzle()
	{
		yield return new WaitForSeconds(0.125f);
		questCtrl.DisablePuzzle(false);
	}

	/*
	 * 会話オブジェクトを作る
	 *
	 */
	public void CreateTalkObject (SG2.MasterQuestDialogLineData lineData) {
		ScrollPastTalkObject();
		
		// Spawned far off screen; Initialize then hides it and sets its local position under the
		// camera.
		GameObject talkObject = (GameObject)Instantiate(characterTalkPrefab, new Vector3(10000, 10000, 0), Quaternion.identity);
		talkObject.transform.parent = cameraObject.transform;
		CharacterTalkController talkController = talkObject.GetComponent<CharacterTalkController>();
		if (talkController != null) {
			talkController.Initialize(this,
				lineData, GetBallonInitialPosition(lineData),
				battleUICtrl.GetScenarioUIAtlas()
                );
			_talkList.Add(talkController);
		}
	}
	
	/*
	 * 次の会話を呼び出す
	 *
	 */
	public void ShowNextTalk () {
		if (_currentTalkIndex == -1) {  // 最初の会話
			_currentTalkIndex++;
			_talkList[_currentTalkIndex].Show();
		} else {
			if (_currentTalkIndex >= _talkList.Count - 1) { // すべての会話を終えた場合
                EndChaban();
			} else {
				// Waits until the current line's chibi has finished loading, because ChangePast
				// uses it; until then a press does nothing and has to be repeated.
				if (_talkList[_currentTalkIndex].IsEndLoad) {
					// Scrolling before ChangePast moves only the older past lines, so the line
					// being retired keeps its new offset.
					ScrollPastTalkObject();
					// 現在見えている会話を既読にする
					_talkList[_currentTalkIndex].ChangePast(PAST_TALK_SCALE);
					_currentTalkIndex++;
					if(_currentTalkIndex < _talkList.Count){
						_talkList[_currentTalkIndex].Show();
					}
				}
			}
		}
	}
	
	public TalkTextController.TalkTextState GetCurrentTalkState () {
		// Valid only after StartTalk has set a non-negative index.
		return _talkList[_currentTalkIndex].GetTextState();
	}
	
	/*
	 * 既読データに指定している会話オブジェクトを上に移動させる
	 *
	 */
	public void ScrollPastTalkObject () {
		// Every past line moves by the same distance, which keeps their spacing.
		foreach (CharacterTalkController talk in _talkList) {
			if (talk.State == CharacterTalkController.TalkState.Past) {
				talk.Scroll(GetPastBallonScrollDistance());
			}
		}
	}
	
	public void Release () {
		foreach (CharacterTalkController talkController in _talkList) {
			// DestroyImmediate removes the objects within this call rather than at the end of the
			// frame.
			DestroyImmediate(talkController.gameObject);
		}
		_talkList.Clear();
	}
}

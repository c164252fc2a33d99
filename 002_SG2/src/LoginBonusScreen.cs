/*
 * Plays the consecutive-login reward sequence. Initialize stores the reward data and finds the
 * highest day key, then the leader character's assets are downloaded while a fade mask covers the
 * screen. StartDirection builds the stage, character and banner, waits for both load flags, places
 * the camera and character, fades in, and runs the intro walk and icon animations. The first skip
 * press starts the walk to today's item: MoveChara directly, or HideChara first on day 6.
 * Completing that walk runs ShowPopups, which fades out into FinishScreen. _cameraMoveTweener
 * holds the one running sequence, and each stage kills it before replacing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SG2;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Plugins;
using UnityEngine;

/**
 * ログインボーナス演出画面
 **/
public class LoginBonusScreen : SimpleScreen
{
	public Transform loginBonusBannerAnchor;
	public GameObject loginBonusBannerPrefab;
	public GameObject loginBonusStagePrefab;
	public GameObject loginBonusCharacterPrefab;

	public GameObject loginBonusCurrentPopupPrefab;
	public GameObject loginBonusNextPopupPrefab;

	public UISprite spriteBlackSheet;
	public UISprite spriteShadow;
	public UISprite spriteShadowR;
	public UISprite spriteShadowL;

	public UIWidget		dontFollowAnchorWidget; // アンカー

	public SimpleButton skipButton;

	public GameObject tapToNextButton;

	public UISprite spriteBackGround;

	private UserContLoginRewardData _loginBonus;	// ログインボーナスデータ
	/// <summary>
	/// _curDays is also used as an item index, and the code reads item _curDays - 1 as the current
	/// position. It is uint, so it must be at least 1 for that subtraction not to wrap.
	/// </summary>
	private uint _curDays;		// 現在の連続ログイン日数
	/// <summary>
	/// Stays 0 when rewards has no keys. Otherwise it is the largest key, which the icon loop and
	/// the last-day check compare against.
	/// </summary>
	private uint _maxDays;		// 最大の連続ログイン日数

	private ScaleFade _fade;	// フェードマスク

	private uint _characterId;		// キャラクター

	private GameObject _loginBonusBanner;			// バナー
	private GameObject _loginBonusStage;			// ステージ
	private GameObject _loginBonusCharacter;		// キャラクター

	private bool _loadedStage = false;				// ステージのロードが終了したか
	private bool _loadedCharacter = false;			// キャラクターのロードが終了したか

	/// <summary>
	/// Added beyond the left or right shadow sprite so the character is placed past the visible
	/// edge.
	/// </summary>
	private float _charaHideOffsetX = 0.2f;			// カメラ内にキャラが残る誤差
	/// <summary>
	/// Seconds per item of distance for the walk in InitCharaMove.
	/// </summary>
	private float _initCharaSpeed = 0.2f;			// 当日プレゼント取得後、キャラが移動する速さ
	/// <summary>
	/// Seconds per item width in HideChara and MoveChara. Their durations are this times the
	/// distance divided by the item spacing.
	/// </summary>
	private float _charaSpeed = 0.25f;				// プレゼント取得時、キャラが移動する速さ

	/// <summary>
	/// Despite the camera naming, every sequence stored here tweens the character's transform; the
	/// camera is moved only in SetupFirstPos and Close. Each new sequence kills the stored one
	/// first, so an older one is not left running alongside it.
	/// </summary>
	private Sequence _cameraMoveTweener;	// カメラの移動コルーチン
	/// <summary>
	/// Set in SetupFirstPos to the item-3 position, not to the camera's position before this screen
	/// opened. If Close runs before SetupFirstPos, it still holds Vector3.zero.
	/// </summary>
	private Vector3 _defaultCameraPos;		// カメラデフォルト座標

	/// <summary>
	/// Never reset, so only the first skip press starts the walk. Later presses complete whatever
	/// sequence is stored.
	/// </summary>
	private bool _isFirstPress = false;		// スキップボタンが一度押されたか
	private AudioSound _se;					// 再生中の移動音

	/// <summary>
	/// After the base close and OnClosed, the camera is put back to _defaultCameraPos and this
	/// screen's GameObject is destroyed.
	/// </summary>
	public override void Close()
	{
		base.Close();

		OnClosed();

		// カメラの位置をデフォルトに戻す
		Camera.main.transform.position = _defaultCameraPos;

		Destroy(gameObject);
	}

	/**
   * 初期化
   * @params loginBonus ログインボーナスデータ
   **/
	public void Initialize(UserContLoginRewardData loginBonus, Action failed)
	{
		//============================================================
		//	変数を保存
		//============================================================
		// ログインボーナスデータ
		_loginBonus = loginBonus;
		// 連続ログイン日数
		_curDays = loginBonus.loginRepeatCount;
		// 最大の連続ログイン日数
		_maxDays = 0;
		// Example: keys 1 through 7 give _maxDays 7. With no keys the loop is skipped and _maxDays
		// stays 0.
		foreach (uint key in _loginBonus.rewards.Keys)
		{
			_maxDays = (uint)Mathf.Max((int)_maxDays, (int)key); 
		}

		// No display object is built until the download callback reaches ContinueInitialize.
		GetResourcesAndInitialize(failed);
	}

	/// <summary>
	/// リソースを取得し表示オブジェクトを初期化
	/// </summary>
	/// <param name="failed"></param>
	protected void GetResourcesAndInitialize(Action failed)
	{
		// Only one key is requested: the leader character's resource id.
		List<string> keys = new List<string>(8);
		_characterId = this.GetCharacterId();
		keys.Add(LoginBonusCharacter.GetResourceId(_characterId));

		// ダウンロード中はストップ！
		NGUIUtils.SetActiveDownwards(this.tapToNextButton, false);

		// リソース取得チェック
		ScreenController.Instance.DownloadResourcesWithPopup(keys, true, true, delegate(SG2.ClientResourceError resourceError, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
		{
			// The download popup, if any, is closed before either outcome is handled.
			if (popup != null)
			{
				popup.Close();
			}

			// failed is invoked and the sequence stops only when an error occurred and failed was
			// supplied. In any other case ContinueInitialize runs.
			if (resourceError != null && failed != null)
			{
				failed();
				return;
			}

			// 演出開始
			this.ContinueInitialize();
		});
	}

	// 現在のキャラクターIDを取得 : AssetBundle検索用
	protected uint GetCharacterId()
	{
		// The id comes from the leader of the current party. The same id is later passed to
		// LoginBonusCharacter.Initialize.
		UserPartyProxy proxy = new UserPartyProxy();

		// リーダーを取得
		return proxy.GetLeaderUserCharacterFromCurrentParty().characterId;
	}

	// 演出開始
	protected void ContinueInitialize()
	{
		// フェードアウトを作成
		_fade = ScreenController.Instance.CreateScaleFade();

		// 画面をマスク
		_fade.FadeMask();

		// The mask stays up until StartDirection calls FadeIn after both the stage and the
		// character have loaded.
		StartCoroutine(StartDirection());
	}
    
	// キャラ初期化
	private void InitializeCharacter()
	{
		// すでにキャラがあれば削除
		if(_loginBonusCharacter != null)
		{
			Destroy(_loginBonusCharacter);
			_loginBonusCharacter = null;
		}

		// キャラロードフラグを無効化
		_loadedCharacter = false;

		// Character and stage are not parented under this screen. FinishScreen destroys them
		// itself in its pop callback.
		Transform dontFollowTransform = MenuController.Instance.dontFollowObject.transform;

		// オブジェクト作成
		_loginBonusCharacter = NGUIUtils.Instantiate(
			loginBonusCharacterPrefab,
			dontFollowTransform,
			null
			);

		LoginBonusCharacter loginBonusCharacter = _loginBonusCharacter.GetComponent<LoginBonusCharacter>();

		// キャラ作成完了コールバック
		LoginBonusCharacter.OnDidCreateHandler didCreate = delegate()
		{
			// ロード完了フラグを立てる
			_loadedCharacter = true;
		};

		// _loadedCharacter was cleared before this call, so StartDirection waits for this
		// character's didCreate and not a previous one's.
		loginBonusCharacter.Initialize(_characterId, didCreate);
	}

	// バナー 初期化
	private void InitializeBanner()
	{
		// すでにバナーがあれば削除
		if(_loginBonusBanner != null)
		{
			Destroy(_loginBonusBanner);
			_loginBonusBanner = null;
		}

		// オブジェクト作成
		_loginBonusBanner = NGUIUtils.Instantiate(
			loginBonusBannerPrefab,
			loginBonusBannerAnchor,
			null
		);
	}

	// スキップボタン 初期化
	private void InitializeSkipButton()
	{
		// The handler is attached while the button is disabled. It is enabled only by the last
		// icon's init callback or later in ShowPopups.
		skipButton.OnPressDelegate = OnSkipPressed;
		SetSkipButtonEnable(false);
	}
	// スキップボタン 有効化・無効化
	protected void SetSkipButtonEnable(bool val)
	{
		// This toggles the SimpleButton component's enabled flag. OnSkipPressed checks this
		// screen's own enabled flag instead.
		skipButton.enabled = val;
	}

	// ステージ 初期化
	private void InitializeStage()
	{
		// 背景サイズオートリサイズ
		float scale = UIRootHelper.Instance.GetPixelSizeAdjustmentScale(Screen.height);
		// The width is 1.2 times the screen width, so the background overhangs the sides. For a
		// 1000×2000 screen and scale 0.5, the sprite becomes 600×1000.
		Vector3 adjustedSize = new Vector3(Screen.width*1.2f*scale, Screen.height*scale, 0);
		spriteBackGround.transform.localScale = adjustedSize;

		// すでにステージがあれば削除
		if(_loginBonusStage != null)
		{
			Destroy(_loginBonusStage);
			_loginBonusStage = null;
		}

		// Widgetロードフラグを無効化
		_loadedStage = false;

		Transform dontFollowTransform = MenuController.Instance.dontFollowObject.transform;

		// オブジェクト作成
		_loginBonusStage = NGUIUtils.Instantiate(
			loginBonusStagePrefab,
			dontFollowTransform,
			null
			);

		// LoginBonusStage.Initialize calls complete before returning, so _loadedStage is already
		// true when this method ends.
		LoginBonusStage loginBonusStage = _loginBonusStage.GetComponent<LoginBonusStage>();

		// ステージ作成完了コールバック
		LoginBonusStage.OnDidCreateHandler didCreate = delegate()
		{
			// ロード完了フラグを立てる
			_loadedStage = true;
		};

		// ステージ初期化
		loginBonusStage.Initialize(_loginBonus, _maxDays, dontFollowAnchorWidget, didCreate);
	}

	// キャラと・カメラの初期位置設定
	private void SetupFirstPos()
	{
		LoginBonusStage loginBonusStage = _loginBonusStage.GetComponent<LoginBonusStage>();
		var cameraPos = Camera.main.transform.position;

		// カメラ位置をプレゼント3個目の中心に合わせる
		// 当日ログインの場合もあるので精度を上げているが、カメラを動かすだけなので必須ではない
		float setCameraPosX = loginBonusStage.GetItemWorldPos(3).x;
		// Only x changes; the camera keeps its y and z. If the stage has no progress object,
		// GetItemWorldPos gives zero.
		cameraPos.x = setCameraPosX;

		// カメラの初回ポジションを保存
		_defaultCameraPos = cameraPos;

		// カメラ位置を更新
		Camera.main.transform.position = cameraPos;

		// キャラの位置の設定
		Vector3 shadowPos = spriteShadowR.transform.position;
		LoginBonusCharacter loginBonusCharacter = _loginBonusCharacter.GetComponent<LoginBonusCharacter>();
		Vector3 charaPos = _loginBonusCharacter.transform.position;
		Vector3 jumpItemPos = loginBonusStage.GetItemWorldPos(_curDays - 1);
		// The character starts just past the right shadow, at the height of item _curDays - 1 plus
		// the character's OffsetY. For _curDays 3 that is item 2.
		charaPos.x = shadowPos.x + _charaHideOffsetX;
		charaPos.y = jumpItemPos.y + loginBonusCharacter.OffsetY;
		_loginBonusCharacter.transform.position = charaPos;
	}
    
	// 起動演出
	private IEnumerator StartDirection() {
		// ステージ初期化
		InitializeStage();

		// キャラ初期化
		InitializeCharacter();

		// バナー初期化
		InitializeBanner();

		// リソースロード待ち
		while (!_loadedStage || !_loadedCharacter)
		{
			// Polls once per frame until both didCreate callbacks have set their flags. A load
			// that never completes keeps the coroutine here with the mask still up.
			yield return null;
		}

		LoginBonusStage loginBonusStage = _loginBonusStage.GetComponent<LoginBonusStage>();

		// ステージをアクティブにする
		loginBonusStage.Show();

		// カメラ、キャラの初期位置設定
		SetupFirstPos();

		// finish is captured by the FadeIn callback so the coroutine can wait, frame by frame, for
		// the fade to end.
		bool finish = false;
		// フェードマスク解除
		_fade.FadeIn(delegate(){
			finish = true;
		});

		// フェードマスク待ち
		while (!finish)
		{
			yield return null;
		}

		// ごきげん↓的なアニメーション開始
		InitCharaMove();

		// バナーのアニメーション
		LoginBonusBanner banner = _loginBonusBanner.GetComponent<LoginBonusBanner>();
		banner.Show();

		// 通常プレゼント初期化アニメーション
		for (uint i = _curDays; i <= _maxDays; i++)
		{
			// Only the icon for _maxDays gets a callback, which enables skipping and tap-to-next.
			// Example: _curDays 3 and _maxDays 7 animate items 3 to 7. If _curDays exceeds
			// _maxDays, the loop runs zero times and nothing here enables the button.
			Action callBack = null;
			// 最後で終わる
			if(i == _maxDays) 
			{
				callBack = () => {
					// ここでスキップボタンを有効にする
					SetSkipButtonEnable(true);
					// 画面タップでステージに進む
					NGUIUtils.SetActiveDownwards(tapToNextButton, true);
				};
			}
			loginBonusStage.IconInitAnimation(i, _curDays, callBack);
		};

		// スキップボタン初期化
		InitializeSkipButton();
		yield break;
	}

	// 現在プレゼント取得演出
	private IEnumerator ShowPopups() {
		// プレゼント取得演出
		LoginBonusStage loginBonusStage = _loginBonusStage.GetComponent<LoginBonusStage>();

		// 本日分受け取る
		List<UserRewardData> rewardDataList = _loginBonus.rewards[_curDays];
		// The map gives null for an absent, null or empty entry, so no popup is shown then.
		if (rewardDataList != null) 
		{	// 本日分報酬が存在したら
			// Only the first reward in today's list is shown, together with the repeat count.
			var popup = ScreenController.Instance.CreateTopPopup(loginBonusCurrentPopupPrefab, true) as LoginBonusCurrentPopup;
			popup.Setup(rewardDataList[0], _loginBonus.loginRepeatCount);
			popup.Show();

			// 現在プレゼント表示演出待ち
			while (popup != null)
			{
				// Unity's overloaded equality makes popup compare equal to null once its object is
				// destroyed, so this waits for the popup to close.
				yield return null;
			}
		}

		// 明日分ポップアップ表示
		uint nextKey = _curDays + 1;
		// For the last day nextKey is past the final key; the map gives null for an absent key,
		// so the last-day message is shown instead.
		rewardDataList = _loginBonus.rewards[nextKey];
		if (rewardDataList != null) 
		{	// 翌日分報酬が存在したら

			// 明日の報酬を受け取る演出中
			loginBonusStage.EndGetItemAnimation(_curDays);
			// アイコンジャンプ開始
			loginBonusStage.StartJumpAnimation((nextKey));

			// With notNextItem false, the popup shows tomorrow's first reward while that icon
			// jumps.
			var popup = ScreenController.Instance.CreateTopPopup(loginBonusNextPopupPrefab, true) as LoginBonusNextPopup;
			// true = notNextItemはfalseを指定
			popup.Setup(rewardDataList[0], false);
			popup.Show();
			// 明日のアイコンポップアップ表示演出待ち
			while (popup != null)
			{
				yield return null;
			}
		} else {
			// 最後は最後の文言表示を行う
			if(_curDays == _maxDays) 
			{
				// Reached only when no next-day list exists and today is the last day; on an
				// earlier day without a next list no popup appears. The jump stop on nextKey below
				// runs on every path, even where no jump was started.
				var popup = ScreenController.Instance.CreateTopPopup(loginBonusNextPopupPrefab, true) as LoginBonusNextPopup;
				// true = notNextItemはtrueを指定
				popup.Setup(null, true);
				popup.Show();
				// 明日のアイコンポップアップ表示演出待ち
				while (popup != null)
				{
					yield return null;
				}
			}
		}

		// アイコンジャンプ終了
		loginBonusStage.StopJumpAnimation((nextKey));

		// 画面タップでステージに進む
		NGUIUtils.SetActiveDownwards(tapToNextButton, false);
		// スキップボタン有効化
		SetSkipButtonEnable(true);
		// 波音 成功音再生
		SoundManager.Instance.PlaySE("1", 1, 1, 0);

		// 画面を閉じる
		FadeOut();

		yield break;
	}

	// フェードアウト
	protected void FadeOut()
	{
		// 画面遷移をマスク
		_fade.FadeOut(delegate () {
			// 画面終了処理
			FinishScreen();
		});
	}
    
	// 「ごきげん↓的なアニメーション」を開始
	private void InitCharaMove() {

		// Walks the character from just off-screen to item _curDays - 1, then switches it to idle
		// when the sequence ends.
		LoginBonusStage loginBonusStage = _loginBonusStage.GetComponent<LoginBonusStage>();

		// キャラクター走りモーションに
		LoginBonusCharacter loginBonusCharacter = _loginBonusCharacter.GetComponent<LoginBonusCharacter>();
		loginBonusCharacter.PlayAction_Run();

		// 移動先座標
		Vector3 targetPos = _loginBonusCharacter.transform.position;
		// Duration is _initCharaSpeed times the items to cover, counting only those past the fifth
		// once beyond five. _curDays 4 gives 0.2 × 3 = 0.6 s, and _curDays 9 also gives 0.2 × 3 =
		// 0.6 s.
		Vector3 jumpItemPos = loginBonusStage.GetItemWorldPos(_curDays - 1);

		// x値は移動しない
		if(_curDays - 1 != 0)
		{
			// For _curDays 1 the index is 0, so x is left as is and the duration is 0. The
			// character stays where SetupFirstPos put it.
			targetPos.x = jumpItemPos.x;
		}

		// 移動速度の計算
		float duration;
		// 画面に２つ分見えない場合は画面上に写っているプレゼント数に移動時間が依存する
		if (_curDays - 1 <= 5 )
		{
			// _curDaysはおまけが最後なのでキャラの移動に使う数は-1
			duration = _initCharaSpeed * (_curDays - 1);
		} else {
			// 画面の下に写らない+今日が最後なので移動時間がはっきりズレるので
			duration = _initCharaSpeed * (_curDays - 1 - 5);
		}

		// もしモーションが走っていたら止める
		if(_cameraMoveTweener != null)
		{
			HOTweenUtils.Kill(ref _cameraMoveTweener);	
		}

		// The sound is kept in _se so the sequence's OnComplete can stop it. StartCharaMove later
		// replaces _se with its own sound.
		_se = SoundManager.Instance.PlaySE("9", 1, 1, 0);

		// カメラの移動
		Sequence sequence = new Sequence(new SequenceParms()
			.OnComplete(delegate()
				{
					if(_se != null)
					{
						_se.Stop();
					}
	        		loginBonusCharacter.PlayAction_Idle();
	        	}
	        )
		);

		//============================================================
		//	移動アニメーション開始
		//============================================================
		TweenParms tweenParms = new TweenParms();
		tweenParms.NewProp("position", targetPos);
		tweenParms.Ease(EaseType.Linear);
		// A single linear tween on the character's full position. When it ends, the sequence stops
		// the sound and switches to idle.
		sequence.Append(HOTween.To(_loginBonusCharacter.transform, duration, tweenParms));
		
		//============================================================
		//	カメラ移動開始
		//============================================================
		sequence.Play();
		_cameraMoveTweener = sequence;
	}

	// 「プレゼント取得演出」を開始
	private void StartCharaMove() {
		uint curDays = _curDays;

		// キャラクター走りモーションに
		LoginBonusCharacter loginBonusCharacter = _loginBonusCharacter.GetComponent<LoginBonusCharacter>();
		_loginBonusCharacter.GetComponent<LoginBonusCharacter>().PlayAction_Run();

		LoginBonusStage loginBonusStage = _loginBonusStage.GetComponent<LoginBonusStage>();

		// 移動先座標
		float targetPosX = loginBonusStage.GetItemWorldPos(curDays).x;
		// The target is item _curDays, one past the item InitCharaMove walked to. As in
		// SetupFirstPos, the character's OffsetY is added to y.
		float targetPosY = loginBonusStage.GetItemWorldPos(curDays).y;
		Vector3 targetPos = _loginBonusCharacter.transform.position;

		// x軸は目途の背景の中心に移動 → 受取 ～ 明日の中心に移動
		targetPos.x = targetPosX;

		// y軸は受け取る背景に移動
		targetPos.y = targetPosY + loginBonusCharacter.OffsetY;

		// １つ分の距離を計算
		float oneDistance = loginBonusStage.GetItemWorldPos(1).x - loginBonusStage.GetItemWorldPos(2).x;

		// 波音 移動音再生
		_se = SoundManager.Instance.PlaySE("9", 1, 1, 0);

		// oneDistance, item 1's x minus item 2's x, is the per-item spacing that turns distances
		// into durations. Only day 6 takes the leave-and-return route through HideChara.
		if(curDays == 6) 
		{
			// 6日目はストーリー歓迎なのでフェードするアニメーションを使う
			HideChara(targetPos, oneDistance);
		} else {
			// カメラとキャラの移動
			MoveChara(targetPos, oneDistance);
		}
	}

	// 画面をフェードしながらキャラが外に移動して戻ってくる
	// 6日目の演出用
	protected void HideChara(Vector3 targetPos, float oneDistance)
	{
		// もしモーションが走っていたら止める
		if(_cameraMoveTweener != null)
		{
			HOTweenUtils.Kill(ref _cameraMoveTweener);	
		}

		// シェードの位置を保存
		Vector3 shadowL = spriteShadowL.transform.position;
		Vector3 shadowR = spriteShadowR.transform.position;

		// キャラの現在位置と画面の端の距離
		float charaDiffX = _loginBonusCharacter.transform.position.x - (shadowL.x - _charaHideOffsetX);
		// 時間を計算
		float duration = _charaSpeed * (charaDiffX / oneDistance);

		//============================================================
		//	キャラ外に移動
		//============================================================
		Sequence sequence = new Sequence(new SequenceParms()
			.OnComplete(delegate()
				{
					// キャラ外に移動後、プレゼント取得移動に移る
					MoveChara(targetPos, oneDistance);
	        	}
	        )
		);

		// Phase one slides only x to just past the left shadow, keeping y and z. Its duration is
		// _charaSpeed × distance ÷ oneDistance, so a distance of two item widths takes 0.5 s.
		TweenParms tweenParms = new TweenParms();
		tweenParms.NewProp("position", new PlugVector3X(shadowL.x - _charaHideOffsetX));
		tweenParms.Ease(EaseType.Linear);
		sequence.Append(HOTween.To(_loginBonusCharacter.transform, duration, tweenParms));

		//============================================================
		//	ワープ的な移動
		//============================================================
		// 移動先座標
		Vector3 warpPos = targetPos;
		// Phase two is a zero-length tween that places the character just past the right shadow at
		// the target's y. When the sequence completes, MoveChara walks it in from there.
		warpPos.x = shadowR.x + _charaHideOffsetX;
		tweenParms.NewProp("position", warpPos);
		tweenParms.Ease(EaseType.Linear);
		sequence.Append(HOTween.To(_loginBonusCharacter.transform, 0, tweenParms));
		
		//============================================================
		//	アニメーション開始
		//============================================================
		sequence.Play();
		_cameraMoveTweener = sequence;
	}

	// キャラと、プレゼントが動いて、取得する
	protected void MoveChara(Vector3 targetPos, float oneDistance)
	{
		// Duration is _charaSpeed × (current x − target x) ÷ oneDistance. A gap of three item
		// widths gives 0.75 s, and the item's own motion gets two thirds of that, 0.5 s.
		LoginBonusStage loginBonusStage = _loginBonusStage.GetComponent<LoginBonusStage>();

		// キャラの現在位置と移動先座標の距離
		float charaDiffX = _loginBonusCharacter.transform.position.x - targetPos.x;
		// 時間を計算
		float duration = _charaSpeed * (charaDiffX / oneDistance);

		//============================================================
		//	アイコンの移動＋拡縮
		//============================================================
		// やや早めに動かす
		loginBonusStage.PlayMotionGetItem(_curDays, duration / 3 * 2);

		// もしモーションが走っていたら止める
		if(_cameraMoveTweener != null)
		{
			HOTweenUtils.Kill(ref _cameraMoveTweener);	
		}

		//============================================================
		//	キャラの移動アニメーション
		//============================================================
		Sequence sequence = new Sequence(new SequenceParms()
			.OnComplete(delegate()
				{
					if(_se != null)
					{
						_se.Stop();
					}
					// Skipping stays off through the popups; ShowPopups re-enables it only after
					// both popups have closed.
					SetSkipButtonEnable(false);
					// 画面タップでステージに進む
					NGUIUtils.SetActiveDownwards(tapToNextButton, true);
					// プレゼント取得演出開始
					StartCoroutine(ShowPopups());
	        	}
	        )
		);

		//============================================================
		//	移動アニメーション開始
		//============================================================
		TweenParms tweenParms = new TweenParms();
		tweenParms.NewProp("position", targetPos);
		tweenParms.Ease(EaseType.Linear);
		tweenParms.OnComplete(delegate()
		{	// 移動後に「プレゼント取得演出」にしておいてあげないとジャンプしてた高さになる
			_loginBonusCharacter.GetComponent<LoginBonusCharacter>().PlayAction_Get();
		});
		sequence.Append(HOTween.To(_loginBonusCharacter.transform, duration, tweenParms));
		
		//============================================================
		//	カメラ移動開始
		//============================================================
		sequence.Play();
		_cameraMoveTweener = sequence;
	}

	// 終了処理：ポップアップ閉じる＋演出終了・マスク終了などして戻る
    private void FinishScreen() {
		// もしモーションが走っていたら止める
		if(_cameraMoveTweener != null)
		{
			// Called from the fade-out callback. It stops any tween, closes the top popup and pops
			// this screen, and only in the pop callback destroys the stage and character and fades
			// back in.
			HOTweenUtils.Kill(ref _cameraMoveTweener);	
		}

    	// 現在のポップアップを閉じる
    	ScreenController.Instance.CloseTopPopup();

    	// 画面除去コールバック
        ScreenController.OnDidPop didPop = delegate()
        {
			// 演出用オブジェクト削除
			GameObject.Destroy(_loginBonusStage);
			GameObject.Destroy(_loginBonusCharacter);

			// フェードアウトしながらその場へ
			_fade.FadeIn(null, true);
        };

        // フェード中に後ろの表示を一旦消す
        ScreenController.Instance.PopScreen(didPop);
    }

	// スキップボタンが押された時
	private void OnSkipPressed(bool isDown, SimpleButton button)
	{
		// Presses are ignored while this screen component is disabled.
		if(!enabled) { return; }

		if(isDown)
		{
			// 初回押下時はまだ演出スキップしない
			if(!_isFirstPress)
			{
				// The first press moves straight to the item-collection walk. A later press
				// instead completes the stored sequence at once.
				_isFirstPress = true;

				// 画面タップでステージに進む
				NGUIUtils.SetActiveDownwards(tapToNextButton, false);

				// アイテム取得演出まで一気に進む
				StartCharaMove();
			} else {	// 演出スキップ
				// カメラ移動コールバック呼ぶ
				_cameraMoveTweener.Complete();
			}
		}
	}
}

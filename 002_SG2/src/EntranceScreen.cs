/*
 * Runs the title screen. On Show it loads the user account, then preloads the background, starts
 * the music and plays a timed logo animation. Completion callbacks chain these steps, so the start
 * button, options button, login button and version label are created only after the logo sequence
 * finishes. A tap on the start button either registers the device first or goes straight to a
 * delayed load of the Menu scene. The enabled flag acts as the input lock: handlers clear it
 * before pushing screens or calling the server, and failure or close callbacks restore it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using SG2;

//======================================================================================================================
// エントランス画面
public class EntranceScreen : SimpleScreen {
	//==================================================================================================================
	// constants

	// BGMファイル名
	protected const string bgmClipName = "0";

	//==================================================================================================================
	// public variants

	// 起動後にコンバージョンを送信済みか。（クラス変数なので他の画面に遷移しても変わらない）
	public static bool loadedUserAtLeastOnce;

	// 画面トップのシェード
	public UISprite topShade;

	// ロゴ
	public UISprite logoSprite;

	// ロゴのターゲット
	public UIAnchorEx logoTarget;

	// ロゴの拡大シーケンス
	protected Sequence _logoSeq;

	// 背景テクスチャ
	public ResourceUITexture backgroundTexture;

	// 画面を開始するボタン
	public GameObject touchToStartPrefab;

	// 「画面を開始するボタン」のコンポーネント
	protected TouchToStart _touchToStart;

	// 設定ボタンのターゲット
	public UIAnchorEx optionsButtonTarget;

	// 設定ボタンのプレハブ
	public GameObject optionsButtonPrefab;

	// 設定オプションのプレハブ
	public GameObject optionsPrefab;

	// ログインボタンのターゲット
	public UIAnchorEx loginButtonTarget;

	// ログインボタンのプレハブ
	public GameObject loginButtonPrefab;

	// ログインボタンのコンポーネント
	protected SimpleButton _loginButton;

	// ログインボタンのゲームオブジェクト
	protected GameObject _loginButtonGo;

	// アプリケーションバージョンのラベル
	public UILabel appVersionLabel;

	// アプリケーションバージョンのトゥイーン
	public TweenAlpha appVersionTween;

	// データ引き継ぎ入力プレハブ
	public GameObject dataTransInputPrefab;

	// ロゴのスケールを小さくするアニメーションの実行時間
	public float logoScaleDownDuration = 1.0f;

	//==================================================================================================================
	// protected variants

	// i18nのコンテキスト
	protected string _context = "entrance";

	private static Dictionary<string, int> aol;

	//==================================================================================================================
	// public methods

	// インスタンス化した直後に呼ばれる
	public override void Instantiate() {
		base.Instantiate();

		InitializeOptions();
		InitializeLoginButton();
		InitializeLogo();
		InitializeBGM();
	}

	// 破棄した直前に呼ばれる
	protected override void OnDestroy() {
		// Unsubscribes before the base teardown. The logo sequence is then killed through a ref,
		// so the helper can also reset the field and no tween keeps driving the logo.
		ReleaseBGM();

		base.OnDestroy();
		HOTweenUtils.Kill(ref _logoSeq);
	}

	// 表示する
	public override void Show() {
		base.Show();
		// SendConversion runs as a coroutine alongside the user load. The load's callback,
		// OnDidLoadUser, begins the background, music and logo chain.
		StartCoroutine(SendConversion());
		// ユーザのデータをロードして、ロゴを表示する。
		// ロード完了前にトランザクションをロールバックしたくないのでエントランスで待つ。
		SG2Instance.UserAccount.LoadUser(OnDidLoadUser);

		// ゲームスタート分析
		OnShown();
	}

	IEnumerator SendConversion()
	{
		try
		{
			// The flag is static, so the conversion is sent at most once per process even if this
			// screen is shown again. The session component is added to the main camera on each
			// Show. Any exception, such as a missing main camera, is logged and swallowed.
			if (!loadedUserAtLeastOnce)
			{
				FoxPlugin.sendConversion("jp.example.app://");
				loadedUserAtLeastOnce = true;
			}
			
			GameObject mainCamObj = Camera.main.gameObject;
			mainCamObj.AddComponent<FoxAnalyticsSession>();
		}
		catch(Exception e)
		{
			Dbg.Error(e.Message);
		}yield return null;
	}
	
	/// <summary>
	/// Runs whether or not the load succeeded. PlayLogoAnimation is handed to the BGM coroutine as
	/// its callback, and that coroutine starts only after the background finishes loading.
	/// </summary>
	protected void OnDidLoadUser(bool success) {
		FiveRocksContentController.SendUserInfo();
		PreLoadBackground(() => {
			StartCoroutine(ScreenController.Instance.DelayedPlayBgmOnBgmNone(bgmClipName, PlayLogoAnimation));
		});
	}

	// 閉じる
	public override void Close() {
		base.Close();

		// ゲームスタート分析
		OnClosed();
	}

	/// <summary>
	/// While another screen is on top, input is locked and the top shade is shown. PopContext hides
	/// the shade and refreshes the login button for the current account state.
	/// </summary>
	public override void PushContext() {
		enabled = false;
		NGUIUtils.SetActiveSelf(topShade, true);

		base.PushContext();
	}

	public override void PopContext() {
		UpdateLoginButtonState();
		NGUIUtils.SetActiveSelf(topShade, false);

		base.PopContext();
	}

	//==================================================================================================================
	// protected methods

	// 設定ボタンターゲットの初期化
	protected void InitializeOptions() {
		// Each target anchor is forced to compute its position once and then disabled, so its
		// placement stays fixed at the value from initialization.
		optionsButtonTarget.ForceUpdate();
		optionsButtonTarget.enabled = false;
	}

	// ログインボタンターゲットの初期化
	protected void InitializeLoginButton() {
		loginButtonTarget.ForceUpdate();
		loginButtonTarget.enabled = false;
	}

	// ロゴターゲットの初期化（位置決め）
	protected void InitializeLogo() {
		logoTarget.ForceUpdate();
		logoTarget.enabled = false;

		var parent = logoSprite.transform;
		var stretch = parent.GetComponent<UIStretchEx>();
		stretch.ForceUpdate();
	}

	// BGMの初期化
	protected void InitializeBGM() {
		var soundManager = SoundManager.Instance;
		if (soundManager == null) {
			return;
		}

		// Removing before adding keeps at most one subscription of this handler, even if
		// Instantiate runs again.
		soundManager.OnDidUpdateBGMMuteState -= OnDidUpdateBGMMuteState;
		soundManager.OnDidUpdateBGMMuteState += OnDidUpdateBGMMuteState;
	}

	// BGMの解除
	protected void ReleaseBGM() {
		var soundManager = SoundManager.Instance;
		if (soundManager == null) {
			return;
		}

		soundManager.OnDidUpdateBGMMuteState -= OnDidUpdateBGMMuteState;
	}

	// BGMのミュート状態が変わった
	protected void OnDidUpdateBGMMuteState(bool isMuted) {
		// Only an unmute restarts the entrance BGM; muting needs no action here.
		if (!isMuted) {
			StartCoroutine(ScreenController.Instance.DelayedPlayBGM(bgmClipName));
		}
	}

	// 背景テクスチャを事前に読み込む
	protected void PreLoadBackground(System.Action complete) {
		// The texture starts hidden, with a top pivot and its color tween's start value, and stays
		// invisible until OnDidScaleLogoDown reveals it. The complete callback is called whatever
		// the load result was.
		var parent = backgroundTexture.transform;
		var tween = parent.GetComponent<TweenColor>();
		backgroundTexture.Texture.color = tween.from;
		backgroundTexture.Texture.pivot = UIWidget.Pivot.Top;
		backgroundTexture.Texture.enabled = false;

		var path = "backgrounds/entrance/default";
		ScreenController.Instance.LoadBackgroundTexture(backgroundTexture, path, true, success=>{
			complete();
		});
	}

	// ロゴアニメーションを再生する
	protected void PlayLogoAnimation() {
		// With delayTime 1.0 and the default logoScaleDownDuration of 1.0, the logo starts at 4x
		// its scale with alpha 0. At 1.0s it moves to 1.035x (0.9 * 1.15) and alpha 1 over 0.2s.
		// At 1.2s it eases toward 0.9x over 1.5s, calling OnDidScaleLogoDown at 2.7s. At 2.3s it
		// eases to 0.4x and the target position over 0.7s, ending at 3.0s, when
		// OnDidPlayLogoAnimation fires.
		var parent = logoSprite.transform;
		var scale = parent.localScale;
		parent.localScale = new Vector3(scale.x * 4, scale.y * 4, 1);
		logoSprite.alpha = 0;
		logoSprite.enabled = true;

		var seqParam = new SequenceParms();
		seqParam.OnComplete(OnDidPlayLogoAnimation);
		const float delayTimeBase = 1.0f;
		float delayTime = delayTimeBase;
		
		var seq = new Sequence(seqParam);

		Vector3 final = new Vector3(scale.x * 0.9f, scale.y * 0.9f, 1);
		var tweenParam = new TweenParms();
		tweenParam.Prop("localScale", final * 1.15f);
		tweenParam.Ease(EaseType.Linear);
		seq.Insert(delayTime, HOTween.To(parent, 0.2f, tweenParam));

		tweenParam.Prop("localScale", final);
		tweenParam.Ease(EaseType.EaseOutCubic);
		tweenParam.OnComplete(OnDidScaleLogoDown);
		seq.Insert(delayTime + 0.2f, HOTween.To(parent, logoScaleDownDuration + 0.5f, tweenParam));

		tweenParam = new TweenParms();
		tweenParam.Prop("alpha", 1.0f);
		tweenParam.Ease(EaseType.Linear);
		seq.Insert(delayTime, HOTween.To(logoSprite, 0.2f, tweenParam));

		delayTime += logoScaleDownDuration + 0.3f;
		Vector3 scaleTo = new Vector3(scale.x * 0.4f, scale.y * 0.4f, 1);
		tweenParam = new TweenParms();
		tweenParam.Prop("localScale", scaleTo);
		tweenParam.Ease(EaseType.EaseInOutCubic);
		seq.Insert(delayTime, HOTween.To(parent, 0.7f, tweenParam));

		// The end position is logoTarget's local position shifted left and up by half of the final
		// scale.
		var position = logoTarget.transform.localPosition;
		position.x -= scaleTo.x / 2;
		position.y += scaleTo.y / 2;
		tweenParam = new TweenParms();
		tweenParam.Prop("localPosition", position);
		tweenParam.Ease(EaseType.EaseInOutCubic);
		seq.Insert(delayTime, HOTween.To(parent, 0.7f, tweenParam));

		// Any previous sequence is killed before the new one is stored, so replaying never leaves
		// two sequences driving the logo.
		HOTweenUtils.Kill(ref _logoSeq);
		_logoSeq = seq;
		_logoSeq.Play();
	}

	// ロゴの拡大が戻った
	protected void OnDidScaleLogoDown() {
		// Runs when the scale-down tween ends. The background anchor and stretch are recomputed
		// using the texture's current scale as base size, then the texture is shown and its color
		// tween replayed from its start color.
		var parent = backgroundTexture.transform;
		var tween = parent.GetComponent<TweenColor>();
		var anchor = parent.GetComponent<UIAnchorEx>();
		anchor.ForceUpdate();
		var stretch = parent.GetComponent<UIStretchEx>();
		stretch.initialSize.x = parent.localScale.x;
		stretch.initialSize.y = parent.localScale.y;
		stretch.ForceUpdate();

		backgroundTexture.Texture.enabled = true;
		tween.color = tween.from;
		tween.Reset();
		tween.enabled = true;
		tween.Play(true);
	}

	// ロゴアニメーションが終了した
	protected void OnDidPlayLogoAnimation() {
		// Until this runs, _touchToStart and _loginButton are still unassigned.
		LoadTouchToStart();
		LoadOptionsButton();
		LoadLoginButton();
		LoadAppVersion();
	}

	// 「画面を開始するボタン」を読み込む
	protected void LoadTouchToStart() {
		var parent = _transform.Find("MiddlePanel");
		// Load runs right after instantiation because PrepareLoading and EnableTouchToStart rely
		// on the panel tween it looks up.
		var instance = NGUIUtils.Instantiate(touchToStartPrefab, parent);
		_touchToStart = instance.GetComponent<TouchToStart>();
		_touchToStart.Load();
		_touchToStart.button.OnPressDelegate = OnTouchToStartPressed;
	}

	// 「画面を開始するボタン」が押された
	protected void OnTouchToStartPressed(bool isDown, SimpleButton button) {
		// Acts on release only. Device registration comes first only when user data and its
		// registry exist but no UDID file does. Otherwise the menu loads after 0.5s.
		if (enabled && !isDown) {
			enabled = false;
			if (SG2Instance.User.Data != null && SG2Instance.User.Data.registry != null && !UdidManager.IsExistsUdidFile()) {
				TranslateMenuSceneAfterUpdateUdid();
			} else {
				TranslateMenuScene(0.5f);
			}
		}
	}

	// メニュー画面に推移する
	protected void TranslateMenuScene(float delay) {
		GameStartAnalytics("tap");

		_touchToStart.PrepareLoading();
		StartCoroutine(DelayedLoading(delay));
	}

	// メニュー画面に推移する(初回ユーザーUDID作成)
	protected void TranslateMenuSceneAfterUpdateUdid() {
		// The request copies the current environment data plus the UDID. On an error the start
		// button returns to its tap state and input is unlocked. A duplicated_data error also
		// deletes the UDID file, so the next tap takes the registration path again.
		_touchToStart.PrepareLoading();
		UserDeviceUpdateRequest request = new UserDeviceUpdateRequest();
		UserEnvironmentData environmentData = SG2Instance.UserAccount.CreateEnvironmentData();
		request.langCode = environmentData.langCode;
		request.countryCode = environmentData.countryCode;
		request.currencyCode = environmentData.currencyCode;
		request.deviceModel = environmentData.deviceModel;
		request.operatingSystem = environmentData.operatingSystem;
		request.pushToken = environmentData.pushToken;
		request.udId = UdidManager.UDID;
		UserDeviceUpdateAPI API = new UserDeviceUpdateAPI(request);
		API.User = SG2Instance.UserAccount.DataManager;
		API.UserAccount = SG2Instance.UserAccount;
		ScreenController.Instance.ExecuteClientAPI(API, "users_device", error => {
			if (error != null) {
				if (error.Code == "duplicated_data") {
					UdidManager.DeleteUdidFile();
				}
				_touchToStart.EnableTouchToStart();
				enabled = true;
				return true;
			} else {
				TranslateMenuScene(0.5f);
			}
			return true;
		}, UpdateDeviceInfoAPIErrorDialogTypeHandler, true, true);
	}
	private ScreenController.APIErrorDialogType UpdateDeviceInfoAPIErrorDialogTypeHandler(APIError error, string context) {
		// Timeouts, failures and unspecified errors give cancel-or-retry. Connection and response
		// errors give retry only, duplicated_data gives OK, and any other code keeps the
		// cancel-or-retry default.
		ScreenController.APIErrorDialogType ret = ScreenController.APIErrorDialogType.CANCEL_RETRY;
		switch (error.Code) {
		case "system_timeout":
		case "system_failure":
		case "unspecified":
			ret = ScreenController.APIErrorDialogType.CANCEL_RETRY;
			break;
		case "internet_unreachable":
		case "connection":
		case "response_read":
		case "response_parse":
			ret = ScreenController.APIErrorDialogType.RETRY;
			break;
		case "duplicated_data":
			ret = ScreenController.APIErrorDialogType.OK;
			break;
		}
		
		Debug.Log("error:" + error.Code + " " + context);
		
		return ret;
	}

	// ローディング
	protected IEnumerator DelayedLoading(float delay) {
		Debug.Log ("DelayedLoading A");
		yield return new WaitForSeconds(delay);
		Debug.Log ("DelayedLoading B");
		_touchToStart.SetLoading();
		Debug.Log ("DelayedLoading C");
		yield return new WaitForEndOfFrame();

		Debug.Log ("DelayedLoading D");

		SG2Instance.UserAccount.ForgetValuesUpdateTimes();

		Application.LoadLevel("Menu");

		Debug.Log ("DelayedLoading D");
	}

	// 設定ボタンを読み込む
	protected void LoadOptionsButton() {
		var parent = optionsButtonTarget.transform;
		var optionsButton = NGUIUtils.Instantiate(optionsButtonPrefab, parent);
		var simpleButton = optionsButton.GetComponentInChildren<SimpleButton>();
		simpleButton.OnPressDelegate = OnOptionsPressed;
	}

	// 設定ボタンが押された
	protected virtual void OnOptionsPressed(bool isDown, SimpleButton button) {
		// Acts on release; input stays locked after the push until something sets enabled again.
		if (enabled && !isDown) {
			enabled = false;
			ScreenController.Instance.PushScreen(optionsPrefab);
		}
	}

	// ログインボタンを読み込む
	protected void LoadLoginButton() {
		var parent = loginButtonTarget.transform;
		var loginButton = NGUIUtils.Instantiate(loginButtonPrefab, parent);
		_loginButtonGo = loginButton;
		// The SimpleButton is found among the prefab's children, while the GameObject is kept for
		// activation. The label is translated and enabled before UpdateLoginButtonState may hide
		// the whole button.
		_loginButton = loginButton.GetComponentInChildren<SimpleButton>();
		_loginButton.OnPressDelegate = OnLoginButtonPressed;

		var labelObj = loginButton.transform.Find("Label");
		var label = labelObj.GetComponent<UISysFontLabel>();
		label.Text = I18nInstance.Translate("entrance.login");
		label.enabled = true;

		UpdateLoginButtonState();
	}

	// ログインボタンが押された
	protected virtual void OnLoginButtonPressed(bool isDown, SimpleButton button) {
		Debug.Log("enable:" + enabled);
		Debug.Log("_loginButtonGo:" + _loginButtonGo);
		Debug.Log("_loginButtonGo.activeSelf:" + _loginButtonGo.activeSelf);
		Debug.Log("isDown:" + isDown);
		// Requires an enabled screen, an active button object, an enabled button component and a
		// release. The pushed screen gets an OnWillDestroy handler that removes itself and
		// re-enables this screen; setting del to null makes any later call do nothing.
		if (enabled && _loginButtonGo != null && _loginButtonGo.activeSelf && _loginButton.enabled && !isDown) {
			ScreenController.Instance.PushScreen(
				dataTransInputPrefab,
				screen => {
				SimpleScreen.OnWillDestroyHandler del = null;
				Debug.Log("sssssss enable:" + enabled);
				del = screen2 => {
					if (del != null) {
						screen.OnWillDestroy -= del;
						del = null;
						enabled = true;
					}
				};
				screen.OnWillDestroy += del;
			}
				);
		}
	}

	// ログイン済みか否かによってログインボタンの状態を更新する
	protected void UpdateLoginButtonState() {
		// The login button is shown and pressable only while the account cannot log out.
		var active = !SG2Instance.UserAccount.CanLogout;
		_loginButton.enabled = active;
		NGUIUtils.SetActiveDownwards(_loginButtonGo, active);
	}

	// 強制的にユーザーを登録する
	protected void ForceLoginUser() {
		// Deletes the current user and then logs in again. Success records analytics and loads the
		// menu after 0.1s. Failure shows the login error, then refreshes the login button and
		// unlocks input.
		enabled = false;
		ScreenController.Instance.ShowCommunicationsLoadingPopup(false, false);
		SG2Instance.UserAccount.DeleteUser(true, OnDidDeleteUser);
	}

	// ユーザーが削除された
	protected void OnDidDeleteUser() {
		SG2Instance.UserAccount.Login(false, OnUserDidLogin);
	}

	// ユーザーがログインした
	protected void OnUserDidLogin(bool success, CRA.CallError error) {
		if (success) {
			ScreenController.Instance.LoginAccountAnalytics(_context);
			GameStartAnalytics("auto");
			StartCoroutine(DelayedLoading(0.1f));
		} else {
			ScreenController.Instance.ShowLoginFailedPopup(error, () => {
				UpdateLoginButtonState();
				enabled = true;
			});
		}
	}

	// アプリケーションバージョンを読み込む
	protected void LoadAppVersion() {
		var tmpl = I18nInstance.Translate("entrance.app_version.format", AppVersion.GetShortString(), AppVersion.GetExtensionString());
		var text = AppVersion.GetString();
		// Sets the version text and enables its alpha tween so the label's animation starts.
		appVersionLabel.text = text;
		appVersionTween.enabled = true;
	}

	//ゲームスタート
	protected void GameStartAnalytics(string context){

		// The segments hold the user segmentation plus the screen's _context when that is
		// non-empty; the event counts one game start.
		Dictionary<string, string> segments = new Dictionary<string, string>(4);
		SG2Instance.AddUserSegmentation(segments);

		if(!string.IsNullOrEmpty(_context))
		{
			segments["context"] = _context;
		}
		
		CountlyManager.Emit("game.start", 1, segments);

	}
	
}

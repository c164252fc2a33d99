/*
 * Plays the grant animation for one character. LoadCharacter stores the character, forces layout
 * and creates its stand-up texture; the load callback wires the skip button and calls _Show, which
 * runs the base Show and then Play. Play scales the stand-up up from almost nothing and, 0.3
 * seconds in, spawns a light particle. When that particle dies, or when a skip release comes
 * first, FadeToCharacterDetail runs. It is guarded by _canSkip, so it runs once: it fades out,
 * replaces this screen with the character detail screen, and fades back in after that screen
 * reports its character loaded.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;
using SG2;

public class CharacterGrantAnimationScreen : SimpleScreen
{
	public GameObject infoPrefab; //!< キャラクター詳細情報スクリーン
	protected UserCharacterProxy _character = null; //!< キャラクター
	public GameObject characterSDPrefab; //!< キャラクター立ち絵のプレハブ
	public Transform characterContainer; //!< 立ち絵コンテナ
	protected CharacterSDTexture _characterSD; //!< キャラクター立ち絵
	/// <summary>
	/// Scale-up sequence, kept so a later one can replace it and OnDestroy can kill it.
	/// </summary>
	protected Sequence _characterSeq = null;
	public Transform lightEffectContainer; //!< エフェクトコンテナ
	public GameObject lightEffectPrefab; //!< エフェクト
	public SimpleButton skipButton; //!< スキップボタン

	/// <summary>
	/// Set by Play and cleared by the first FadeToCharacterDetail call, so the transition starts at
	/// most once per Play.
	/// </summary>
	protected bool _canSkip = false; //!< スキップ可能

	// ================================================================ //

	// Constructor & Destructor

	/**
	 * @static
	 * @param resourceIds 取得したいアセットバンドルのID
	 * @param characterId キャラクターID
	 */
	public static void AppendResourceIds(List<string> resourceIds, uint characterId)
	{
		// Queues the thumbnail, stand-up and detail asset IDs; for id 12 the first two are
		// "characters/thumbs/12.png" and "characters/12/sd.png".
		resourceIds.Add(CharacterThumb.GetResourceId(characterId));
		resourceIds.Add(CharacterSDTexture.GetResourceId(characterId));
		resourceIds.Add(CharacterDetailTexture.GetResourceId(characterId));
	}

	/**
	 * @see MonoBehaviour::OnDestroy()
	 */
	protected override void OnDestroy()
	{
		// Kills the running sequence so its ShowLightEffect callback cannot fire on a destroyed
		// screen.
		HOTweenUtils.Kill(ref _characterSeq);
		base.OnDestroy();
	}

	// ================================================================ //

	// SimpleScreen

	/**
	 * @see SimpleScreen::Show()
	 */
	public override void Show()
	{

	}
	
	/// <summary>
	/// The public Show override is empty, so the base Show runs only here, after the stand-up
	/// texture load has called back; Play follows it, before OnShown.
	/// </summary>
	protected void _Show()
	{
		base.Show();
		
		Play();

		OnShown();
	}

	// ================================================================ //
	#region SceneController Instantiator

	/**
	 * @brief キャラクターロード
	 * @param character ユーザーキャラクター
	 */
	public void LoadCharacter(UserCharacterProxy character)
	{
		_character = character;

		InitializeDimensions();
		// The callback ignores the success flag, so the animation goes ahead even if the texture
		// fails to load.
		InstantiateCharacter(delegate(ResourceUITexture tex, bool success) {
			InitializeSkip();
			_Show();
		});
	}

	#endregion
	// ================================================================ //

	protected void InitializeDimensions()
	{
		// Forces anchors and stretches under this screen to lay out now, before the stand-up is
		// created and scaled.
		UIAnchorEx[] anchors = _transform.GetComponentsInChildren<UIAnchorEx>();
		foreach (UIAnchorEx anchor in anchors) {
			anchor.ForceUpdate();
		}

		UIStretchEx[] stretches = _transform.GetComponentsInChildren<UIStretchEx>();
		foreach (UIStretchEx stretch in stretches) {
			stretch.ForceUpdate();
		}

		lightEffectContainer.localScale = UIRootHelper.Instance.InverseLocalScale;
	}

	/**
	 * @brief 立ち絵のインスタンス化
	 */
	protected void InstantiateCharacter(ResourceUITexture.OnDidLoadHandler complete)
	{
		GameObject sd = NGUIUtils.Instantiate(characterSDPrefab, characterContainer, characterSDPrefab.transform);
		_characterSD = sd.GetComponent<CharacterSDTexture>();
		_characterSD.Load(_character, true, true, complete);
	}

	/**
	 * @brief スキップボタンの初期化
	 */
	protected void InitializeSkip()
	{
		skipButton.OnPressDelegate = OnSkipPressed;
		skipButton.enabled = true;
	}

	protected void OnSkipPressed(bool isDown, SimpleButton button)
	{
		// Acts on release only, and only while _canSkip is set; FadeToCharacterDetail checks the
		// flag again.
		if (_canSkip && !isDown)
		{
			FadeToCharacterDetail();
		}
	}

	// ================================================================ //
	// Play

	/**
	 * @brief 演出を開始
	 */
	protected void Play()
	{
		_canSkip = true;

		ScaleUpCharacter();
	}

	/**
	 * @brief 立ち絵のスケールアップ
	 */
	protected void ScaleUpCharacter()
	{
		SoundManager.Instance.PlaySE("1");
		// Starts at 1% size in x and y; the tween grows it to 1 over 0.5 seconds with an
		// overshooting EaseOutBack.
		characterContainer.localScale = new Vector3(0.01f, 0.01f, 1.0f);
		SequenceParms seqParams = new SequenceParms();
		Sequence sequence = new Sequence(seqParams);

		TweenParms scaleTweenParams = new TweenParms();
		scaleTweenParams.Prop("localScale", Vector3.one);
		scaleTweenParams.Ease(EaseType.EaseOutBack);
		sequence.Insert(0.0f, HOTween.To(characterContainer, 0.5f, scaleTweenParams));

		// 光を表示して、終了したらスクリーン遷移させる
		sequence.InsertCallback(0.3f, ShowLightEffect);

		// Any earlier sequence is killed before this one is stored and played.
		HOTweenUtils.Kill(ref _characterSeq);
		_characterSeq = sequence;
		_characterSeq.Play();
	}

	// ================================================================ //

	/**
	 * @brief 光を表示する
	 */
	protected void ShowLightEffect()
	{
		GameObject light = NGUIUtils.Instantiate(lightEffectPrefab, lightEffectContainer, null);
		// The effect is set up while inactive and switched on last, so autoKill and the OnDidDie
		// handler are in place when it starts.
		NGUIUtils.SetActiveDownwards(light, false);
		light.layer = lightEffectContainer.gameObject.layer;
		light.transform.localPosition = new Vector3(0f, 0f, -1f);

		ParticleController particleController = light.GetComponent<ParticleController>();
		particleController.autoKill = true;
		// When this particle dies, the screen moves to the detail screen unless a skip already
		// did.
		particleController.OnDidDie += delegate(ParticleController p) {
			FadeToCharacterDetail();
		};

		NGUIUtils.SetActiveDownwards(light, true);
	}

	/**
	 * @brief キャラクター詳細スクリーンに遷移する
	 */
	protected void FadeToCharacterDetail()
	{
		// Both the skip button and the first light's death reach here; clearing _canSkip makes the
		// second caller return early.
		if (!_canSkip)
		{
			return;
		}
		_canSkip = false;
		SoundManager.Instance.PlaySE("2");

		// A second light burst is spawned the same way as in ShowLightEffect, but without a death
		// handler.
		GameObject light = NGUIUtils.Instantiate(lightEffectPrefab, lightEffectContainer, null);
		NGUIUtils.SetActiveDownwards(light, false);
		light.layer = lightEffectContainer.gameObject.layer;
		light.transform.localPosition = new Vector3(0f, 0f, -1f);
		ParticleController particleController = light.GetComponent<ParticleController>();
		particleController.autoKill = true;
		NGUIUtils.SetActiveDownwards(light, true);

		// フェードアウトしてキャラクター詳細へ遷移
		ScaleFade scaleFade = ScreenController.Instance.CreateScaleFade();
		scaleFade.FadeOut(delegate() {
			// キャラクター詳細
			ShowCharacterDetail(delegate() {
				// フェードインして終了
				scaleFade.FadeIn(null, true);
			});
		});
	}

	/**
	 * キャラクター詳細をなるべく通常遷移と同じように生成する。
	 */
	protected void ShowCharacterDetail(TweenDelegate.TweenCallback callback)
	{
		ScreenController.Instance.PushAndReplaceScreen(infoPrefab, delegate(SimpleScreen screen) {
			// キャラクター詳細の情報を送信する
			CharacterDetailSliderScreen detailScreen = (CharacterDetailSliderScreen)screen;
			// del refers to itself so it can unsubscribe; setting it to null makes any later call
			// do nothing, so callback runs once.
			CharacterDetailSliderScreen.OnDidLoadCharacterHandler del = null;
			del = delegate(UserCharacterProxy proxy, bool success) {
				if (del != null)
				{
					detailScreen.AllowBack = true;
					detailScreen.OnDidLoadCharacter -= del;
					del = null;
					callback();
				}
			};
			// Back is blocked until the detail screen reports its character loaded.
			detailScreen.AllowBack = false;
			detailScreen.OnDidLoadCharacter += del;
			// The detail screen gets the original proxy plus a fresh proxy built from the same
			// userCharacterId.
			UserCharacterProxy afterProxy = new UserCharacterProxy(_character.userCharacterId);
			detailScreen.LoadCharacterWithBackScreenAction(_character, afterProxy);
		});

	}
}

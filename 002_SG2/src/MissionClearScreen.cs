/*
 * Shows a mission-clear result window over a shade, after first downloading resources for
 * characters granted by the win. Load stores the participation and win response, gathers resource
 * ids for granted characters found in the user's deck, and either shows at once or downloads and
 * then shows; a download error calls the failure callback instead. Show creates the window and
 * fades it and the shade in, the window's completion pops this screen, and Close fades both out
 * before destroying the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

using DeckData = SG2.UserDeckData;
using CharacterData = SG2.UserCharacterData;

public class MissionClearScreen : SimpleScreen {
	public GameObject windowPrefab;
	protected MissionClearWindow _window;
	public UISlicedSprite shadeScreen;
	public float fadeInDuration = 0.3f;
	public float fadeOutDuration = 0.3f;

	protected SG2.UserCurrentQuestParticipationData _participation;
	protected SG2.IQuestWinResponse _winResponse;

	protected Tweener _tween;
	protected Tweener _shadeTween;

	protected UIPanel _windowPanel;
	protected UIPanel WindowPanel {
		get {
			// Cached on first use; it reads _window, so it is only valid after Initialize has
			// created the window.
			if(_windowPanel == null) _windowPanel = _window.GetComponent<UIPanel>();
			return _windowPanel;
		}
	}

//----------------------------------------
// シーン遷移系
//----------------------------------------
	public override void Show() {
		base.Show();
		Initialize();
		OnShown();
	}

	public override void Close() {
		// PushContext clears enabled while another screen is on top, so Close is ignored until
		// PopContext restores it.
		if(!enabled) return;

		base.Close();

		// Closed before Show created a window, so there is nothing to fade and the object is
		// destroyed at once.
		if(_window == null) {
			OnClosed();
			Destroy(gameObject);
		} else {
			StartCoroutine(AnimateInOut(false, 0.2f));

			// Killing the running fade-in first keeps two tweens from driving the same alpha.
			HOTweenUtils.Kill(ref _shadeTween);
			_shadeTween = Fade(shadeScreen, 0f, fadeOutDuration);

			HOTweenUtils.Kill(ref _tween);
			// Destruction waits for the window fade's completion callback; the shade uses the same
			// duration.
			_tween = Fade(WindowPanel, 0f, fadeOutDuration, delegate() {
				OnClosed();
				Destroy(gameObject);
			});
		}
	}

	public override void PushContext() {
		// Disabled before the out animation so Close is ignored during and after it.
		enabled = false;
		StartCoroutine(AnimateOut());
	}

	protected IEnumerator AnimateOut() {
		yield return StartCoroutine(AnimateInOut(false, 0.2f));
		// Objects are deactivated only once the out animation has finished.
		NGUIUtils.SetActiveDownwards(gameObject, false);

		base.PushContext();
	}

	public override void PopContext() {
		NGUIUtils.SetActiveDownwards(gameObject, true);
		StartCoroutine(AnimateIn());
	}

	protected IEnumerator AnimateIn() {
		// Content is reset and the frame allowed to finish before animating in; enabled returns
		// only after the animation.
		AnimationReset(false);
		yield return new WaitForEndOfFrame();

		yield return StartCoroutine(AnimateInOut(true, 0.2f));
		enabled = true;
		base.PopContext();
	}

//--------------------------------------
// データ読み込み
//--------------------------------------
	public void Load(
		SG2.UserCurrentQuestParticipationData participation,
		SG2.IQuestWinResponse winResponse,
		Action failed
	) {
		_participation = participation;
		_winResponse = winResponse;
		GetResourcesAndInitialize(failed);
	}

	protected List<string> GetResourceIds() {
		var grants = _winResponse.characterGrants;
		// Null means nothing to download, and the caller then shows immediately.
		if(grants == null || grants.Count <= 0) return null;

		var list = new List<string>(grants.Count * 2);
		DeckData deck = SG2Instance.User.Data.deck;
		foreach(string id in grants.Keys) {
			// Grant keys missing from the deck, or mapped to null, are skipped, so the list can be
			// empty yet still go through the download.
			if(deck.ContainsKey(id)) {
				CharacterData character = deck[id];
				if(character != null) {
					CharacterGrantAnimationScreen.AppendResourceIds(list, character.characterId);
				}
			}
		}
		return list;
	}

	protected void GetResourcesAndInitialize(Action failed) {
		var list = GetResourceIds();
		if(list == null) {
			Show();
			return;
		}

		var ctr = ScreenController.Instance;
		ctr.DownloadResourcesWithPopup(list, true, true, delegate(SG2.ClientResourceError resourceError, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup) {
			// The popup is closed on every outcome; with an error but a null callback the screen
			// is still shown.
			if(popup != null) popup.Close();
			if(resourceError != null && failed != null) {
				failed();
				return;
			} else {
				Show();
			}
		});
	}

//-------------------------------------------
// 初期化
//-------------------------------------------
	protected void Initialize() {
		Transform windowContainer = _transform.Find("WindowContainer");
		GameObject go = NGUIUtils.Instantiate(windowPrefab, windowContainer);
		_window = go.GetComponent<MissionClearWindow>();
		_window.OnDidComplete += OnWindowDidComplete;
		_window.Load(_participation, _winResponse);

		HOTweenUtils.Kill(ref _tween);
		_tween = Fade(WindowPanel, 1f, fadeInDuration);

		HOTweenUtils.Kill(ref _shadeTween);
		// Shade stops at 0.8 alpha while the window goes fully opaque, over the same duration.
		_shadeTween = Fade(shadeScreen, 0.8f, fadeInDuration);
	}

	protected void OnWindowDidComplete() {
		ScreenController.Instance.PopScreen(null);
	}

//------------------------------------------
// 便利関数
//------------------------------------------
	protected Tweener Fade(MonoBehaviour m, float to, float duration, TweenDelegate.TweenCallback onComplete = null) {
		// Tweens the target's "alpha" property linearly from its current value to the given one;
		// HOTween sets it by name, so the target must expose that property.
		TweenParms tp = new TweenParms();
		tp.Prop("alpha", to);
		tp.Ease(EaseType.Linear);
		if(onComplete != null) tp.OnComplete(onComplete);
		return HOTween.To(m, duration, tp);
	}
}

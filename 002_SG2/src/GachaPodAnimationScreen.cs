/*
 * Plays the gacha pod animation and then hands off to the result screen. Load gathers resource
 * paths for the scenario and the granted characters and downloads them; a download error goes
 * straight to the result. Otherwise the background loads and fades in, and a coroutine drops one
 * pod per grant, each where the player taps or, after skip, at a random free slot from a staggered
 * grid. Once all pods have fallen, a tap or a timed wait pushes the result screen, and the enabled
 * check in ShowResult lets that happen only once.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SG2;

public class GachaPodAnimationScreen : SimpleScreen
{
	/// <summary>
	/// One drop slot: its centre-based position and the depth offset given to the pod sprite.
	/// </summary>
	protected class GachaDropData
	{
		public Vector2 position;
		public int adjustZ;
	}

	private static readonly float POD_SPRITE_SCALE = 1.5f;

	public GameObject		container;
	public float			podFallBeforeWait			= 1f;
	public Transform		podAnchor;
	public GameObject		podPrefab;
	public GameObject		touchGuide;
	public float			podFallAfterWait			= 1.5f;
	public GameObject		resultPrefab;
	public SimpleButton		fullButton;
	public SimpleButton		skipButton;
	public ResourceUITexture rareGachaBase;
	public ResourceUITexture bgTexture;

	public Vector2 			normalDropAreaCenter		= Vector2.zero;
	public Vector2[] 		normalDropPositions;
	public float 			normalDropAreaWidth;
	public float 			normalDropAreaHeight;
	public float 			normalDropMaxGridWidth;
	public float 			normalDropMaxGridHeight;

	public Vector2 			rareDropAreaCenter			= Vector2.zero;
	public Vector2[] 		rareDropPositions;
	public float 			rareDropAreaWidth;
	public float 			rareDropAreaHeight;
	public float 			rareDropMaxGridWidth;
	public float 			rareDropMaxGridHeight;

	public HOTMotionSeq		touchGuideLoopMotion;

	/// <summary>
	/// Grants in enumeration order decide which character each successive pod carries.
	/// </summary>
	protected IUserCharacterGrantDataMap _grants;
	protected IUserDeckData _deck;

	/// <summary>
	/// _skippableScreen means a tap now ends the animation, _drop means a tap asked for the next
	/// pod, and _skip means the remaining pods drop on their own.
	/// </summary>
	protected bool			_skippableScreen;
	protected bool			_drop;
	protected bool			_skip;
	/// <summary>
	/// Last tap position relative to the screen centre, used to pick the nearest slot.
	/// </summary>
	protected Vector3		_touchPos;
	protected I18n.LocalizableBase _skipButtonLabel;
	
	protected bool _rareGacha;
	protected List<string> _resourceIds;
	protected List<string> _nextResourceIds;
	protected string _bgResourceId;
	protected string _domeResourceId;
	protected string _crashResourceId;
	protected GachaResultScreen.ShouldReloadGachaSelection _shouldReloadGachaSelection;
	
	public override void Instantiate() {}

	public override void Close()
	{
		base.Close();
		AnimateClose(true, 0.2f);
	}

	protected string GetResource(uint scenarioId, string resourceId)
	{
		// Scenario 12 with "bg.png" gives "gachas/scenarios/12/bg.png".
		return string.Format("gachas/scenarios/{0}/{1}", scenarioId, resourceId);
	}

	protected string GetResourceOrNull(uint scenarioId, string resourceId)
	{
		// Only resources that exist are queued for download; this needs _resourceIds, which Load
		// creates first.
		resourceId = GetResource(scenarioId, resourceId);
		if (SG2Instance.ClientResource.IsValidResourceId(resourceId))
		{
			_resourceIds.Add(resourceId);
			return resourceId;
		}
		return null;
	}

	public void Load(IMasterGachaData gacha, IUserCharacterGrantDataMap grants, IUserDeckData deck, GachaResultScreen.ShouldReloadGachaSelection shouldReloadGachaSelection)
	{
		_grants = grants;
		_deck = deck;
		_shouldReloadGachaSelection = shouldReloadGachaSelection;
		_rareGacha = gacha.IsPremiumGacha;
		
		uint scenarioId = gacha.resourceId;
		// Capacity for background, dome and crash; the grants' resources are appended after them.
		_resourceIds = new List<string>(3);
		
		_bgResourceId = GetResource(scenarioId, "bg.png");
		_resourceIds.Add(_bgResourceId);
		
		_domeResourceId = GetResourceOrNull(scenarioId, "dome.png");
		_crashResourceId = GetResourceOrNull(scenarioId, "crash.png");
		
		GachaResultScreen.AppendResourceIds(_resourceIds, grants);
		
		GetResourcesAndInitialize();
	}

	protected void GetResourcesAndInitialize()
	{
		ScreenController.Instance.DownloadResourcesWithPopup(_resourceIds, true, true,
			delegate(ClientResourceError resourceError, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup) {
				if (popup != null)
				{
					popup.Close();
				}
				
				// A failed download skips the animation and shows the result directly.
				if (resourceError != null)
				{
					ShowResult();
					return;
				}
				
				PlayAnimation();
			});
	}
	
	protected void PlayAnimation()
	{
		// Hidden until the load callback fades it in; the callback runs whatever the success flag
		// is.
		bgTexture.Unload();
		bgTexture.Texture.enabled = false;
		bgTexture.Load(_bgResourceId, true, true, delegate(ResourceUITexture texture, bool success) {
			FadeInBackground();
			InitAnimation();
			StartCoroutine(_PlayAnimation());
			// The base setup runs only here, since Instantiate is overridden to do nothing.
			base.Instantiate();
		});

		rareGachaBase.Unload();
		// The dome is loaded only when the scenario has one.
		if(_domeResourceId != null)
		{
			rareGachaBase.Texture.enabled = false;
			rareGachaBase.Load(_domeResourceId, true, true, null);
		}
	}
	
	protected void FadeInBackground() 
	{
		Transform bgTrans = bgTexture.transform;
		TweenAlpha bgFader = bgTrans.GetComponent<TweenAlpha>();
		UIStretchEx stretch = bgTrans.GetComponent<UIStretchEx>();
		// The stretch is applied before showing, and alpha starts at the tween's from value.
		stretch.ForceUpdate();
		bgTexture.Texture.alpha = bgFader.from;
		bgTexture.Texture.enabled = true;
		bgFader.alpha = bgFader.from;
		bgFader.Reset();
		bgFader.enabled = true;
		bgFader.Play(true);
	}

	protected void InitAnimation()
	{
		NGUIUtils.SetActiveDownwards(container, true);
		_skippableScreen = false;

		rareGachaBase.enabled = _rareGacha;

		if(fullButton != null)
		{
			fullButton.OnPressDelegate = OnClickButtonFull;
		}

		// With one grant or none the skip button is hidden; otherwise its label shows how many
		// pods remain.
		if(_grants.Count <= 1) {
			NGUIUtils.SetActiveDownwards(skipButton.transform.parent.gameObject, false);
		} else {
			skipButton.OnPressDelegate = OnClickButtonSkip;
			_skipButtonLabel = skipButton.transform.parent.Find("Label").GetComponent<I18n.LocalizableBase>();
			if(_skipButtonLabel != null)
			{
				_skipButtonLabel.I18nKey = "menu.gacha.button.title";
				_skipButtonLabel.I18nParameters = new object[] { _grants.Count };
				_skipButtonLabel.UpdateTranslation();
			}
		}

		touchGuideLoopMotion.Play(0);
	}

	protected IEnumerator _PlayAnimation()
	{
		yield return new WaitForSeconds(podFallBeforeWait);

		var dropPositions = _rareGacha ? GetRareDropPositions() : GetNormalDropPositions();
		var curDropIndex = 0;
		// Each pass waits for a tap or a skip, drops one pod and pauses 0.1 s; once _skip is set,
		// the remaining pods drop one after another.
		while (curDropIndex < _grants.Count)
		{
			if (_drop == false && _skip == false)
			{
				yield return null;
				continue;
			}

			var grantIndex = 0;
			// The grant map is enumerated to reach the curDropIndex-th entry.
			foreach (var grant in _grants)
			{
				if (grantIndex != curDropIndex)
				{
					++grantIndex;
					continue;
				}

				var dropIndex = 0;
				if (_skip)
				{
					dropIndex = UnityEngine.Random.Range(0, dropPositions.Count);
				}
				else
				{
					// A tap picks the slot nearest the last tap by squared distance.
					var touchPos = (Vector2)_touchPos;
					var nearSqrLen = float.MaxValue;
					for (var i = 0; i < dropPositions.Count; ++i)
					{
						var sqrLen = (touchPos - dropPositions[i].position).sqrMagnitude;
						if (sqrLen < nearSqrLen) {
							dropIndex = i;
							nearSqrLen = sqrLen;
						}
					}
				}
				PodDrop(dropPositions[dropIndex].position, dropPositions[dropIndex].adjustZ, grant.Key);
				// Removing the used slot keeps pods from sharing one; the grid always holds at
				// least as many slots as there are grants.
				dropPositions.RemoveAt(dropIndex);
				++curDropIndex;
				// Cleared so each tap drops one pod; _skip stays set.
				_drop = false;

				if(_skipButtonLabel != null)
				{
					_skipButtonLabel.I18nParameters = new object[] { _grants.Count - curDropIndex };
					_skipButtonLabel.UpdateTranslation();
				}

				break;
			}

			yield return new WaitForSeconds(0.1f);
		}

		NGUIUtils.SetActiveDownwards(skipButton.transform.parent.gameObject, false);
		touchGuide.SetActive(false);

		// After 0.2 s a tap jumps to the result; otherwise the result appears after
		// podFallAfterWait.
		yield return new WaitForSeconds(0.2f);
		_skippableScreen = true;

		yield return new WaitForSeconds(podFallAfterWait);

		ShowResult();
	}

	protected void PodDrop(Vector3 dropPos, int adjustZ, string characterId)
	{
		var pod = NGUIUtils.Instantiate(podPrefab, podAnchor, null);
		pod.transform.localScale = Vector3.one;
		// Pods start at a random x between 0 and 400 and at y 700, and the target takes the pod's
		// z.
		pod.transform.localPosition = new Vector3(UnityEngine.Random.Range(0f, 400f), 700, -1);
		dropPos.z = pod.transform.localPosition.z;

		var podSprite = pod.transform.Find("pod");
		if (podSprite != null) {
			podSprite.localScale = new Vector3(podSprite.localScale.x * POD_SPRITE_SCALE, podSprite.localScale.y * POD_SPRITE_SCALE, 1f);
			var podSpriteSp = podSprite.GetComponent<UISprite>();
			if (podSpriteSp != null) {
				// Slots later in the sorted list get a larger depth offset.
				podSpriteSp.depth = podSpriteSp.depth + adjustZ;
			}
		}

		// The handler removes itself after the first shake, so each pod shakes the stage once.
		Pod.OnShakeHandler onShake = null;
		onShake = delegate(Pod p) {
			StageShake();
			p.OnShake -= onShake;
		};

		var userChara = new UserCharacterProxy(characterId);
		var podComp = pod.GetComponent<Pod>();
		podComp.RarityLevel = userChara.rarityLevel;
		podComp.Drop(dropPos, _crashResourceId);
		podComp.OnShake += onShake;
	}

	protected void StageShake()
	{
		// Shakes the background vertically by 0.02 for 0.3 s.
		iTween.ShakePosition(bgTexture.gameObject, new Hashtable() {
			{"y", 20f/1000f},
			{"time", 0.3f}
		 });
	}

	public void ShowResult()
	{
		// enabled works as a once-only flag, so the download-error path, the tap and the timed
		// path cannot push the result twice.
		if (!enabled) { return; }
		enabled = false;
		
		MenuController.Instance.PushAndReplaceScreen(resultPrefab, delegate(SimpleScreen screen) {
			var result = (GachaResultScreen)screen;
			result.ShowResult(_grants, _deck, _shouldReloadGachaSelection);
		});
	}

	protected void OnClickButtonFull(bool isDown, SimpleButton button)
	{
		if (isDown) { return; }
		if (_skippableScreen)
		{
			// Stops the coroutine so its own timed ShowResult does not follow.
			StopAllCoroutines();
			ShowResult();
		}
		else
		{
			_drop = true;
			var touch = UICamera.currentTouch;
			// The position is updated only for touches on this button; otherwise the previous one
			// is reused. It is shifted to centre-based coordinates and jittered by an even amount
			// from -10 to 10 on each axis.
			if (touch != null && touch.current == button.gameObject)
			{
				_touchPos = touch.pos;
				_touchPos.x -= Screen.width / 2;
				_touchPos.y -= Screen.height / 2;
				_touchPos.x += UnityEngine.Random.Range(-5, 6) * 2;
				_touchPos.y += UnityEngine.Random.Range(-5, 6) * 2;
			}
		}
	}

	protected void OnClickButtonSkip(bool isDown, SimpleButton button)
	{
		if (isDown) { return; }
		_skip = true;
		button.enabled = false; // don't enable in _PlayAnimation
	}

	protected List<GachaDropData> GetNormalDropPositions()
	{
		return GetDropPositions(_grants.Count, normalDropAreaCenter, normalDropAreaWidth, normalDropAreaHeight, normalDropMaxGridWidth, normalDropMaxGridHeight);
	}
	
	protected List<GachaDropData> GetRareDropPositions()
	{
		return GetDropPositions(_grants.Count, rareDropAreaCenter, rareDropAreaWidth, rareDropAreaHeight, rareDropMaxGridWidth, rareDropMaxGridHeight); 
	}

	protected List<GachaDropData> GetDropPositions(int grantsCount, Vector2 dropAreaCenter, float dropAreaWidth, float dropAreaHeight, float dropMaxGridWidth, float dropMaxGridHeight) 
	{
		var result = new List<GachaDropData>();

		if (grantsCount < 10) { grantsCount = 10; }
		var sqrtGrants = Mathf.Sqrt(grantsCount);
		var maxColumnCount = Mathf.CeilToInt(sqrtGrants);
		var lineCount = Mathf.FloorToInt(sqrtGrants);
		while (lineCount * maxColumnCount + lineCount / 2 < grantsCount) { ++lineCount; }

		// The cell size fills the area, clamped by the max values unless those are 0.
		var dropGridWidth = dropAreaWidth / maxColumnCount;
		var dropGridHeight = dropAreaHeight / lineCount;
		if (dropMaxGridWidth != 0 && dropGridWidth > dropMaxGridWidth) {
			dropGridWidth = dropMaxGridWidth;
		}
		if (dropMaxGridHeight != 0 && dropGridHeight > dropMaxGridHeight) {
			dropGridHeight = dropMaxGridHeight;
		}
		for (var line = 0; line < lineCount; ++line) {
			var columnCount = maxColumnCount + (line % 2);
			for (var n = 0; n < columnCount; ++n) {
				Vector2 pos = Vector2.zero;
				// Odd lines have one extra column and shift left by half a cell, which staggers
				// the layout around dropAreaCenter; each slot then jitters by up to a third of a
				// cell.
				pos.x = dropAreaCenter.x - dropGridWidth * (maxColumnCount - 1) / 2
						+ dropGridWidth * n - dropGridWidth * (line % 2) / 2;
				pos.y = dropAreaCenter.y - dropGridHeight * (lineCount - 1) / 2
						+ dropGridHeight * line;
				
				pos.x += UnityEngine.Random.Range(-1f, 1f) * (dropGridWidth * 0.33f);
				pos.y += UnityEngine.Random.Range(-1f, 1f) * (dropGridHeight * 0.33f);

				var gachaData = new GachaDropData ();
				gachaData.position.x = pos.x;
				gachaData.position.y = pos.y;
				gachaData.adjustZ = 0;
				
				result.Add (gachaData);
			}
		}
		
		// Sorted by descending y, so the depth offsets below rise as y falls.
		result.Sort (delegate(GachaDropData item1, GachaDropData item2) {
			if(item1.position.y < item2.position.y) return 1;
			if(item1.position.y > item2.position.y) return -1;
			return 0;
		});
		
		//隙間をなるべく狭く表示するため重なるように表示する
		for (var n = 0; n < result.Count; ++n) {
			result[n].adjustZ = n;
		}
		return result;
	}
}

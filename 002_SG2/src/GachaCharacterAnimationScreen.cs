/*
 * Plays the reveal for a single drawn character. ShowCharacter fades the background in over 0.5 s,
 * then spawns a CharacterPod under "Stage". The pod shows a rarity sprite for one second, then
 * swaps to the character sprite, which scales up from zero next to a particle effect. After
 * another 2.5 s the pod calls back and the screen replaces itself with a character detail screen.
 * Releasing a tap on the background jumps to the same detail screen at any time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SG2;

public class CharacterPod : MonoConstructable
{
	/// <summary>
	/// Called by the pod when its open sequence ends, with the pod itself as the argument.
	/// </summary>
	public delegate void OnAnimaitonCompHandler (CharacterPod pod);
	
	protected UISprite _character;
	protected UISprite _pod;
	public GameObject particlePrefab;
	
	protected UserCharacterProxy _proxy;
	protected OnAnimaitonCompHandler _onAnimationCompHandler;
	
	public UserCharacterProxy Proxy {
		get { return _proxy; }
	}
	public OnAnimaitonCompHandler OnAnimationCompDelegate {
		set { _onAnimationCompHandler = value; }
	}

	protected override bool OnConstruct ()
	{
		_character = _transform.Find("Character/Background").GetComponent<UISprite>();
		_pod = _transform.Find("Pod").GetComponent<UISprite>();
		return true;
	}
	
	public void LoadCharacter(UserCharacterProxy proxy)
	{
		_proxy = proxy;
		if(_pod != null) {
			// The pod sprite is chosen by name from rarityLevel's string form.
			_pod.spriteName = _proxy.rarityLevel.ToString();
			_pod.MakePixelPerfect();
		}
		// The coroutine runs on this pod, so it stops if the pod is destroyed.
		StartCoroutine(OpenPod());
	}
	
	protected IEnumerator OpenPod()
	{
		_pod.enabled = true;
	
		_pod.MakePixelPerfect();
		yield return new WaitForSeconds(1);
		
		_pod.enabled = false;
		_character.enabled = true;

		_character.MakePixelPerfect();		

		Transform charaTrans = _character.transform.parent;
		// The parent of the character sprite starts at zero scale and grows to full size over 0.3
		// s.
		charaTrans.localScale = Vector3.zero;
		iTween.ScaleTo(charaTrans.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.3f));


		GameObject particle = NGUIUtils.Instantiate(particlePrefab, transform, null);
		// The particle is spawned under the pod, 20 units above its origin.
		particle.transform.localPosition = Vector3.up * 20;

		// The completion callback fires about 3.5 s after OpenPod starts (1 s plus 2.5 s).
		yield return new WaitForSeconds(2.5f);

		if(_onAnimationCompHandler != null) {
			_onAnimationCompHandler(this);
		}		
	}
	
}

public class GachaCharacterAnimationScreen : SimpleScreen
{
	public GameObject podPrefab;
	public GameObject infoPrefab;
	
	public override void Close ()
	{
		base.Close ();
		// The close animation runs over 0.2 s after the base close.
		AnimateClose(true, 0.2f);
	}
	
	public void ShowCharacter(UserCharacterProxy proxy)
	{
		Instantiate();

		UISprite bg =_transform.Find("Background").GetComponent<UISprite>();
		bg.alpha = 0;
		TweenAlpha ta = TweenAlpha.Begin(bg.gameObject, 0.5f, 1);
		// The pod is created only once the fade finishes, so a tap during the fade reaches the
		// detail screen without any pod.
		ta.onFinished = delegate(UITweener tween) {
			CharacterPod pod = InstantiateCharacterPod(proxy);
			pod.OnAnimationCompDelegate = delegate(CharacterPod p) {
				ShowDetail(proxy);
			};
			pod.LoadCharacter(proxy);
		};

		SimpleButton button = bg.GetComponent<SimpleButton>();
		button.OnPressDelegate = new SimpleButton.OnPressHandler(
			delegate(bool isDown, SimpleButton button2) {
				if (!isDown) {
					ShowDetail(proxy);
				}
			});
	}
	

	
	protected CharacterPod InstantiateCharacterPod(UserCharacterProxy proxy)
	{
		Transform trans = _transform.Find("Stage");
		GameObject Obj = NGUIUtils.Instantiate (podPrefab, trans, null);
		CharacterPod pod = Obj.GetComponent<CharacterPod>();
		return pod;
	}
	
	public void ShowDetail(UserCharacterProxy proxy)
	{
		// enabled works as a one-shot guard, so the tap and the pod callback push the detail
		// screen only once. The new screen receives a one-item list.
		if (enabled) {
			enabled = false;
			MenuController.Instance.PushAndReplaceScreen(infoPrefab, delegate(SimpleScreen screen) {
				CharacterDetailSliderScreen cds = (CharacterDetailSliderScreen)screen;
				List<UserCharacterProxy> list = new List<UserCharacterProxy>();
				list.Add(proxy);
				cds.LoadCharacters(list);
			});
		}
	}
}

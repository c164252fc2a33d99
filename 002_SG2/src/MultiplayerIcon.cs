/*
 * Holds a cubic Bezier helper and the per-player icon used in a multiplayer battle.
 * CubicBezierInterpolate2 evaluates a curve from a begin point to an end point through two control
 * points, and it can fill an array with evenly spaced points along that curve. MultiplayerIcon
 * caches its child objects in Awake by fixed paths, and Load then sets the player's face texture.
 * TurnOn and TurnOff switch between the larger, raised active look and the smaller idle look. The
 * active look shows the countdown on the player's own turn and the thinking marker on another
 * player's turn. Other methods toggle the blood burst indicator, spawn a chain effect and attach
 * an emote balloon.
 */
using UnityEngine;
using Holoville.HOTween;

public struct CubicBezierInterpolate2
{
	private Vector2 _begin;
	private Vector2 _end;
	private Vector2 _mid1;
	private Vector2 _mid2;
	
	public CubicBezierInterpolate2(Vector2 begin, Vector2 end, Vector2 mid1, Vector2 mid2)
	{
		_begin = begin;
		_end = end;
		_mid1 = mid1;
		_mid2 = mid2;	
	}
	
	/**
		 * 1 次ベジェ曲線には2つのポイントが必要。
		 * 2 次ベジェ曲線には3つのポイントが必要。
		 * 3 次ベジェ曲線には4つのポイントが必要。
		 */
	public Vector2 Interpolate( float t )
	{
		// These are the Bernstein weights. At t = 0 only temp4 is 1, which gives _begin, and at t
		// = 1 only temp1 is 1, which gives _end. At t = 0.5 the weights are 0.125, 0.375, 0.375
		// and 0.125. Values of t outside 0 to 1 are not clamped and extrapolate past the ends.
		Vector2 result;
		result = new Vector2( );
		float t_rev = 1 - t;
		
		float temp1 = t * t * t;
		float temp2 = 3 *  t * t * t_rev;
		float temp3 = 3 *  t * t_rev * t_rev;
		float temp4 = t_rev * t_rev * t_rev;
	
		result.x = _begin.x * temp4 + _mid1.x * temp3 + _mid2.x * temp2 + _end.x * temp1;
		result.y = _begin.y * temp4 + _mid1.y * temp3 + _mid2.y * temp2 + _end.y * temp1;
		return result;
	}
	
	public void InterpolatePositions(ref Vector3[] position)
	{
		// Interior entries get t = i / (Length - 1), so a length-5 array gets 0.25, 0.5 and 0.75.
		// The converted Vector2 values have z set to 0. A length-1 array ends up holding _end, and
		// an empty array throws at position[0].
		int denominator = position.Length - 1;
		float denominatorF = (float)denominator;
		float percent;
		for (int i = 1; i < denominator; i++) {
			percent = (float)i / denominatorF;
			position[i] = Interpolate(percent);
		}
		position[0] = _begin;
		position[position.Length - 1] = _end;
	}
}

public class MultiplayerIcon : MonoBehaviour {

//////////////////////////////////////////////////////
// MultiplayGameUserInfo (live data)
//////////////////////////////////////////////////////

	private MultiplayGameUserInfo _userInfo;

    public MultiplayGameUserInfo UserInfo {
        get { return _userInfo; }
    }

//////////////////////////////////////////////////////
// view item
//////////////////////////////////////////////////////
    [SerializeField]
    protected float turnOffScale = 0.65f;

    [SerializeField]
    protected float turnOnScale = 0.75f;

	private ResourceUITexture texture;
	private GameObject iconRoot;
	private GameObject effectRoot;
	private GameObject thinkRoot;
	private GameObject countRoot;
    private GameObject bbRoot;
	private UILabel lblThinkCount;
	
	private UISprite playerNumberSprite;

	public GameObject chainPrefab;

	/// <summary>
	/// Each FindChild path must exist; a missing child returns null, and the .gameObject access
	/// after it throws.
	/// </summary>
	void Awake () {
		// ref the child object
		this.texture = this.transform.FindChild("face/icon").gameObject.GetComponent<ResourceUITexture>();

		this.iconRoot = this.transform.FindChild("face").gameObject;
		this.effectRoot = this.transform.FindChild("face/myTurnEffect").gameObject;
		this.thinkRoot = this.transform.FindChild("face/memberTurn").gameObject;

		this.countRoot = this.transform.FindChild("face/thinkLimit").gameObject;
		this.lblThinkCount = this.transform.FindChild("face/thinkLimit/num").gameObject.GetComponent<UILabel>();
        
        this.bbRoot = this.transform.FindChild("face/nowBB").gameObject;

		playerNumberSprite = this.transform.FindChild("face/playerNum/num").gameObject.GetComponent<UISprite>();

        // hide BB root element
        this.HydeBloodBurstMode();
	}
	
	public void Load( MultiplayGameUserInfo userInfo)
	{
		// Keeps the live info object itself so UserInfo returns it.
		_userInfo = userInfo;
		
		this.LoadFaceIcon((uint)userInfo.iconCharacterId );
	}

	public void SetPlayerNumber(int numberIdx)
	{
		// numberIdx is zero-based, so index 0 selects the sprite "1p_big".
		playerNumberSprite.spriteName = (numberIdx + 1) + "p_big";
	}

	
	private void LoadFaceIcon(uint characterId)
	{
		string resourceId = CharacterThumb.GetResourceId(characterId);
		this.texture.Load(resourceId, true, true, null);
	}
	
	/// <summary>
	/// Tints the face to half brightness with full alpha and also hides the blood burst indicator.
	/// Nothing here restores the colour.
	/// </summary>
	public void SetOffline()
	{
		this.texture.Texture.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		this.HydeBloodBurstMode();
	}
	
	public void TurnOff()
	{
        // Shrinks the face to turnOffScale, moves it back to the origin and hides the effect,
        // thinking and countdown roots.
        this.iconRoot.transform.localScale = new Vector3(turnOffScale, turnOffScale, 1f);
        
        this.iconRoot.transform.localPosition = new Vector3(0f, 0f, 0f);
		this.effectRoot.SetActive(false);
		this.thinkRoot.gameObject.SetActive(false);
		this.countRoot.gameObject.SetActive(false);
	}
	
	public void TurnOn(bool isMyTurn)
	{
        this.iconRoot.transform.localScale = new Vector3(turnOnScale, turnOnScale, 1f);
        
        // The face is raised 12.5 units while active, and TurnOff puts it back at 0.
        this.iconRoot.transform.localPosition = new Vector3(0f, 12.5f, 0f);
		this.effectRoot.SetActive(true);
		
		if (isMyTurn) {
			this.thinkRoot.gameObject.SetActive(false);
			this.countRoot.gameObject.SetActive(true);
		} else {
			this.thinkRoot.gameObject.SetActive(true);
			this.countRoot.gameObject.SetActive(false);
		}
	}

	public UITexture GetIconTexture()
	{
		UITexture t = this.texture.GetComponent<UITexture> ();
		return t;
	}
	
	public void UpdateControllTimer(float restTime)
	{
		// Updates only while the countdown root is active and the label is enabled. The cast
		// truncates, so 4.9 shows "4".
		if (!this.countRoot.activeSelf) {
			return;
		}
		if (this.lblThinkCount.enabled == false) {
			return;
		}

        int num = (int)restTime;
        this.lblThinkCount.text = num.ToString();
    }
	
	public void HydeControllTimer()
	{
		this.countRoot.gameObject.SetActive(false);
	}
	
	public void HydeThink()
	{
		this.thinkRoot.gameObject.SetActive( false );
	}

	public void ShowBloodBurstChain(int chainNum)
	{
		// Each call instantiates a new child named "BBChain" at (0, -90, -4) under this icon.
		// DestroyBloodBurstChain finds it by that name and removes one match per call.
		GameObject obj = (GameObject)GameObject.Instantiate (chainPrefab);
		obj.name = "BBChain";
		obj.transform.parent = this.transform;
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = new Vector3 (0, -90, -4);
		MemberBBChain boss = obj.GetComponent<MemberBBChain> ();
		boss.Play (chainNum);
	}

	public void DestroyBloodBurstChain()
	{
		Transform bbChain = this.transform.FindChild("BBChain");
		if(bbChain != null)
		{
			GameObject.Destroy(bbChain.gameObject);
		}
	}

    public void ShowBloodBurstMode()
    {
        // Blood burst mode hides the thinking and countdown roots but leaves the turn effect as it
        // is.
        this.bbRoot.SetActive(true);
        // others hide
        thinkRoot.gameObject.SetActive(false);
        countRoot.gameObject.SetActive(false);
    }

    public void HydeBloodBurstMode()
    {
        this.bbRoot.SetActive(false);
    }

	public void AttachEmoBalloonIcon(GameObject balloon)
	{
		// Returns without any effect when the icon has no "emo" child.
		Transform emoRoot = iconRoot.transform.FindChild("emo");
		if (emoRoot == null){
			return;
		}
			Debug.Log ("################## balloonName:" + balloon.name);
		emoRoot.gameObject.SetActive(true);
		
		EmoBalloonIcon emoncs = emoRoot.gameObject.GetComponent<EmoBalloonIcon>();
		// The balloon must carry an EmoBalloonIcon. Its material, UV rect and x/y scale are copied
		// onto the icon's own balloon, which keeps its own z scale.
		UITexture srcTex = balloon.GetComponent<EmoBalloonIcon>().Texture;
		emoncs.Texture.material = srcTex.material;
		emoncs.Texture.uvRect = srcTex.uvRect;
		emoncs.Texture.transform.localScale = new Vector3(
			srcTex.transform.localScale.x,
			srcTex.transform.localScale.y,
			emoncs.transform.localScale.z);
		
		emoncs.Play();
		
		// Plays sound effect id "800" alongside the balloon.
		SoundManager.Instance.PlaySE( "800", 1f, 1f, 0 );
	}
}

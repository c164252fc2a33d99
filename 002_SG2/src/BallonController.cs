/*
 * Picks a speech-balloon sprite image from a dialog line's actor type and can dim that sprite to
 * gray.
 */
using UnityEngine;
using SG2;

public class BallonController : MonoBehaviour {

	const float GRAY_OUT_COLOR = 0.5f;

	UISprite _ballonSprite;

	Vector2 _ballonPosition;
	
	bool _isVisible;

	CharacterSpriteController charTextureCtrl;

	public BallonController () {
	}

	void Start () {
	}

	void Update () {
	}

	public void Initialize (MasterQuestDialogLineData lineData)
	{
		// Initialize must run before GrayOut, which uses the sprite fetched here.
		_ballonSprite = base.gameObject.GetComponent<UISprite> ();
		_ballonSprite.spriteName = ChabanController.GetBallonSpriteName (ChabanController.BallonFigureType.Normal, lineData.actor.type);
	}

	public void GrayOut ()
	{
		// The three-argument Color sets alpha to 1, so only RGB drops to half.
		_ballonSprite.color = new Color (GRAY_OUT_COLOR, GRAY_OUT_COLOR, GRAY_OUT_COLOR);
	}
}

/*
 * Sets a dialog balloon's sprite from the speaker's actor type and can gray it out once its line
 * is past.
 */
using UnityEngine;

public class ChabanBalloonController : MonoBehaviour {
	// Private Const
	private const float GRAY_OUT_COLOR = 0.5f;
	
	// Private
	private UISprite _ballonSprite;
	private Vector2 _ballonPosition;
	private bool _isVisible;
	private CharacterSpriteController charTextureCtrl;
	
	// Unity method
	private void Start () {
	
	}
	
	private void Update () {
		
	}
	
	public void Initialize (SG2.MasterQuestDialogLineData lineData) {
		_ballonSprite = gameObject.GetComponent<UISprite>();
		// Uses the Normal figure from the static table that ChabanController builds in its Start.
		_ballonSprite.spriteName = ChabanController.GetBallonSpriteName(ChabanController.BallonFigureType.Normal, lineData.actor.type);
	}
	
	public void GrayOut () {
		// The three-argument Color keeps alpha at 1, so only the tint drops to half.
		_ballonSprite.color = new Color(GRAY_OUT_COLOR, GRAY_OUT_COLOR, GRAY_OUT_COLOR);
	}
}

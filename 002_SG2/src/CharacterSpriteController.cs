/*
 * Shows a character's full sprite from an atlas, sized to that sprite and anchored by team; it
 * starts hidden.
 */
using UnityEngine;

public class CharacterSpriteController : MonoBehaviour {
	
	// Unity method
	private void Start () {
	
	}
	
	private void Update () {
		
	}
	
	public void Initialize (uint characterId, UIAtlas characterAtlas, uint actorType) {
		UISprite sprite = gameObject.GetComponent<UISprite>();
		sprite.atlas = characterAtlas;
		// The sprite name is the character id in decimal, so id 1203 selects sprite "1203".
		sprite.spriteName = characterId.ToString();
		UIAtlas.Sprite spriteData = characterAtlas.GetSprite(sprite.spriteName);
		// Scale takes the sprite's inner width and height, so it draws at that pixel size.
		gameObject.transform.localScale = new Vector3(spriteData.inner.width, spriteData.inner.height, 1f);
		
		// Anchorの設定を味方/敵の配置情報に沿って調整する
		ChabanController.SetAnchorPropertyByTeam(gameObject, actorType);
		
		Hide();
	}
	
	public void Show () {
		gameObject.SetActive(true);
	}
	
	public void Hide () {
		gameObject.SetActive(false);
	}
}

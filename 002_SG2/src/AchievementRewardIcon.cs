/*
 * Shows a reward's picture in one of two ways: a sprite on iconSprite for non-character rewards,
 * or a character texture loaded into unitIconSprite with its background for character rewards. A
 * reward of type 0 hides all three objects. Initialize picks the branch, and each branch switches
 * off the other display so only one stays active.
 */
using UnityEngine;

public class AchievementRewardIcon : MonoBehaviour
{
	public GameObject iconSprite;
	public GameObject unitIconSprite;
	public GameObject unitIconBgSprite;

	protected const uint COINS_LARGE_THRESHOLD = 5000;
	protected const uint COINS_MEDIUM_THRESHOLD = 1000;

	protected UISprite _sprite;

	public void Initialize( SG2.MasterRewardData reward )
	{
		// The UISprite is looked up once and cached. If iconSprite or its UISprite is missing,
		// Initialize returns before changing the visibility of any object.
		if( _sprite == null ) {
			if( iconSprite == null ) {
				return;
			}

			UISprite sprite = iconSprite.GetComponent<UISprite>();
			if( sprite == null ) {
				return;
			}

			_sprite = sprite;
		}

		// A null reward is treated like type 0 and hides all icons.
		if( reward == null  || reward.type == 0 ) {
			InitializeNothing();
		} else if( reward.type != REWARD_TYPE.CHAR ) {
			InitializeIcon( reward );
		} else {
			InitializeUnitIcon( reward );
		}
	}

	void InitializeNothing()
	{
		NGUIUtils.SetActiveDownwards( iconSprite, false );
		unitIconSprite.SetActive( false );
		unitIconBgSprite.SetActive( false );
	}

	void InitializeIcon( SG2.MasterRewardData reward )
	{
		NGUIUtils.SetActiveDownwards( iconSprite, true );
		if( _sprite != null ) {
			string spriteName = MasterRewardFormatUtils.GetSpriteName( reward );
			// A null name keeps the sprite's previous image, but the icon is still activated
			// above.
			if( spriteName != null ) {
				_sprite.spriteName = spriteName;
				_sprite.MakePixelPerfect();
			}
		}

		unitIconSprite.SetActive( false );
		unitIconBgSprite.SetActive( false );
	}

	void InitializeUnitIcon( SG2.MasterRewardData reward )
	{
		NGUIUtils.SetActiveDownwards( iconSprite, false );
		unitIconSprite.SetActive( true );
		unitIconBgSprite.SetActive( true );

		CharacterSDTexture sdTexture = unitIconSprite.GetComponent<CharacterSDTexture>();
		if( sdTexture != null ) {
			// On a successful load, the texture's x and y scale are rounded to whole numbers, so a
			// scale of 1.6 becomes 2.
			sdTexture.Load( reward.characterId, false, false, delegate( ResourceUITexture t, bool success ) {
				if( !success ) { return; }
				if( t != null ) {
					float x = Mathf.Round( t.transform.localScale.x );
					float y = Mathf.Round( t.transform.localScale.y );
					float z = t.transform.localScale.z;
					t.transform.localScale = new Vector3( x, y, z );
				}
			});
		}
	}
}

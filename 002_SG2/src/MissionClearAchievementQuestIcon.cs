/*
 * Switches a medal background sprite between cleared and uncleared artwork, and starts or stops a
 * child particle effect. The Background sprite and the Effect particle system are found by child
 * name on first use and cached in fields.
 */
using UnityEngine;

public class MissionClearAchievementQuestIcon : MonoConstructable
{
	protected UISprite _background;
	protected ParticleSystem _particle;
	
	// ==============================
	// プロパティ
	// ==============================
	protected ParticleSystem Effect
	{
		get
		{
			if(_particle == null)
			{
				_particle = transform.Find("Effect").gameObject.GetComponent<ParticleSystem>();
			}
			return _particle;
		}
	}
	
	// ==============================
	// メソッド
	// ==============================
	public void UpdateClearedState(bool isCleared)
	{
		// If the Background child or its UISprite is missing, the method returns without changing
		// anything and tries the lookup again on the next call.
		if(_background == null)
		{
			Transform tf = _transform.Find("Background");
			if(tf == null)
			{
				return;
			}
			
			UISprite bg = tf.GetComponent<UISprite>();
			if(bg == null)
			{
				return;
			}
			
			_background = bg;
		}
		string spriteName = string.Empty;
		if(!isCleared)
		{
			//未クリア
			spriteName = "icon_medal_off_L";
		}
		else
		{
			//クリア
			spriteName = "icon_medal_on_L";
		}
		_background.spriteName = spriteName;
		// Resizes the sprite to the native pixel size of the newly chosen artwork.
		_background.MakePixelPerfect();
	}
	
	public void PlayEffect()
	{
		Effect.Play();
	}
	
	public void StopEffect()
	{
		Effect.Stop();
	}
}

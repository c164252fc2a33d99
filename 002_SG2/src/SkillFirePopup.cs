/*
 * Fills a popup describing one ally's skill. It shows the first frame of the ally's attack_pose
 * animation, the skill name and level, an attribute icon, the charge count and the explanation. A
 * full charge gets a full gauge; otherwise the gauge shows the turns still needed. The OK button
 * is enabled only at full charge and, in multiplayer, only on the local player's turn. Releasing
 * OK or cancel reports true or false through the callback given to Initialize.
 */
using System;
using UnityEngine;

public class SkillFirePopup : SimplePopup
{
	public UISysFontLabel	skillName		;
	public UISprite 		attribute 		;
	public UISysFontLabel	description		;
	public UISysFontLabel	charge			;
	public UISprite			allySprite		;
	public UISprite			skillBarBg		;
	public UISprite 		skillBar 		;
	public UILabel			skillBarValue 	;
	public SimpleButton 	okButton 		;
	public SimpleButton 	cancelButton 	;

	protected Action<bool>	_onClickFire;

	public void Initialize(AllyController ally, Action<bool> onClick)
	{
		Transform bodyTrans = ally.transform.Find("Base/Body");
		UISprite body 		= bodyTrans.GetComponent<UISprite>();
		UISpriteAnimator ani= bodyTrans.GetComponent<UISpriteAnimator>();
		
		UISpriteAnimator.Animation anim = ani.GetAnimationByName("attack_pose");
		// Only the first frame of attack_pose is used, as a still image, so that animation must
		// exist with at least one frame.
		string frame = anim.frames[0].spriteName;
		allySprite.atlas = body.atlas;
		allySprite.spriteName = frame;
		allySprite.pivot = UIWidget.Pivot.Bottom;
		allySprite.MakePixelPerfect();

		uint turn = ally.SkillTurns;
		uint limit = ally.RequiredSkillTurns;
		
		// スキル名
		skillName.Text = string.Format("{0} Lv{1}", ally.Proxy.skillName, ally.Proxy.skillLevel);
		attribute.spriteName = string.Format("attribute_{0}",ally.Proxy.weaponType);
		charge.Text = string.Format("{0}/{1}",turn,limit);
		description.Text = ally.Proxy.SkillExplanation;

		var qc = QuestController.Instance;

		// Full charge is tested by exact equality of the two counts.
		if(turn == limit)
		{
			NGUIUtils.SetActiveSelf(skillBarValue,false);
			NGUIUtils.SetActiveSelf(skillBar,false);

			skillBarBg.spriteName = "maxSkillGageM";	// 100%
			skillBarBg.MakePixelPerfect();

			if(qc.IsMultiplayer)
			{
				if(qc.gameRoomManager.IsMyTurn)
				{
					EnableOKButton(true);
				}
				else
				{
					EnableOKButton(false);
				}
			}
			else
			{
				EnableOKButton(true);
			}
		}
		else
		{
			skillBarBg.spriteName = "bg_skillGageM";
			skillBarBg.MakePixelPerfect();
			NGUIUtils.SetActiveSelf(skillBarValue,true);
			// Shows the turns still needed. For example, limit 5 and turn 3 show 2, and the bar
			// fills to 0.6.
			skillBarValue.text = (limit - turn).ToString();

			NGUIUtils.SetActiveSelf(skillBar,true);

			// Guards the division; with a limit of 0 the fill amount keeps its previous value.
			if(limit != 0)
				skillBar.fillAmount = ((float)turn) / limit;

			EnableOKButton(false);
		}

		_onClickFire = onClick;

		// With no callback, the buttons keep whatever press delegates they already had.
		if(_onClickFire == null) return;

		okButton.OnPressDelegate = OnClickFire;
		cancelButton.OnPressDelegate = OnClickClose;
	}
	
	public void EnableOKButton(bool enableFlg)
	{
		if(enableFlg)
		{
			UISprite sprite	= okButton.GetComponent<UISprite>();
			sprite.spriteName = "btn_skillGreen";
			sprite.MakePixelPerfect();
			okButton.enabled = true;
			okButton.NormalSpriteName = "btn_skillGreen";
		}
		else
		{
			okButton.enabled = false;
			okButton.NormalSpriteName = "btn_skillGray";
		}
		okButton.ForceUpdate();
	}

	protected void OnClickFire(bool isDown, SimpleButton button)
	{
		// Acts on release only, and only while the button component is enabled, so the gray
		// disabled state blocks firing.
		if(!isDown && button.enabled)
		{
			_onClickFire(true);
		}
	}

	protected void OnClickClose(bool isDown, SimpleButton button)
	{
		if(!isDown && button.enabled)
		{
			_onClickFire(false);
		}
	}


}

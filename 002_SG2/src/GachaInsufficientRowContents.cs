/*
 * Fills the row shown when the player lacks enough currency for a gacha. The title skin follows
 * isStepUp, cost and have are written into localized value labels, and the caption follows the
 * spin count.
 */
using UnityEngine;

public class GachaInsufficientRowContents : MonoBehaviourBase
{
		/// <summary>
		/// GachaInsufficientScreen.UpdateAction assigns the press delegates of these buttons.
		/// </summary>
		public SimpleButton                  doButton;
		public SimpleButton                  cancelButton;
		
		/// <summary>
		/// セットアップ
		/// </summary>
		/// <param name="cost"></param>
		/// <param name="have"></param>
		/// <param name="spinCount"></param>
		/// <param name="freeBonus"></param>
		public void Setup(uint cost, uint have , uint spinCount, uint freeBonus ,bool isStepUp)
		{
				Transform title = _transform.Find("Title");
				UISprite background = title.Find("Background").GetComponent<UISprite>();
				LocalizedStateUISpriteHelper sprite = title.Find("Sprite").GetComponent<LocalizedStateUISpriteHelper>();
	
				if( isStepUp == true ){
						background.spriteName = "bg_otokuRareGachaB";
						sprite.prefix = "word_otokuRareGacha_L";
				}else{
						background.spriteName = "bg_rareGachaB";
						sprite.prefix = "word_rareGacha_L";
				}
				sprite.UpdateSpriteName();
	
				UISysFontLabel costTitle         = _transform.Find("Cost/Title").GetComponent<UISysFontLabel>();
				LocalizedUILabelHelper costValue = _transform.Find("Cost/Value").GetComponent<LocalizedUILabelHelper>();
				LocalizedUILabelHelper haveValue = _transform.Find("Have/Value").GetComponent<LocalizedUILabelHelper>();
				
				//コストとお持ちに数値を反映させている
				if (costValue.I18nParameters == null)
				costValue.I18nParameters = new string[1];
				// Plain ToString gives no digit grouping here, e.g. 12345 stays "12345".
				costValue.I18nParameters[0] = cost.ToString();
				costValue.UpdateTranslation();
				
				if (haveValue.I18nParameters == null)
				haveValue.I18nParameters = new string[1];
				haveValue.I18nParameters[0] = have.ToString();
				haveValue.UpdateTranslation();
				
				
				// A single spin uses the plain price caption. Otherwise spinCount plus freeBonus
				// is shown, e.g. 10 + 1 shows 11.
				if(spinCount == 1u)
				{
						costTitle.Text = I18nInstance.Translate("menu.gacha.action.price");
				}
				else 
				{
						uint viewSpinCount = (uint)(spinCount + freeBonus);
						costTitle.Text = I18nInstance.Translate("menu.gacha.action.price12" , viewSpinCount);
				}
		}
}

/*
 * Fills the confirmation row shown by the gacha confirm screen. It skins the title for step-up or
 * normal rare gacha and writes cost and have either as plain ticket labels or as localized
 * currency values. It then sets the price caption and spend description and toggles which
 * cost/have children are visible. Ticket use and first-free are separate modes, with first-free
 * taking precedence for the description and visibility.
 */
using UnityEngine;

public class GachaConfirmRowContents : MonoBehaviourBase
{
		/// <summary>
		/// GachaConfirmScreen.UpdateAction assigns the press delegates of these buttons.
		/// </summary>
		public SimpleButton						doButton;
		public SimpleButton						cancelButton;
	
		/// <summary>
		/// セットアップ
		/// </summary>
		/// <param name="cost"></param>
		/// <param name="have"></param>
		/// <param name="spinCount"></param>
		/// <param name="freeBonus"></param>
		/// <param name="isUseTicket">チケットをつかっているかどうか</param>
		/// <param name="isFirstFree">初回無料かどうか</param>
		public void Setup(uint cost, uint have , bool isUseTicket, bool isFirstFree, uint spinCount, uint freeBonus , bool isStepUp)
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
				
				UISysFontLabel costTitle         		= transform.Find("Cost/Title").GetComponent<UISysFontLabel>();
				UISysFontLabel description       		= transform.Find("Description").GetComponent<UISysFontLabel>();
				LocalizedUILabelHelper costValue 		= _transform.Find("Cost/Value").		GetComponent<LocalizedUILabelHelper>();
				LocalizedUILabelHelper haveValue 		= _transform.Find("Have/Value").		GetComponent<LocalizedUILabelHelper>();
				UILabel costTicketValue					= _transform.Find("Cost/TicketValue").	GetComponent<UILabel>();	
				UILabel haveTicketValue					= _transform.Find("Have/TicketValue").	GetComponent<UILabel>();
		
				UIStretchEx				background_Stretch = transform.Find("Background").		GetComponent<UIStretchEx>();	
				UIAnchorEx				do_BG_Anchor		= transform.Find("Actions/Do/Background").GetComponent<UIAnchorEx>();
				UIAnchorEx				cancel_BG_Anchor	= transform.Find("Actions/Cancel/Background").GetComponent<UIAnchorEx>();

				// Ticket counts go to plain UILabels: cost uses "#,0" (1234 becomes "1,234" in an
				// English culture) while have uses "#0" with no grouping (1234 stays "1234"). The
				// localized value labels are left as they were.
				if(isUseTicket == true)
				{
						costTicketValue.text = cost.ToString("#,0");
						haveTicketValue.text = have.ToString("#0");
				}
				else
				{
						//コストとお持ちに数値を反映させている
						if (costValue.I18nParameters == null)
								costValue.I18nParameters = new string[1];
						costValue.I18nParameters[0] = cost.ToString("N0");
						costValue.UpdateTranslation();

						if (haveValue.I18nParameters == null)
								haveValue.I18nParameters = new string[1];
						haveValue.I18nParameters[0] = have.ToString("N0");
						haveValue.UpdateTranslation();
				}
		
				// A single spin shows the plain price caption, and any other count shows spinCount
				// plus freeBonus, e.g. 5 + 1 shows 6.
				if(spinCount == 1u)
				{
						costTitle.Text = I18nInstance.Translate("menu.gacha.action.price");
				}
				else 
				{
						uint viewSpinCount = (uint)(spinCount + freeBonus);
						costTitle.Text = I18nInstance.Translate("menu.gacha.action.price12" , viewSpinCount);
				}
		
				// First-free wins over ticket use. Only when neither applies does the platform
				// value decide, with 2 selecting the coin wording and any other value the cosmo
				// wording.
				if(isFirstFree == true)
				{
						description.Text = I18nInstance.Translate("menu.gacha.action.spend_firstFree");
				}
				else if(isUseTicket == true)
				{
						description.Text = I18nInstance.Translate("menu.gacha.action.spend_ticket");
				}
				else
				{
						if(I18nInstance.GetPlatform() == 2)
						{
								description.Text = I18nInstance.Translate("menu.gacha.action.spend_coin");
						}
						else
						{
								description.Text = I18nInstance.Translate("menu.gacha.action.spend_cosmo");
						}

				}
	
				// When the description object is inactive, only the y offsets of the background
				// stretch and both button anchors are moved to fixed values, and their x is kept.
				// When it is active the offsets are left unchanged.
				if(description.gameObject.activeSelf == false){
						background_Stretch.pixelOffset = new Vector2(background_Stretch.pixelOffset.x , 450);
						do_BG_Anchor.pixelOffset = new Vector2(do_BG_Anchor.pixelOffset.x , -250) ;
						cancel_BG_Anchor.pixelOffset = new Vector2(cancel_BG_Anchor.pixelOffset.x , -370);
				}
				
				// First-free shows the FirstFree marker in place of the cost icon and value. On
				// the have side it shows the ticket icon and TicketValue instead of the currency
				// icon and value.
				if(isFirstFree == true)
				{
						//初回無料の時は非表示
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/FirstFree").transform , true);
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/Ticket").transform , false);
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/Value") , false);
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/TicketValue") , false);
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/Icon").transform , false);
						NGUIUtils.SetActiveDownwards(_transform.Find("Have/Icon").transform , false);
						NGUIUtils.SetActiveDownwards(_transform.Find("Have/Ticket").transform , true);
						NGUIUtils.SetActiveDownwards(_transform.Find("Have/Value") , false);
						NGUIUtils.SetActiveDownwards(_transform.Find("Have/TicketValue") , true);
				}
				else
				{
						// Otherwise each cost and have pair shows exactly one of currency (Icon
						// plus Value) or ticket (Ticket plus TicketValue), chosen by isUseTicket,
						// and FirstFree is hidden.
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/FirstFree").transform , false);
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/Icon").transform , !isUseTicket);
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/Ticket").transform , isUseTicket);
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/Value") , !isUseTicket);
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/TicketValue") , isUseTicket);

						NGUIUtils.SetActiveDownwards(_transform.Find("Have/Icon").transform , !isUseTicket);
						NGUIUtils.SetActiveDownwards(_transform.Find("Have/Ticket").transform , isUseTicket);
						NGUIUtils.SetActiveDownwards(_transform.Find("Have/Value") , !isUseTicket);
						NGUIUtils.SetActiveDownwards(_transform.Find("Have/TicketValue") , isUseTicket);
				}

    }	
}

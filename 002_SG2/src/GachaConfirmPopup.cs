/*
 * Shows a confirmation popup before a gacha spin. Setup stores the spin parameters, instantiates
 * the popup, skins the title, icons and cost/have values, then wires both buttons. Releasing the
 * do button disables the popup and hands the stored parameters to the GachaSpin component on the
 * same transform, while the cancel button closes the popup. The stored fields are the only link
 * between Setup and the press handler, so Setup has to run before a press.
 */
using UnityEngine;
using SG2;

/// <summary>
/// ガチャ確認ポップアップ
/// ガチャ、回す前の確認画面です
/// </summary>
public class GachaConfirmPopup : FlexiblePopup
{
		/// <summary>
		/// ユーザー処理プロキシ
		/// </summary>
		protected SG2.UserProxy			_userProxy;

		/// <summary>
		/// ガチャID 
		/// </summary>
		protected uint					_gachaId;

		/// <summary>
		/// ガチャマスターデータ
		/// </summary>
		protected IMasterGachaData		_gacha;
	
		/// <summary>
		/// チケットを使用する場合セットされます
		/// </summary>
		protected bool					_isUseTicket; 
	
		/// <summary>
		/// 初回無料
		/// </summary>
		protected bool					_isFirstFree;
	
		
		/// <summary>
		/// スピン数
		/// </summary>
		protected uint					_spinCount;

		/// <summary>
		/// ボーナス数
		/// </summary>
		protected uint					_freeBonus;
		
		public SimpleButton doButton;
		public SimpleButton cancelButton;
		
		// =========================================
		// メソッド
		// =========================================
		public void Setup(SG2.UserProxy proxy, uint gachaId, IMasterGachaData gacha, uint cost, uint have, bool isUseTicket, bool isFirstFree, uint spinCount, uint freeBonus)
		{
				// Fields are stored before Instantiate and the second Setup overload because that
				// overload reads _gacha to choose icons, and the press handler later reads all of
				// them.
				_userProxy	= proxy;
				_gachaId	= gachaId;
				_gacha		= gacha;						

				_isUseTicket = isUseTicket;
				_isFirstFree = isFirstFree;
	
				_spinCount	 = spinCount;
				_freeBonus	 = freeBonus;
				
				Instantiate();

				// Passes gacha.IsStepUpGacha as isStepUp, so the title skin follows the master
				// data's step-up flag.
				Setup(cost, have ,isUseTicket, isFirstFree, spinCount, freeBonus , gacha.IsStepUpGacha);
				UpdateAction();

		}
		

		
		/// <summary>
		/// ボタンを設定してください
		/// </summary>
		public void UpdateAction()
		{
				// Plain assignment replaces any earlier handler on each button, so calling this
				// again does not stack handlers.
				doButton.OnPressDelegate	= OnDoButtonPressed;
				cancelButton.OnPressDelegate = OnCancelButtonPressed;		
		}
		
		/// <summary>
		/// 決定ボタン押下時の処理
		/// </summary>
		protected void OnDoButtonPressed(bool isDown, SimpleButton button)
		{
				// Acts only on release (isDown false) while the popup is enabled, and disabling it
				// first turns further presses into no-ops, so one release starts at most one spin.
				if(base.enabled && (isDown == false))
				{

			
				
						base.enabled = false;
			
						GachaSpin gachaSpin = _transform.GetComponent <GachaSpin>();
						// The error delegate is set on every press, before SpinGacha runs, so a
						// failure reported by the spin reaches OnSpinError.
						gachaSpin.OnSpinErrorDelegate = OnSpinError;
				
						gachaSpin.SpinGacha(_userProxy, _gachaId, _gacha, _isUseTicket, _isFirstFree, _spinCount, _freeBonus, true);
				}
		}
		
		/// <summary>
		/// キャンセルボタン押下時の処理
		/// </summary>
		protected void OnCancelButtonPressed(bool isDown, SimpleButton button)
		{
				ClosePopup(isDown,button);
		}
		
		/// <summary>
		/// ガチャに失敗した時にも呼ばれます
		/// </summary>
		protected void OnSpinError()
		{
		}
		
		
/// <summary>
/// セットアップ
/// </summary>
/// <param name="cost"></param>
/// <param name="have"></param>
/// <param name="spinCount"></param>
/// <param name="freeBonus"></param>
		public void Setup(uint cost, uint have , bool isUseTicket, bool isFirstFree, uint spinCount, uint freeBonus	,bool isStepUp)
		{
		
				// Each Find followed by GetComponent requires the named child path to exist in the
				// popup hierarchy, otherwise a NullReferenceException follows.
				Transform title = _transform.Find("Title");
				UISprite background = title.Find("Background").GetComponent<UISprite>();
				LocalizedStateUISpriteHelper sprite = title.Find("Sprite").GetComponent<LocalizedStateUISpriteHelper>();
				
				UISysFontLabel costTitle         		= transform.Find("Cost/Title").GetComponent<UISysFontLabel>();
				UISysFontLabel description 				= transform.Find("Description").GetComponent<UISysFontLabel>();
				LocalizedUILabelHelper costValue 		= _transform.Find("Cost/Value").		GetComponent<LocalizedUILabelHelper>();	
				LocalizedUILabelHelper haveValue 		= _transform.Find("Have/Value").		GetComponent<LocalizedUILabelHelper>();

				UIStretchEx				background_Stretch = transform.Find("Background").		GetComponent<UIStretchEx>();	
				UIAnchorEx				do_BG_Anchor		= transform.Find("Actions/Do/Background").GetComponent<UIAnchorEx>();
				UIAnchorEx				cancel_BG_Anchor	= transform.Find("Actions/Cancel/Background").GetComponent<UIAnchorEx>();
			
				
				//BGと描画の差し替え
				UISprite cost_icon = _transform.Find("Cost/Icon").GetComponent<UISprite>();
				UISprite have_icon = _transform.Find("Have/Icon").GetComponent<UISprite>();
				// Premium and step-up gachas share the M currency icon, and isStepUp then picks
				// between the step-up and normal rare titles. Any other gacha gets the
				// friend-point icon and title, and isStepUp is ignored.
				if( _gacha.IsPremiumGacha || _gacha.IsStepUpGacha ){
						cost_icon.spriteName = "icon_currency_M_1" ;
						have_icon.spriteName = "icon_currency_M_1" ;
				
						if( isStepUp == true ){
								//ステップアップガチャ
								background.spriteName = "bg_otokuRareGachaB";
								sprite.prefix = "word_otokuRareGacha_L";
						}else{
								//ノーマル
								background.spriteName = "bg_rareGachaB";
								sprite.prefix = "word_rareGacha_L";
						}
				}else{
						cost_icon.spriteName = "icon_friendPoint_L" ;
						have_icon.spriteName = "icon_friendPoint_L" ;
						
						background.spriteName		= "bg_friendGachaB";
						sprite.prefix				= "word_friendGacha_L";
				}
				// Called once after either branch so the prefix chosen above is applied.
				sprite.UpdateSpriteName();
				
				// MakePixelPerfect resizes the icons to the native size of the sprites just
				// assigned.
				cost_icon.MakePixelPerfect();
				have_icon.MakePixelPerfect();

				//コストとお持ちに数値を反映させている
				if (costValue.I18nParameters == null)
						costValue.I18nParameters = new string[1];
				// N0 groups thousands with no decimals using the current culture, e.g. 12345
				// becomes "12,345" under an English culture. An existing parameter array is reused
				// and only slot 0 is overwritten.
				costValue.I18nParameters[0] = cost.ToString("N0");
				costValue.UpdateTranslation();

				if (haveValue.I18nParameters == null)
						haveValue.I18nParameters = new string[1];
				haveValue.I18nParameters[0] = have.ToString("N0");
				haveValue.UpdateTranslation();
				costTitle.enabled = true;
				// A single spin uses the plain price key. Otherwise the count shown is spinCount
				// plus freeBonus, e.g. 10 spins with 1 bonus shows 11. A spinCount of 0 also takes
				// the second branch.
				if(spinCount == 1u)
				{
						costTitle.Text = I18nInstance.Translate("menu.gacha.action.price");
				}
				else 
				{
						uint viewSpinCount = (uint)(spinCount + freeBonus);
						costTitle.Text = I18nInstance.Translate("menu.gacha.action.price12" , viewSpinCount);
				}
		
				// On a first-free spin the cost and have rows are hidden: their children are
				// deactivated and their backgrounds are kept but made fully transparent with alpha
				// 0. The popup background then gets a fixed pixel offset.
				if(isFirstFree == true){
						//初回無料の時は非表示
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/Icon").transform , false );
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/Title").transform , false );
						NGUIUtils.SetActiveDownwards(_transform.Find("Cost/Value") , false );
						_transform.Find("Cost/Background").gameObject.GetComponent<UISprite>().color = new Color( 1f , 1f , 1f , 0f );

						NGUIUtils.SetActiveDownwards(_transform.Find("Have/Icon").transform , false );
						NGUIUtils.SetActiveDownwards(_transform.Find("Have/Title").transform , false );
						NGUIUtils.SetActiveDownwards(_transform.Find("Have/Value") , false );
						_transform.Find("Have/Background").gameObject.GetComponent<UISprite>().color = new Color( 1f , 1f , 1f , 0f );	
	

						_transform.Find("Background").GetComponent<UIStretchEx>().pixelOffset = new Vector2(-35 , 400);
					
				}else{
					// Reverses the first-free hiding by reactivating the children and restoring
					// alpha 1, so a reused popup shows both rows again.
					NGUIUtils.SetActiveDownwards(_transform.Find("Cost/Icon").transform , true );
					NGUIUtils.SetActiveDownwards(_transform.Find("Cost/Title").transform , true );
					NGUIUtils.SetActiveDownwards(_transform.Find("Cost/Value") , true );

					_transform.Find("Cost/Background").gameObject.GetComponent<UISprite>().color = new Color( 1f , 1f , 1f , 1f );
					NGUIUtils.SetActiveDownwards(_transform.Find("Have/Icon").transform , true );
					NGUIUtils.SetActiveDownwards(_transform.Find("Have/Title").transform , true );
					NGUIUtils.SetActiveDownwards(_transform.Find("Have/Value") , true );
					_transform.Find("Have/Background").gameObject.GetComponent<UISprite>().color = new Color( 1f , 1f , 1f , 1f );	
				}
		}
		
}

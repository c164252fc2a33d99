using UnityEngine;
using I18n;

/// <summary>
/// Gacha top row contents.
/// </summary>
public class GachaTopRowContents : MonoBehaviourBase
{
	/// <summary>
	/// The _is premium.
	/// </summary>
	protected bool _isPremium;
	
	/// <summary>
	/// The _is first free.
	/// </summary>
	protected bool _isFirstFree;

	/// <summary>
	/// The _is step up.
	/// </summary>
	protected bool _isStepUp;
	
	/// <summary>
	/// The _background.
	/// </summary>
	protected Transform _background;
	
	/// <summary>
	/// The _background original scale.
	/// </summary>
	protected Vector3 _backgroundOriginalScale;
	
	/// <summary>
	/// The height of the step up.
	/// </summary>
	public int stepUpHeight;

	/// <summary>
	/// The height of the first free.
	/// </summary>
	public int firstFreeHeight;
	
	/// <summary>
	/// The height of the premium gacha.
	/// </summary>
	public int premiumGachaHeight;

	/// <summary>
	/// The height of the friend gacha.
	/// </summary>
	public int friendGachaHeight;
	
	/// <summary>
	/// The header BG.
	/// </summary>
	public UISprite headerBG;
	
	/// <summary>
	/// The header title.
	/// </summary>
	public LocalizedStateUISpriteHelper headerTitle;
	
	/// <summary>
	/// The first free sprite.
	/// </summary>
	protected UISprite firstFreeSprite;
	
	/// <summary>
	/// The price.
	/// </summary>
	public UILabel price;
	
	/// <summary>
	/// The have.
	/// </summary>
	public UILabel have;
	
	/// <summary>
	/// The spin count value.
	/// </summary>
	public UILabel spinCountValue;
	
	/// <summary>
	/// The step up gacha button.
	/// </summary>
	public SimpleButton stepUpGachaButton;
	
	/// <summary>
	/// The single gacha button.
	/// </summary>
	public SimpleButton singleGachaButton;
	
	/// <summary>
	/// The first free gacha button.
	/// </summary>
	public SimpleButton firstFreeGachaButton;
	
	/// <summary>
	/// The _multi.
	/// </summary>
	protected GameObject _multi;
	
	/// <summary>
	/// The multiple BG.
	/// </summary>
	protected LocalizedStateUISpriteHelper _multipleBG;
	
	/// <summary>
	/// The multiple gacha button.
	/// </summary>
	public SimpleButton multipleGachaButton;
	
	/// <summary>
	/// The _multiple gacha label.
	/// </summary>
	protected LocalizedUILabelHelper _multipleGachaLabel;
	
	/// <summary>
	/// The _ratio view.
	/// </summary>
	protected GameObject _ratioView;
	
	/// <summary>
	/// The _ratio view BG.
	/// </summary>
	protected LocalizedStateUISpriteHelper _ratioViewBG;
	
	/// <summary>
	/// The ratio view button.
	/// </summary>
	public SimpleButton ratioViewButton;

	/// <summary>
	/// The _free bonus label.
	/// </summary>
	protected LocalizedUILabelHelper _freeBonusLabel;

	/// <summary>
	/// The font friend spin.
	/// </summary>
	public UIFont fontFriendSpin;
	
	/// <summary>
	/// The font friend.
	/// </summary>
	public UIFont fontFriend;

	/// <summary>
	/// The font rare.
	/// </summary>
	public UIFont fontRare;

	/// <summary>
	/// The _price.
	/// </summary>
	private uint _price;
	
	/// <summary>
	/// The _have.
	/// </summary>
	private uint _have;
	
	/// <summary>
	/// The _spin count.
	/// </summary>
	private uint _spinCount;
	
	/// <summary>
	/// The _free bonus.
	/// </summary>
	private uint _freeBonus;

	/// <summary>
	/// The _premium currency cost.
	/// </summary>
	private LocalizedUILabelHelper _premiumCurrencyCost;

	/// <summary>
	/// The _premium ticket cost.
	/// </summary>
	private UILabel _premiumTicketCost;

	/// <summary>
	/// Initialize transform elements.
	/// </summary>
	protected void Initialize()
	{
		// The child lookups run only once. Later calls, such as the one from PopContext, reuse the
		// cached references.
		if (_background != null)
		{
			return;
		}

		Transform t = _transform.Find("Background");
		_background = t;
		// The scale is saved before SetUpUI resizes the background, so each layout starts from the
		// prefab scale and not from the previous one.
		_backgroundOriginalScale = _background.localScale;

		t = _transform.Find("Multi");
		_multi = t.gameObject;
		_multipleBG = t.Find("BG").GetComponent<LocalizedStateUISpriteHelper>();
		_multipleGachaLabel = t.Find("Label").GetComponent<LocalizedUILabelHelper>();
		_freeBonusLabel = t.Find("Omake/Label").GetComponent<LocalizedUILabelHelper>();

		t = _transform.Find("List");
		_ratioView = t.gameObject;
		_ratioViewBG = t.Find("BG").GetComponent<LocalizedStateUISpriteHelper>();
		
		price = _transform.Find("Price/Value").GetComponent<UILabel>();
		firstFreeSprite = _transform.Find("Price/FirstFree").GetComponent<UISprite>();
		have = _transform.Find("Have/Value").GetComponent<UILabel>();

		// All currency icons start hidden. SetUpUI turns the friend-point icons back on only for
		// friend lotteries.
		_transform.Find("Have/Title/Ticket").GetComponent<UISprite>().gameObject.SetActive(false);
		_transform.Find("Price/Title/Ticket").GetComponent<UISprite>().gameObject.SetActive(false);
		_transform.Find("Have/Title/Icon").GetComponent<UISprite>().gameObject.SetActive(false);
		_transform.Find("Price/Title/Icon").GetComponent<UISprite>().gameObject.SetActive(false);
		_transform.Find("Have/Title/FP").GetComponent<UISprite>().gameObject.SetActive(false);
		_transform.Find("Price/Title/FP").GetComponent<UISprite>().gameObject.SetActive(false);

		_premiumCurrencyCost = _transform.Find("PremiumPrice/Currency").GetComponent<LocalizedUILabelHelper>();
		_premiumTicketCost = _transform.Find("PremiumPrice/Ticket").GetComponent<UILabel> ();
	}

	/// <summary>
	/// Loads the gacha.
	/// </summary>
	/// <param name="gachaId">Identifier for gacha.</param>
	/// <param name="gacha">Gacha.</param>
	/// <param name="userProxy">User proxy.</param>
	public void LoadGacha(uint gachaId, SG2.IMasterGachaData gacha, SG2.UserProxy userProxy)
	{
		// The first free spin applies only while the lottery has no history entry yet, so it turns
		// off once the player has spun it.
		_isFirstFree = false;
		_isPremium = gacha.IsPremiumGacha;

		if (gacha.isFirstFree && (GachaCommon.GetGachaHistoryData (gachaId) == null))
		{
			_isFirstFree = true;
		}

		if (gacha.IsStepUpGacha)
		{
			// _isStepUp is set here but never cleared, so a row reused for a lottery that is not
			// step-up keeps the step-up layout.
			_isStepUp = true;
		}

		Initialize();
		
		if (_isStepUp)
		{
			//
			// ステップアップガチャ
			//

			Transform t = _transform.Find("StepUpPrice");

			//label 0: 3 回目の価格
			var titleLabel = t.Find("Title/Label").GetComponent<LocalizableBase>();
			uint num = GachaCommon.GetStepUpCount (gachaId);
			// Shows the next step number: with 2 steps done, the title reads 3.
			titleLabel.I18nParameters = new string[]{(num + 1).ToString()};
			titleLabel.UpdateTranslation();
			//label 1: あと 1 回で価格アップ! -> label prefab で記述済

			//label 2: 残り回数(n/k)
			var remainLabel = t.Find("Remain/Label").GetComponent<LocalizableBase>();
			uint remain = GachaCommon.GetStepUpRemainCount(gacha, gachaId);
			remainLabel.SetTranslated(remain.ToString());

			//label 3: デフォルト価格
			var dfLabel = t.Find("DefaultValue").GetComponent<UILabel>();
			// The default price and the current step price are shown together so the discount is
			// visible.
			dfLabel.text = gacha.price.ToString("#,0");
			
			//label 4: 現在価格
			var nextLabel = t.Find("Value").GetComponent<UILabel>();
			nextLabel.text = GachaCommon.GetNextStepUpPrice(gacha, gachaId).ToString("#,0");

			var data = new GachaTopSpinData ();
			// A step-up spin is always a single draw with no bonus.
			data.SpinCount = 1;
			data.FreeBonus = 0;
			stepUpGachaButton.Data = data;
		}
		else
		{
			//
			// 通常ガチャ、プレミアムガチャ、フレンドガチャ
			//

			if (_isPremium)
			{
				_price = gacha.price;
				// Premium lotteries read the device currency, but GetSpinCount ignores the balance
				// for premium and always returns maxSpinTimes.
				_have = userProxy.GetDeviceCurrencyAmount();

				if (_premiumCurrencyCost.I18nParameters == null)
				{
					_premiumCurrencyCost.I18nParameters = new string[1];
				}
				
				_premiumCurrencyCost.I18nParameters[0] = gacha.price.ToString();
				_premiumCurrencyCost.UpdateTranslation();

				_premiumTicketCost.text = gacha.tickets.ToString("#,0");
			}
			else
			{
				_price = gacha.price;
				_have = GetTotalPoints(userProxy);
			}

			firstFreeSprite.enabled = _isFirstFree;
			price.enabled = !_isFirstFree;
			
			// Get the free bonus count data
			_spinCount = GetSpinCount(_price, _have, gacha.maxSpinTimes);

			// Check if bonus spin should be provided
			if (_spinCount >= gacha.maxSpinTimes)
			{
				_freeBonus = gacha.maxSpinTimeFreeBonus;
			}
			else
			{
				_freeBonus = 0;
			}

			UpdateLabels();

			var singleData = new GachaTopSpinData ();
			singleData.SpinCount = 1;
			// The single and first-free buttons carry the bonus only when the maximum is one draw,
			// because then a single draw is a maximum spin.
			singleData.FreeBonus = (uint)((gacha.maxSpinTimes == 1) ? _freeBonus : 0);

			var firstFreeData = new GachaTopSpinData ();
			firstFreeData.SpinCount = 1;
			firstFreeData.FreeBonus = (uint)((gacha.maxSpinTimes == 1) ? _freeBonus : 0);

			// The button's Data is what GachaTopScreen reads when it is pressed, so these values
			// decide the request.
			var multiData = new GachaTopSpinData ();
			multiData.SpinCount = _spinCount;
			multiData.FreeBonus = _freeBonus;

			singleGachaButton.Data = singleData;
			firstFreeGachaButton.Data = firstFreeData;
			multipleGachaButton.Data = multiData;
		}

		SetUpUI();
	}//LoadGacha()

	/// <summary>
	/// The I18n parameter arrays are created lazily and reused. Only index 0 is filled.
	/// </summary>
	private void UpdateLabels()
	{
		price.text = _price.ToString ("#,0");
		have.text = _have.ToString ("#,0");

		if (_multipleGachaLabel.I18nParameters == null)
		{
			_multipleGachaLabel.I18nParameters = new string[1];
		}
		
		_multipleGachaLabel.I18nParameters[0] = _spinCount.ToString();
		_multipleGachaLabel.UpdateTranslation();
		
		if (_freeBonusLabel.I18nParameters == null)
		{
			_freeBonusLabel.I18nParameters = new string[1];
		}
		
		_freeBonusLabel.I18nParameters[0] = _freeBonus.ToString ();
		_freeBonusLabel.UpdateTranslation();
	}
	
	/// <summary>
	/// Gets the total points.
	/// </summary>
	/// <returns>The total points.</returns>
	/// <param name="userProxy">User proxy.</param>
	protected uint GetTotalPoints(SG2.UserProxy userProxy)
	{
		// An unregistered account counts as having 0 coins for premium lotteries.
		if (_isPremium)
		{
			// プレミアムガチャが登場した時点からアカウント未登録状態をあり得なくした
			// 未登録状態であるという状態はあり得ないようになったと見做し、
			// 未登録状態であれば初期コインが0であると見做す。
			if (!SG2Instance.UserAccount.IsRegistered)
			{
				return 0;
			}

			// プレミアム専用ガチャの場合はコイン数
			return userProxy.GetDeviceCurrencyAmount();
		}

		if (!_isPremium)
		{
			return userProxy.friendPoints;
		}

		return 0;
	}//GetTotalPoints()

	/// <summary>
	/// Gets the spin count.
	/// </summary>
	/// <returns>The spin count.</returns>
	/// <param name="price">Price.</param>
	/// <param name="totalPoints">Total points.</param>
	/// <param name="maxSpinCount">Max spin count.</param>
	protected uint GetSpinCount(uint price, uint totalPoints, uint maxSpinCount)
	{
		// Premium lotteries always offer the full multi-draw. Whether the player can afford it is
		// checked later in GachaTopScreen, after a currency refresh.
		if (_isPremium)
		{
			return maxSpinCount;
		}

		// Integer division drops any remainder that cannot pay for a full draw.
		uint spinCount = totalPoints / price;
		
		if (spinCount > maxSpinCount)
		{
			return maxSpinCount;
		}

		return spinCount;
	}

	/// <summary>
	/// Sets up UI.
	/// </summary>
	protected void SetUpUI()
	{
		// Only y is changed below. The Vector2 keeps x from the original scale, and z is set to 0
		// when the value is assigned back to localScale.
		Vector2 pos = _backgroundOriginalScale;

		if (_isStepUp)
		{
			//
			// ステップアップガチャの UI
			//

			_multipleGachaLabel.Label.font = fontRare;
			headerTitle.prefix = "word_otokuRareGacha_L";
			headerBG.spriteName = "bg_otokuRareGachaB";
			_multipleBG.prefix = "btn_rareGacha";

			NGUIUtils.SetActiveDownwards(_transform.Find("StepUpPrice"), true);
			NGUIUtils.SetActiveDownwards(_transform.Find("StepUpButton"), true);

			NGUIUtils.SetActiveDownwards(_transform.Find("Single"), false);
			NGUIUtils.SetActiveDownwards(_transform.Find("PremiumPrice"), false);
			NGUIUtils.SetActiveDownwards(_transform.Find("FirstFreeButton"), false);
			NGUIUtils.SetActiveDownwards(_transform.Find("Price"), false);
			NGUIUtils.SetActiveDownwards(_transform.Find("Have"), false);
			NGUIUtils.SetActiveDownwards(_transform.Find("Multi"), false);

			pos.y = this.stepUpHeight;
		}
		else
		{
			//
			// 共通プレミアム、フリー共通
			//

			NGUIUtils.SetActiveDownwards(_transform.Find("StepUpPrice"), false);
			NGUIUtils.SetActiveDownwards(_transform.Find("StepUpButton"), false);

			if (_isPremium)
			{
				//
				// プレミアムガチャ ( premium / premium first free )
				//
				
				_multipleGachaLabel.Label.font = fontRare;
				headerTitle.prefix = "word_rareGacha_L";
				headerBG.spriteName = "bg_rareGachaB";
				_multipleBG.prefix = "btn_rareGacha";
		
				if (_isFirstFree)
				{
					//
					// プレミアムガチャ ( premium first free )
					//

					NGUIUtils.SetActiveDownwards(_transform.Find("PremiumPrice"), false);
					NGUIUtils.SetActiveDownwards(_transform.Find("Price"), true);
					NGUIUtils.SetActiveDownwards(_transform.Find("Have"), false);
					NGUIUtils.SetActiveDownwards(_transform.Find("FirstFreeButton"), true);
					NGUIUtils.SetActiveDownwards(_transform.Find("Single"), false);
					NGUIUtils.SetActiveDownwards(_transform.Find("Multi"), false);
					
					pos.y = this.firstFreeHeight;
				}
				else
				{
					//
					// プレミアムガチャ ( premium )
					//

					NGUIUtils.SetActiveDownwards(_transform.Find("PremiumPrice"), true);
					NGUIUtils.SetActiveDownwards(_transform.Find("FirstFreeButton"), false);
					NGUIUtils.SetActiveDownwards(_transform.Find("Price"), false);
					NGUIUtils.SetActiveDownwards(_transform.Find("Have"), false);
					NGUIUtils.SetActiveDownwards(_transform.Find("Single"), true);
					NGUIUtils.SetActiveDownwards(_transform.Find("Multi"), true);
					// The bonus badge appears only when there is a bonus to show.
					NGUIUtils.SetActiveDownwards(_transform.Find("Multi/Omake"), (0 < _freeBonus));
	
					// A multi-draw of one is the same as the single button, so the multi button is
					// hidden.
					if (_spinCount <= 1)
					{
						NGUIUtils.SetActiveDownwards(_transform.Find("Multi"), false);
					}
					
					pos.y = this.premiumGachaHeight;
				}
			}
			else
			{
				//
				// フレンドガチャ ( friend / friend first free )
				//

				_multipleGachaLabel.Label.font = fontFriendSpin;
				headerTitle.prefix = "word_friendGacha_L";
				headerBG.spriteName = "bg_friendGachaB";
				_multipleBG.prefix = "btn_friendGacha";

				NGUIUtils.SetActiveDownwards(_transform.Find("PremiumPrice"), false);
				NGUIUtils.SetActiveDownwards(_transform.Find("FirstFreeButton"), false);
				NGUIUtils.SetActiveDownwards(_transform.Find("List"), false);
				NGUIUtils.SetActiveDownwards(_transform.Find("Price"), true);
				NGUIUtils.SetActiveDownwards(_transform.Find("Price/Title/FP"), true);
				NGUIUtils.SetActiveDownwards(_transform.Find("Have/Title/FP"), true);

				if (_spinCount <= 1)
				{
					NGUIUtils.SetActiveDownwards(_transform.Find("Multi"), false);
					// With Multi hidden, Single moves into its place and the background shrinks by
					// the height of Multi's background.
					_transform.Find("Single/BG").GetComponent<UIAnchorEx>().pixelOffset.y = 90;
					pos.y = this.friendGachaHeight - _transform.Find ("Multi/BG").localScale.y;
				}
				else
				{
					NGUIUtils.SetActiveDownwards(_transform.Find("Multi"), true);
					// Turned off first, then set from the bonus, so any active children are reset
					// as well.
					NGUIUtils.SetActiveDownwards(_transform.Find("Multi/Omake"), false);
					NGUIUtils.SetActiveDownwards(_transform.Find("Multi/Omake"), (0 < _freeBonus));
					// Multi's background is resized to match Single's, because the one-draw branch
					// may have left it at another size.
					_transform.Find ("Multi/BG").localScale = _transform.Find ("Single/BG").localScale;
					_transform.Find ("Single/BG").GetComponent<UIAnchorEx>().pixelOffset.y = 204;
					_transform.Find ("Multi/BG").GetComponent<UIAnchorEx>().pixelOffset.y = 84;
					pos.y = this.friendGachaHeight;
				}
			}
		}

		headerTitle.UpdateSpriteName();
		headerBG.MakePixelPerfect();
		_transform.Find("Multi/Label").GetComponent<UILabel>().MakePixelPerfect();

		// The background is resized last, after every section's visibility is set, and then the
		// stretch is forced so anchored children follow within this frame.
		_background.localScale = pos;
		_background.GetComponent<UIStretchEx>().ForceRecursiveUpdate();
	}//SetUpUI()
}

/*
 * Fills a spend confirmation popup for one of four situations, paid with currency or tickets.
 * Setup finds the labels under fixed child paths and chooses title and description keys by
 * situation, adding a suffix from GetSpendTypeString. It also sets both button keys, and depending
 * on the situation it either fills an extra count label or anchors the background to the bottom
 * through SetBottom. Last, it hides the icons that do not match the spend type and writes the cost
 * and owned amounts through format keys.
 */
using UnityEngine;

public class SpendPopup : SimpleMessagePopup
{
  // 消費ポップアップの種類
  // 状況毎にテキストを変えたい
  public enum SpendSituation
  {
    Continue = 1
    ,GiveupConfirm
    ,Stamina
    ,ExtendCharacters
  };

  // 消費方法
  public enum SpendType
  {
    Currency = 1    //!< コスモ消費
    , Ticket        //!< チケット消費
  };

  // OK のキー
  public string leftKey;

  // cancel のキー
  public string rightKey;


  /// スクリーン上のオブジェクトを直接操作する
  /// @brief 消費ポップアップを作る
  /// @param situation 消費の状況（メッセージ用）
  /// @param type 消費方法
  /// @param cost 消費量
  /// @param have 所持数  
  public void Setup(SpendSituation situation, SpendType type, uint cost, uint have, bool isHunt)
  {
    // These child paths must exist in the popup prefab; if one is missing, Find returns null and
    // the call throws.
    UILabel TitleLabel = _transform.Find("Title/Label").GetComponent<UILabel>();
    UILabel CostLabel = _transform.Find("Cost/Value").GetComponent<UILabel>();
    UILabel HaveLabel = _transform.Find("Have/Value").GetComponent<UILabel>();
    UISysFontLabel DescriptionPopup = _transform.Find("Description").GetComponent<UISysFontLabel>();

    SG2.UserProxy user = new SG2.UserProxy();

    int offset = 30;

    // Titleの取得方法
    switch(situation)
    {
      case SpendSituation.Continue:
        TitleLabel.text = I18nInstance.Translate("popup.spend.continue.title");
        // For example, Continue with Currency reads the key
        // popup.spend.continue.description.cosmo.
        DescriptionPopup.Text = I18nInstance.Translate("popup.spend.continue.description" + GetSpendTypeString(type));

        rightKey = "continue";
        leftKey = "giveup";
        SetBottom(offset);
        break;

      case SpendSituation.GiveupConfirm:
        TitleLabel.text = I18nInstance.Translate("popup.spend.continue.title");

        // The give-up text ignores the spend type, uses a smaller font, and switches to a separate
        // key when isHunt is set.
        DescriptionPopup.FontSize = 21;

        if (isHunt)
        {
          DescriptionPopup.Text = I18nInstance.Translate("popup.spend.continue.description2_hunt");
        }
        else
        {
          DescriptionPopup.Text = I18nInstance.Translate("popup.spend.continue.description2");
        }

        rightKey = "cancel";
        leftKey = "giveup_end";

        SetBottom(offset);
        break;

      case SpendSituation.Stamina:
        TitleLabel.text = I18nInstance.Translate("popup.spend.recover_stamina.title");
        DescriptionPopup.Text = I18nInstance.Translate("popup.spend.recover_stamina.description" + GetSpendTypeString(type));
		
		rightKey = "stamina_all_recover";
        leftKey = "cancel";

        // CharacterLabel 作ってやりましょう
        UILabel CharacterLabel = _transform.Find("Character/Value").GetComponent<UILabel>();            
        uint characterNum = 0;
        uint maxcharacterNum = 0;

        // スタミナ
        {
          SG2.UserProxy userProxy = new SG2.UserProxy();
          characterNum = userProxy.Stamina;
          // The label shows one number, maxStamina plus the current Stamina.
          maxcharacterNum = userProxy.maxStamina + characterNum;
        }

        CharacterLabel.text = string.Format("{0}", maxcharacterNum);

        break;

      case SpendSituation.ExtendCharacters:
        TitleLabel.text = I18nInstance.Translate("popup.spend.extend_character.title");
        DescriptionPopup.Text = I18nInstance.Translate("popup.spend.extend_character.description" + GetSpendTypeString(type));

        rightKey = "extend_character";
        leftKey = "cancel";

        // CharacterLabel 作ってやりましょう
        UILabel CharacterLabelExtend = _transform.Find("Character/Value").GetComponent<UILabel>();
        uint characterExtendNum = 0;

        SG2.UserDeckProxy characters = new SG2.UserDeckProxy();
        if (characters.All != null)
        {
            // With no deck list the count stays 0; a deck of 12 with a limit of 50 reads 12/50.
            characterExtendNum = (uint)characters.All.Count;
        }

        uint maxExtendcharacterNum = 0;
        if (user != null)
        {
            maxExtendcharacterNum = (uint)user.maxCharacters;
        }

        CharacterLabelExtend.text = string.Format("{0}/{1}", characterExtendNum, maxExtendcharacterNum);
        break;

      default:
        // Any other value leaves the title, the description and both button keys as they were.
        break;
    }

    // 購入するアイテムがチケットの場合Need（所持）チケットConsume（必要であること）チケットと表示されるので修正
    {
      if (type == SpendType.Ticket)
      {
        // Currency icons are hidden for tickets and ticket icons otherwise, so each of the Cost
        // and Have rows shows one icon set.
        _transform.Find("Cost/Icon").gameObject.SetActive(false);
        _transform.Find("Have/Icon").gameObject.SetActive(false);
      }
      else
      {
        _transform.Find("Cost/Ticket").gameObject.SetActive(false);
        _transform.Find("Have/Ticket").gameObject.SetActive(false);
      }
    }


    // The amount goes in as the format parameter: cost 5 with Ticket uses
    // popup.spend.cost_format.ticket.
    CostLabel.text = I18nInstance.Translate("popup.spend.cost_format"+ GetSpendTypeString(type), cost);
    HaveLabel.text = I18nInstance.Translate("popup.spend.have_format" + GetSpendTypeString(type), have);
  }
  
  private string GetSpendTypeString(SpendType type)
  {
    if (type == SpendType.Ticket)
    {
      return ".ticket";
    }

    return ".cosmo";
  }
  
  private void SetBottom(int offset)
  {

    // Each call adds a new UIAnchorEx that pins the background vertically to the bottom side,
    // offset pixels up. The sprite pivot moves to Bottom so that the anchored point is the
    // sprite's bottom edge.
    UIAnchorEx Background = _transform.Find("Background").gameObject.AddComponent<UIAnchorEx>();

    Background.style = UIAnchorEx.Style.Vertical;
    Background.side = UIAnchorEx.Side.Bottom;
    Background.pixelOffset = new Vector2(0, offset);

    UISprite BackgroundSprite = _transform.Find("Background").gameObject.GetComponent<UISprite>();
    BackgroundSprite.pivot = UIWidget.Pivot.Bottom;

    Background.ForceRecursiveUpdate();
  }
}

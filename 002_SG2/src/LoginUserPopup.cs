/*
 * Sets up a login-user popup whose top area has three alternative sections. Each of the three Load
 * entry points activates exactly one of topTutorial, topOther or topContinue, skipping any that
 * are unassigned. It then calls Load, which assigns i18n keys to every known label path and
 * refreshes each translation. Labels of all sections are refreshed whichever one is visible.
 * Labels are found by fixed child paths under this popup, and a path that is not found is skipped
 * without error.
 */
using UnityEngine;

/**
 * ログインユーザーIDポップアップ
 **/
public class LoginUserPopup : SimpleMessagePopup {
	public GameObject topTutorial;
	public GameObject	topOther;
	public GameObject topContinue;

	public void LoadTutorial()
	{
		// The three Load methods differ only in which of the three objects is set active. Each
		// null is skipped on its own.
		if(topTutorial != null)
		{
			topTutorial.SetActive(true);
		}
		if(topOther != null)
		{
			topOther.SetActive(false);
		}
		if(topContinue != null)
		{
			topContinue.SetActive(false);
		}

		// Load runs after the visibility change, though none of its updates depend on which
		// section is active.
		Load();
	}

	public void LoadOther()
	{
		if(topTutorial != null)
		{
			topTutorial.SetActive(false);
		}
		if(topOther != null)
		{
			topOther.SetActive(true);
		}
		if(topContinue != null)
		{
			topContinue.SetActive(false);
		}

		Load();
	}

	public void LoadContinue()
	{
		if(topTutorial != null)
		{
			topTutorial.SetActive(false);
		}
		if(topOther != null)
		{
			topOther.SetActive(false);
		}
		if(topContinue != null)
		{
			topContinue.SetActive(true);
		}

		Load();
	}

	protected void Load()
	{
		// The order carries no dependency: each update touches only its own child paths.
		this.UpdateTopTutorial();
		this.UpdateTopOther();
		this.UpdateTopContinue();
		this.UpdatePresent();
		this.UpdateHelper();
		this.UpdateGacha();
		this.UpdateContinueData();
		this.UpdateCancel();
		this.UpdateInfo();
	}

	protected void UpdateTopTutorial()
	{
		Transform trans1 = this.transform.Find("Top/Tutorial/Row1");
		// Only the path lookup is checked; the LocalizableBase component is assumed present on
		// every transform that is found.
		if (trans1 != null)
		{
			I18n.LocalizableBase row = trans1.GetComponent<I18n.LocalizableBase>();
			row.I18nKey = "menu.login_user.top.tutorial.row1";
			row.UpdateTranslation();
		}

		Transform trans2 = this.transform.Find("Top/Tutorial/Row2");
		if (trans2 != null)
		{
			I18n.LocalizableBase row = trans2.GetComponent<I18n.LocalizableBase>();
			row.I18nKey = "menu.login_user.top.tutorial.row2";
			row.UpdateTranslation();
		}
	}

	protected void UpdateTopOther()
	{
		Transform trans1 = this.transform.Find("Top/Other/Row1");
		if (trans1 != null)
		{
			I18n.LocalizableBase row = trans1.GetComponent<I18n.LocalizableBase>();
			row.I18nKey = "menu.login_user.top.other.row1";
			row.UpdateTranslation();
		}

		Transform trans2 = this.transform.Find("Top/Other/Row2");
		if (trans2 != null)
		{
			I18n.LocalizableBase row = trans2.GetComponent<I18n.LocalizableBase>();
			row.I18nKey = "menu.login_user.top.other.row2";
			row.UpdateTranslation();
		}

		// The Other section has a third row, unlike the Tutorial section.
		Transform trans3 = this.transform.Find("Top/Other/Row3");
		if (trans3 != null)
		{
			I18n.LocalizableBase row = trans3.GetComponent<I18n.LocalizableBase>();
			row.I18nKey = "menu.login_user.top.other.row3";
			row.UpdateTranslation();
		}
	}

	protected void UpdateTopContinue()
	{
		Transform trans1 = this.transform.Find("Top/Continue/Row1");
		if (trans1 != null)
		{
			I18n.LocalizableBase row = trans1.GetComponent<I18n.LocalizableBase>();
			// Rows 1 and 2 of the Continue section pass their keys through
			// LocalizeI18nKeyForPlatform before assigning them. Row 3 uses its key as is.
			row.I18nKey = I18nInstance.LocalizeI18nKeyForPlatform("menu.login_user.top.continue.row1");
			row.UpdateTranslation();
		}

		// Row 2's text sits on a Label child, so this path goes one level deeper than the other
		// rows.
		Transform trans2 = this.transform.Find("Top/Continue/Row2/Label");
		if (trans2 != null)
		{
			I18n.LocalizableBase row = trans2.GetComponent<I18n.LocalizableBase>();
			row.I18nKey = I18nInstance.LocalizeI18nKeyForPlatform("menu.login_user.top.continue.row2");
			row.UpdateTranslation();
		}
		Transform trans3 = this.transform.Find("Top/Continue/Row3");
		if (trans3 != null)
		{
			I18n.LocalizableBase row = trans3.GetComponent<I18n.LocalizableBase>();
			row.I18nKey = "menu.login_user.top.continue.row3";
			row.UpdateTranslation();
		}
	}

	protected void UpdatePresent()
	{
		// The Service block has four entries: Present, Helper, Gacha and ContinueData. Each has a
		// Title and a Description updated the same way.
		Transform trans1 = this.transform.Find("Service/Present/Title");
		if (trans1 != null)
		{
			I18n.LocalizableBase title = trans1.GetComponent<I18n.LocalizableBase>();
			title.I18nKey = "menu.login_user.present.title";
			title.UpdateTranslation();
		}

		Transform trans2 = this.transform.Find("Service/Present/Description");
		if (trans2 != null)
		{
			I18n.LocalizableBase description = trans2.GetComponent<I18n.LocalizableBase>();
			description.I18nKey = "menu.login_user.present.description";
			description.UpdateTranslation();
		}
	}

	protected void UpdateHelper()
	{
		Transform trans1 = this.transform.Find("Service/Helper/Title");
		if (trans1 != null)
		{
			I18n.LocalizableBase title = trans1.GetComponent<I18n.LocalizableBase>();
			title.I18nKey = "menu.login_user.helper.title";
			title.UpdateTranslation();
		}

		Transform trans2 = this.transform.Find("Service/Helper/Description");
		if (trans2 != null)
		{
			I18n.LocalizableBase description = trans2.GetComponent<I18n.LocalizableBase>();
			description.I18nKey = "menu.login_user.helper.description";
			description.UpdateTranslation();
		}
	}

	protected void UpdateGacha()
	{
		Transform trans1 = this.transform.Find("Service/Gacha/Title");
		if (trans1 != null)
		{
			I18n.LocalizableBase title = trans1.GetComponent<I18n.LocalizableBase>();
			title.I18nKey = "menu.login_user.gacha.title";
			title.UpdateTranslation();
		}

		Transform trans2 = this.transform.Find("Service/Gacha/Description");
		if (trans2 != null)
		{
			I18n.LocalizableBase description = trans2.GetComponent<I18n.LocalizableBase>();
			description.I18nKey = "menu.login_user.gacha.description";
			description.UpdateTranslation();
		}
	}

	protected void UpdateContinueData()
	{
		Transform trans1 = this.transform.Find("Service/ContinueData/Title");
		if (trans1 != null)
		{
			I18n.LocalizableBase title = trans1.GetComponent<I18n.LocalizableBase>();
			title.I18nKey = "menu.login_user.continue_data.title";
			title.UpdateTranslation();
		}

		Transform trans2 = this.transform.Find("Service/ContinueData/Description");
		if (trans2 != null)
		{
			I18n.LocalizableBase description = trans2.GetComponent<I18n.LocalizableBase>();
			description.I18nKey = "menu.login_user.continue_data.description";
			description.UpdateTranslation();
		}
	}

	protected void UpdateCancel()
	{
		// Only the left action's label is set here, to a shared popup key rather than a
		// menu.login_user one.
		Transform trans = this.transform.Find("Actions/Left/Label");
		if (trans != null)
		{
			I18n.LocalizableBase label = trans.GetComponent<I18n.LocalizableBase>();
			label.I18nKey = "popup.action.later";
			label.UpdateTranslation();
		}
	}

	protected void UpdateInfo()
	{
		// Info is a direct child of the popup, not under Top or Service.
		Transform trans = this.transform.Find("Info");
		if (trans != null)
		{
			I18n.LocalizableBase info = trans.GetComponent<I18n.LocalizableBase>();
			info.I18nKey = "menu.login_user.info";
			info.UpdateTranslation();
		}
	}
}

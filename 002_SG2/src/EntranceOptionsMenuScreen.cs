/*
 * Builds the options list opened from the entrance and routes each entry's press to a handler. A
 * handler either pushes a settings screen, opens a web popup, or starts an account or cache
 * deletion. Several handlers clear the MonoBehaviour enabled flag before asynchronous work so
 * further presses are ignored; only the terms popup restores it here. Data reset goes through two
 * yes/no popups, with a one-second coroutine delay between them, before the user is deleted.
 * Finished deletions end in an OK popup that closes and calls ReturnBack.
 */
#define SYSLOG_ERROR

using I18n;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//======================================================================================================================
// 設定画面
public class EntranceOptionsMenuScreen : StandardListMenuScreen {
	//==================================================================================================================
	// public variants

	// オプション
	public GameObject optionPrefab;

	//==================================================================================================================
	// protected variants

	// i18nのコンテキスト
	protected string _context = "entrance.options";

	//==================================================================================================================
	// protected properties

	// ローカライズキー
	protected override string ListKey {
		get { return "entrance"; }
	}

	//==================================================================================================================
	// protected methods

	protected override void BuildLocalizedHeader(LocalizableBase localizedHeader) {
		// Points the header at the options title and refreshes the translation immediately so the
		// new key takes effect.
		localizedHeader.I18nKey = "entrance.screen.header.options";
		localizedHeader.UpdateTranslation();
	}
	
	/// <summary>
	/// Entries appear in the order they are added: general options, support, terms, keychain reset,
	/// then cache deletion. Each entry pairs a press handler with a localization key. The capacity
	/// of 8 is only a starting size for the five entries.
	/// </summary>
	protected override StandardListMenuScreen.Menu[] BuildMenuListData() {
		var menus = new List<StandardListMenuScreen.Menu>(8);

		menus.Add(new StandardListMenuScreen.Menu(
			new OnPressHandler(OnGeneralOptionsPressed),
			"options.general_options"
			));

		menus.Add(new StandardListMenuScreen.Menu(
			new OnPressHandler(OnSupportPressed),
			"options.support"
			));

		menus.Add(new StandardListMenuScreen.Menu(
			new OnPressHandler(OnTermsAndConditionsPressed),
			"options.terms_and_conditions"
			));

		menus.Add(new StandardListMenuScreen.Menu(
			new OnPressHandler(OnResetKeyChainPressed),
			"options.reset_keychain"
			));

		menus.Add(new StandardListMenuScreen.Menu(
			new OnPressHandler(OnDeleteCachePressed),
			"options.delete_cache"
			));

		return menus.ToArray();
	}

	//==================================================================================================================
	// event handlers

	// ゲーム設定ボタンが押された
	protected void OnGeneralOptionsPressed(SimpleButton button) {
		// The enabled check drops presses while an earlier one is still being handled. Clearing it
		// before PushScreen keeps a second tap from pushing another screen.
		if (enabled) {
			enabled = false;
			ScreenController.Instance.PushScreen(
				optionPrefab,
				screen => {
				// The cast throws if optionPrefab does not produce a GeneralOptionsScreen. Load is
				// given this screen's context before Show is called.
				var options = (GeneralOptionsScreen)screen;
				options.Load(_context);
				options.Show();
			}
				);
		}
	}

	// サポートボタンが押された
	protected void OnSupportPressed(SimpleButton button) {
		// Builds the FAQ address with the standard query parameters appended. When the FAQ popup
		// calls back, the support confirmation popup is shown with the same context.
		string queryParam = WebViewUtils.GetStandardQueryParameters();
		ScreenController.Instance.ShowSupportFAQPopup("http://www.game.example/question/question.html" + queryParam, "popup.main.loading_faq", _context, () => {
			ScreenController.Instance.ShowSupportConfirmPopup(_context);
		});
	}
	
	//利用規約ボタンが押された
	protected void OnTermsAndConditionsPressed(SimpleButton button) {
		if (enabled) {
			string queryParam = WebViewUtils.GetStandardQueryParameters();
			
			// The screen stays disabled while the alert popup is up and is re-enabled only from
			// the popup's completion callback.
			enabled = false;
			ScreenController.Instance.ShowAlertPopup("http://www.game.example/usepolicy/usepolicy.html" + queryParam,"popup.main.loading_terms_and_conditions", _context, () => {
				enabled = true;
			});
		}
	}
	
	// データリセットボタンが押された
	protected void OnResetKeyChainPressed(SimpleButton button) {
		// Starts the two-step reset confirmation; nothing is deleted until both popups are
		// answered yes.
		ShowDataRestConfirmMessage("fomat_comfirm", true);
	}

	// ログアウトボタンが押された
	protected void OnLogoutPressed(SimpleButton button) {
		// Same delete-and-notify flow as deleteKeyChain, but it first emits the logout analytics
		// event and leaves the guest token and UDID file in place.
		enabled = false;
		LogoutAnalytics();
		ScreenController.Instance.ShowCommunicationsLoadingPopup(false, false);
		SG2Instance.UserAccount.DeleteUser(true, () => {
			ShowSimpleMessage("logged_out", true);
		});
	}

	// シンプルメッセージを表示する（[OK]ボタンのみ）
	protected void ShowSimpleMessage(string key, bool back) {
		// The OK handler acts on release only (isDown false), and the popup.enabled check ignores
		// presses once the popup is closing. Closing always returns to the previous screen through
		// ReturnBack.
		var popup = ScreenController.Instance.CreateSimpleMessagePopup(key);
		popup.SetupMiddleButton(
			"ok",
			(isDown, button) => {
			if (!isDown && popup.enabled) {
				popup.Close();
				ReturnBack();
			}
		}
			);
		popup.Show();
	}
	// データリセットの確認メッセージを表示する（[はい]/[いいえ]ボタン）
	protected void ShowDataRestConfirmMessage(string key, bool back) {
		// Answering no only closes the popup and leaves the screen as it was; yes closes it and
		// schedules the final confirmation through a coroutine.
		var popup = ScreenController.Instance.CreateSimpleMessagePopup(key);
		popup.SetupLeftButton(
			"no_",
			(isDown, button) => {
				if (!isDown && popup.enabled) {
					popup.Close();
				}
			}
			);
		popup.SetupRightButton(
			"yes_",
			(isDown, button) => {
				if (!isDown && popup.enabled) {
					popup.Close();
					StartCoroutine(_ShowDataRestLastConfirmMessage());
				}
			}
			);
		popup.Show();
	}
	
	/// <summary>
	/// WaitForSeconds counts scaled time, so the final popup opens one second of game time after
	/// the first closes; a time scale of zero would hold it back.
	/// </summary>
	IEnumerator _ShowDataRestLastConfirmMessage()
	{
		yield return new WaitForSeconds (1f);
		ShowDataRestLastConfirmMessage ("fomat_last_comfirm", true);
	}
		
	// データリセットの最終確認メッセージを表示する（[はい]/[いいえ]ボタン）
	protected void ShowDataRestLastConfirmMessage(string key, bool back) {
		// Same button layout as the first confirmation; only yes here reaches deleteKeyChain.
		var popup = ScreenController.Instance.CreateSimpleMessagePopup(key);
		popup.SetupLeftButton(
			"no_",
			(isDown, button) => {
				if (!isDown && popup.enabled) {
					popup.Close();
				}
			}
			);
		popup.SetupRightButton(
			"yes_",
			(isDown, button) => {
				if (!isDown && popup.enabled) {
					popup.Close();
					deleteKeyChain();
				}
			}
			);
		popup.Show();
	}
	
	/// <summary>
	/// Disables the screen and shows a loading popup, then deletes the user. Only in the completion
	/// callback are the guest auth token and UDID file removed and the logged-out message shown,
	/// whose OK returns back.
	/// </summary>
	private void deleteKeyChain(){
		enabled = false;
		ScreenController.Instance.ShowCommunicationsLoadingPopup(false, false);
		SG2Instance.UserAccount.DeleteUser(true, () => {
			SG2Instance.UserAccount.DeleteGuestAuthToken();
			UdidManager.DeleteUdidFile();
			ShowSimpleMessage("logged_out", true);
		});
	}
	
	// キャッシュ削除ボタンが押された
	protected void OnDeleteCachePressed(SimpleButton button) {
		// Cache and master data are deleted one after the other with no callback, then the
		// confirmation message is shown. The screen stays disabled until ReturnBack leaves it.
		enabled = false;
		SG2Instance.UserAccount.DeleteUserCache();
		SG2Instance.Master.Delete();
		ShowSimpleMessage("cache_deleted", true);
	}

	protected void LogoutAnalytics() {

		// Emits a single logout count with no segmentation data.
		CountlyManager.Emit("account.logout", 1);

	}
}

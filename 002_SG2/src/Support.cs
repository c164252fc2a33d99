using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using UnityEngine;
using SG2;

public class Support
{
	const string ANDROID_MAILMIME_TYPE = "text/plain";

	//-------------------------------------------------------------------------
	//	public method
	//-------------------------------------------------------------------------
	public static void SendMail(string context)
	{
		SendMailAnalytics(context);

		string note = string.Empty;
		SG2.UserData user = null;
		string inviteId = null;
		if (SG2Instance.User != null)
		{
			user = SG2Instance.User.Data;
			if ((user != null) &&
				(user.registry != null) &&
				(user.profile != null) &&
				(user.profile.status >= 3u))
			{
				inviteId = user.registry.inviteId;
			}
		}
		if (string.IsNullOrEmpty(inviteId) == false)
		{
			note = I18nInstance.Translate("support.inviteId_format", inviteId);
		}

		//	user data を出力
		string originalPath = Path.Combine(Application.temporaryCachePath, "userData.bin");
		MailUtils.Pack(originalPath, GetUserInfo());

		//	開いているメールアプリが参照できないパスを使うと添付されないのでキャッシュフォルダにコピー
		string[] userDataFiles = Directory.GetFiles(Application.temporaryCachePath, "userData*.dat");
		foreach (string userDataFile in userDataFiles)
		{
			File.Delete(userDataFile);
		}

		string filename = "userData" + TimeUtils.SecondsSinceEpoch() + ".dat";
		string sendPath = Path.Combine(Application.temporaryCachePath, filename);
		File.Copy(originalPath, sendPath);

		//	メール
		string to = I18nInstance.Translate("support.address");
		string subject = I18nInstance.Translate("support.subject");
		string body = I18nInstance.Translate("support.body_format", new string[] { AppVersion.GetString(), SystemInfo.deviceModel, SystemInfo.operatingSystem, note });

		//	iOS/Androidで投稿用リストにメールアプリが無い場合の対策としてアプリリストを生成するが
		//	リストに直接メールアプリを開くリストがあるのでタイトルを「選べん」に変更した
		//	(一度開いた時点で直接開くようになるのでどのみちユーザは次回以降は出てこないリストと認識する為)
		string title = I18nInstance.Translate("popup.main.support_format.mail_app_chooser_title");

		AndroidMail.showMailComposerWithAttachment(sendPath, to, subject, body, title, ANDROID_MAILMIME_TYPE);
	}

	//-------------------------------------------------------------------------
	//	private method
	//-------------------------------------------------------------------------
	static string GetUserInfo()
	{
		StringBuilder sb = new StringBuilder(1024);
		AppendEnvironmentInfo(sb);
		AppendAppInfo(sb);
		AppendKeyChainInfo(sb);
		AppendUserInfo(sb);
		AppendMasterInfo(sb);
		AppendAssetsInfo(sb);
		AppendPurchasesInfo(sb);
		AppendLogDump(sb);
		sb.Append("-------------------------------------------------------\n");
		return sb.ToString();
	}

	static void AppendEnvironmentInfo(StringBuilder builder)
	{
		builder.Append("-------------------------------------------------------\n");
		builder.Append("Environment\n\n");

		builder.AppendFormat("Local Time: {0}\n", System.DateTime.Now.ToString());
		builder.AppendFormat("Real Time Since Startup: {0}s\n", Mathf.FloorToInt(Time.realtimeSinceStartup));

		string platform = "Unknown";
#if UNITY_EDITOR
		platform = "UNITY_EDITOR";
#elif UNITY_ANDROID
		platform = "ANDROID";
#elif UNITY_IPHONE
		platform = "IPHONE";
#endif
		builder.AppendFormat("Platform: {0}\n", platform);
		builder.AppendFormat("Device Model: {0}\n", SystemInfo.deviceModel);
		builder.AppendFormat("Operating System: {0}\n", SystemInfo.operatingSystem);
	}

	static void AppendAppInfo(StringBuilder builder)
	{
		builder.Append("-------------------------------------------------------\n");
		builder.Append("Application\n\n");

		builder.AppendFormat("Version: {0}\n", AppVersion.GetString());
		builder.AppendFormat("PLATFORM_VERSION: {0}\n", 2u);
		builder.AppendFormat("CLIENT_VERSION: {0}\n", 9u);
	}

	static void AppendKeyChainInfo(StringBuilder builder)
	{
		builder.Append("-------------------------------------------------------\n");
		builder.Append("KeyChain\n\n");

		if (SG2Instance.UserAccount == null)
		{
			builder.Append("no data\n");
			return;
		}

		string data = null;
		IKeyChainValueManager keyChainValueManager = SG2Instance.UserAccount.GuestKeyValueManager;
		if ((keyChainValueManager == null) || (string.IsNullOrEmpty(data = keyChainValueManager.Data)))
		{
			builder.Append("Guest: no data\n");
		}
		else
		{
			builder.AppendFormat("Guest: data={0}\n", data);
		}

		keyChainValueManager = SG2Instance.UserAccount.LoginKeyValueManager;
		if ((keyChainValueManager == null) || (string.IsNullOrEmpty(data = keyChainValueManager.Data)))
		{
			builder.Append("Login: no data\n");
		}
		else
		{
			builder.AppendFormat("Login: data={0}\n", data);
		}
	}

	static void AppendUserInfo(StringBuilder builder)
	{
		UserData user = null;
		builder.Append("-------------------------------------------------------\n");
		builder.Append("User\n\n");
		if ((SG2Instance.User == null) || ((user = SG2Instance.User.Data) == null))
		{
			builder.Append("no data\n");
			return;
		}

		if (user.registry != null)
		{
			builder.AppendFormat("userId: {0}\n", user.registry.userId);
		}
		else
		{
			builder.Append("userId: no profile info\n");
		}
		builder.AppendFormat("authToken: {0}\n", user.authToken);
	}

	static void AppendMasterInfo(StringBuilder builder)
	{
		MasterData master = null;
		builder.Append("-------------------------------------------------------\n");
		builder.Append("Master\n\n");
		if ((SG2Instance.Master == null) || ((master = SG2Instance.Master.Data) == null))
		{
			builder.Append("no data\n");
			return;
		}
		builder.AppendFormat("version: {0}\n", master.version);
	}

	static void AppendAssetsInfo(StringBuilder builder)
	{
		MasterAssetData masterAssets = null;
		builder.Append("-------------------------------------------------------\n");
		builder.Append("Assets\n\n");
		if ((SG2Instance.MasterAsset == null) || ((masterAssets = SG2Instance.MasterAsset.Data) == null))
		{
			builder.Append("no data\n");
			return;
		}
		builder.AppendFormat("version: {0}\n", masterAssets.version);
	}

	static void AppendPurchasesInfo(StringBuilder builder)
	{
		PurchaseHistoryData purchaseData = null;
		builder.Append("-------------------------------------------------------\n");
		builder.Append("Purchase History\n\n");
		if ((SG2Instance.Purchase == null) ||
			(SG2Instance.Purchase.DataBase == null) ||
			((purchaseData = SG2Instance.Purchase.DataBase.Data) == null))
		{
			builder.Append("no data\n");
			return;
		}

		//	ローカル課金情報出力
		if (purchaseData.purchases == null)
		{
			builder.Append("purchases: 0\n");
		}
		else
		{
			builder.Append("purchases: [\n");
			foreach (PurchaseData purchase in purchaseData.purchases)
			{
				builder.Append("  ");
				AppendPurchaseData(builder, purchase);
				builder.Append("\n");
			}
			builder.Append("]\n");
		}

		//	サーバ課金情報出力
		if (purchaseData.userPurchases == null)
		{
			builder.Append("userPurchases: null\n");
		}
		else
		{
			builder.Append("userPurchases: [\n");
			foreach (KeyValuePair<string, UserPurchaseDataList> pair in purchaseData.userPurchases)
			{
				builder.AppendFormat("{0}: ", pair.Key);
				AppendUserPurchasesData(builder, pair.Value);
			}
			builder.Append("]\n");
		}
	}

	static void AppendPurchaseData(StringBuilder builder, PurchaseData purchase)
	{
		if (purchase == null)
		{
			builder.Append("null");
			return;
		}
		builder.Append("{");
		builder.AppendFormat("confirmedAt: {0}, ", purchase.confirmedAt);
		builder.AppendFormat("transactionIdentifier: {0}, ", purchase.transactionIdentifier);
		builder.AppendFormat("productIdentifier: {0}, ", purchase.productIdentifier);
		builder.AppendFormat("transactionReceipt: {0}", purchase.transactionReceipt);
		builder.Append("}");
	}

	static void AppendUserPurchasesData(StringBuilder builder, UserPurchaseDataList purchases)
	{
		if (purchases == null)
		{
			builder.Append("null");
		}
		else
		{
			builder.Append("[\n");
			foreach (UserPurchaseData purchase in purchases)
			{
				builder.Append("  ");
				AppendUserPurchaseData(builder, purchase);
				builder.Append("\n");
			}
			builder.Append("]");
		}
		builder.Append("\n");
	}

	static void AppendUserPurchaseData(StringBuilder builder, UserPurchaseData purchase)
	{
		if (purchase == null)
		{
			builder.Append("null");
			return;
		}
		builder.Append("{");
		builder.AppendFormat("userId: {0}, ", purchase.userId);
		builder.AppendFormat("productId: {0}, ", purchase.productId);
		builder.AppendFormat("transactionId: {0}, ", purchase.transactionId);
		builder.AppendFormat("creditId: {0}, ", purchase.creditId);
		builder.AppendFormat("provisionId: {0}, ", purchase.provisionId);
		builder.AppendFormat("state: {0}, ", purchase.state);
		builder.Append("purchaseData: ");
		AppendPurchaseData(builder, purchase.purchaseData);
		builder.Append("}");
	}

	static void AppendLogDump(StringBuilder builder)
	{
		builder.Append("-------------------------------------------------------\n");
		builder.Append("Log Dump\n\n");
		string logString = LogDump.Capture();
		if (string.IsNullOrEmpty(logString))
		{
			builder.Append("no data\n");
		}
		else
		{
			builder.Append(logString);
		}
	}

	static void SendMailAnalytics(string context)
	{
		Dictionary<string, string> segmentation = new Dictionary<string, string>(4);
		SG2Instance.AddUserSegmentation(segmentation);
		if (string.IsNullOrEmpty(context) == false)
		{
			segmentation["context"] = context;
		}
		CountlyManager.Emit("support.send_mail", 1, segmentation);
	}
}

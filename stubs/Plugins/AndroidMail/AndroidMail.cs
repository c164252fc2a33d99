// Stand-in for the Android mail plug-in: there is no mail app here, so the mail is logged.
using UnityEngine;

public static class AndroidMail
{
	public static void showMailComposerWithAttachment(string attachmentPath, string toAddress, string subject, string body, string chooserTitle, string mimeType)
	{
		Debug.Log("AndroidMail: to " + toAddress + ", subject " + subject + ", body " + body + (attachmentPath == null ? string.Empty : ", attachment " + attachmentPath + " (" + mimeType + ")"));
	}
}

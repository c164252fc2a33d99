/*
 * Support-mail helpers for Android. They open a mail composer with a translated chooser title and
 * show an OK popup when no mailer is available. They also write a log bundle, an optional UTF-8
 * header followed by SysLog.CollectLog output, either to a stream or to an encrypted and
 * compressed file.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;


public class MailUtils
{
		/// <summary>
		/// Passphrase for the AESCrypt that encrypts the file written by Pack(string, string).
		/// </summary>
		private static readonly	string	key				= "MAIL_LOG_KEY_PLACEHOLDER";

		public static void SendMail(string toAddress, string subject, string bodyFormat)
		{
				var title = I18nInstance.Translate("popup.main.support_format.mail_app_chooser_title");
				AndroidMail.showMailComposerWithAttachment(null, toAddress, subject, bodyFormat, title, null);
		}

        public static void OnMailerNotAvailable()
        {
                var informMessageId = "support_format.not_send";
                var popup = ScreenController.Instance.CreateSimpleMessagePopup(informMessageId);
                popup.SetupMiddleButton("ok", (bool isDown, SimpleButton button) =>
                    {
                        // Closes on button release, and only while the popup is still enabled.
                        if (!isDown && popup.enabled)
                        {
                            popup.Close();
                        }
                    });
                popup.Show();
        }

        public static void Pack(Stream outputStream, string header)
        {
                if (outputStream == null)
				{
						return;
				}
                
                if (!string.IsNullOrEmpty(header))
                {
                        var forward = System.Text.Encoding.UTF8.GetBytes(header);
                        outputStream.Write(forward, 0, forward.Length);
                }
                SysLog.CollectLog(outputStream);
        }		
		
		public static void Pack(string path, string header)
		{
				if (string.IsNullOrEmpty(path))
				{
						return;
				}

				try
				{
						// FileMode.Create replaces any existing file at the path.
						using (var file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
						{
                AESCrypt crypto = new AESCrypt(key);
                using (var cr = new CryptoStream(file, crypto.CreateEncryptor(), CryptoStreamMode.Write))
								{
										// Data flows from deflate to AES to the file; the nested
										// usings close them in that order, so each stream flushes
										// into the next.
										using (var compressed = new Zlib.DeflateStream(cr, Zlib.CompressionMode.Compress, false, true))
										{
                                                Pack(compressed,header);
										}
								}
						}
				}
				catch (Exception e)
				{
						// Errors are logged and not rethrown, so callers get no failure signal.
						Dbg.Exception("Pack Exception:" + e.ToString ());
				}
		}
}

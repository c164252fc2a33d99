/*
 * Keeps one string per account in an encrypted file under the app's persistent data path, mirrored
 * to a SecureFile backup that the caller supplies. Set writes the primary file and then the
 * backup. Get reads the primary file; when that yields nothing, it loads the backup and writes it
 * back through Set. The Data property caches the value. Only guest, app_version and login map to a
 * file name; any other account gets an empty path, which the add, delete and read helpers turn
 * into a failure code or null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using SecureFile = SG2.SecureFile;


namespace SG2{
	public	class	KeyChainValueManager : IKeyChainValueManager
	{
		protected string					_accessGroupName;
		protected string					_serviceName;
		protected string					_account;
		protected SecureFile				_backupFile;
		/// <summary>
		/// Encrypted file that holds the value itself; its path is fixed at construction from the
		/// same three names.
		/// </summary>
		protected SecureFile 				_keychainFile;
		
		/// <summary>
		/// Cached value; null means not loaded yet or deleted.
		/// </summary>
		protected string					_data;

		public KeyChainValueManager (string accessGroupName, string serviceName, string account, SecureFile backupFile)
		{
			_accessGroupName = accessGroupName;
			_serviceName = serviceName;
			_account = account;
			_backupFile = backupFile;

			_keychainFile = CreateKeyChainFile(accessGroupName,serviceName,account);
		}

		public string Data
		{
			get
			{
				// A null result is not cached, so each later read tries the file and the backup
				// again.
				if (_data == null)
				{
					_data = Get();
				}
				return _data;
			}
			set
			{
				// Set runs only when the value changes, and the cache is updated only if Set
				// succeeds.
				if( _data != value &&
				    Set(value) )
				{
					_data = value;
				}
			}
		}

		public	string	Get ()
		{
			Dbg.Warning ("Getting data from keychain: " + _account);
			var data = _Keychain_GetItem(_accessGroupName,_serviceName, _account);
			// If keychain is cleared, get data from backup file
			if(data==null){
				var backupData = _backupFile.Load();
				if(backupData!=null){
					try
					{
						data = TextUtils.ByteArrayToString(backupData);
					}
					catch(Exception ex)
					{
						Dbg.Exception("Exception reading keychain backup file: " + ex);
						data = null;
					}
				}
				
				// Restore data to keychain
				if(data!=null){
					Dbg.Warning ("Restoring backup file to keychain...");
					// Rewrites the primary file and also saves the backup again from the restored
					// value.
					Set(data);
				}
			}
			if (data == null) {
				Dbg.Warning ("No data could be obtained from keychain: " + _account);
			}
			return data;
		}

		public	bool	Set (string data)
		{
			Dbg.Warning ("Setting data to keychain: " + _account);
			var result = _Keychain_ItemAdd(_accessGroupName,_serviceName, _account, data);
			// On failure the backup is left unchanged.
			if (result != 0) {
				Dbg.Error("Error setting data to keychain: " + _account + " " + result);
				// fail
				return false;
			}
			try
			{
				var backupData = TextUtils.StringToByteArray(data);
				_backupFile.Save(backupData);
			}
			catch(Exception ex)
			{
				// A failed backup write is only logged; Set still reports success because the
				// primary file was written.
				Dbg.Exception("Exception writing keychain backup file: " + ex);
			}
			return true;
		}

		public bool Delete()
		{
			Dbg.Warning ("Deleting data from keychain: " + _account);
			var result = _Keychain_ItemDelete(_accessGroupName, _serviceName, _account);
			// The backup is removed whatever the result, so a later Get cannot restore the deleted
			// value.
			_backupFile.Delete();
			_data = null;
			return (result == 0);
		}
		
		private SecureFile CreateKeyChainFile(string accessGroupName, string serviceName, string account)
		{
			string path = _GetKeyChainPath(accessGroupName, serviceName, account);
			
			AESCrypt crypto = null;
			// Each known account gets its own AESCrypt passphrase, and any other account falls
			// back to the guest one.
			switch(account){
			case "guest":
				crypto = new AESCrypt ("KEYCHAIN_GUEST_KEY_PLACEHOLDER", null, 128);
				break;
			case "app_version":
				crypto = new AESCrypt ("KEYCHAIN_APP_VERSION_KEY_PLACEHOLDER", null, 128);
				break;
			case "login":
				crypto = new AESCrypt ("KEYCHAIN_LOGIN_KEY_PLACEHOLDER", null, 128);
				break;
			default:
				crypto = new AESCrypt ("KEYCHAIN_GUEST_KEY_PLACEHOLDER", null, 128);
				break;
			}
			Dbg.Warning ("CreateKeyChainFile:" + path + " account:" + account);

			return new SecureFile(path,crypto);
		}
		
		#region API
		/*!	@return	NOERRの場合0が、エラーの場合はそのステータスが返されます。
		 */
		private int _Keychain_ItemAdd(
		                              string accessGroupName,
		                              string serviceName,
		                              string account,
		                              string valueData)
		{
			string path = _GetKeyChainPath(accessGroupName, serviceName, account);
			if (string.IsNullOrEmpty(path)) {
				return 1;
			}
			
			if (System.IO.File.Exists(path)) {
				System.IO.File.Delete(path);
			}
			// A WriteText failure, either an exception or a false Save, also yields 1.
			if (!WriteText(path,valueData,System.Text.Encoding.UTF8)) {
				return 1;
			}
			Dbg.Warning("_Keychain_ItemAdd:" + account);
			
			return 0;
		}
		
		/*!	@return	NOERRの場合0が、エラーの場合はそのステータスが返されます。
		 */
		private int _Keychain_ItemDelete(
		                                 string accessGroupName,
		                                 string serviceName,
		                                 string account)
		{
			string path = _GetKeyChainPath(accessGroupName, serviceName, account);
			if (string.IsNullOrEmpty(path)) {
				return 1;
			}
			
			if (System.IO.File.Exists(path)) {
				System.IO.File.Delete(path);
			}
			
			return 0;
		}
		
		/*!	@return	キーチェーンに格納された文字列が返されます。
		 */
		private string _Keychain_GetItem(
		                                 string accessGroupName,
		                                 string serviceName,
		                                 string account)
		{
			string path = _GetKeyChainPath(accessGroupName, serviceName, account);
			if (string.IsNullOrEmpty(path)) {
				return null;
			}

			string ret = ReadText(path,System.Text.Encoding.UTF8);
			Dbg.Warning("_Keychain_GetItem:" + account);
			return ret;
		}
		
		private string _GetKeyChainPath(
		                                string accessGroupName,
		                                string serviceName,
		                                string account)
		{
			// The path is persistentDataPath/accessGroupName/serviceName/ followed by a fixed file
			// name for each account.
			string path = UnityEngine.Application.persistentDataPath;
			path = System.IO.Path.Combine(path, accessGroupName);
			path = System.IO.Path.Combine(path, serviceName);
			
			switch(account){
			case "guest":
				path = System.IO.Path.Combine(path, "jcpk9m50rkr7o6lt513q1od7s");
				break;
			case "app_version":
				path = System.IO.Path.Combine(path, "ybbdths7m5zrt5v19iaq8of3k");
				break;
			case "login":
				path = System.IO.Path.Combine(path, "rxbck4isj99ni8xkqxy02pldt");
				break;
			default:
				// Callers check for this empty path to detect an unsupported account.
				path = string.Empty;
				break;
			}

			return path;
		}
		
		public static string KeychainGetCFBundleVersion()
		{
			// Returns a constant string; nothing is read from the app bundle.
			return "jp.co.ralletro.kusari";
		}

		
		#endregion
		#region CryptUtils
		private bool WriteText(string path, string txt, System.Text.Encoding encoding)
		{
			// The folders under persistentDataPath may not exist on the first write, so they are
			// created before Save.
			CreateDirectory(path);
			try
			{
				var data = TextUtils.StringToByteArray(txt);
				// Writes through _keychainFile, whose path matches the one computed here from the
				// same names.
				return _keychainFile.Save(data);
			}
			catch (Exception e)
			{
				Dbg.Exception("Exception writing keychain file: " + e);
			}
			return false;
		}
		
		private string ReadText(string filePath,System.Text.Encoding encoding)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				return null;
			}
			
			// The path argument is used only for this existence check; the read itself goes
			// through _keychainFile.
			if (!System.IO.File.Exists(filePath))
			{
				return null;
			}
			
			try
			{
				var data = _keychainFile.Load();
				return TextUtils.ByteArrayToString(data);
			}
			catch (Exception e)
			{
			}
			
			// Reached when loading or converting throws; the exception is swallowed and treated as
			// no data.
			return null;
		}
		
		private void CreateDirectory(string filePath)
		{
			// 宛先ディレクトリがなければ作成
			var directoryPath = System.IO.Path.GetDirectoryName(filePath);
			if (!string.IsNullOrEmpty(directoryPath) &&
			    !System.IO.Directory.Exists(directoryPath))
			{
				System.IO.Directory.CreateDirectory(directoryPath);
			}
		}
		#endregion
	}

}

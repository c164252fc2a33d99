/*
 * Acts as the game's Unity service hub. The first read of Instance finds the scene object named
 * SG2Instance, keeps it across scene loads and runs Construct; this class supplies OnConstruct,
 * which wires the Client, resource, purchase and helper-history components to managers built on
 * one shared storage AESCrypt. The static accessors hand out those managers and return null while
 * no such object exists. Keychain entries, each with an encrypted backup file, hold guest, login
 * and last app version values, and Start compares the stored version with the current one to emit
 * install, update and boot events.
 */
using UnityEngine;
using SG2;
using System.IO;
using System.Collections.Generic;

public class SG2Instance : MonoConstructable
{
	protected AESCrypt _sharedStorageCrypt = null;
	protected AESCrypt _sharedDownloadCrypt = null;
	protected MasterDataManager			_masterDataManager = null;
	protected MasterAssetDataManager	_masterAssetDataManager = null;
	protected ClientResourceManager 	_clientResourceManager = null;
	protected PurchaseManager        	_purchaseManager = null;
	protected UserAccountManager		_userAccountManager = null;
	protected Client					_client = null;
	protected UserDataManager			_userDataManager = null;
	protected GeneralPrefManager		_generalPrefManager = null;
	protected UserHelperHistoryManager	_userHelperHistoryManager = null;

	protected string _appPrevVersion;
	protected string _appCurVersion;

	/// <summary>
	/// Stays null, and so does every accessor result, until Instance is read while a GameObject
	/// named SG2Instance carrying this component exists.
	/// </summary>
	protected static SG2Instance _instance = null;

	public static SG2Instance Instance
	{
		get
		{
			// Each read repeats GameObject.Find while nothing is cached, so lookups are cheap only
			// after the first success.
			if( _instance == null ){
				GameObject obj = GameObject.Find("SG2Instance");
				if(obj){
					_instance = obj.GetComponent<SG2Instance>();
					if( _instance != null ){
						// DontDestroyOnLoad and Construct run only on the read that first caches
						// the component; later reads return the cached one.
						GameObject.DontDestroyOnLoad(obj);
						_instance.Construct();
					}
				}
			}
			return _instance;
		}
	}
	
	public static Client Client
	{
		get
		{
			// Reading Instance can itself trigger the lookup and construction, so any accessor may
			// be the one that builds everything.
			if( Instance == null ){
				return null;
			}
			return _instance._client;
		}
	}
	
	public static UserDataManager User
	{
		get
		{
			if( Instance == null ){
				return null;
			}
			return _instance._userDataManager;
		}
	}
	
	public static MasterDataManager Master
	{
		get
		{
			if( Instance == null ){
				return null;
			}
			return _instance._masterDataManager;
		}
	}

	public static MasterAssetDataManager MasterAsset
	{
		get
		{
			if( Instance == null ){
				return null;
			}
			return _instance._masterAssetDataManager;
		}
	}
	
	public static ClientResourceManager ClientResource
	{
		get
		{
			if( Instance == null ){
				return null;
			}
			return _instance._clientResourceManager;
		}
	}
	
    public static PurchaseManager Purchase
    {
        get
        {
			if( Instance == null ){
				return null;
			}
			return _instance._purchaseManager;
        }
    }

    public static SG2.UserAccountManager UserAccount
    {
        get
        {
			if( Instance == null ){
				return null;
			}
			return _instance._userAccountManager;
        }
    }

	public static GeneralPrefManager GeneralPref
	{
        get
        {
			if( Instance == null ){
				return null;
			}
			return _instance._generalPrefManager;
        }
	}

	public static UserHelperHistoryManager UserHelperHistory
	{
        get
        {
			if( Instance == null ){
				return null;
			}
			return _instance._userHelperHistoryManager;
        }
	}

	public SG2Instance():base()
    {
	}

	/// <summary>
	/// Order matters: both AESCrypt objects must exist before the managers that take them, and
	/// _userDataManager before UserAccountManager, which receives it.
	/// </summary>
	protected override bool OnConstruct()
    {
		CRA.Controller.Instance.Construct();

		// The same GameObject must also carry these four components, since two of them are
		// initialized below and PurchaseManager in Start.
		_client             = GetComponent<SG2.Client>();
		_clientResourceManager = GetComponent<SG2.ClientResourceManager>();
        _purchaseManager    = GetComponent<SG2.PurchaseManager>();
		_userHelperHistoryManager = GetComponent<SG2.UserHelperHistoryManager>();

		// The storage crypt is handed to every local store; the download crypt goes only to the
		// resource manager.
		_sharedStorageCrypt	= new AESCrypt(GetSharedStorageSecret());
		_sharedDownloadCrypt = new AESCrypt(GetSharedDownloadSecret());

		_generalPrefManager = new GeneralPrefManager(_sharedStorageCrypt);
		_masterDataManager	= new MasterDataManager(_sharedStorageCrypt);
		_masterAssetDataManager = new MasterAssetDataManager(_sharedStorageCrypt);
		_userDataManager	= new UserDataManager(_sharedStorageCrypt);

		// The guest and login entries differ only in account name and backup file; both share the
		// service name and access group.
		KeyChainValueManager guestKeyChain = new KeyChainValueManager(GetKeyChainAccessGroupName(), GetKeyChainServiceName(), GetKeyChainGuestAccountName(), CreateKeyChainGuestBackupFile());
		KeyChainValueManager loginKeyChain = new KeyChainValueManager(GetKeyChainAccessGroupName(), GetKeyChainServiceName(), GetKeyChainLoginAccountName(), CreateKeyChainLoginBackupFile());
		
		_userAccountManager = new UserAccountManager(_userDataManager, guestKeyChain, loginKeyChain);

		_clientResourceManager.Initialize(_masterAssetDataManager, _sharedDownloadCrypt, _sharedStorageCrypt);

		_userHelperHistoryManager.Initialize(_sharedStorageCrypt);
		
		// Fills _appPrevVersion and _appCurVersion, which BootAnalytics reads in Start.
		LoadKeyChainAppVersion();
		
		_generalPrefManager.ApplyPreferences();

        return true;
    }

	/// <summary>
	/// Unity calls Start before the first frame update; purchase setup and boot analytics run here
	/// rather than in OnConstruct.
	/// </summary>
	public void Start()
	{
		_purchaseManager.Initialize(_sharedStorageCrypt);

		BootAnalytics();
	}


	public static string GetSharedAPISecret()
	{
		return "YOUR_SHARED_API_SECRET";
	}
	
	public static string GetSharedStorageSecret()
	{
		return "YOUR_SHARED_STORAGE_SECRET";
	}

	public static string GetSharedDownloadSecret()
	{
		return "DOWNLOAD_SECRET_";
	}

	/// <summary>
	/// The per-user secret is the MD5.Hash of the given secret with the shared API secret appended
	/// as text.
	/// </summary>
	public static string GetUserAPISecret(string secret)
	{
		string shared  = SG2Instance.GetSharedAPISecret();
		return MD5.Hash(secret) + shared;
	}

	/// <summary>
	/// Falls back to a fixed identifier when the keychain call returns null or empty; the result
	/// serves as the keychain service name.
	/// </summary>
	private static string GetBundleIdentifier()
	{
		string Buffer = SG2.KeyChainValueManager.KeychainGetCFBundleVersion();	// iOS固有
		if( string.IsNullOrEmpty( Buffer ) ){
			Buffer = "com.example.game";	// KFのBundleVersion
		}
		return Buffer;
	}
	
	private static string GetKeyChainAccessGroupName()
	{
		return string.Empty;
	}
	
	private static string GetKeyChainServiceName()
	{
		return GetBundleIdentifier();
	}

	/// <summary>
	/// _appPrevVersion keeps the value read before any write, so BootAnalytics can still tell an
	/// install or update apart after the new version is stored.
	/// </summary>
	protected void LoadKeyChainAppVersion()
	{
		KeyChainValueManager appVersionManager = new KeyChainValueManager(GetKeyChainAccessGroupName(), GetKeyChainServiceName(), GetKeyChainAppVersionAccountName(), CreateKeyChainAppVersionBackupFile());
		_appPrevVersion = appVersionManager.Get();
		_appCurVersion = Countly.Bindings.GetAppVersion();
		// The Countly app version is preferred; AppVersion.GetShortString is used when it is null
		// or empty.
		if( string.IsNullOrEmpty(_appCurVersion) ){
			_appCurVersion = AppVersion.GetShortString();
		}
		// A null stored version also counts as a change, e.g. stored 1.0 and current 1.1 writes
		// 1.1; equal versions write nothing.
		if( _appPrevVersion == null || _appPrevVersion != _appCurVersion )
		{
			appVersionManager.Set(_appCurVersion);
		}			
	}
	
	private static string GetKeyChainAppVersionAccountName()
	{
		return "app_version";
	}
	
	private static SG2.SecureFile CreateKeyChainAppVersionBackupFile()
	{
		string filePath =  System.IO.Path.Combine(IOUtils.GetPersistentDataPath(), "xra37gvndiajj43p");	// ファイル名はapp_versionのランダム文字
		
		// All three backup files share this one backup-file secret and differ only in file name
		// under the persistent data path.
		AESCrypt secureFileCrypt = new AESCrypt(GetKeyChainBackupFileSecret());
		SG2.SecureFile secureFile = new SG2.SecureFile(filePath, secureFileCrypt);
		return secureFile;
	}
	
	private static string GetKeyChainGuestAccountName()
	{
		return "guest";
	}
	
	private static SG2.SecureFile CreateKeyChainGuestBackupFile()
	{
		string filePath = System.IO.Path.Combine(IOUtils.GetPersistentDataPath(), "t7lndlzttpjgl0qbtpnqdi7ka");		// ファイル名はguestのランダム文字
		
		AESCrypt secureFileCrypt = new AESCrypt(GetKeyChainBackupFileSecret());
		SG2.SecureFile secureFile = new SG2.SecureFile(filePath, secureFileCrypt);
		return secureFile;
	}
	
	private static string GetKeyChainLoginAccountName()
	{
		return "login";
	}
	
	private static SG2.SecureFile CreateKeyChainLoginBackupFile()
	{
		string filePath =  System.IO.Path.Combine(IOUtils.GetPersistentDataPath(), "rq3hjhaltysofyvmtxa5iuwgk");	// ファイル名はloginのランダム文字
		
		AESCrypt secureFileCrypt = new AESCrypt(GetKeyChainBackupFileSecret());
		SG2.SecureFile secureFile = new SG2.SecureFile(filePath, secureFileCrypt);
		return secureFile;
	}

	private static string GetKeyChainBackupFileSecret()
	{
		return "YOUR_KEYCHAIN_BACKUP_SECRET";
	}

    /// <summary>
    /// Writes rank, days and is_login into the caller's dictionary, overwriting any existing keys;
    /// a null profile, registry or account skips its key.
    /// </summary>
    public static void AddUserSegmentation(Dictionary<string, string> segmentation){
        UserData data = SG2Instance.User.Data;
        if( data != null ){
			if( data.profile != null ){
				segmentation["rank"] = data.profile.rank.ToString();
			}
			if( data.registry != null ){
				// days is the text of CurrentRemoteTime minus registeredAt, in whatever unit those
				// values carry.
				string dayStr = (SG2Instance.Client.CurrentRemoteTime - data.registry.registeredAt).ToString();
				segmentation["days"] = dayStr.ToString();
			}
        }
        UserAccountManager account = UserAccount;
        if( account != null ){
            segmentation["is_login"] = account.CanLogout ? "true" : "false";
        }
    }

	/// <summary>
	/// With stored 1.0 and current 1.1 this emits app.update.1.1 with previous_version 1.0; with
	/// nothing stored, app.install.1.1; app.boot is emitted on every call.
	/// </summary>
	private void BootAnalytics()
	{
		if( _appPrevVersion == null || _appPrevVersion != _appCurVersion )
		{
			// An empty stored string is treated the same as none, giving an install event.
			if( string.IsNullOrEmpty(_appPrevVersion) )
			{
				CountlyManager.Emit("app.install."+_appCurVersion, 1);
			}
			else
			{
				// Capacity 4 fits up to three keys from AddUserSegmentation plus previous_version.
				Dictionary<string, string> segmentation = new Dictionary<string, string>(4);
				AddUserSegmentation(segmentation);
				segmentation["previous_version"] = _appPrevVersion;
				CountlyManager.Emit("app.update."+_appCurVersion, 1, segmentation);

			}
		}

		CountlyManager.Emit("app.boot", 1);
	}

	/// <summary>
	/// Returns false only when participationGacha holds this id with applied set; a null list or an
	/// absent id gives true.
	/// </summary>
	public static bool IsValidGacha(uint gachaId)
	{
		bool ok = true;
		
		// 参加中のSPガチャを消費しているかチェック
		if( User.Data.participationGacha != null ){
			for( int i = 0; i < User.Data.participationGacha.Count; i++ ){
				// Stops at the first applied match; entries with the same id but applied unset are
				// skipped over.
				if( gachaId == User.Data.participationGacha[i].gachaId && User.Data.participationGacha[i].applied ){
					ok = false;
					break;
				}
			}
		}
		
		return ok;
	}

}

/*
 * Stores the player's age bracket and spending total as JSON in a file under the persistent data
 * path, and uses them to limit purchases. Load and the private SaveAuthData are the only code that
 * touches the file, and every write stamps the current UTC time and version 1. A static cached
 * copy is refreshed by LoadAuthData, IsNeedAgeAuthentication and the public SaveAuthData, and
 * IsOverPurchaseLimitPrice reads it. The three button handlers save a bracket and then fire the
 * registered callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using SG2;
using UnityEngine;


public class AgeAuthenticationManager : MonoConstructable
{
	public delegate void OnPressedAuthenticationButtonDelegate();

	/// <summary>
	/// InitValue marks data that has never been authenticated. A default-constructed record gets
	/// FifteenOrLess, because that member is zero.
	/// </summary>
	public enum AgeKind
	{
		FifteenOrLess,
		SixteenToNineteen,
		TwentyOrMore,
		InitValue = -1
	}

	private const string AGE_AUTH_INFO_FILE_NAME = "ageAuthentication";

	private const uint PURCHASE_NO_LIMIT = 0u;

	private const uint FIFTEEN_OR_LESS_LIMIT_PRICE = 500000u;

	private const uint SIXTEEN_TO_NINETEEN_LIMIT_PRICE = 2000000u;

	private const uint TWENTY_OR_MORE_LIMIT_PRICE = 0u;

	private const int AGE_AUTH_VERSION = 1;

	private const int AGE_AUTH_NECESSARY_VERSION = -1;

	private static OnPressedAuthenticationButtonDelegate _onPressedAuthButtonEvent;

	private static AgeAuthenticationManager _instance;

	[SerializeField]
	private GameObject _ageAuthenticationPrefab;

	private static AgeAuthenticationData _authenticationData = null;

	/// <summary>
	/// Spending cap for each bracket. A bracket with no entry, such as TwentyOrMore or InitValue,
	/// has no cap.
	/// </summary>
	private Dictionary<AgeKind, uint> _limitPrice;

	public GameObject AgeAuthenticationPrefab
	{
		get
		{
			return _ageAuthenticationPrefab;
		}
	}

	public AgeAuthenticationData AuthenticationData
	{
		get
		{
			if (_authenticationData == null)
			{
				_authenticationData = Load();
			}
			return _authenticationData;
		}
	}

	/// <summary>
	/// Finds the scene object named AgeAuthenticationManager on first use, constructs its component
	/// and keeps it across scene loads. Returns null if the object or the component is missing.
	/// </summary>
	public static AgeAuthenticationManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject gameObject = GameObject.Find("AgeAuthenticationManager");
				if (gameObject != null)
				{
					_instance = gameObject.GetComponent<AgeAuthenticationManager>();
					if (_instance != null)
					{
						_instance.Construct();
						DontDestroyOnLoad(gameObject);
					}
				}
			}
			return _instance;
		}
	}

	protected override bool OnConstruct()
	{
		base.OnConstruct();
		_authenticationData = null;
		_limitPrice = new Dictionary<AgeKind, uint>();
		_limitPrice.Add(AgeKind.FifteenOrLess, 500000u);
		_limitPrice.Add(AgeKind.SixteenToNineteen, 2000000u);
		return true;
	}

	/// <summary>
	/// Re-reads the file, sets the bracket and clears usedMoney, so authenticating again starts a
	/// fresh total. The private overload then stamps the date and version and writes the file.
	/// </summary>
	public void SaveAuthData(AgeKind age)
	{
		_authenticationData = Load();
		_authenticationData.age = age;
		_authenticationData.authenticationDate = DateTime.UtcNow;
		_authenticationData.usedMoney = 0u;
		SaveAuthData(_authenticationData);
	}

	public void LoadAuthData()
	{
		_authenticationData = Load();
	}

	/// <summary>
	/// Reads the cached record, so a purchase saved by UpdateUsedMoney only counts once the cache
	/// is refreshed. Example: SixteenToNineteen with 1900000 used plus a price of 200000 gives
	/// 2100000, which is over 2000000, so the result is true. A total exactly at the cap is
	/// allowed.
	/// </summary>
	public bool IsOverPurchaseLimitPrice(string productId)
	{
		bool result = false;
		if (_limitPrice.ContainsKey(AuthenticationData.age))
		{
			IMasterShopPriceData shopPriceData = PurchaseManager.GetShopPriceData(I18nInstance.GetCurrencyCode(), productId);
			uint num = AuthenticationData.usedMoney + shopPriceData.price;
			if (num > _limitPrice[AuthenticationData.age])
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Adds the price to the total read fresh from the file and writes it back without touching the
	/// cache. The write also moves authenticationDate to now.
	/// </summary>
	public void UpdateUsedMoney(string productId)
	{
		AgeAuthenticationData ageAuthenticationData = Load();
		IMasterShopPriceData shopPriceData = PurchaseManager.GetShopPriceData(I18nInstance.GetCurrencyCode(), productId);
		ageAuthenticationData.usedMoney += shopPriceData.price;
		SaveAuthData(ageAuthenticationData);
	}

	public string GetAgeAuthenticationInfoPath()
	{
		return Path.Combine(Application.persistentDataPath, "ageAuthentication");
	}

	/// <summary>
	/// Returns true for data that is unset, undated or from another version. Otherwise it returns
	/// true when the bracket is below TwentyOrMore and the stored UTC month or year differs from
	/// the current one, so TwentyOrMore never expires.
	/// </summary>
	public bool IsNeedAgeAuthentication()
	{
		bool result = false;
		_authenticationData = Load();
		if (_authenticationData.age == AgeKind.InitValue || _authenticationData.authenticationDate == DateTime.MinValue || _authenticationData.version != 1)
		{
			result = true;
		}
		else if (_authenticationData.age != AgeKind.TwentyOrMore && (_authenticationData.authenticationDate.Month != DateTime.UtcNow.Month || _authenticationData.authenticationDate.Year != DateTime.UtcNow.Year))
		{
			result = true;
		}
		return result;
	}

	public bool IsExistsAgeAuthenticationData()
	{
		return IOUtils.FileExists(GetAgeAuthenticationInfoPath());
	}

	public void SetOnPressedAuthButtonEvent(OnPressedAuthenticationButtonDelegate onPressedEvent)
	{
		_onPressedAuthButtonEvent = onPressedEvent;
	}

	/// <summary>
	/// Acts when an enabled button is released. SetOnPressedAuthButtonEvent must be called first,
	/// because the callback is invoked without a null check.
	/// </summary>
	public void OnAuthenticateFifteenOrLess(bool isDown, SimpleButton button)
	{
		if (!isDown && button.enabled)
		{
			SaveAuthData(AgeKind.FifteenOrLess);
			_onPressedAuthButtonEvent();
		}
	}

	public void OnAuthenticateSixteenToNineteen(bool isDown, SimpleButton button)
	{
		if (!isDown && button.enabled)
		{
			SaveAuthData(AgeKind.SixteenToNineteen);
			_onPressedAuthButtonEvent();
		}
	}

	public void OnAuthenticateTwentyOrMore(bool isDown, SimpleButton button)
	{
		if (!isDown && button.enabled)
		{
			SaveAuthData(AgeKind.TwentyOrMore);
			_onPressedAuthButtonEvent();
		}
	}

	/// <summary>
	/// A missing file or JSON that fails to parse gives GetInitialAgeAuthValue. An empty file gives
	/// a default record, whose version 0 also makes IsNeedAgeAuthentication return true.
	/// </summary>
	private AgeAuthenticationData Load()
	{
		AgeAuthenticationData ageAuthenticationData = new AgeAuthenticationData();
		if (IsExistsAgeAuthenticationData())
		{
			byte[] array = IOUtils.ReadBinaryFile(GetAgeAuthenticationInfoPath());
			if (array.Length > 0)
			{
				string jsonText = TextUtils.ByteArrayToString(array);
				try
				{
					ageAuthenticationData = JsonReader.Deserialize<AgeAuthenticationData>(jsonText);
				}
				catch
				{
					ageAuthenticationData = GetInitialAgeAuthValue();
				}
			}
		}
		else
		{
			ageAuthenticationData = GetInitialAgeAuthValue();
		}
		return ageAuthenticationData;
	}

	private AgeAuthenticationData GetInitialAgeAuthValue()
	{
		AgeAuthenticationData ageAuthenticationData = new AgeAuthenticationData();
		ageAuthenticationData.age = AgeKind.InitValue;
		ageAuthenticationData.authenticationDate = DateTime.MinValue;
		ageAuthenticationData.usedMoney = 0u;
		ageAuthenticationData.version = -1;
		return ageAuthenticationData;
	}

	private void SaveAuthData(AgeAuthenticationData authData)
	{
		authData.authenticationDate = DateTime.UtcNow;
		authData.version = 1;
		string jsonText = JsonWriter.Serialize(authData);
		byte[] data = TextUtils.StringToByteArray(jsonText);
		IOUtils.WriteBinaryFile(GetAgeAuthenticationInfoPath(), data);
	}
}

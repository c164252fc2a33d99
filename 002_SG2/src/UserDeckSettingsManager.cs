using UnityEngine;
using SG2;

/// <summary>
/// Deck screen settings: the saved sort choices live in the general preferences, the scroll
/// positions of the deck boxes only for this run of the game.
/// </summary>
public class UserDeckSettingsManager : MonoConstructable
{
	protected static UserDeckSettingsManager _instance = null;
	public static UserDeckSettingsManager Instance
	{
		get
		{
			// Found lazily in the scene; without a "UserDeckSettingsManager" object this is null.
			if (_instance == null)
			{
				GameObject objTarget = GameObject.Find("UserDeckSettingsManager");
				if (objTarget != null)
				{
					_instance = objTarget.GetComponent<UserDeckSettingsManager>();
					if (_instance != null)
					{
						DontDestroyOnLoad(objTarget);
						_instance.Construct();
					}
				}
			}
			return _instance;
		}
	}

	protected float _deckPosition = 0f;
	protected float _collectionDeckPosition = 0f;

	// 編成・強化・進化・売却画面のデッキのスクロール位置
	public float DeckPosition
	{
		get { return _deckPosition; }
		set { _deckPosition = value; }
	}

	// 図鑑画面のデッキのスクロール位置
	public float CollectionDeckPosition
	{
		get { return _collectionDeckPosition; }
		set { _collectionDeckPosition = value; }
	}

	protected override bool OnConstruct()
	{
		return true;
	}

	/// <summary>
	/// Both boxes start again from the top.
	/// </summary>
	public void ResetDeckPosition()
	{
		_deckPosition = 0f;
		_collectionDeckPosition = 0f;
	}

	/// <summary>
	/// Returns a copy of the stored deck preferences, or fresh defaults when none are stored, so
	/// the caller can edit it and store it back with the general preferences.
	/// </summary>
	public static UserDeckPrefData ReadPreferences()
	{
		UserDeckPrefData result = new UserDeckPrefData();

		GeneralPrefManager generalPref = SG2Instance.GeneralPref;
		if (generalPref != null && generalPref.Data != null && generalPref.Data.userDeck != null)
		{
			UserDeckPrefData stored = generalPref.Data.userDeck;
			result.sorterIndex = stored.sorterIndex;
			result.isSaveDeckPosition = stored.isSaveDeckPosition;
			result.collectionSorterIndex = stored.collectionSorterIndex;
		}

		return result;
	}
}

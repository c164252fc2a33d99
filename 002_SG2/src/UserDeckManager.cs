using UnityEngine;
using System.Collections.Generic;
using SG2;

/// <summary>
/// Keeps one UserCharacterProxy per owned character, keyed by userCharacterId, and tells the
/// listeners when the user's deck is replaced (an API call writes a new deck, never edits it in
/// place).
/// </summary>
public class UserDeckManager : MonoConstructable
{
	public delegate void OnDidChangeUserDeckHandler(UserDeckManager userDeckManager);
	public event OnDidChangeUserDeckHandler OnDidChangeUserDeck;

	protected static UserDeckManager _instance = null;
	public static UserDeckManager Instance
	{
		get
		{
			// Found lazily in the scene; without a "UserDeckManager" object this is null.
			if (_instance == null)
			{
				GameObject objTarget = GameObject.Find("UserDeckManager");
				if (objTarget != null)
				{
					_instance = objTarget.GetComponent<UserDeckManager>();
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

	protected UserDeckData _deck = null;
	protected Dictionary<string, UserCharacterProxy> _userDeckMap = new Dictionary<string, UserCharacterProxy>();
	protected bool _needsNotify = false;

	/// <summary>
	/// Rebuilt whenever the user's deck was replaced since the last read.
	/// </summary>
	public Dictionary<string, UserCharacterProxy> UserDeckMap
	{
		get
		{
			Refresh();
			return _userDeckMap;
		}
	}

	protected override bool OnConstruct()
	{
		Refresh();
		_needsNotify = false;
		return true;
	}

	protected void Update()
	{
		Refresh();
		if (_needsNotify)
		{
			_needsNotify = false;
			if (OnDidChangeUserDeck != null)
			{
				OnDidChangeUserDeck(this);
			}
		}
	}

	protected void Refresh()
	{
		UserDeckData deck = null;
		if (SG2Instance.User != null && SG2Instance.User.Data != null)
		{
			deck = SG2Instance.User.Data.deck;
		}
		if (deck == _deck)
		{
			return;
		}

		_deck = deck;
		Dictionary<string, UserCharacterProxy> map = new Dictionary<string, UserCharacterProxy>();
		if (deck != null)
		{
			foreach (string userCharacterId in deck.Keys)
			{
				map[userCharacterId] = new UserCharacterProxy(userCharacterId, deck, null);
			}
		}
		_userDeckMap = map;
		_needsNotify = true;
	}
}

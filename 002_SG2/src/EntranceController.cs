/*
 * Runs the entrance screen: on start it launches the review check, shows the entrance prefab,
 * activates Play Games and signs in the local user, then shows any fatal error left in
 * ErrorManager. It registers itself as both its own singleton and the shared ScreenController
 * instance, and clears both when destroyed.
 */
using UnityEngine;

public class EntranceController : ScreenController
{
	public GameObject entrancePrefab;

	private static EntranceController _classInstance;

	public static EntranceController Instance
	{
		get
		{
			// Returns the instance only while it is still the active ScreenController, so another
			// screen taking over makes this null; each successful access calls Construct.
			if (_classInstance != null && ScreenController._instance == _classInstance)
			{
				_classInstance.Construct();
				return _classInstance;
			}
			return null;
		}
		set
		{
			ScreenController._instance = (_classInstance = value);
		}
	}

	protected override bool OnConstruct()
	{
		Instance = this;
		base.OnConstruct();
		return true;
	}

	protected void Start()
	{
		CheckAppleReviewForEntrance();
		ShowScreen(entrancePrefab, false);
		GooglePlayGames.PlayGamesPlatform.Activate();
		Social.localUser.Authenticate(delegate(bool success)
		{
			UnityEngine.Debug.Log("GPGS login: " + success);
		});
		CheckError();
	}

	protected override string GetBackgroundResourceId(int backgroundId)
	{
		// For example, backgroundId 3 gives backgrounds/entrance/3.png.
		return string.Format("backgrounds/entrance/{0}.png", backgroundId);
	}

	protected void PlayBGM()
	{
		string id = "0";
		if (!SoundManager.Instance.IsPlayingBGM(id))
		{
			SoundManager.Instance.PlayBGM(id, 0.6f);
		}
	}

	protected void OnDestroy()
	{
		// Each static is cleared only if it still points at this object, so a newer screen's
		// registration is left in place.
		if (ScreenController._instance == this)
		{
			ScreenController._instance = null;
		}
		if (_classInstance != null && _classInstance == this)
		{
			_classInstance = null;
		}
	}

	protected void CheckAppleReviewForEntrance()
	{
		Dbg.Warning("Start CheckAppleReviewForEntrance");
		StartCoroutine(CheckAppleReview(delegate(bool review, URLClient.Error error)
		{
			if (error != null)
			{
				Dbg.Error("CheckAppleReviewForEntrance Error:" + error);
			}
			else
			{
				Dbg.Warning("CheckAppleReviewForEntrance success:" + review);
			}
		}));
	}

	private void CheckError()
	{
		if (ErrorManager.FatalErrorKey.Length > 0)
		{
			SimpleMessagePopup errorPopup;
			if (ErrorManager.ErrorArgument.Length > 0)
			{
				Dbg.Error(ErrorManager.FatalErrorKey + ErrorManager.ErrorArgument);
				errorPopup = ScreenController.Instance.CreateSimpleMessagePopup(ErrorManager.FatalErrorKey, new string[] { ErrorManager.ErrorArgument });
			}
			else
			{
				errorPopup = ScreenController.Instance.CreateSimpleMessagePopup(ErrorManager.FatalErrorKey, null);
			}
			errorPopup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton okButton)
			{
				errorPopup.Close();
			});
			errorPopup.Show();
			// Cleared after Show so the same error is not shown again the next time the entrance
			// starts.
			ErrorManager.ResetError();
		}
	}
}

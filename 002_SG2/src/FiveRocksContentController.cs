/*
 * Keeps one FiveRocksContentData per placement name and updates it from FiveRocks placement
 * events, which are subscribed in Start and removed in OnDestroy. The static RequestCampain and
 * ShowCampain methods find a placement's data by using the PlacementType value as an index into
 * PLACEMENT_NAMES. ShowCampain is a coroutine that polls the data's State each frame for up to
 * CONTENT_LOAD_TIMEOUT seconds and shows the content once it reaches LOAD_COMPLETE; the ready
 * event meanwhile calls LoadCompleteCampain on that data. For the intro placement, content that is
 * missing, unregistered or too slow, and a closed intro placement, all fall back to
 * MenuController.ShowNoticePopup. SendUserInfo sends the user's id, rank, friend count and highest
 * cleared regular quest id to FiveRocks.
 */
using FiveRocksUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FiveRocksContentController : MonoBehaviour, FiveRocksActionRequestHandler
{
	//! コンテンツが準備出来るまでのタイムアウト時間
	//! 追記が必要な場合は列挙型で定義してください
	private const float CONTENT_LOAD_TIMEOUT = 5.0f;

	/// <summary>
	/// Set only when a GameObject named "FiveRocks" carries this component; that object is then
	/// kept across scene loads.
	/// </summary>
	protected static FiveRocksContentController _instance = null;

	/// <summary>
	/// Static and rebuilt in every Awake, so a later instance's Awake replaces the map and discards
	/// the states held by an earlier one. Its keys are exactly the entries of PLACEMENT_NAMES.
	/// </summary>
	private static Dictionary<string, FiveRocksContentData> contentDataMap;

	/// <summary>
	/// Each value is cast to int and used as an index into PLACEMENT_NAMES, e.g. SHOP_SOUL (2)
	/// gives "ShopSoul". A new value needs a name at the same position, or the lookup throws
	/// IndexOutOfRangeException, which the callers catch and log.
	/// </summary>
	public enum PlacementType
	{
		INTRO,
		SHOP_TOP,
		SHOP_SOUL,
		GACHA
	}

	//! Placementの名前
	private static string[] PLACEMENT_NAMES = { "Intro", "ShopTop", "ShopSoul", "Gacha" };

	private void Awake()
	{
		if (_instance == null)
		{
			GameObject go = GameObject.Find("FiveRocks");
			if (go != null)
			{
				_instance = go.GetComponent<FiveRocksContentController>();
				if (_instance != null)
				{
					DontDestroyOnLoad(go);
				}
			}
		}

		// Dictionary.Add throws on a duplicate key, so the names in PLACEMENT_NAMES must be
		// distinct.
		contentDataMap = new Dictionary<string, FiveRocksContentData>();
		foreach (string name in PLACEMENT_NAMES)
		{
			contentDataMap.Add(name, new FiveRocksContentData(name));
		}
	}

	private void Start()
	{
		//! シーン遷移でリロードする場合、Awakeを経由しないでStartだけ呼ばれる場合があるのでここでもHandlerを外しておく
		RemoveContentEventHandler();

		//! Contentの状態変更のハンドラ追加
		AddContentEventHandler();
	}

	private void OnDestroy()
	{
		//! Contentの状態変更のハンドラの削除
		RemoveContentEventHandler();
	}

	//! Contentの状態変更のハンドラ追加
	private void AddContentEventHandler()
	{
		// Each += adds another delegate even if one is already attached, which is why Start
		// removes the handlers before adding them.
		FiveRocks.OnPlacementContentNone += this.OnPlacementContentNone;
		FiveRocks.OnPlacementContentReady += this.OnPlacementContentReady;
		FiveRocks.OnPlacementContentShow += this.OnPlacementContentShow;
		FiveRocks.OnPlacementContentClose += this.OnPlacementContentClose;
		FiveRocks.OnPlacementContentClick += this.OnPlacementContentClick;
		FiveRocks.OnPlacementContentDismiss += this.OnPlacementContentDismiss;
	}

	//! Contentの状態変更のハンドラの削除
	private void RemoveContentEventHandler()
	{
		FiveRocks.OnPlacementContentNone -= this.OnPlacementContentNone;
		FiveRocks.OnPlacementContentReady -= this.OnPlacementContentReady;
		FiveRocks.OnPlacementContentShow -= this.OnPlacementContentShow;
		FiveRocks.OnPlacementContentClose -= this.OnPlacementContentClose;
		FiveRocks.OnPlacementContentClick -= this.OnPlacementContentClick;
		FiveRocks.OnPlacementContentDismiss -= this.OnPlacementContentDismiss;
	}

	//! Contentの状態変更コールバック
	private void OnPlacementContentNone(string placement)
	{
		try
		{
			// Placement names that are not in PLACEMENT_NAMES are ignored; a null name makes
			// ContainsKey throw, and the catch logs it.
			if (contentDataMap.ContainsKey(placement))
			{
				// This state makes ShowCampain return at once, showing only the notice popup for
				// the intro placement.
				contentDataMap[placement].State = FiveRocksContentData.ContentState.NO_REGIST_FINISH;
			}
		}
		catch (Exception e)
		{
			Dbg.Error(e.Message);
		}
	}

	private void OnPlacementContentReady(string placement)
	{
		try
		{
			if (contentDataMap.ContainsKey(placement))
			{
				contentDataMap[placement].LoadCompleteCampain();
			}
		}
		catch (Exception e)
		{
			Dbg.Error("########################## 5rocks OnPlacementContentReady ERROR:");
			Dbg.Error(e.Message);
		}
	}

	private void OnPlacementContentShow(string placement)
	{

	}

	/// <summary>
	/// Closing any placement reaches ShowNotice, which acts only for the intro placement.
	/// </summary>
	private void OnPlacementContentClose(string placement)
	{
		ShowNotice(placement);
	}

	private void OnPlacementContentClick(string placement, FiveRocksActionRequest actionRequest)
	{

	}

	private void OnPlacementContentDismiss(string placement, FiveRocksActionRequest actionRequest)
	{

	}

	//! キャンペーンコンテンツのリクエスト
	public static void RequestCampain(PlacementType placement_type, FiveRocksContentData.ShowType show_type)
	{
		try
		{
			// A PlacementType outside the array's range throws here and is only logged.
			String placement_name = PLACEMENT_NAMES[(int)placement_type];
			if (contentDataMap.ContainsKey(placement_name))
			{
				contentDataMap[placement_name].RequestCampain(show_type);
			}
		}
		catch (Exception e)
		{
			Dbg.Error(e.Message);
		}
	}

	//! キャンペーンコンテンツの表示
	public static IEnumerator ShowCampain(PlacementType placement_type)
	{
		string placement_name = string.Empty;
		FiveRocksContentData data = null;

		// Only the lookup is inside try/catch, because C# allows no yield return in a try block
		// that has a catch; exceptions from the waiting loop below are therefore not caught in
		// this method.
		try
		{
			placement_name = PLACEMENT_NAMES[(int)placement_type];
			if (contentDataMap.ContainsKey(placement_name))
			{
				data = contentDataMap[placement_name];
			}
		}
		catch (Exception e)
		{
			Dbg.Error(e.Message);
			yield break;
		}

		if (placement_name == string.Empty || data == null)
		{
			yield break;
		}

		// FINISH and NO_REGIST_FINISH both end the coroutine without showing any content.
		if (data.State == FiveRocksContentData.ContentState.FINISH)
		{
			yield break;
		}

		if (data.State == FiveRocksContentData.ContentState.NO_REGIST_FINISH)
		{
			//! トップのお知らせ通知であれば
			if (placement_type == PlacementType.INTRO)
			{
				//! 登録情報を取得出来ていないのでトップレベルのお知らせ通知をする
				MenuController.ShowNoticePopup();
			}
			yield break;
		}

		//! 一定時間に読み込み完了になっていなければ中止する
		float timer = 0.0f;
		// Time.deltaTime is added once per frame; at a steady 0.016 s per frame, the 5.0 s limit
		// is reached after about 313 frames.
		while (data.State != FiveRocksContentData.ContentState.LOAD_COMPLETE)
		{
			timer += Time.deltaTime;
			if (timer >= CONTENT_LOAD_TIMEOUT)
			{
				//! トップのお知らせ通知であれば
				if (placement_type == PlacementType.INTRO)
				{
					//! コンテンツ取得に失敗した時はトップレベルのお知らせ通知をする
					MenuController.ShowNoticePopup();
				}
				break;
			}

			yield return null;
		}

		// State is checked again because the loop can also end through the timeout, and in that
		// case nothing is shown.
		if (data.State == FiveRocksContentData.ContentState.LOAD_COMPLETE)
		{
			data.ShowCampain();
		}
	}

	/// <summary>
	/// Returns without sending anything if the user, its data, profile, score or stones are null; a
	/// null friends list counts as zero friends.
	/// </summary>
	public static void SendUserInfo()
	{
		try
		{
			if (SG2Instance.User == null)
			{
				return;
			}
			if (SG2Instance.User.Data == null)
			{
				return;
			}

			int friendCount = (SG2Instance.User.Data.friends==null) ? 0 : SG2Instance.User.Data.friends.Count;

			if ( SG2Instance.User.Data.profile == null )
			{
				return;
			}

			if(SG2Instance.User.Data.score == null)
			{
				return;
			}

			if(SG2Instance.User.Data.stones == null)
			{
				return;
			}

			//! ユーザID
			FiveRocks.SetUserId(SG2Instance.User.Data.registry.userId.ToString());
			//! ユーザレベル
			FiveRocks.SetUserLevel((int)SG2Instance.User.Data.profile.rank);
			//! フレンド数をセット
			FiveRocks.SetUserFriendCount(friendCount);


			SG2.UserQuestParticipationDataMap map = SG2Instance.User.Data.questParticipations;
			if (map == null)
			{
				return;
			}

			// ゲーム進行状況
			List<KeyValuePair<uint, SG2.UserQuestParticipationData>> list
				= new List<KeyValuePair<uint, SG2.UserQuestParticipationData>>(map);
			// Sorts by key in descending order. The uint difference wraps and the int cast
			// restores its sign: for keys 20 and 10, 10 - 20 wraps to 4294967286, which casts to
			// -10, so 20 is placed first.
			list.Sort((kvp1, kvp2) => (int)(kvp2.Key - kvp1.Key));
			uint unlockedQuestCurrent = 0;
			// Takes the first cleared quest whose key is below 90000, which after the sort is the
			// highest such key; the value stays 0 if there is none.
			foreach (KeyValuePair<uint, SG2.UserQuestParticipationData> kvp in list)
			{
				if (!kvp.Value.isCleared)
				{
					continue;
				}

				if (kvp.Key >= 90000)
				{
					continue;
				}

				unlockedQuestCurrent = kvp.Key;

				break;
			}

			//! ゲーム進行状況
			FiveRocks.SetUserCohortVariable(1, unlockedQuestCurrent.ToString());
		}
		catch (Exception e)
		{
			Dbg.Error("########################## 5rocks Send User Info ERROR:");
			Dbg.Error(e.Message);
		}
	}

	/*! @brief コールバックハンドラの実装 */
	public void OnPurchaseRequest(string campaignId, string productId)
	{
	}

	/*! @brief コールバックハンドラの実装 */
	public void OnRewardRequest(string id, string name, int quantity, string token)
	{
	}

	//! 容量不足等でお知らせ通知出来なかったので再通知を行う
	private void ShowNotice(string placement)
	{
		//! トップコンテンツであれば
		if (placement == PLACEMENT_NAMES[(int)PlacementType.INTRO])
		{
			MenuController.ShowNoticePopup();
		}
	}
}

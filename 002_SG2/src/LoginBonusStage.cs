/*
 * Builds the login-bonus background. Initialize anchors the scenario and progress roots to the
 * given widget, instantiates a LoginBonusProgress under the progress anchor, then calls complete
 * synchronously. The remaining public methods forward item positions and icon animations to that
 * progress object. Until it exists they do nothing, or return Vector3.zero.
 */
using System;
using SG2;
using UnityEngine;

/**
 * ログインボーナスの背景の表示
 **/
public class LoginBonusStage : MonoConstructable
{
	public Transform 	scenarioAnchor; // 背景のアンカー

	public Transform 	progressAnchor; // アイテム一覧のアンカー
	public GameObject	progressPrefab; // アイテム一覧のプレハブ

	protected ScenarioController _scenario;					// 背景シナリオ

	protected ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList _resourceLoadOps; // 背景のload/unload管理用

	protected LoginBonusProgress _bonusProgress; // ログインボーナス

	private const int PROGRESS_UNIT_WIDTH = 260; // 1アイテムの調整済み幅

	//コンポーネントの状態を初期化
	protected override bool OnConstruct()
	{
		return true;
	}

	/// <summary>
	/// Created on first access with argument 2, then reused.
	/// </summary>
	protected ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList ResourceLoadOps
	{
		get
		{
			if (_resourceLoadOps == null)
			{
				_resourceLoadOps = new ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList(2);
			}
			return _resourceLoadOps;
		}
	}

	/**
   * ステージの初期化
   * @params loginRewards ログインボーナスデータ
   * @params maxDays      連続ログイン最大日数
   * @params anchorWidgetContainer 親ウィジェット
   * @params complete コールバック
   **/
	public void Initialize(UserContLoginRewardData loginRewards, uint maxDays, UIWidget anchorWidgetContainer, OnDidCreateHandler complete)
	{
		//============================================================
		//	アンカーの設定
		//============================================================
		SetupAnchorWidgetContainer(this.scenarioAnchor,   anchorWidgetContainer);
		SetupAnchorWidgetContainer(this.progressAnchor,   anchorWidgetContainer);

		InitializeProgress(loginRewards, maxDays);

		// complete runs before Initialize returns, so the caller's load flag is already set when
		// this call ends.
		complete();
	}

	//
	// 演出
	//

	/**
   * ステージ表示
   **/
	public void Show()
	{
		// 見えるようにする
		gameObject.SetActive(true);
	}

	/**
   * アイテムの座標を返す
   **/
	public Vector3 GetItemWorldPos(uint itemIndex)
	{
		// Before InitializeProgress has run, this gives Vector3.zero rather than an item position.
		if (_bonusProgress == null)
		{
			return Vector3.zero;
		}
		return _bonusProgress.GetItemWorldPos(itemIndex);
	}

	/**
   * 連続ログインプレゼント取得演出再生
   * @params itemIndex	目標アイテムの配列番号を渡す
   **/
	public void PlayMotionGetItem(uint itemIndex, float delay)
	{
		if (_bonusProgress == null)
		{
			return;
		}
		_bonusProgress.PlayMotionGetItem(itemIndex, delay);
	}

	/**
   * 連続ログインプレゼント初期化演出再生
   * @params itemIndex	目標アイテムの配列番号を渡す
   **/
	public void IconInitAnimation(uint itemIndex, uint curDays, Action callBack)
	{
		if (_bonusProgress == null)
		{
			return;
		}
		_bonusProgress.IconInitAnimation(itemIndex, curDays, callBack);
	}

	/**
	 * アイコンのジャンプアニメーションを開始する
	 * @params itemIndex	目標アイテムの配列番号を渡す
	 **/
	public void StartJumpAnimation(uint itemIndex)
	{
		if (_bonusProgress == null)
		{
			return;
		}
		_bonusProgress.StartJumpAnimation(itemIndex);
	}

	/**
	 * アイコンのジャンプアニメーションを終了する
	 * @params itemIndex	目標アイテムの配列番号を渡す
	 **/
	public void StopJumpAnimation(uint itemIndex)
	{
		if (_bonusProgress == null)
		{
			return;
		}
		_bonusProgress.StopJumpAnimation(itemIndex);
	}

	/**
   * アイテム受け取り演出終了
   **/
	public void EndGetItemAnimation(uint itemIndex)
	{
		if (_bonusProgress == null)
		{
			return;
		}
		_bonusProgress.EndGetItemAnimation(itemIndex);
	}

	/**
   * Widgetにアンカーを設置する
   **/
	private void SetupAnchorWidgetContainer(Transform anchorTransform, UIWidget anchorWidgetContainer)
	{
		UIAnchorEx anchor = anchorTransform.GetComponent<UIAnchorEx>();
		// Transforms without a UIAnchorEx are left untouched.
		if (anchor == null)
		{
			return;
		}

		anchor.widgetContainer = anchorWidgetContainer;
		// ForceUpdate is called right after the container is assigned.
		anchor.ForceUpdate();
	}

	/**
   * 受け取れるアイテム一覧情報
   * @params loginRewards ログインボーナスデータ
   **/
	private void InitializeProgress(UserContLoginRewardData loginRewards, uint maxDays)
	{
		//すでにあれば削除
		if (_bonusProgress != null)
		{
			// A previous progress object is destroyed so repeated Initialize calls do not stack
			// copies.
			Destroy(_bonusProgress.gameObject);
			_bonusProgress = null;
		}

		GameObject obj = NGUIUtils.Instantiate(
			progressPrefab,
			progressAnchor,
			null
			);
		_bonusProgress = obj.GetComponent<LoginBonusProgress>();
		// maxDays arrives unchanged from the screen's highest reward key.
		_bonusProgress.Initialize(loginRewards, maxDays);
	}

	//コールバックメソッドデリゲートの宣言
	public delegate void OnDidCreateHandler();
}

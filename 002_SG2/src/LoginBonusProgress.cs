/*
 * Builds one progress unit per day, from day 0 to maxDays, lays them out in two rows, and passes
 * animation requests to the unit at a given index. Initialize must run before the forwarding
 * methods. Until then, and for any index past the last unit, they do nothing, and GetItemWorldPos
 * returns Vector3.zero.
 */
using System;
using UnityEngine;

public class LoginBonusProgress : MonoConstructable {
	//生成用プレハブ
	public GameObject progressUnitPrefab;

	//	初期化生成したユニットもどき
	private LoginBonusProgressUnit[] progressUnits;

	//ユーニットの間隔
	public float unitOffsetX = -243f;
	public float lineOffset = 200f;

	// コンストラクト
	protected override bool OnConstruct()
	{
		return true;
	}

	public void Initialize(SG2.UserContLoginRewardData loginRewards, uint maxDays) {
		// Destroys the units from any earlier call, so re-initializing does not stack duplicates.
		Release();

		// Day 0 also gets a unit, so maxDays 7 gives 8 units with indices 0 to 7.
		var unitNum = maxDays + 1;
		progressUnits = new LoginBonusProgressUnit[unitNum];

		var arrayLastIndex = unitNum - 1;
		for (var currentIndex = (int)arrayLastIndex; currentIndex >= 0; currentIndex--) {
			//ユニットもどきを生成
			var go = NGUIUtils.Instantiate(this.progressUnitPrefab, this.transform, null);
			go.name = string.Format("{0}_{1}", this.progressUnitPrefab.name, currentIndex);

			var day = (uint)currentIndex;
			var isLast = (currentIndex == arrayLastIndex);

			// Day 0 never receives rewards, and days missing from the dictionary get null, which
			// leaves the unit without an icon.
			var progressUnit = go.GetComponent<LoginBonusProgressUnit>();
			//ボーナス設定
			if (day > 0 && loginRewards.rewards.ContainsKey(day)) {
				progressUnit.Initialize(loginRewards.rewards[day], day, isLast);
			} else {
				progressUnit.Initialize(null, day, isLast);
			}

			//localPositionを調整
			var localPosition = progressUnit.transform.localPosition;
			// x is unitOffsetX times the index. From index 6 the row wraps: x shifts back by five
			// offsets and y drops by lineOffset. With the defaults, index 3 sits at -729, and
			// index 6 sits at -1458 + 1215 = -243, the same x as index 1 but one line lower.
			localPosition.x = this.unitOffsetX * currentIndex;
			if (currentIndex >= 6) {
					localPosition.x -= this.unitOffsetX * 5;
					localPosition.y -= this.lineOffset;
			}
			progressUnit.transform.localPosition = localPosition;

			progressUnits[currentIndex] = progressUnit;
		}
	}

	//	指定した日数ユニットのボーナス表示位置を取得
    public Vector3 GetItemWorldPos(uint itemIndex) {
		// An invalid index returns Vector3.zero, which callers cannot tell apart from a real
		// position at the origin.
		if (!IsValidIndex(itemIndex)) {
			return Vector3.zero;
		}

		return progressUnits[itemIndex].GetItemWorldPos();
	}

	//	指定した日数ユニットのボーナス獲得演出
    public void PlayMotionGetItem(uint itemIndex, float delay) {
		if (!IsValidIndex(itemIndex)) {
			return;
		}

		progressUnits[itemIndex].PlayMotionGetItem(delay);
	}

	/*
	 * IconInitAnimation　－　アイコンの演出（出現演出）
	 */
    public void IconInitAnimation(UInt32 itemIndex, UInt32 curDays, Action callBack) {
		if (!IsValidIndex(itemIndex)) {
			return;
		}

		progressUnits[itemIndex].IconInitAnimation(itemIndex, curDays, callBack);
	}

	/*
	 * StartJumpAnimation　－　アイコンの演出（出現後ループ演出）
	 */
    public void StartJumpAnimation(uint itemIndex) {
		if (!IsValidIndex(itemIndex)) {
			return;
		}

		progressUnits[itemIndex].StartJumpAnimation();
	}

	/*
	 * StopJumpAnimation　－　アイコンの演出（出現後ループ演出）
	 */
    public void StopJumpAnimation(uint itemIndex) {
		if (!IsValidIndex(itemIndex)) {
			return;
		}

		progressUnits[itemIndex].StopJumpAnimation();
	}

	//	ボーナス獲得アニメーション（演出終了時非表示にする）
	public void EndGetItemAnimation(uint itemIndex) {
		if (!IsValidIndex(itemIndex)) {
			return;
		}

		progressUnits[itemIndex].EndGetItemAnimation();
	}

	//	インデックスの範囲内か
	private Boolean IsValidIndex(uint itemIndex) {
		// A null array counts as invalid, which covers calls made before Initialize or after
		// Release.
		if (this.progressUnits == null || itemIndex >= this.progressUnits.Length) {
			return false;
		}

		return true;
	}

	// 生成したもどきを開放
	private void Release()
	{
		// Destroys each unit's GameObject, then drops the array.
		if (progressUnits == null) return;

		for (int i=0; i<progressUnits.Length; ++i)
		{
			if (progressUnits[i] != null && progressUnits[i].gameObject != null)
			{
				UnityEngine.Object.Destroy(progressUnits[i].gameObject);
				progressUnits[i] = null;
			}
		}
		this.progressUnits = null;
	}
}

/*
 * Drives one row of a download-sync list, which holds a gauge, a percent label and a ready marker
 * for one player. SetMyPlayerOrMember must run first: it shows one of the two gauges, caches that
 * gauge's fill sprite and enables the per-frame Update. For the local player, UpdateMyDownload
 * sums the counts in a download-state map into the clamped properties. Update then redraws the
 * gauge only when a counter changed, and samples the transfer rate into a small ring buffer. Any
 * row can also be set directly through UpdateProgress with a ready-made percent.
 */
using System;
using Holoville.HOTween;
using UnityEngine;
using SG2;
[AddComponentMenu("Scripts/UI/Base/MatchingSyncDownloadListContents")]
public class MatchingSyncDownloadListContents : UISimpleGridCell
{
	/// <summary>エントリ情報</summary>
	protected struct ProgressSample
	{
		/// <summary>取得完了時刻</summary>
		public DateTime time;
		/// <summary>経過時間</summary>
		public uint diff;
		/// <summary>ダウンロード量差分</summary>
		public int deltaBytes;
	}

	/// <summary>速度計算用エントリ</summary>
	protected ProgressSample[] _progressSamples;
	/// <summary>エントリ数</summary>
	protected int _progressSampleCount;
	/// <summary>直近に取得したダウンロード量</summary>
	protected int _lastProgressDeltaBytes;
	/// <summary>更新可能か</summary>
	protected bool _updateReady = false;
	/// <summary>ダウンロード済みバイト数</summary>
	protected int _currentBytes = 0;
	/// <summary>ダウンロード対象バイト数</summary>
	protected int _totalBytes = 0;
	/// <summary>ダウンロード済みファイル数</summary>
	protected int _currentFiles = 0;
	/// <summary>ダウンロード対象ファイル数</summary>
	protected int _totalFiles = 0;
	public GameObject myGauge;
	public GameObject memberGauge;
	protected bool isMy = false;
	protected UISprite gaugeSprite;
	public GameObject readyOk;
	public UISysFontLabel percentLabel;
	public int beforePercent = 0;
	public int CurrentBytes
	{
		get { return _currentBytes; }
		set {
			if (_currentBytes != value) {
				// 取得差分を計算
				_lastProgressDeltaBytes += value - _currentBytes;
				// The delta uses the unclamped value, but the stored count is clamped against the
				// current _totalBytes, so a value above the total set so far is stored as that
				// total.
				_currentBytes = Mathf.Clamp(value, 0, _totalBytes);
			}
		}
	}
	public int TotalBytes
	{
		get { return _totalBytes; }
		set {
			if (_totalBytes != value) {
				_totalBytes = Mathf.Max(0, value);
			}
		}
	}
	public int CurrentFiles
	{
		get { return _currentFiles; }
		set {
			if (_currentFiles != value) {
				_currentFiles = Mathf.Clamp(value, 0, _totalFiles);
			}
		}
	}
	public int TotalFiles
	{
		get { return _totalFiles; }
		set {
			if (_totalFiles != value) {
				_totalFiles = Mathf.Max(0, value);
			}
		}
	}
	/// <summary>
	/// These -1 sentinels can never equal a property value, since every property is clamped to at
	/// least 0, so the first UpdateBytes call always redraws.
	/// </summary>
	protected int _lastPercent = -1;
	protected int _lastCurrentBytes = -1;
	protected int _lastTotalBytes = -1;
	protected int _lastCurrentFiles = -1;
	protected int _lastTotalFiles = -1;
	protected bool _calculateTimeRemaining = true;
	public bool CalculateTimeRemaining
	{
		get { return _calculateTimeRemaining; }
		set { _calculateTimeRemaining = value; }
	}
	public int Percent
	{
		// When no bytes are done, the result is 100 only if the total is also 0 (nothing to
		// download) and 0 otherwise.
		get {
			if (_currentBytes == 0) {
				if (_currentBytes == _totalBytes) {
					return 100;
				}
				return 0;
			}
			// Integer division truncates before rounding: 512 of 1024 bytes gives 51200 / 1024 =
			// 50. The long cast keeps the product from overflowing int once the current count
			// passes about 21 million bytes.
			return Mathf.RoundToInt((long)_currentBytes * 100 / _totalBytes);
		}
	}
	/// <summary>
	/// Must be called before Update does anything, because it caches gaugeSprite, which
	/// UpdateProgress and UpdateBytes write to.
	/// </summary>
	public void SetMyPlayerOrMember(bool isMy)
	{
		this.isMy = isMy;
		myGauge.SetActive(this.isMy);
		memberGauge.SetActive(!this.isMy);
		UISprite gaugeBg;
		if (isMy) {
			gaugeSprite = myGauge.transform.FindChild("Gauge/fg").GetComponent<UISprite>();
			gaugeBg = myGauge.transform.FindChild("Gauge/bg").GetComponent<UISprite>();
		} else {
			gaugeSprite = memberGauge.transform.FindChild("Gauge/fg").GetComponent<UISprite>();
			gaugeBg = memberGauge.transform.FindChild("Gauge/bg").GetComponent<UISprite>();
		}

		// The percent label is anchored to the chosen gauge's background so it sits on whichever
		// gauge is visible.
		UIAnchorEx uiAnchorEX = percentLabel.GetComponent<UIAnchorEx>();
		uiAnchorEX.widgetContainer = gaugeBg;

		_updateReady = true;
	}

	public string numberSpriteName = "{0}p_small";
	/// <summary>
	/// The number fills the numberSpriteName pattern, so 2 gives "2p_small". The children looked up
	/// must be named Name and Namber.
	/// </summary>
	public void SetPlayerName(string name, int number)
	{
		UISysFontLabel label = transform.FindChild("Name").GetComponent<UISysFontLabel>();
		label.Text = name;
		UISprite numberSprite = transform.FindChild("Namber").GetComponent<UISprite>();
		numberSprite.spriteName = string.Format(numberSpriteName, number);
	}
	
	/// <summary>
	/// Maps 0..100 to a 0..1 fill, so 45 gives 0.45; zero or negative input gives an empty gauge,
	/// while the label still shows the raw value.
	/// </summary>
	public void UpdateProgress(int progress)
	{
		float percent = 0f;
		if (progress > 0) {
			percent = (float)progress / 100f;
		}
		gaugeSprite.fillAmount = percent;
		gaugeSprite.Update();
		percentLabel.Text = progress.ToString() + "%";
	}
	public const uint MIN_REFRESH_DELTA = 1000;
	/// <summary>
	/// Only the local player's row computes its own progress; other rows change only through
	/// UpdateProgress.
	/// </summary>
	protected void Update()
	{
		if (_updateReady) {
			if (isMy) {
				UpdateBytes();
				UpdateTimeRemaining();
			}
		}
	}
	/// <summary>
	/// Redraws only when a file or byte counter differs from the values seen at the last redraw,
	/// then remembers the new values.
	/// </summary>
	protected void UpdateBytes()
	{
		if (_currentFiles != _lastCurrentFiles ||
			_totalFiles != _lastTotalFiles ||
			_currentBytes != _lastCurrentBytes ||
			_totalBytes != _lastTotalBytes) {

			_lastCurrentFiles = _currentFiles;
			_lastTotalFiles = _totalFiles;
			_lastCurrentBytes = _currentBytes;
			_lastTotalBytes = _totalBytes;

			if (_totalBytes >= _currentBytes && isMy) {
				gaugeSprite.fillAmount = Percent / 100f;
				percentLabel.Text = Percent.ToString() + "%";
				UpdatePercent(Mathf.Clamp(Percent, 0, 100));
			}
			else {
				gaugeSprite.fillAmount = 0;
			}
		}
	}
	protected const float MAX_PROGRESS_FILL_AMOUNT = 1f;
	protected void UpdatePercent(int percent)
	{
		if (_lastPercent == percent) {
			return;
		}
		_lastPercent = percent;
	}
	/// <summary>
	/// The first call only seeds slot 0 and clears the pending byte delta. Later calls store a
	/// sample only once at least MIN_REFRESH_DELTA milliseconds have passed since the last stored
	/// one.
	/// </summary>
	protected void UpdateTimeRemaining()
	{
		DateTime now = DateTime.UtcNow;

		// 初回は記録するだけ
		if (_progressSamples == null) {
			// エントリを生成
			_progressSamples = new ProgressSample[5];
			// 初期設定
			_progressSamples[0].time = now;
			_progressSamples[0].diff = 0;
			_progressSamples[0].deltaBytes = 0;
			_progressSampleCount = 1;
			_lastProgressSampleIndex = 0;
			_lastProgressDeltaBytes = 0;
			
			return;
		}
		
		// 経過時間
		TimeSpan elapse = now - _progressSamples[_lastProgressSampleIndex].time;
		uint diff = (uint)elapse.TotalMilliseconds;
		// 一定間隔以下の更新はサンプリングしない
		if (diff < MIN_REFRESH_DELTA) {
			return;
		}
		
		// 次のエントリ
		_lastProgressSampleIndex = (_lastProgressSampleIndex + 1) % _progressSamples.Length;
		
		// エントリ更新
		_progressSamples[_lastProgressSampleIndex].time = now;
		// The write index has just advanced modulo the array length, so with five slots index 4
		// wraps to 0 and the oldest sample is overwritten.
		_progressSamples[_lastProgressSampleIndex].diff = diff;
		// Stores the bytes accumulated by the CurrentBytes setter since the previous sample.
		_progressSamples[_lastProgressSampleIndex].deltaBytes = _lastProgressDeltaBytes;
		
		// 差分を初期化
		_lastProgressDeltaBytes = 0;
		
		// エントリ数を更新
		if (_progressSampleCount < _progressSamples.Length) {
			_progressSampleCount++;
		}
	}

	protected int _lastProgressSampleIndex = 0;

	/// <summary>
	/// Unity's integer Random.Range excludes the upper bound, so this returns 3, 4, 5 or 6.
	/// </summary>
	protected uint GetNextBlinkIndex()
	{
		//次に直ぐ瞬きをする要素を選ぶ
		return ((uint)UnityEngine.Random.Range(3, 7));
	}

	/// <summary>
	/// A file counts as done by its isDone flag, while TotalFiles is the number of map entries.
	/// After the totals are set, Update runs at once so the gauge reflects them within this call.
	/// </summary>
	public void UpdateMyDownload(ScreenController.ResourceMapDownloadState downloadState)
	{
		int currentBytes = 0;
		int totalBytes = 0;
		int currentFile = 0;
		foreach (ScreenController.ResourceDownloadState resourceState in downloadState.Values) {
			currentBytes += (int)resourceState.downloadedBytes;
			totalBytes += (int)resourceState.totalBytes;
			if (resourceState.isDone) {
				currentFile++;
			}
		}
		CurrentFiles = currentFile;
		TotalFiles = downloadState.Count;
		CurrentBytes = currentBytes;
		TotalBytes = totalBytes;
		Update();
	}

	public void CompleteDownloaded()
	{
		readyOk.SetActive(true);
	}
	/// <summary>
	/// True at 100%, which also holds when both byte counts are zero.
	/// </summary>
	public bool CheckDownLoadCompleted()
	{
		if(Percent == 100) 
		{
			return true;
		}
		else
		{
			return false;
		}
	}

}

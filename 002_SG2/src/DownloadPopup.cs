/*
 * A full-screen download progress popup. Totals should be set before current counts, because the
 * current setters clamp to whatever totals are held at that moment. After Setup, each Update
 * redraws the bar and percent text whenever a counter has changed. It also estimates the time
 * remaining from a five-slot ring of throughput samples taken at least a second apart. The
 * estimate appears in a balloon only when it is between zero and the hour limit. The labels also
 * dim to half alpha for one frame in every three to six frames.
 */
using System;

public class DownloadPopup : SimpleMessageWithDetailPopup
{
    /// <summary>
    /// The minimum gap between samples, in milliseconds.
    /// </summary>
    public const uint MIN_REFRESH_DELTA = 1000;
    /// <summary>
    /// Compared with GetTimeRemaining's result in seconds; an estimate at or above this hides the
    /// balloon.
    /// </summary>
    public const int MAX_REMAINING_TIME = 3600; //1 hour
    protected const float MAX_PROGRESS_FILL_AMOUNT = 1.0f;
    
    public UIWidget loadingLabel;
    public UIWidget percentLabel;
    public I18n.LocalizableBase localizedTime;
    public I18n.LocalizableBase localizedProgressCounter;
    
    public UISprite progressBar;
    
    public UnityEngine.GameObject balloon;
    
    /// <summary>
    /// diff holds the milliseconds since the previous sample, and deltaBytes the byte change
    /// reported in that interval.
    /// </summary>
    protected struct ProgressSample
    {
        public DateTime time;
        public uint diff;
        public int deltaBytes;
    }
    
    protected uint _nextBlinkIndex = 0;
    protected uint _blinkCount = 0;
    
    protected ProgressSample[] _progressSamples = null;
    protected int _progressSampleCount = 0;
    protected int _lastProgressSampleIndex = 0;
    /// <summary>
    /// Accumulates the byte change between samples and is cleared each time a sample is stored.
    /// </summary>
    protected int _lastProgressDeltaBytes = 0;
    /// <summary>
    /// These start at -1 so the first UpdateBytes sees a change and draws, even at zero progress.
    /// </summary>
    protected int _lastPercent = -1;
    protected int _lastCurrentBytes = -1;
    protected int _lastTotalBytes = -1;
    protected int _lastCurrentFiles = -1;
    protected int _lastTotalFiles = -1;
    /// <summary>
    /// Update skips byte and time work until Setup sets this.
    /// </summary>
    protected bool _updateReady = false;
    protected bool _calculateTimeRemaining = true;
    protected object[] _progressCounterParams = null;
    
    protected int _currentBytes = 0;
    public int CurrentBytes
    {
        get { return _currentBytes; }
        set
        {
            if (_currentBytes != value)
            {
                // The delta uses the value before clamping: with a total of 100 and a current of
                // 90, setting 120 adds 30 to the delta but stores 100.
                _lastProgressDeltaBytes += value - _currentBytes;
                _currentBytes = UnityEngine.Mathf.Clamp(value, 0, _totalBytes);
            }
        }
    }
    
    protected int _totalBytes = 0;
    public int TotalBytes
    {
        get { return _totalBytes; }
        set
        {
            if (_totalBytes != value)
            {
                _totalBytes = UnityEngine.Mathf.Max(0, value);
            }
        }
    }
    
    protected int _currentFiles = 0;
    public int CurrentFiles
    {
        get { return _currentFiles; }
        set
        {
            if (_currentFiles != value)
            {
                _currentFiles = UnityEngine.Mathf.Clamp(value, 0, _totalFiles);
            }
        }
    }
    
    protected int _totalFiles = 0;
    public int TotalFiles
    {
        get { return _totalFiles; }
        set
        {
            if (_totalFiles != value)
            {
                _totalFiles = UnityEngine.Mathf.Max(0, value);
            }
        }
    }
    
    public bool CalculateTimeRemaining
    {
        get { return _calculateTimeRemaining; }
        set { _calculateTimeRemaining = value; }
    }
    
    public override bool IsFullScreen
    {
        get { return true; }
    }
    
    /// <summary>
    /// Runs one Update straight away, so the display matches the counters and the sample ring is
    /// seeded now.
    /// </summary>
    public void Setup()
    {
        _updateReady = true;
        Update();
    }
    
    public void Update()
    {
        if (_updateReady)
        {
            UpdateBytes();
            UpdateTimeRemaining ();
        }
        
        // Blinks when the counter reaches a random index from 3 to 6. With index 3 the labels are
        // dimmed on every third frame.
        if (_blinkCount >= _nextBlinkIndex)
        {
            percentLabel.alpha = 0.5f;
            loadingLabel.alpha = 0.5f;
            
            _blinkCount = 0;
            _nextBlinkIndex = GetNextBlinkIndex();
        }
        else
        {
            percentLabel.alpha = 1.0f;
            loadingLabel.alpha = 1.0f;
        }
        
        _blinkCount ++;
    }
    
    protected uint GetNextBlinkIndex()
    {
        return (uint)UnityEngine.Random.Range(3, 7);
    }
    
    protected override void CloseAnimation()
    {
        ScalePanel(1.2f, 0, fadeOutTime, OnPanelDidScaleDown);
    }
    
    /// <summary>
    /// The first call creates the ring with a zero sample in slot 0 and clears the delta, so bytes
    /// counted before this point are ignored. After that, a sample is stored only once 1000 ms have
    /// passed since the newest one, and bytes keep accumulating across the skipped frames.
    /// </summary>
    protected void UpdateTimeRemaining()
    {
        DateTime now = DateTime.UtcNow;
        
        if (_progressSamples == null)
        {
            _progressSamples = new ProgressSample[5];
            _progressSamples[0].time = now;
            _progressSamples[0].diff = 0;
            _progressSamples[0].deltaBytes = 0;
            _progressSampleCount = 1;
            
            _lastProgressSampleIndex = 0;
            _lastProgressDeltaBytes = 0;
            UpdateTimeRemainingLabel();
            return;
        }
        
        TimeSpan span = now - _progressSamples [_lastProgressSampleIndex].time;
        uint diff = (uint)span.TotalMilliseconds;
        
        if (diff < MIN_REFRESH_DELTA)
        {
            return;
        }
        
        // Advances around the five slots, overwriting the oldest once the ring is full; the count
        // stops growing at five.
        _lastProgressSampleIndex = (_lastProgressSampleIndex + 1) % _progressSamples.Length;
        _progressSamples[_lastProgressSampleIndex].time = now;
        _progressSamples[_lastProgressSampleIndex].diff = diff;
        _progressSamples[_lastProgressSampleIndex].deltaBytes = _lastProgressDeltaBytes;
        
        _lastProgressDeltaBytes = 0;
        
        if (_progressSampleCount < _progressSamples.Length)
        {
            _progressSampleCount ++;
        }
        
        UpdateTimeRemainingLabel();
    }
    
    /// <summary>
    /// Sums _progressSampleCount consecutive slots, starting one before the newest index and
    /// wrapping around the ring.
    /// </summary>
    protected uint GetTimeRemaining()
    {
        uint totalDiff = 0;
        int totalDeltaBytes = 0;
        int index = _lastProgressSampleIndex - 1;
        
        if (index < 0)
        {
            index = _progressSampleCount - 1;
        }
        
        for (int i = 0; i < _progressSampleCount; i ++)
        {
            totalDiff += _progressSamples[index].diff;
            totalDeltaBytes += _progressSamples[index].deltaBytes;
            index = (index + 1) % _progressSamples.Length;
        }
        
        uint timeRemaining = 0;
        
        if (totalDiff > 0 && totalDeltaBytes > 0)
        {
            // 500,000 bytes over 2,000 ms is 250,000 bytes per second, so 1,000,000 bytes left
            // gives 4 seconds. The result is 0 when no time or no positive byte count was summed.
            float f = (TotalBytes - CurrentBytes) / (1000f * totalDeltaBytes / (float)totalDiff);
            timeRemaining = (uint)UnityEngine.Mathf.Max(UnityEngine.Mathf.CeilToInt(f), 0);
        }
        
        return timeRemaining;
    }
    
    protected void UpdateTimeRemainingLabel()
    {
        if (!_calculateTimeRemaining)
        {
            if (balloon.activeSelf)
            {
                NGUIUtils.SetActiveDownwards(balloon, false);
            }
            return;
        }
        
        uint timeRemaining = GetTimeRemaining();
        
        // Since the value is unsigned, the first test only catches 0, meaning no usable estimate.
        if (timeRemaining <= 0 || timeRemaining >= MAX_REMAINING_TIME)
        {
            if (balloon.activeSelf)
            {
                NGUIUtils.SetActiveDownwards(balloon, false);
            }
            return;
        }
        
        if (!balloon.activeSelf)
        {
            NGUIUtils.SetActiveDownwards(balloon, true);
        }
        
        TimeUtils.RelativeTime rt = TimeUtils.RelativeTimeFromNow(timeRemaining);
        
        // Picks the format key from the relative time's unit and passes the count as the only
        // parameter.
        localizedTime.I18nKey = "popup.detail.download.time_remaining_format." + rt.timeKey;
        
        // The parameter array is allocated once and reused on later updates.
        if (localizedTime.I18nParameters == null)
        {
            localizedTime.I18nParameters = new string[1];
        }
        
        localizedTime.I18nParameters[0] = rt.time.ToString();
        localizedTime.UpdateTranslation();
    }
    
    /// <summary>
    /// Skips re-translating when the rounded percent has not changed, and reuses one parameter
    /// array.
    /// </summary>
    protected void UpdatePercent(int percent)
    {
        if (_lastPercent == percent)
        {
            return;
        }
        
        _lastPercent = percent;
        
        if (_progressCounterParams == null)
        {
            _progressCounterParams = new object[1];
        }
        
        _progressCounterParams[0] = percent;
        localizedProgressCounter.I18nParameters = _progressCounterParams;
        localizedProgressCounter.UpdateTranslation();
    }
    
    /// <summary>
    /// Compares all four counters with the last drawn snapshot; if none changed, nothing is
    /// redrawn.
    /// </summary>
    protected void UpdateBytes()
    {
        if (_currentFiles != _lastCurrentFiles ||
            _totalFiles != _lastTotalFiles   ||
            _currentBytes != _lastCurrentBytes ||
            _totalBytes != _lastTotalBytes)
        {
            _lastCurrentFiles = _currentFiles;
            _lastTotalFiles = _totalFiles;
            _lastCurrentBytes = _currentBytes;
            _lastTotalBytes = _totalBytes;
            
            if (_totalBytes > 0)
            {
                progressBar.fillAmount = MAX_PROGRESS_FILL_AMOUNT * ((float)_currentBytes / (float)_totalBytes);
                // Multiplying as a long avoids int overflow for totals above about 21.4 million
                // bytes. Integer division truncates first, so 999 of 1000 shows 99.
                int percent = UnityEngine.Mathf.RoundToInt((float)((long)_currentBytes * 100 / _totalBytes));
                UpdatePercent(UnityEngine.Mathf.Clamp(percent, 0, 100));
            }
            else
            {
                // With a zero total the bar empties, but the percent text keeps its previous
                // value.
                progressBar.fillAmount = 0;
            }
        }
    }
}

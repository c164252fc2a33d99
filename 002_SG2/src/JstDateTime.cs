/*
 * Wraps a DateTime that both the constructor and the Date setter pass through ToLocalTime, so Date
 * holds device-local time; an Unspecified-kind input is treated as UTC.
 */
using System;

/// <summary>
/// 日本標準時クラス。
/// </summary>
public class JstDateTime {
    
    /// <summary>
	/// 日付と時間。
	/// </summary>
    private DateTime date;
    
    public JstDateTime(DateTime sourceDate) {
        date = sourceDate;
        
        date = date.ToLocalTime();
    }
    
    public DateTime Date
    {
        set
        {
            date = value;
            date = date.ToLocalTime();
        }
        
        get
        {
            return date;
        }
    }
}

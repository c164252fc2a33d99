/// <summary>
/// Text of the recent log for support mails: the tail of what SysLog has kept on disk.
/// </summary>
public class LogDump
{
	// Only the end of the log goes into the mail body, so the mail stays small.
	protected const int MAX_LENGTH = 16 * 1024;

	/// <summary>
	/// Returns null or empty when there is no log.
	/// </summary>
	public static string Capture()
	{
		string log = SysLog.CollectLog();
		if (string.IsNullOrEmpty(log) || log.Length <= MAX_LENGTH)
		{
			return log;
		}
		return log.Substring(log.Length - MAX_LENGTH);
	}
}

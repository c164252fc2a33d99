/// <summary>
/// Constants shared across screens.
/// </summary>
public static class CommonDefine
{
	// System.DayOfWeek counts Sunday 0 to Saturday 6.
	public const int DAY_OF_WEEK_NUM = 7;
}

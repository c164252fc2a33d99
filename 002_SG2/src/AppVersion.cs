/// <summary>
/// Formats version text. GetString puts its last argument fourth, giving 2.0.0.9.build8.carnival,
/// and GetShortString gives 2.0.0.
/// </summary>
public class AppVersion
{
	public const uint MAJOR = 2u;

	public const uint MINOR = 0u;

	public const uint PATCH = 0u;

	public static string GetString()
	{
		return string.Format("{0}.{1}.{2}.{5}.build{3}.{4}", 2u, 0u, 0u, 8u, "carnival", 9u);
	}

	public static string GetShortString()
	{
		return string.Format("{0}.{1}.{2}", 2u, 0u, 0u);
	}

	public static string GetExtensionString()
	{
		return string.Format("build{0}.{1}", 8u, "carnival");
	}
}

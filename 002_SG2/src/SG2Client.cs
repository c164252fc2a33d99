/// <summary>
/// Makes SG2.Client available as a global class, adding no behavior.
/// </summary>
public class SG2Client : SG2.Client
{
	public SG2Client() : base()
	{
	}
}

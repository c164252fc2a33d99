/// <summary>
/// Holds three turn counters for battle progress.
/// </summary>
public class RoomBattleProgressData
{
	public int pTrn;

	public int eTrn;

	public int nTrn;
}

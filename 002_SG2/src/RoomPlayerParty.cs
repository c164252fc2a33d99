/// <summary>
/// Holds a player's party as parallel four-slot arrays, plus the leader skill texts.
/// </summary>
public class RoomPlayerParty
{
	public string[] ucid;

	public int[] cid;

	public int[] slv;

	public int[] plv;

	public string lsn = string.Empty;

	public string lse = string.Empty;
}

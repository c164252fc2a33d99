/// <summary>
/// Holds one party slot from a room's "partyInfo" JSON, with blank strings and zeros for an empty
/// slot.
/// </summary>
public class RoomParty
{
	public int rank;

	public string uid = string.Empty;

	public string ucid = string.Empty;

	public int cid;

	public int slv;

	public int plv;

	public string lsn = string.Empty;

	public string lse = string.Empty;
}

/// <summary>
/// Holds the identity and party of the player that LobbyManager connects. _ConnectLobby publishes
/// these fields as player custom properties under the KEY constants. The constructor leaves
/// multiPlayState, photonPlayer and executedTurn at their defaults.
/// </summary>
public class SyncMatchingUserinfo
{
	public const string KEY_USER_ID = "userId";

	public const string KEY_USER_NAME = "userName";

	public const string KEY_USER_RANK = "rank";

	public const string KEY_PARTY_IDX = "partyIdx";

	public const string KEY_MULTI_PLAY_STATE = "multiPlayState";

	public const string KEY_MY_PARTY_INFO_JSON = "myPartyInfo";

	public const string KEY_EXECUTE_TURN = "executeTurn";

	public string userId;

	public string userName;

	public int rank;

	public int partyIndex;

	public string myPartyInfoJson;

	public int multiPlayState;

	public PhotonPlayer photonPlayer;

	public int executedTurn;

	public SyncMatchingUserinfo(string user_id, string user_name, int user_rank, int party_idx, string my_party_info_json)
	{
		this.userId = user_id;
		this.userName = user_name;
		this.rank = user_rank;
		this.partyIndex = party_idx;
		this.myPartyInfoJson = my_party_info_json;
	}
}

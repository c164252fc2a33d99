/// <summary>
/// Summarises one joinable room from the lobby list. _SearchRooms fills it from the room's
/// properties and from the owner and leader data in party slot 0.
/// </summary>
public class SearchedRoomData
{
	public string name;

	public string ownerUserId;

	public string ownerNickName;

	public int ownerRank;

	public string leaderUserCharacterId;

	public int leaderCharacterId;

	public int leaderLevel;

	public int leaderSkillLevel;

	public string comment;

	public int playerCount;

	public int maxPlayer;

	public int dungeonId;

	public int questId;
}

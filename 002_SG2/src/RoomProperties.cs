/// <summary>
/// Holds the settings for a new room; LobbyManager.CreateRoom copies its fields into the room's
/// custom properties under the KEY constants. The constructor starts status at MATHING and
/// subReaderIdx at 1, which CreateRoom publishes under "subleader". Of the copied keys, "comment",
/// "dungeonEventId" and "subleader" are left out of the lobby-visible list. The ownerName field is
/// not what CreateRoom publishes, since that method takes the owner name from the connected user
/// instead.
/// </summary>
public class RoomProperties
{
	public enum Status
	{
		MATHING,
		QUEST,
		RESULT
	}

	public const string KEY_MATCHING_MODE = "matchingMode";

	public const string KEY_COMMENT = "comment";

	public const string KEY_DUNGEON_ID = "dungeonId";

	public const string KEY_DUNGEON_EVENT_ID = "dungeonEventId";

	public const string KEY_QUEST_ID = "questId";

	public const string KEY_PASSWORD = "password";

	public const string KEY_ENABLE_QUICK_MATCH = "enableQuickMatch";

	public const string KEY_STATUS = "status";

	public const string KEY_OWNER_NAME = "ownerName";

	public const string KEY_PARTY_INFO_JSON = "partyInfo";

	public const string KEY_BATTLE_PROGRESS_JSON = "battleProgress";

	public const string KEY_SUBLEADER_IDX = "subleader";

	public string roomName;

	public LobbyManager.MatchingMode matchingMode;

	public RoomProperties.Status status;

	public string comment;

	public int dungeonId;

	public int dungeonEventId;

	public int questId;

	public string password;

	public bool enableQuickMatch;

	public string ownerName;

	public string roomPartyJson;

	public int subReaderIdx;

	private RoomBattleProgressData battleProgressData;

	public RoomProperties(string room_name, LobbyManager.MatchingMode matching_mode, string room_comment, int dungeon_id, int dungeon_event_id, int quest_id, string room_password, bool enable_quick_match, string room_party_json)
	{
		this.roomName = room_name;
		this.matchingMode = matching_mode;
		this.comment = room_comment;
		this.dungeonId = dungeon_id;
		this.dungeonEventId = dungeon_event_id;
		this.questId = quest_id;
		this.password = room_password;
		this.roomPartyJson = room_party_json;
		this.enableQuickMatch = enable_quick_match;
		this.status = RoomProperties.Status.MATHING;
		this.subReaderIdx = 1;
	}
}

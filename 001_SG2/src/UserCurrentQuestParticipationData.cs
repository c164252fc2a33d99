/*
 * Protobuf record of the player's current quest participation. It holds a participation state, the
 * quest-start request and response, the helper profile, a battle snapshot, cleared achievements,
 * the play mode and multiplay room and player data. The parameterless constructor starts in the
 * Invalid state. The copy constructor carries identity and multiplay data over but drops battle
 * progress. IsValid and the outcome properties derive from the state together with the presence of
 * request and response.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
[ProtoContract]
public sealed class UserCurrentQuestParticipationData : IUserCurrentQuestParticipationData
{
	/// <summary>
	/// Starting in Invalid keeps IsValid false until a real state, request and response are all
	/// set. playMode, roomId, playerCategory and multiplaySubmitToken keep their type defaults.
	/// </summary>
	public UserCurrentQuestParticipationData() {
		state = UserCurrentQuestParticipationState.Invalid;
		request = null;
		response = null;
		helper = null;
		battleStateData = null;
		clearedAchievements = null;
		isMultiplayMasterOnly = false;
		multiplayUserIds = null;
		multiplayNicknames = null;
		multiplayUserRanks = null;
		multiplayCharacterIds = null;
		multiplayCharacterLevels = null;
		multiplayCharacterSkillLevels = null;
		multiplayUserCharacterIds = null;
	}

	/// <summary>
	/// If other is null, none of the parameterless constructor's assignments run, so every member
	/// keeps its type default. Otherwise request, response, helper and the multiplay arrays are
	/// shared references, so changing an array element shows in both objects.
	/// </summary>
	public UserCurrentQuestParticipationData(UserCurrentQuestParticipationData other) {
		if (other == null) { return; }
		state = other.state;
		request = other.request;
		response = other.response;
		helper = other.helper;
		playMode = other.playMode;
		multiplaySubmitToken = other.multiplaySubmitToken;
		isMultiplayMasterOnly = other.isMultiplayMasterOnly;
		multiplayUserIds = other.multiplayUserIds;
		multiplayNicknames = other.multiplayNicknames;
		multiplayUserRanks = other.multiplayUserRanks;
		multiplayCharacterIds = other.multiplayCharacterIds;
		multiplayCharacterLevels = other.multiplayCharacterLevels;
		multiplayCharacterSkillLevels = other.multiplayCharacterSkillLevels;
		playerCategory = other.playerCategory;
		roomId = other.roomId;
		multiplayUserCharacterIds = other.multiplayUserCharacterIds;
		// The battle snapshot and cleared achievements always start empty in the copy, even when
		// other has them.
		battleStateData = null;
		clearedAchievements = null;
	}

	[ProtoMember(1, IsRequired = false)]
	public UserCurrentQuestParticipationState state { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public UserQuestStartRequest request { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public UserQuestStartResponse response { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public UserPublicProfileData helper { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public UserCurrentQuestBattleStateData battleStateData { get; set; }

	[ProtoMember(6, IsRequired = false)]
	public List<uint> clearedAchievements { get; set; }

	[ProtoMember(7, IsRequired = false)]
	public QuestPlayMode playMode { get; set; }

	// マルチプレイ用データ
	// Multiplay Data
	[ProtoMember(8, IsRequired = false)]
	public string roomId { get; set; }
	[ProtoMember(9, IsRequired = false)]
	public string playerCategory { get; set; }
	[ProtoMember(10, IsRequired = false)]
	public uint multiplaySubmitToken { get; set; }
	[ProtoMember(11, IsRequired = false)]
	public bool isMultiplayMasterOnly { get; set; }
	/// <summary>
	/// Public fields rather than properties, still serialized as tags 12 to 18.
	/// </summary>
	[ProtoMember(12, IsRequired = false)]
	public string[] multiplayUserIds;
	[ProtoMember(13, IsRequired = false)]
	public string[] multiplayNicknames;
	[ProtoMember(14, IsRequired = false)]
	public uint[]   multiplayUserRanks;
	[ProtoMember(15, IsRequired = false)]
	public int[]    multiplayCharacterIds;
	[ProtoMember(16, IsRequired = false)]
	public int[]    multiplayCharacterLevels;
	[ProtoMember(17, IsRequired = false)]
	public int[]    multiplayCharacterSkillLevels;
	[ProtoMember(18, IsRequired = false)]
	public uint[]   multiplayUserCharacterIds;
	

	/// <summary>
	/// All three conditions must hold: a state other than Invalid alone is not enough without both
	/// the request and the response.
	/// </summary>
	public bool IsValid {
		get { return (request != null && response != null && state != UserCurrentQuestParticipationState.Invalid);}
	}
	/// <summary>
	/// Each outcome check requires IsValid first, so a state of Won with a null response still
	/// reads IsWon as false.
	/// </summary>
	public bool IsUndecided {
		get { return IsValid && state == UserCurrentQuestParticipationState.Undecided;}
	}
	public bool IsWon {
		get { return IsValid && state == UserCurrentQuestParticipationState.Won;}
	}
	public bool IsLost {
		get { return IsValid && state == UserCurrentQuestParticipationState.Lost;}
	}
}
}

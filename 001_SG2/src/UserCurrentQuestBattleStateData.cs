/*
 * Protobuf snapshot of a quest battle in progress. It holds the allies, enemies and pods with
 * their per-unit lists, plus the puzzle, progress and tutorial state, master data, the party and
 * deck in use with its index, a format version and battle achievement data. The nested State class
 * supplies the numeric values that progress state takes.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
[ProtoContract]
public sealed class UserCurrentQuestBattleStateData : IUserCurrentQuestBattleStateData
{
	/// <summary>
	/// A static value, not a protobuf member, and separate from the serialized version field, tag
	/// 13. The constructor does not copy it into that field, so a new instance reads version 0
	/// until the field is set.
	/// </summary>
	public static uint VERSION = 1;

	// Values of progressData.progressState: INIT until the battle starts.
	public static class State {
		public const uint INIT = 0;
		/// <summary>
		/// RUNNING and PROGRESS are plain uint constants, so comparisons against progressState are
		/// numeric.
		/// </summary>
		public const uint RUNNING = 1;
		public const uint PROGRESS = 2;
	}

	public UserCurrentQuestBattleStateData() {
	}

	[ProtoMember(1, IsRequired = false)]
	public UserQuestAlliesData alliesData { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public List<UserQuestAllyData> allyData { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public UserQuestEnemiesData enemiesData { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public List<UserQuestEnemyData> enemyData { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public List<UserQuestPodData> podData { get; set; }

	[ProtoMember(6, IsRequired = false)]
	public UserQuestPuzzleData puzzleData { get; set; }

	[ProtoMember(7, IsRequired = false)]
	public UserQuestProgressData progressData { get; set; }

	[ProtoMember(8, IsRequired = false)]
	public UserQuestTutorialData tutorialData { get; set; }

	[ProtoMember(9, IsRequired = false)]
	public MasterData masterData { get; set; }

	[ProtoMember(10, IsRequired = false)]
	public UserPartyData party { get; set; }

	[ProtoMember(11, IsRequired = false)]
	public UserDeckData deck { get; set; }

	/// <summary>
	/// Selects which party slot the stored party and deck came from.
	/// </summary>
	[ProtoMember(12, IsRequired = false)]
	public uint partyIndex { get; set; }

	[ProtoMember(13, IsRequired = false)]
	public uint version { get; set; }

	[ProtoMember(14, IsRequired = false)]
	public UserBattleAchievementData battleAchievementData { get; set; }
}
}

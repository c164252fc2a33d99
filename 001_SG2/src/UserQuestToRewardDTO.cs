using System.Collections.Generic;
using System;
using ProtoBuf;
using System.Text;
using UnityEngine;

namespace SG2
{
    [ProtoContract]
    public sealed class UserQuestEnemySkillStateDataMap : Dictionary<uint, UserQuestEnemySkillStateData>, IUserQuestEnemySkillStateDataMap
    {        
        /// <summary>
        /// Declared with new, so it replaces the base indexer only when the call site's static type
        /// is this class. Code that holds the object as Dictionary&lt;uint,
        /// UserQuestEnemySkillStateData&gt; or IDictionary still uses the base indexer, which
        /// throws KeyNotFoundException on a missing key.
        /// </summary>
        public new UserQuestEnemySkillStateData this[uint index]
        {
          get
          {
            // Checking ContainsKey first turns a lookup of an absent id into null instead of an
            // exception. For example, this[5] on a map holding only key 2 returns null. A key
            // stored with a null value also returns null, so callers cannot tell the two cases
            // apart and must null-check either way.
            if (!this.ContainsKey(index))
              return (UserQuestEnemySkillStateData) null;
            return base[index];
          }
          set
          {
            // Assignment adds the key if it is new and overwrites the value if it exists, so a
            // duplicate key never throws here as it would with Add.
            base[index] = value;
          }
        }

    }

    /// <summary>
    /// Holds per-enemy counters carried as a protobuf message. Every field is uint, so none can
    /// hold a negative value. Plain unchecked subtraction that goes below zero wraps around to a
    /// value near 4294967295 rather than stopping at 0.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestEnemyStateData
    {

        /// <summary>
        /// The ProtoMember number is the wire tag that identifies the field in the encoded bytes.
        /// It must stay unique within the class and keep its meaning for as long as data written
        /// with it is read. Renaming the C# field does not change the encoding; changing the number
        /// does.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public uint hitPoints = 0;

        /// <summary>
        /// IsRequired = false with a 0 initializer means a zero here matches protobuf-net's
        /// implicit default. Such a value may be left off the wire and comes back as 0 on read, so
        /// an explicit 0 and a never-set field look the same.
        /// </summary>
        [ProtoMember(2, IsRequired = false)]
        public uint maxHitPoints = 0;

        [ProtoMember(3, IsRequired = false)]
        public uint turnsLeft = 0;

        [ProtoMember(4, IsRequired = false)]
        public uint attackCount = 0;

        [ProtoMember(5, IsRequired = false)]
        public uint previousHitPoints = 0;

    }

    /// <summary>
    /// A one-field message. A buff whose skillType is 0 cannot be told apart on the wire from one
    /// whose field was never set.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestLeaderBuffState
    {

        [ProtoMember(1, IsRequired = false)]
        public uint skillType = 0;

    }

    /// <summary>
    /// Tags 1 and 2 carry the lose-specific payload. Tags 240 to 247 are an envelope block that
    /// each ITokenizedRequest class in this file repeats with the same numbers and types. Keeping
    /// payload tags low leaves room to add fields below 240 without colliding with that block.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestLoseRequest : ITokenizedRequest
    {

        [ProtoMember(1, IsRequired = false)]
        public uint questId { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public uint dungeonEventId { get; set; }

        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        [ProtoMember(243, IsRequired = false)]
        public uint platform { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint client { get; set; }

        [ProtoMember(245, IsRequired = false)]
        public ulong rtoken { get; set; }

        [ProtoMember(246, IsRequired = false)]
        public uint rcount { get; set; }

        [ProtoMember(247, IsRequired = false)]
        public uint otime { get; set; }

        /// <summary>
        /// Appends the two ids to the shared request text from LoggingUtils.RequestToString. For
        /// example, questId 12 and dungeonEventId 40 add ",questId=12,dungeonEventId=40".
        /// </summary>
        public string ToLogString()
        {
            return string.Format("{0},questId={1},dungeonEventId={2}",
                LoggingUtils.RequestToString(this), this.questId, this.dungeonEventId);
        }

    }

    /// <summary>
    /// Has a single payload field followed by tags 240 to 244, which every ITokenizedResponse class
    /// in this file repeats. In responses tag 243 is error, while in requests it is platform, so
    /// the same number carries different data depending on the message type.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestLoseResponse : ITokenizedResponse
    {

        [ProtoMember(1, IsRequired = false)]
        public UserQuestParticipationDataMap questParticipations { get; set; }

        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        [ProtoMember(243, IsRequired = false)]
        public string error { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint otime { get; set; }

        public string ToLogString()
        {
            // The participation map is logged through LoggingUtils.ObjectToString inside angle
            // brackets. The map's own ToLogString reports only how many entries it has, not their
            // cleared flags.
            return string.Format("{0},questParticipations=<{1}>",
                LoggingUtils.ResponseToString(this),
                LoggingUtils.ObjectToString(questParticipations));
        }

    }

    /// <summary>
    /// A per-quest record holding only a cleared flag. An entry present with isCleared false is
    /// distinct from a quest with no entry at all, which the map's indexer reports as null.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestParticipationData : IUserQuestParticipationData
    {

        [ProtoMember(1, IsRequired = false)]
        public bool isCleared { get; set; }

    }

    /// <summary>
    /// Uses the same null-on-missing indexer as the enemy skill map, with one
    /// UserQuestParticipationData per uint key. It also implements ILoggableObject, so it can
    /// describe itself in logs.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestParticipationDataMap : Dictionary<uint, UserQuestParticipationData>, ILoggableObject, IUserQuestParticipationDataMap
    {
        public new UserQuestParticipationData this[uint index]
        {
          get
          {
            if (!this.ContainsKey(index))
              return (UserQuestParticipationData) null;
            return base[index];
          }
          set
          {
            base[index] = value;
          }
        }

        /// <summary>
        /// Logs only the size, so a map with 3 entries yields "count=3" however many quests it
        /// holds.
        /// </summary>
        public string ToLogString()
        {
            return string.Format("count={0}", this.Count);
        }
    }

    [ProtoContract]
    public sealed class UserQuestPodData
    {

        /// <summary>
        /// Paired with rarityLevel below. rarityLevel starts at 0, and position has no initializer,
        /// so it holds its type's default until assigned or read from the wire.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public SerializedVector2 position;

        [ProtoMember(2, IsRequired = false)]
        public uint rarityLevel = 0;

    }

    /// <summary>
    /// Mixes counters and on/off switches in one snapshot. turn, battleCount and totalTurn are
    /// signed int, so they can carry negative values, while coin, pod and huntPoint are uint and
    /// cannot. All bool flags start false.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestProgressData
    {

        [ProtoMember(1, IsRequired = false)]
        public int turn = 0;

        [ProtoMember(2, IsRequired = false)]
        public int battleCount = 0;

        [ProtoMember(3, IsRequired = false)]
        public uint coin = 0;

        [ProtoMember(4, IsRequired = false)]
        public uint pod = 0;

        [ProtoMember(5, IsRequired = false)]
        public bool isEnableSkillUI = false;

        [ProtoMember(6, IsRequired = false)]
        public bool isEnableSkillCharge = false;

        [ProtoMember(7, IsRequired = false)]
        public bool isEnableLeaderSkill = false;

        /// <summary>
        /// Has no initializer, unlike its neighbours, but a bool field already defaults to false,
        /// so it starts in the same state as the other flags.
        /// </summary>
        [ProtoMember(8, IsRequired = false)]
        public bool isEnableUITargetting;

        [ProtoMember(9, IsRequired = false)]
        public bool isEnableSuperChainModeUI = false;

        [ProtoMember(10, IsRequired = false)]
        public bool isEnableSuperChainModeCharge = false;

        [ProtoMember(11, IsRequired = false)]
        public uint progressState = 0;

        [ProtoMember(12, IsRequired = false)]
        public int totalTurn = 0;

        [ProtoMember(13, IsRequired = false)]
        public bool isEnableCritical = false;

        [ProtoMember(14, IsRequired = false)]
        public uint huntPoint = 0;

        /// <summary>
        /// Stored as a single-precision float, which keeps about seven significant digits. At a
        /// value of 100000 the gap between neighbouring representable values is 0.0078125, so small
        /// differences are lost once the number grows large.
        /// </summary>
        [ProtoMember(15, IsRequired = false)]
        public float previousRealtimeSinceStartup = 0;

        [ProtoMember(16, IsRequired = false)]
        public bool isPlayedChaban = false;

    }

    /// <summary>
    /// Every array starts null. One that is absent from an incoming message stays null after
    /// deserialization, so readers must null-check before taking Length or indexing.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestPuzzleData
    {

        [ProtoMember(1, IsRequired = false)]
        public int[] gridCellValue = null;

        [ProtoMember(2, IsRequired = false)]
        public float[] cellProbability = null;

        [ProtoMember(3, IsRequired = false)]
        public string[] produceMap = null;

        [ProtoMember(4, IsRequired = false)]
        public uint superChainChargePoints = 0;

        [ProtoMember(5, IsRequired = false)]
        public float superChainOneTimeMaxCountDownTimeExtension = 0;

        [ProtoMember(6, IsRequired = false)]
        public int[] gridCellGimmickValue = null;
    }

    /// <summary>
    /// turnLeft and validCount are signed ints, unlike the uint turnsLeft in
    /// UserQuestEnemyStateData, so a negative count can be stored here. The four damageReduction
    /// floats are independent values. skillEffectReduction stays null unless it is assigned or
    /// received.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestSkillBuffData
    {

        [ProtoMember(1, IsRequired = false)]
        public uint skillType = 0;

        [ProtoMember(2, IsRequired = false)]
        public int turnLeft = 0;

        [ProtoMember(3, IsRequired = false)]
        public int validCount = 0;

        [ProtoMember(4, IsRequired = false)]
        public float damageReductionSword = 0;

        [ProtoMember(5, IsRequired = false)]
        public float damageReductionGun = 0;

        [ProtoMember(6, IsRequired = false)]
        public float damageReductionBit = 0;

        [ProtoMember(7, IsRequired = false)]
        public float damageReductionShield = 0;

        [ProtoMember(8, IsRequired = false)]
        public UserQuestEnemySkillSkillEffectReductionDataMap skillEffectReduction;

        [ProtoMember(9, IsRequired = false)]
        public bool isInvincible = false;
    }

    [ProtoContract]
    public sealed class UserQuestStartRequest : ITokenizedRequest
    {

        /// <summary>
        /// Each new instance gets a fresh random submitToken, so two separately built requests
        /// rarely share one, while resending the same instance repeats it. With int arguments,
        /// UnityEngine.Random.Range excludes the upper bound. That gives 0 to 2147483646, which is
        /// never negative and converts to uint unchanged. The public setter can still overwrite the
        /// value.
        /// </summary>
        public UserQuestStartRequest()
        {
            submitToken = (uint)UnityEngine.Random.Range(0, Int32.MaxValue);
        }
        [ProtoMember(1, IsRequired = false)]
        public uint dungeonId { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public uint questId { get; set; }

        [ProtoMember(3, IsRequired = false)]
        public string helperUserId { get; set; }

        [ProtoMember(4, IsRequired = false)]
        public uint submitToken { get; set; }

        [ProtoMember(5, IsRequired = false)]
        public uint partyIndex { get; set; }

        /// <summary>
        /// Nothing in this class ties useHelperNpc to helperNpcId or helperUserId. Keeping them
        /// consistent is up to whoever fills the request.
        /// </summary>
        [ProtoMember(6, IsRequired = false)]
        public bool useHelperNpc { get; set; }

        [ProtoMember(7, IsRequired = false)]
        public uint helperNpcId { get; set; }

        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        [ProtoMember(243, IsRequired = false)]
        public uint platform { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint client { get; set; }

        [ProtoMember(245, IsRequired = false)]
        public ulong rtoken { get; set; }

        [ProtoMember(246, IsRequired = false)]
        public uint rcount { get; set; }

        [ProtoMember(247, IsRequired = false)]
        public uint otime { get; set; }

        public string ToLogString()
        {
            // Logs all seven payload fields after the shared request text. A null helperUserId is
            // formatted by string.Format as empty text, giving "helperUserId=," in the line.
            return string.Format("{0},dungeonId={1},questId={2},helperUserId={3},submitToken={4},partyIndex={5},useHelperNpc={6},helperNpcId={7}",
                LoggingUtils.RequestToString(this), dungeonId, questId, helperUserId, submitToken, partyIndex, useHelperNpc, helperNpcId);
        }
    }

    /// <summary>
    /// Response to the start request, carrying the payload at tags 1 to 12 and the response
    /// envelope at 240 to 244.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestStartResponse : ITokenizedResponse
    {

        [ProtoMember(1, IsRequired = false)]
        public uint dungeonEventId { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public UserBattleData[] battles { get; set; }

        [ProtoMember(3, IsRequired = false)]
        public UserStaminaData stamina { get; set; }

        [ProtoMember(4, IsRequired = false)]
        public uint coins { get; set; }

        [ProtoMember(5, IsRequired = false)]
        public uint stones { get; set; }

        [ProtoMember(6, IsRequired = false)]
        public uint experiencePoints { get; set; }

        [ProtoMember(7, IsRequired = false)]
        public bool isFriendHelper { get; set; }

        [ProtoMember(8, IsRequired = false)]
        public UserScoreData score { get; set; }

        [ProtoMember(9, IsRequired = false)]
        public uint friendPointsGrant { get; set; }

        [ProtoMember(10, IsRequired = false)]
        public uint tickets { get; set; }

        [ProtoMember(11, IsRequired = false)]
        public uint huntPoints { get; set; }

        [ProtoMember(12, IsRequired = false)]
        public uint clearHuntTrophies { get; set; }

        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        [ProtoMember(243, IsRequired = false)]
        public string error { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint otime { get; set; }

        public string ToLogString()
        {
            // Battles are logged by count, not content. An array of 3 prints "battles=<3>" and a
            // null array prints "battles=null". stamina and score go through
            // LoggingUtils.ObjectToString inside angle brackets.
            return string.Format("{0},dungeonEventId={1},battles={2},stamina=<{3}>,coins={4},stones={5},experiencePoints={6},isFriendHelper={7},score=<{8}>,friendPointsGrant={9},tickets={10},huntPoints={11},clearHuntTrophies={12}",
                LoggingUtils.ResponseToString(this),
                dungeonEventId,
                battles != null ? "<" + (object)battles.Length + ">" : "null",
                LoggingUtils.ObjectToString(stamina),
                coins,
                stones,
                experiencePoints,
                isFriendHelper,
                LoggingUtils.ObjectToString(score),
                friendPointsGrant, tickets, huntPoints, clearHuntTrophies
                );
        }

    }

    [ProtoContract]
    public sealed class UserQuestTutorialData
    {

        /// <summary>
        /// index is a signed int, while stepIndex and subStepIndex are uint. Only index can hold a
        /// negative value.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public int index = 0;

        [ProtoMember(2, IsRequired = false)]
        public uint stepIndex = 0;
        [ProtoMember(3, IsRequired = false)]
        public uint subStepIndex = 0;
        [ProtoMember(4, IsRequired = false)]
        public bool isComplete = false;

        [ProtoMember(5, IsRequired = false)]
        public bool goToNextBattle = false;

    }

    /// <summary>
    /// Groups three optional nested objects, each of which may be null. It is exposed to callers
    /// through UserQuestWinResponse.before as IQuestWinBeforeData.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestWinBeforeData : ILoggableObject, IQuestWinBeforeData
    {

        [ProtoMember(1, IsRequired = false)]
        public UserProfileData profile { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public UserScoreData score { get; set; }

        [ProtoMember(3, IsRequired = false)]
        public UserHuntScoreData huntScore { get; set; }

        public string ToLogString()
        {
            // Each nested object is formatted by LoggingUtils.ObjectToString and wrapped in angle
            // brackets, so nested log text stays visually grouped.
            return string.Format("profile=<{0}>,score=<{1}>,huntScore=<{2}>",
                LoggingUtils.ObjectToString(profile),
                LoggingUtils.ObjectToString(score), LoggingUtils.ObjectToString(huntScore));
        }

    }

    /// <summary>
    /// Has the same shape as UserQuestWinBeforeData, except that tickets takes the place of
    /// profile. It is exposed through UserQuestWinResponse.middle.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestWinMiddleData : ILoggableObject, IQuestWinMiddleData
    {

        [ProtoMember(1, IsRequired = false)]
        public UserTicketData tickets { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public UserScoreData score { get; set; }

        [ProtoMember(3, IsRequired = false)]
        public UserHuntScoreData huntScore { get; set; }

        public string ToLogString()
        {
            return string.Format("tickets=<{0}>,score=<{1}>,huntScore=<{2}>",
                LoggingUtils.ObjectToString(tickets),
                LoggingUtils.ObjectToString(score), LoggingUtils.ObjectToString(huntScore));
        }

    }

    [ProtoContract]
    public sealed class UserQuestWinRequest : IQuestWinRequest, ITokenizedRequest
    {

        [ProtoMember(1, IsRequired = false)]
        public uint questId { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public uint dungeonEventId { get; set; }

        /// <summary>
        /// A list of ids that may be null or empty. Both cases serialize without entries and log as
        /// empty brackets.
        /// </summary>
        [ProtoMember(3, IsRequired = false)]
        public List<uint> achievements { get; set; }

        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        [ProtoMember(243, IsRequired = false)]
        public uint platform { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint client { get; set; }

        [ProtoMember(245, IsRequired = false)]
        public ulong rtoken { get; set; }

        [ProtoMember(246, IsRequired = false)]
        public uint rcount { get; set; }

        [ProtoMember(247, IsRequired = false)]
        public uint otime { get; set; }

        public string ToLogString()
        {
            // Builds a comma-separated id list by hand. A null or empty achievements list leaves
            // the builder empty, so the log shows "achievements=<>".
            StringBuilder sb = new StringBuilder();
            if (achievements != null)
            {
                foreach (uint achievementId in achievements)
                {
                    // Adds a separator only once something is already in the builder. Each id
                    // appends at least one digit, so ids 3 and 7 produce "3,7" with no leading or
                    // trailing comma.
                    if (sb.Length > 0)
                    {
                        sb.Append(",");
                    }
                    sb.Append(achievementId);
                }
            }

            // The StringBuilder is passed as a format argument, and string.Format calls its
            // ToString to insert the joined ids.
            return string.Format("{0},questId={1},dungeonEventId={2},achievements=<{3}>",
                LoggingUtils.RequestToString(this), questId, dungeonEventId, sb
                );
        }

    }

    /// <summary>
    /// Carries payload tags 1 to 21 plus the response envelope. The nested win data is serialized
    /// through beforeSolo and middleSolo, while the before and middle properties below only
    /// re-expose those fields through interfaces.
    /// </summary>
    [ProtoContract]
    public sealed class UserQuestWinResponse : IQuestWinResponse, ITokenizedResponse
    {

        [ProtoMember(1, IsRequired = false)]
        public UserProfileData profile { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public UserStaminaData stamina { get; set; }

        [ProtoMember(3, IsRequired = false)]
        public UserScoreData score { get; set; }

        [ProtoMember(4, IsRequired = false)]
        public UserStoneData stones { get; set; }

        [ProtoMember(5, IsRequired = false)]
        public UserQuestParticipationDataMap questParticipations { get; set; }

        [ProtoMember(6, IsRequired = false)]
        public UserPartyData party { get; set; }

        [ProtoMember(7, IsRequired = false)]
        public UserDeckData deck { get; set; }

        [ProtoMember(8, IsRequired = false)]
        public UserCharacterGrantDataMap characterGrants { get; set; }

        [ProtoMember(9, IsRequired = false)]
        public string uniqueMailId { get; set; }

        [ProtoMember(10, IsRequired = false)]
        public UserQuestWinBeforeData beforeSolo { get; set; }

        [ProtoMember(11, IsRequired = false)]
        public bool isFirstClear { get; set; }

        [ProtoMember(12, IsRequired = false)]
        public UserTicketData tickets { get; set; }

        [ProtoMember(13, IsRequired = false)]
        public uint partyIndex { get; set; }

        [ProtoMember(14, IsRequired = false)]
        public UserCharacterCollectionDataMap characterCollection { get; set; }

        [ProtoMember(15, IsRequired = false)]
        public UserHuntScoreData huntScore { get; set; }

        [ProtoMember(16, IsRequired = false)]
        public List<uint> huntPointRewardIds { get; set; }

        [ProtoMember(17, IsRequired = false)]
        public uint clearHuntTrophies { get; set; }

        [ProtoMember(18, IsRequired = false)]
        public UserAchievementDataMap achievements { get; set; }

        [ProtoMember(19, IsRequired = false)]
        public UserAchievementGrantDataMap achievementGrants { get; set; }

        [ProtoMember(20, IsRequired = false)]
        public UserQuestWinMiddleData middleSolo { get; set; }

        [ProtoMember(21, IsRequired = false)]
        public uint huntDungeonId { get; set; }

        /// <summary>
        /// Has no ProtoMember attribute, so it is not serialized. It returns beforeSolo typed as
        /// IQuestWinBeforeData, and null whenever beforeSolo is null. The property is read-only;
        /// set beforeSolo to change what it returns.
        /// </summary>
        public IQuestWinBeforeData before
        {
            get
            {
                return this.beforeSolo;
            }
        }

        /// <summary>
        /// Mirrors before for middleSolo, is likewise not serialized, and returns null when
        /// middleSolo is unset.
        /// </summary>
        public IQuestWinMiddleData middle
        {
            get
            {
                return this.middleSolo;
            }
        }

        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        [ProtoMember(243, IsRequired = false)]
        public string error { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint otime { get; set; }

        public string ToLogString()
        {
            // Logs huntPointRewardIds as a count in angle brackets, such as "<2>", or "null",
            // rather than listing the ids. The interface properties are not used here; the backing
            // fields beforeSolo and middleSolo are logged directly.
            return string.Format("{0},profile=<{1}>,stamina=<{2}>,score=<{3}>,stones=<{4}>,questParticipations=<{5}>,party=<{6}>,deck=<{7}>,characterGrants=<{8}>,uniqueMailId={9},before=<{10}>,isFirstClear={11},tickets=<{12},partyIndex={13},huntScore={14},huntPointRewardIds={15},clearHuntTrophies={16},achievements={17},achievementGrants={18},middle={19},huntDungeonId={20}",
                LoggingUtils.ResponseToString(this),
                LoggingUtils.ObjectToString(profile),
                LoggingUtils.ObjectToString(stamina),
                LoggingUtils.ObjectToString(score),
                LoggingUtils.ObjectToString(stones),
                LoggingUtils.ObjectToString(questParticipations),
                LoggingUtils.ObjectToString(party),
                LoggingUtils.ObjectToString(deck),
                LoggingUtils.ObjectToString(characterGrants),
                uniqueMailId,
                LoggingUtils.ObjectToString(beforeSolo), isFirstClear, LoggingUtils.ObjectToString(tickets), partyIndex,
                LoggingUtils.ObjectToString(huntScore), huntPointRewardIds != null ? "<" + (object)huntPointRewardIds.Count + ">" : "null", clearHuntTrophies,
                LoggingUtils.ObjectToString(this.achievements), LoggingUtils.ObjectToString(this.achievementGrants), LoggingUtils.ObjectToString(this.middleSolo), this.huntDungeonId);
        }
    }

    [ProtoContract]
    public sealed class UserRegisterRequest : ITokenizedRequest
    {
        /// <summary>
        /// A public field with an initializer rather than an auto-property. protobuf-net serializes
        /// fields and properties alike, so only the tag number matters on the wire.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public uint party = 0;

        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        [ProtoMember(243, IsRequired = false)]
        public uint platform { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint client { get; set; }

        [ProtoMember(245, IsRequired = false)]
        public ulong rtoken { get; set; }

        [ProtoMember(246, IsRequired = false)]
        public uint rcount { get; set; }

        [ProtoMember(247, IsRequired = false)]
        public uint otime { get; set; }

        public string ToLogString()
        {
            // Appends the single party value to the shared request text, for example ",party=2".
            return string.Format("{0},party={1}",
                LoggingUtils.RequestToString(this), party);
        }
    }

    /// <summary>
    /// Carries no payload tags, only the envelope block, so everything the caller reads comes from
    /// tags 240 to 244.
    /// </summary>
    [ProtoContract]
    public sealed class UserRegisterResponse : ITokenizedResponse
    {

        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        [ProtoMember(243, IsRequired = false)]
        public string error { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint otime { get; set; }

        public string ToLogString()
        {
            // Returns the shared response text unchanged, since there are no payload fields to
            // add.
            return LoggingUtils.ResponseToString(this);
        }

    }

    /// <summary>
    /// userId, inviteId and asId are strings that may be null. registeredAt and
    /// accessTokenExpiresAt are uint and default to 0 when absent from the wire.
    /// </summary>
    [ProtoContract]
    public sealed class UserRegistryData : ILoggableObject, IUserRegistryData
    {

        [ProtoMember(1, IsRequired = false)]
        public string userId { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public string inviteId { get; set; }

        [ProtoMember(3, IsRequired = false)]
        public uint registeredAt { get; set; }

        [ProtoMember(4, IsRequired = false)]
        public string asId { get; set; }

        [ProtoMember(5, IsRequired = false)]
        public string accessToken { get; set; }

        [ProtoMember(6, IsRequired = false)]
        public uint accessTokenExpiresAt { get; set; }

        public string ToLogString()
        {
            // The access token is never written out. A non-null token appears as "***" and a null
            // one as "null", so the log records only whether a token is present.
            return string.Format("userId={0},inviteId={1},registeredAt={2},asId={3},accessToken={4},accessTokenExpiresAt={5}",
                userId, inviteId, registeredAt, asId, accessToken != null ? "***" : "null", accessTokenExpiresAt);
        }

    }

    [ProtoContract]
    public sealed class UserRewardData : ILoggableObject, IUserRewardData
    {

        /// <summary>
        /// Every count in this record is a uint defaulting to 0. A reward message that omits a
        /// field reads back as zero of that item rather than as missing.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public uint type { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public uint stones { get; set; }

        [ProtoMember(3, IsRequired = false)]
        public uint coins { get; set; }

        [ProtoMember(4, IsRequired = false)]
        public uint friendPoints { get; set; }

        [ProtoMember(5, IsRequired = false)]
        public uint characterId { get; set; }

        [ProtoMember(6, IsRequired = false)]
        public uint characterLevel { get; set; }

        [ProtoMember(7, IsRequired = false)]
        public uint characterCount { get; set; }

        [ProtoMember(8, IsRequired = false)]
        public uint tickets { get; set; }

        [ProtoMember(9, IsRequired = false)]
        public uint huntPoints { get; set; }

        [ProtoMember(10, IsRequired = false)]
        public uint huntTrophies { get; set; }

        public string ToLogString()
        {
            // Fields are separated by ", " with a space, unlike the bare commas in the other
            // ToLogString methods in this file. Any log parsing that splits on "," needs to allow
            // for the extra space.
            return string.Format("type={0}, stones={1}, coins={2}, friendPoints={3}, characterId={4}, tickets={5}, huntPoints={6}, huntTrophies={7}",
                type, stones, coins, friendPoints, characterId, tickets, huntPoints, huntTrophies);
        }

    }

}

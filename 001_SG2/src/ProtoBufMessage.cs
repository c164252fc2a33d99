/*
 * Defines protobuf-net wire contracts for shop requests and responses, covering a stamina purchase
 * and the create, process and delete steps of a stone transaction. It also defines the user data
 * records and keyed maps that these and other messages carry. Each request ends with a shared
 * block of fields at tags 240 to 247 (time, ctoken, stoken, platform, client, rtoken, rcount,
 * otime), and each response ends with tags 240 to 244 (time, ctoken, stoken, error, otime);
 * message-specific fields use low tag numbers. Every request and response builds its log text from
 * a LoggingUtils prefix followed by its own fields. The map types subclass Dictionary and hide its
 * indexer so that a missing key reads as null instead of throwing, and TranslatedString turns its
 * entries into display text through one static translator.
 */
namespace SG2
{
    using ProtoBuf;
    using System.Collections.Generic;

    /// <summary>
    /// Stamina purchase request whose only field of its own is useTickets at tag 1; every other
    /// member belongs to the shared request block.
    /// </summary>
    [ProtoContract()]
    public sealed class ShopStaminaRequest : ITokenizedRequest
    {
        /// <summary>
        /// With IsRequired=false, protobuf-net does not write a member that holds its default
        /// value. A false here therefore produces no bytes for tag 1, and a reader still sees
        /// false.
        /// </summary>
        [ProtoMember(1, IsRequired=false)]
        public bool useTickets { get; set; }
        /// <summary>
        /// Tag 240 is 0xf0, so the shared block runs without gaps from 240 to 247 (0xf7). These
        /// numbers are part of the wire format and must match whatever peer reads or writes these
        /// messages.
        /// </summary>
        [ProtoMember(240, IsRequired=false)]
        public uint time { get; set; }
        [ProtoMember(0xf1, IsRequired=false)]
        public string ctoken { get; set; }
        [ProtoMember(0xf2, IsRequired=false)]
        public string stoken { get; set; }
        [ProtoMember(0xf3, IsRequired=false)]
        public uint platform { get; set; }
        [ProtoMember(0xf4, IsRequired=false)]
        public uint client { get; set; }
        [ProtoMember(0xf5, IsRequired=false)]
        public ulong rtoken { get; set; }
        [ProtoMember(0xf6, IsRequired=false)]
        public uint rcount { get; set; }
        [ProtoMember(0xf7, IsRequired=false)]
        public uint otime { get; set; }

        /// <summary>
        /// Appends ",useTickets=" and the bool to the LoggingUtils request prefix. C# formats a
        /// bool as True or False, so the suffix reads, for example, ",useTickets=True".
        /// </summary>
        public string ToLogString() =>
            $"{LoggingUtils.RequestToString(this)},useTickets={this.useTickets}";
    }

    /// <summary>
    /// Returns up to four user resource records, and any of them is null when the sender leaves
    /// that field out.
    /// </summary>
    [ProtoContract()]
    public sealed class ShopStaminaResponse : ITokenizedResponse
    {
        [ProtoMember(1, IsRequired=false)]
        public UserStaminaData stamina { get; set; }
        [ProtoMember(2, IsRequired=false)]
        public UserStoneData stones { get; set; }
        [ProtoMember(3, IsRequired=false)]
        public UserTicketData tickets { get; set; }
        [ProtoMember(4, IsRequired=false)]
        public UserDekaCoinData dekaCoins { get; set; }
        [ProtoMember(240, IsRequired=false)]
        public uint time { get; set; }
        [ProtoMember(0xf1, IsRequired=false)]
        public string ctoken { get; set; }
        [ProtoMember(0xf2, IsRequired=false)]
        public string stoken { get; set; }
        /// <summary>
        /// In responses, tag 243 (0xf3) is the string error, while in requests it is the uint
        /// platform. The request and response blocks are therefore not interchangeable.
        /// </summary>
        [ProtoMember(0xf3, IsRequired=false)]
        public string error { get; set; }
        [ProtoMember(0xf4, IsRequired=false)]
        public uint otime { get; set; }

        /// <summary>
        /// Each nested record is wrapped in angle brackets and rendered by
        /// LoggingUtils.ObjectToString. A response with only stamina set still prints all four
        /// labels, with whatever ObjectToString produces for the null ones.
        /// </summary>
        public string ToLogString() =>
            $"{LoggingUtils.ResponseToString(this)},stamina=<{LoggingUtils.ObjectToString(this.stamina)}>,stones=<{LoggingUtils.ObjectToString(this.stones)}>,tickets=<{LoggingUtils.ObjectToString(this.tickets)}>,dekaCoins=<{LoggingUtils.ObjectToString(this.dekaCoins)}>";
    }

    /// <summary>
    /// Request that opens a stone purchase, carrying product, purchase and provision amounts,
    /// currency and price at tags 1 to 5 ahead of the shared block.
    /// </summary>
    [ProtoContract()]
    public sealed class ShopStoneCreateRequest : ITokenizedRequest
    {
        [ProtoMember(1, IsRequired=false)]
        public string productId { get; set; }
        [ProtoMember(2, IsRequired=false)]
        public uint purchase { get; set; }
        [ProtoMember(3, IsRequired=false)]
        public uint provision { get; set; }
        [ProtoMember(4, IsRequired=false)]
        public string currencyCode { get; set; }
        [ProtoMember(5, IsRequired=false)]
        public uint price { get; set; }
        [ProtoMember(240, IsRequired=false)]
        public uint time { get; set; }
        [ProtoMember(0xf1, IsRequired=false)]
        public string ctoken { get; set; }
        [ProtoMember(0xf2, IsRequired=false)]
        public string stoken { get; set; }
        [ProtoMember(0xf3, IsRequired=false)]
        public uint platform { get; set; }
        [ProtoMember(0xf4, IsRequired=false)]
        public uint client { get; set; }
        [ProtoMember(0xf5, IsRequired=false)]
        public ulong rtoken { get; set; }
        [ProtoMember(0xf6, IsRequired=false)]
        public uint rcount { get; set; }
        [ProtoMember(0xf7, IsRequired=false)]
        public uint otime { get; set; }

        /// <summary>
        /// Only purchase is wrapped in angle brackets, and productId is not appended at all. For
        /// example, a purchase of 100 logs as ",purchase=&lt;100&gt;".
        /// </summary>
        public string ToLogString() =>
            $"{LoggingUtils.RequestToString(this)},purchase=<{this.purchase}>,provision={this.provision},currencyCode={this.currencyCode},price={this.price}";
    }

    [ProtoContract()]
    public sealed class ShopStoneCreateResponse : ITokenizedResponse
    {
        [ProtoMember(1, IsRequired=false)]
        public UserStoneData stones { get; set; }
        /// <summary>
        /// transactionId and creditId have the same names and types as the fields
        /// ShopStoneProcessRequest sends at tags 1 and 2. transactionId also matches the field
        /// ShopStoneDeleteRequest sends.
        /// </summary>
        [ProtoMember(2, IsRequired=false)]
        public string transactionId { get; set; }
        [ProtoMember(3, IsRequired=false)]
        public string creditId { get; set; }
        [ProtoMember(240, IsRequired=false)]
        public uint time { get; set; }
        [ProtoMember(0xf1, IsRequired=false)]
        public string ctoken { get; set; }
        [ProtoMember(0xf2, IsRequired=false)]
        public string stoken { get; set; }
        [ProtoMember(0xf3, IsRequired=false)]
        public string error { get; set; }
        [ProtoMember(0xf4, IsRequired=false)]
        public uint otime { get; set; }

        public string ToLogString() =>
            $"{LoggingUtils.ResponseToString(this)},stones=<{LoggingUtils.ObjectToString(this.stones)}>,transactionId={this.transactionId},creditId={this.creditId}";
    }

    /// <summary>
    /// Request identified only by transactionId at tag 1, ahead of the shared block.
    /// </summary>
    [ProtoContract()]
    public sealed class ShopStoneDeleteRequest : ITokenizedRequest
    {
        [ProtoMember(1, IsRequired=false)]
        public string transactionId { get; set; }
        [ProtoMember(240, IsRequired=false)]
        public uint time { get; set; }
        [ProtoMember(0xf1, IsRequired=false)]
        public string ctoken { get; set; }
        [ProtoMember(0xf2, IsRequired=false)]
        public string stoken { get; set; }
        [ProtoMember(0xf3, IsRequired=false)]
        public uint platform { get; set; }
        [ProtoMember(0xf4, IsRequired=false)]
        public uint client { get; set; }
        [ProtoMember(0xf5, IsRequired=false)]
        public ulong rtoken { get; set; }
        [ProtoMember(0xf6, IsRequired=false)]
        public uint rcount { get; set; }
        [ProtoMember(0xf7, IsRequired=false)]
        public uint otime { get; set; }

        /// <summary>
        /// String interpolation writes a null string as empty text, so both a null id and an empty
        /// id log as ",transactionId=&lt;&gt;".
        /// </summary>
        public string ToLogString() =>
            $"{LoggingUtils.RequestToString(this)},transactionId=<{this.transactionId}>";
    }

    [ProtoContract()]
    public sealed class ShopStoneDeleteResponse : ITokenizedResponse
    {
        [ProtoMember(240, IsRequired=false)]
        public uint time { get; set; }
        [ProtoMember(0xf1, IsRequired=false)]
        public string ctoken { get; set; }
        [ProtoMember(0xf2, IsRequired=false)]
        public string stoken { get; set; }
        [ProtoMember(0xf3, IsRequired=false)]
        public string error { get; set; }
        [ProtoMember(0xf4, IsRequired=false)]
        public uint otime { get; set; }

        /// <summary>
        /// Has no fields of its own, so its log text is the LoggingUtils response prefix alone.
        /// </summary>
        public string ToLogString() =>
            LoggingUtils.ResponseToString(this);
    }

    /// <summary>
    /// Carries transactionId, creditId and provisionId strings plus receiptData and signature at
    /// tags 1 to 5.
    /// </summary>
    [ProtoContract()]
    public sealed class ShopStoneProcessRequest : ITokenizedRequest
    {
        [ProtoMember(1, IsRequired=false)]
        public string transactionId { get; set; }
        [ProtoMember(2, IsRequired=false)]
        public string creditId { get; set; }
        [ProtoMember(3, IsRequired=false)]
        public string provisionId { get; set; }
        /// <summary>
        /// receiptData and signature travel as length-delimited protobuf strings, and protobuf-net
        /// writes nothing for a null string.
        /// </summary>
        [ProtoMember(4, IsRequired=false)]
        public string receiptData { get; set; }
        [ProtoMember(5, IsRequired=false)]
        public string signature { get; set; }
        [ProtoMember(240, IsRequired=false)]
        public uint time { get; set; }
        [ProtoMember(0xf1, IsRequired=false)]
        public string ctoken { get; set; }
        [ProtoMember(0xf2, IsRequired=false)]
        public string stoken { get; set; }
        [ProtoMember(0xf3, IsRequired=false)]
        public uint platform { get; set; }
        [ProtoMember(0xf4, IsRequired=false)]
        public uint client { get; set; }
        [ProtoMember(0xf5, IsRequired=false)]
        public ulong rtoken { get; set; }
        [ProtoMember(0xf6, IsRequired=false)]
        public uint rcount { get; set; }
        [ProtoMember(0xf7, IsRequired=false)]
        public uint otime { get; set; }

        /// <summary>
        /// Appends transactionId, creditId, provisionId and receiptData without brackets, so the
        /// full receiptData text ends up in the log line. signature is not among the appended
        /// fields.
        /// </summary>
        public string ToLogString() =>
            $"{LoggingUtils.RequestToString(this)},transactionId={this.transactionId},creditId={this.creditId},provisionId={this.provisionId},receiptData={this.receiptData}";
    }

    [ProtoContract()]
    public sealed class ShopStoneProcessResponse : ITokenizedResponse
    {
        /// <summary>
        /// provisionId uses the same field name that the process request sends at tag 3, and it is
        /// returned here together with the updated stones.
        /// </summary>
        [ProtoMember(1, IsRequired=false)]
        public string provisionId { get; set; }
        [ProtoMember(2, IsRequired=false)]
        public UserStoneData stones { get; set; }
        [ProtoMember(240, IsRequired=false)]
        public uint time { get; set; }
        [ProtoMember(0xf1, IsRequired=false)]
        public string ctoken { get; set; }
        [ProtoMember(0xf2, IsRequired=false)]
        public string stoken { get; set; }
        [ProtoMember(0xf3, IsRequired=false)]
        public string error { get; set; }
        [ProtoMember(0xf4, IsRequired=false)]
        public uint otime { get; set; }

        public string ToLogString() =>
            $"{LoggingUtils.ResponseToString(this)},provisionId={this.provisionId},stones=<{LoggingUtils.ObjectToString(this.stones)}>";
    }

    /// <summary>
    /// Holds two mute flags at tags 1 and 2. When both are false, neither is written, so the
    /// message serializes to no bytes.
    /// </summary>
    [ProtoContract()]
    public sealed class SoundPrefData : ISoundPrefData
    {
        [ProtoMember(1, IsRequired=false)]
        public bool isBGMMuted { get; set; }
        [ProtoMember(2, IsRequired=false)]
        public bool isSEMuted { get; set; }
    }

    /// <summary>
    /// Dictionary of string keys to string values that serves as input to the shared translator.
    /// Display text comes from TranslateString, not from reading any single entry.
    /// </summary>
    [ProtoContract()]
    public sealed class TranslatedString : Dictionary<string, string>, ITranslatedString
    {
        /// <summary>
        /// Static, so one translator is shared by every instance. Until it is assigned, every
        /// translation returns an empty string.
        /// </summary>
        public static II18nTranslator sharedTranslator;

        /// <summary>
        /// Hides the Dictionary indexer with new, so only code that holds a TranslatedString gets
        /// null for a missing key. Code holding the same object as Dictionary&lt;string, string&gt;
        /// or IDictionary reaches the base indexer, which throws KeyNotFoundException.
        /// </summary>
        public new string this[string key]
        {
            get
            {
                // ContainsKey followed by the base lookup costs two hash lookups. A null key makes
                // ContainsKey throw ArgumentNullException before any value is read.
                if (!base.ContainsKey(key))
                {
                    return null;
                }
                return base[key];
            }
            set
            {
                // The base indexer adds or replaces, so setting an existing key overwrites its
                // value instead of throwing as Add would.
                base[key] = value;
            }
        }

        /// <summary>
        /// Passes this dictionary and the arguments, unchanged, to the translator. How the
        /// arguments are used is left entirely to TranslateString.
        /// </summary>
        public string GetTranslation(params object[] objects)
        {
            if (sharedTranslator == null)
            {
                return string.Empty;
            }
            return sharedTranslator.TranslateString(this, objects);
        }

        /// <summary>
        /// Passes a new empty array, so the text is the translation with no arguments, and it is
        /// empty whenever sharedTranslator is null.
        /// </summary>
        public override string ToString() =>
            this.GetTranslation(new object[0]);

        /// <summary>
        /// Lets a TranslatedString stand where a string is expected. The argument must not be null,
        /// because ToString is called on it directly.
        /// </summary>
        public static implicit operator string(TranslatedString t) =>
            t.ToString();
    }

    [ProtoContract()]
    public sealed class UserAchievementData : IUserAchievementData
    {
        [ProtoMember(1, IsRequired=false)]
        public uint createdAt { get; set; }
    }

    /// <summary>
    /// Maps uint ids to achievement records and returns null rather than throwing for an id it does
    /// not hold. The other map classes below repeat the same indexer pattern.
    /// </summary>
    [ProtoContract()]
    public sealed class UserAchievementDataMap : Dictionary<uint, UserAchievementData>, ILoggableObject, IUserAchievementDataMap
    {
        /// <summary>
        /// As with every hidden indexer here, the null-on-miss lookup applies only when the
        /// variable's static type is this class.
        /// </summary>
        public new UserAchievementData this[uint index]
        {
            get
            {
                if (!base.ContainsKey(index))
                {
                    return null;
                }
                return base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Logs only the entry count and never the entries, so three achievements log as "count=3".
        /// </summary>
        public string ToLogString() =>
            $"count={base.Count}";
    }

    [ProtoContract()]
    public sealed class UserAchievementGrantData : IUserAchievementGrantData
    {
        [ProtoMember(1, IsRequired=false)]
        public bool isNew { get; set; }
    }

    /// <summary>
    /// Same null-on-miss map pattern, holding one grant record with an isNew flag per uint
    /// achievement id.
    /// </summary>
    [ProtoContract()]
    public sealed class UserAchievementGrantDataMap : Dictionary<uint, UserAchievementGrantData>, ILoggableObject, IUserAchievementGrantDataMap
    {
        public new UserAchievementGrantData this[uint index]
        {
            get
            {
                if (!base.ContainsKey(index))
                {
                    return null;
                }
                return base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        public string ToLogString() =>
            $"count={base.Count}";
    }

    [ProtoContract()]
    public sealed class UserBalloonData : IUserBalloonData
    {
        /// <summary>
        /// Both fields default to 0 and false when absent on the wire.
        /// </summary>
        [ProtoMember(1, IsRequired=false)]
        public uint balloonId { get; set; }
        [ProtoMember(2, IsRequired=false)]
        public bool display { get; set; }
    }

    /// <summary>
    /// Inner level of a two-level lookup, in which a string key selects one UserBalloonData.
    /// </summary>
    [ProtoContract()]
    public sealed class UserBalloonIndexMap : Dictionary<string, UserBalloonData>, IUserBalloonIndexMap
    {
        public new UserBalloonData this[string key]
        {
            get
            {
                if (!base.ContainsKey(key))
                {
                    return null;
                }
                return base[key];
            }
            set
            {
                base[key] = value;
            }
        }
    }

    /// <summary>
    /// Outer level, in which a string key selects a UserBalloonIndexMap, so a full lookup is
    /// placeMap[outer][inner]. A missing outer key yields null, so check that result before
    /// indexing the inner map, or the second step throws NullReferenceException.
    /// </summary>
    [ProtoContract()]
    public sealed class UserBalloonPlaceMap : Dictionary<string, UserBalloonIndexMap>, IUserBalloonPlaceMap
    {
        public new UserBalloonIndexMap this[string key]
        {
            get
            {
                if (!base.ContainsKey(key))
                {
                    return null;
                }
                return base[key];
            }
            set
            {
                base[key] = value;
            }
        }
    }

    /// <summary>
    /// Uses a public field rather than a property; protobuf-net serializes either one when it
    /// carries ProtoMember.
    /// </summary>
    [ProtoContract()]
    public sealed class UserBattleAchievementConditionStateData
    {
        [ProtoMember(1, IsRequired=false)]
        public bool isCleared;
    }

    [ProtoContract()]
    public sealed class UserBattleAchievementConditionStateDataMap : Dictionary<uint, UserBattleAchievementConditionStateData>
    {
        public new UserBattleAchievementConditionStateData this[uint index]
        {
            get
            {
                if (!base.ContainsKey(index))
                {
                    return null;
                }
                return base[index];
            }
            set
            {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Battle statistics record made of public fields. Tags run from 1 to 28 (0x1c), skip 29 and
    /// 30, and continue from 31 (0x1f) to 44 (0x2c). Decimal and hex literals are mixed, so 0x10 is
    /// 16, 20 is 0x14 and 40 is 0x28.
    /// </summary>
    [ProtoContract()]
    public sealed class UserBattleAchievementData
    {
        [ProtoMember(1, IsRequired=false)]
        public uint eraseCount;
        /// <summary>
        /// Dictionary fields stay null until assigned or filled during deserialization, so code
        /// that increments a count must create the dictionary first.
        /// </summary>
        [ProtoMember(2, IsRequired=false)]
        public Dictionary<uint, uint> eraseCountWeaponType;
        [ProtoMember(3, IsRequired=false)]
        public uint erasePanelCount;
        [ProtoMember(4, IsRequired=false)]
        public Dictionary<uint, uint> erasePanelCountWeaponType;
        [ProtoMember(5, IsRequired=false)]
        public Dictionary<uint, uint> connectPanelCount;
        /// <summary>
        /// Two-level count, mapping an outer uint key to an inner uint-to-uint dictionary, so a
        /// missing key can occur at either level.
        /// </summary>
        [ProtoMember(6, IsRequired=false)]
        public Dictionary<uint, Dictionary<uint, uint>> connectPanelCountWeaponType;
        [ProtoMember(7, IsRequired=false)]
        public Dictionary<uint, uint> fieldPanelCountWeaponType;
        [ProtoMember(8, IsRequired=false)]
        public uint superChainCount;
        [ProtoMember(9, IsRequired=false)]
        public uint chainOnSuperChain;
        [ProtoMember(10, IsRequired=false)]
        public uint damageOnSuperChain;
        [ProtoMember(11, IsRequired=false)]
        public uint healOnSuperChain;
        [ProtoMember(12, IsRequired=false)]
        public uint erasePanelCountOnSuperChain;
        [ProtoMember(13, IsRequired=false)]
        public Dictionary<uint, uint> erasePanelCountWeaponTypeOnSuperChain;
        [ProtoMember(14, IsRequired=false)]
        public uint allySkillCount;
        [ProtoMember(15, IsRequired=false)]
        public uint allyDamage;
        [ProtoMember(0x10, IsRequired=false)]
        public uint allyTotalDamage;
        [ProtoMember(0x11, IsRequired=false)]
        public uint allyHeal;
        [ProtoMember(0x12, IsRequired=false)]
        public uint allyTotalHeal;
        [ProtoMember(0x13, IsRequired=false)]
        public uint enemyDamage;
        [ProtoMember(20, IsRequired=false)]
        public uint enemyTotalDamage;
        [ProtoMember(0x15, IsRequired=false)]
        public uint bossEnemyDamage;
        [ProtoMember(0x16, IsRequired=false)]
        public uint bossEnemyTotalDamage;
        [ProtoMember(0x17, IsRequired=false)]
        public uint enemyDefeatCriticalCount;
        [ProtoMember(0x18, IsRequired=false)]
        public uint enemyDefeatSkillAttackCount;
        [ProtoMember(0x19, IsRequired=false)]
        public bool lastAttackCritical;
        [ProtoMember(0x1a, IsRequired=false)]
        public bool lastAttackSkillAttack;
        [ProtoMember(0x1b, IsRequired=false)]
        public uint criticalCount;
        [ProtoMember(0x1c, IsRequired=false)]
        public Dictionary<uint, uint> weaponAffinityCount;
        [ProtoMember(0x1f, IsRequired=false)]
        public uint turnTotalDamage;
        [ProtoMember(0x20, IsRequired=false)]
        public uint turnContinuousCriticalCount;
        [ProtoMember(0x21, IsRequired=false)]
        public uint turnContinuousWeaponAffinityHighCount;
        [ProtoMember(0x22, IsRequired=false)]
        public uint turnCount;
        [ProtoMember(0x23, IsRequired=false)]
        public uint bossTurnCount;
        [ProtoMember(0x24, IsRequired=false)]
        public uint partyMemberCount;
        [ProtoMember(0x25, IsRequired=false)]
        public Dictionary<uint, uint> partyMemberWeaponTypeCount;
        [ProtoMember(0x26, IsRequired=false)]
        public Dictionary<uint, uint> partyMemberRarityLevelCount;
        [ProtoMember(0x27, IsRequired=false)]
        public Dictionary<uint, uint> partyMemberIdCount;
        [ProtoMember(40, IsRequired=false)]
        public Dictionary<uint, uint> defeatEnemyIds;
        [ProtoMember(0x29, IsRequired=false)]
        public Dictionary<uint, uint> sufferEnemySkillIds;
        /// <summary>
        /// relativeRemainingHitPoint and realtimeCount are floats, the only non-integer numbers in
        /// this record.
        /// </summary>
        [ProtoMember(0x2a, IsRequired=false)]
        public float relativeRemainingHitPoint;
        [ProtoMember(0x2b, IsRequired=false)]
        public float realtimeCount;
        /// <summary>
        /// Per-condition cleared flags, looked up by uint through the null-on-miss map.
        /// </summary>
        [ProtoMember(0x2c, IsRequired=false)]
        public UserBattleAchievementConditionStateDataMap conditionState;
    }

    [ProtoContract()]
    public sealed class UserBattleCharacterGrantData : IUserBattleCharacterGrantData
    {
        [ProtoMember(1, IsRequired=false)]
        public uint characterId { get; set; }
        [ProtoMember(2, IsRequired=false)]
        public uint level { get; set; }
    }

    [ProtoContract()]
    public sealed class UserBattleData : IUserBattleData
    {
        /// <summary>
        /// Stays null when no enemies are set; protobuf-net fills it from repeated tag 1 entries
        /// when reading.
        /// </summary>
        [ProtoMember(1, IsRequired=false)]
        public UserBattleEnemyData[] enemies { get; set; }
    }

    [ProtoContract()]
    public sealed class UserBattleEnemyData : IUserBattleEnemyData
    {
        [ProtoMember(1, IsRequired=false)]
        public uint enemyId { get; set; }
        [ProtoMember(2, IsRequired=false)]
        public uint level { get; set; }
        [ProtoMember(3, IsRequired=false)]
        public uint position { get; set; }
        [ProtoMember(4, IsRequired=false)]
        public uint coins { get; set; }
        /// <summary>
        /// Nested grant message, null when the field is absent, while the other members default to
        /// 0.
        /// </summary>
        [ProtoMember(5, IsRequired=false)]
        public UserBattleCharacterGrantData characterGrant { get; set; }
        [ProtoMember(6, IsRequired=false)]
        public uint huntPoint { get; set; }
    }

    [ProtoContract()]
    public sealed class UserCharacterCollectionData : IUserCharacterCollectionData
    {
        [ProtoMember(1, IsRequired=false)]
        public uint createdAt { get; set; }
    }

    /// <summary>
    /// Maps uint ids to collection records with null-on-miss lookups and logs only its count.
    /// </summary>
    [ProtoContract()]
    public sealed class UserCharacterCollectionDataMap : Dictionary<uint, UserCharacterCollectionData>, ILoggableObject, IUserCharacterCollectionDataMap
    {
        /// <summary>
        /// Public const, so the value 1 is copied into calling assemblies at compile time, and
        /// changing it requires rebuilding those callers.
        /// </summary>
        public const uint MAX_SIZE = 1;

        public new UserCharacterCollectionData this[uint index]
        {
            get
            {
                if (!base.ContainsKey(index))
                {
                    return null;
                }
                return base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        public string ToLogString() =>
            $"count={base.Count}";
    }

    /// <summary>
    /// Character record using tags 1 to 6 and then 9; tags 7 and 8 are not assigned in this
    /// contract.
    /// </summary>
    [ProtoContract()]
    public sealed class UserCharacterData : IUserCharacterData
    {
        [ProtoMember(1, IsRequired=false)]
        public uint characterId { get; set; }
        [ProtoMember(2, IsRequired=false)]
        public uint level { get; set; }
        [ProtoMember(3, IsRequired=false)]
        public uint experiencePoints { get; set; }
        [ProtoMember(4, IsRequired=false)]
        public uint skillLevel { get; set; }
        [ProtoMember(5, IsRequired=false)]
        public bool isFavorite { get; set; }
        [ProtoMember(6, IsRequired=false)]
        public uint createdAt { get; set; }
        /// <summary>
        /// Nested message holding luck, null when the field is absent.
        /// </summary>
        [ProtoMember(9, IsRequired=false)]
        public UserCharacterDataExtendedParameter extendedParameter { get; set; }
    }

    [ProtoContract()]
    public sealed class UserCharacterDataExtendedParameter : IUserCharacterDataExtendedParameter
    {
        [ProtoMember(1, IsRequired=false)]
        public uint luck { get; set; }
    }

    /// <summary>
    /// Grant result with isNew and luckBonus flags plus a uint userId.
    /// </summary>
    [ProtoContract()]
    public sealed class UserCharacterGrantData : IUserCharacterGrantData
    {
        [ProtoMember(1, IsRequired=false)]
        public bool isNew { get; set; }
        [ProtoMember(2, IsRequired=false)]
        public bool luckBonus { get; set; }
        [ProtoMember(3, IsRequired=false)]
        public uint userId { get; set; }
    }

    /// <summary>
    /// Unlike the achievement and collection maps, this map is keyed by string rather than uint.
    /// </summary>
    [ProtoContract()]
    public sealed class UserCharacterGrantDataMap : Dictionary<string, UserCharacterGrantData>, ILoggableObject, IUserCharacterGrantDataMap
    {
        public new UserCharacterGrantData this[string key]
        {
            get
            {
                if (!base.ContainsKey(key))
                {
                    return null;
                }
                return base[key];
            }
            set
            {
                base[key] = value;
            }
        }

        /// <summary>
        /// Logs "count=" followed by the number of entries, without any keys or values.
        /// </summary>
        public string ToLogString() =>
            $"count={base.Count}";
    }
}

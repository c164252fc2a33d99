/*
 * Protobuf-net contract of game-wide constants: caps, starting amounts, prices, stamina timing and
 * helper display limits. All are unsigned except the signed time-zone offset. The number in each
 * ProtoMember attribute, not the property name, identifies the field in the encoding. Changing a
 * number makes older serialized data land in another property or be skipped. Because IsRequired is
 * false, a field missing from the input keeps its default of 0. Code reading a cap or a price then
 * sees 0 as a real value.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterCommonDefinitionsData: IMasterCommonDefinitionsData
	{
    [ProtoMember(1, IsRequired=false)]
		public UInt32 secsPerStaminaUp{get;set;}/** (in seconds) */

    [ProtoMember(2, IsRequired=false)]
		public UInt32 maxStones{get;set;}

    [ProtoMember(3, IsRequired=false)]
		public UInt32 maxItems{get;set;}

    [ProtoMember(4, IsRequired=false)]
		public UInt32 maxCoins{get;set;}

    [ProtoMember(5, IsRequired=false)]
		public UInt32 maxFriendPoints{get;set;}

    [ProtoMember(6, IsRequired=false)]
		public UInt32 maxCharacters{get;set;}

    [ProtoMember(7, IsRequired=false)]
		public UInt32 maxCharacterLevel{get;set;}

    [ProtoMember(8, IsRequired=false)]
		public UInt32 maxRarityLevel{get;set;}

    [ProtoMember(9, IsRequired=false)]
		public UInt32 maxEnemyLevel{get;set;}

    [ProtoMember(10, IsRequired=false)]
		public UInt32 maxBattleFriends{get;set;}

    [ProtoMember(11, IsRequired=false)]
		public UInt32 maxBattleNotFriends{get;set;}

    [ProtoMember(12, IsRequired=false)]
		public UInt32 maxBattleHelperSamples{get;set;}

    [ProtoMember(13, IsRequired=false)]
		public UInt32 rangeBattleHelpersLevel{get;set;}

    [ProtoMember(14, IsRequired=false)]
		public UInt32 minDungeonEventDuration{get;set;}/** hour */

    [ProtoMember(15, IsRequired=false)]
		public UInt32 maxFortifyCharacters{get;set;}

    [ProtoMember(16, IsRequired=false)]
		public UInt32 maxEvolutionBrances{get;set;}

    [ProtoMember(17, IsRequired=false)]
		public UInt32 maxSellCharacters{get;set;}

    [ProtoMember(18, IsRequired=false)]
		public UInt32 maxFriends{get;set;}

    [ProtoMember(19, IsRequired=false)]
		public UInt32 maxFriendRequests{get;set;}
    
    [ProtoMember(20, IsRequired=false)]
		public UInt32 maxFriendMails{get;set;}
    
    [ProtoMember(21, IsRequired=false)]
		public UInt32 maxServiceMails{get;set;}
    
    [ProtoMember(22, IsRequired=false)]
		public UInt32 maxRewards{get;set;}

    [ProtoMember(23, IsRequired=false)]
		public UInt32 maxMergedMails{get;set;}
    

    /// <summary>
    /// Tag 24 is not used by any property here, and the numbers later jump from 29 to 31 and from
    /// 46 to 52. A new property must take a number that no other property in this class uses, since
    /// protobuf-net rejects duplicate tags in one contract.
    /// </summary>
    [ProtoMember(25, IsRequired=false)]
		public UInt32 initialCoins{get;set;}

    [ProtoMember(26, IsRequired=false)]
		public UInt32 initialFriendPoints{get;set;}

    [ProtoMember(27, IsRequired=false)]
		public UInt32 isFriendPoints{get;set;}

    [ProtoMember(28, IsRequired=false)]
		public UInt32 isNotFriendPoints{get;set;}

    [ProtoMember(29, IsRequired=false)]
		public UInt32 numPartyCharacters{get;set;}

    [ProtoMember(31, IsRequired=false)]
		public UInt32 recoverStaminaPrice{get;set;}

    [ProtoMember(32, IsRequired=false)]
		public UInt32 initialMaxCharacters{get;set;}

    [ProtoMember(33, IsRequired=false)]
		public UInt32 boxExpandAdditionalSize{get;set;}/** MasterData.maxCharactersの増加量*/

    [ProtoMember(34, IsRequired=false)]
		public UInt32 boxExpandPrice{get;set;}/** stone*/

    [ProtoMember(35, IsRequired=false)]
		public UInt32 fortifyWeaponTypeMatchedAmplification{get;set;}

    [ProtoMember(36, IsRequired=false)]
		public UInt32 continuePrice{get;set;}/** stone*/

    /// <summary>
    /// Signed so that zones west of UTC can be negative minutes. MasterDungeonEventData.IsEventDay
    /// adds an offset in this unit to a UTC time. For example, 540 moves 15:00 UTC to 00:00 of the
    /// next day and can change the weekday.
    /// </summary>
    [ProtoMember(37, IsRequired=false)]
		public Int32 zoneMinutesOffset{get;set;}/** Local time'wrt to UTC. Unit is minutes.*/

    [ProtoMember(38, IsRequired=false)]
		public UInt32 maxHelpCount{get;set;}/** 行動力が尽きた時、自動で回復する最大回数*/

    [ProtoMember(39, IsRequired=false)]
		public UInt32 maxParties{get;set;}/** パーティー最大数（クライアントから変更不可）*/

    [ProtoMember(40, IsRequired=false)]
		public UInt32 maxTickets{get;set;}/** チケットの最大所持数（クライアントから変更不可）*/
    

    [ProtoMember(41, IsRequired=false)]
		public UInt32 recoverStaminaTickets{get;set;}/** 行動力の消費に必要なチケット枚数*/

    [ProtoMember(42, IsRequired=false)]
		public UInt32 boxExpandTickets{get;set;}/** ボックスの拡張に必要なチケット枚数（≠地下倉庫の拡張）*/

    [ProtoMember(43, IsRequired=false)]
		public UInt32 continueTickets{get;set;}/** クエストの続きの実行に必要なチケット枚数*/

    [ProtoMember(46, IsRequired=false)]
		public UInt32 luckToCriticalMultiplier{get;set;}/** LUCを会心発動率に適用する際の、LUCの倍率*/

    [ProtoMember(52, IsRequired=false)]
		public UInt32 minBattleHelperDisplay{get;set;}/** フレンドに助っ人が一人もいないとき、何人分表示するか*/

    [ProtoMember(53, IsRequired=false)]
        public UInt32 minBattleNotFriends { get; set; } /** フレンドではない人の助っ人がすくないときに何人まで表示されるか、という定数 **/


    /// <summary>
    /// This value and remainingTimeRankMarginMin below are stored as an independent pair. Nothing
    /// in this class keeps the Min at or below the Max, so code using them should not assume that
    /// order.
    /// </summary>
    [ ProtoMember( 54, IsRequired=false ) ]
		public UInt32 remainingTimeRankMarginMax{get;set;}

    [ ProtoMember( 55, IsRequired=false ) ]
		public UInt32 remainingTimeRankMarginMin{get;set;}

    //残り時間用
    [ ProtoMember( 56, IsRequired=false ) ]
		public UInt32 remainingTimeMax{get;set;}

    /// <summary>
    /// Pairs with remainingTimeMax. Like every field here, it has no unit attached in this class,
    /// so both are read in whatever unit the source data uses.
    /// </summary>
    [ ProtoMember( 57, IsRequired=false ) ]
		public UInt32 remainingTimeMin{get;set;}

    [ ProtoMember( 58, IsRequired=false ) ]
		public UInt32 firstMeetingBonusSoul{get;set;}

	}
}

/*
 * Details for starting a quest. Each master object is carried next to its uint id: dungeon with
 * dungeonId, quest with questId, and dungeonEvent with dungeonEventId. The remaining members
 * describe helper and party choice.
 */
using UnityEngine;
using ProtoBuf;

namespace SG2
{
    /// <summary>
    /// クエスト開始のinfo
    /// </summary>
    public partial interface IQuestStartDetailInfo
    {
        MasterDungeonData dungeon { get; }
        uint dungeonId { get; }
        MasterQuestData quest { get; }
        uint questId { get; }
        string helperId { get; }
        uint partyIndex { get; }
        MasterDungeonEventData dungeonEvent { get; }
        /// <summary>
        /// The helper can be chosen in two ways: helperId is a string, while helperNpcId is a uint
        /// backed by npcData.
        /// </summary>
        bool useHelperNpc { get; }
        uint helperNpcId { get; }
        MasterQuestNpcHelperData npcData { get; }
        uint dungeonEventId { get; }
    }
}

/*
 * Gathers what a quest start needs: dungeon and quest master data with their IDs, the helper or
 * NPC-helper choice, the party slot and any dungeon event. Its derived properties work out the
 * stamina cost from the quest's base cost and the event's multiplier.
 */
using System.Linq;

namespace SG2
{
	// クエスト／ダンジョン情報
	public class QuestStartDetailInfo : IQuestStartDetailInfo
    {
        public QuestStartDetailInfo()
        {
        }

        public MasterDungeonData dungeon
        {
            get;
            set;
        }

        public uint dungeonId
        {
            get;
            set;
        }

        public MasterQuestData quest
        {
            get;
            set;
        }

        public uint questId
        {
            get;
            set;
        }

        public string helperId
        {
            get;
            set;
        }

        public uint partyIndex
        {
            get;
            set;
        }

        public MasterDungeonEventData dungeonEvent
        {
            get;
            set;
        }

        public bool useHelperNpc
        {
            get;
            set;
        }

        public uint helperNpcId
        {
            get;
            set;
        }

        public MasterQuestNpcHelperData npcData
        {
            get;
            set;
        }

		public uint dungeonEventId
		{
			get;
			set;
		}

		public float GetStaminaMultiplierBonus
		{
			get
			{
				// The event's multiplier applies only when its featureState equals 2. Any other
				// state, or no event at all, leaves the cost unscaled at 1.
				if( dungeonEvent != null &&
					dungeonEvent.featureState == 2 )
				{
					return dungeonEvent.staminaRequiredMultiplier;
				}

				return 1;
			}
		}

        public MasterQuestRestrictionData restriction {
            get
            {
                if(quest != null && quest.restriction != null)
                {
                    return quest.restriction;
                }

                return null;
            }
        }

		public uint requiredStamina
		{
			get
			{
				// Rounds the scaled cost with Mathf.Round and raises it to at least 1. Base 10
				// with multiplier 0.5 costs 5, while base 1 with multiplier 0.5 rounds 0.5 down to
				// 0, which is then raised to 1. Without a quest, the cost is uint.MaxValue.
				if(quest != null)
				{
					return (uint) UnityEngine.Mathf.Max( 1, UnityEngine.Mathf.Round( (float) quest.staminaRequired * GetStaminaMultiplierBonus ) );
				}

				return uint.MaxValue;
			}
		}
	}
}

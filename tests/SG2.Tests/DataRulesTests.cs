using SG2;
using Xunit;

namespace SG2.Tests
{
	// Rules of the data part (001_SG2) that the quest and status jobs rest on.
	public class DataRulesTests
	{
		static QuestStartDetailInfo Quest(uint stamina, uint featureState, float multiplier)
		{
			return new QuestStartDetailInfo {
				quest = new MasterQuestData { staminaRequired = stamina },
				dungeonEvent = new MasterDungeonEventData { featureState = featureState, staminaRequiredMultiplier = multiplier },
			};
		}

		[Fact]
		public void RequiredStaminaAppliesTheEventBonusRoundsAndKeepsAtLeastOne()
		{
			Assert.Equal(5u, Quest(10, 2, 0.5f).requiredStamina);
			Assert.Equal(10u, Quest(10, 1, 0.5f).requiredStamina);   // bonus only while featureState is 2
			Assert.Equal(2u, Quest(5, 2, 0.5f).requiredStamina);     // 2.5 rounds to even
			Assert.Equal(1u, Quest(1, 2, 0.4f).requiredStamina);     // never below 1
			Assert.Equal(uint.MaxValue, new QuestStartDetailInfo().requiredStamina);
		}
	}
}

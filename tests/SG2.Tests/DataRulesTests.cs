using System.IO;
using ProtoBuf;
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

		[Fact]
		public void MapIndexersGiveNullForAMissingKey()
		{
			var characters = new MasterCharacterDataMap();
			characters[7] = new MasterCharacterData();
			Assert.NotNull(characters[7]);
			Assert.Null(characters[8]);

			var rewards = new UserRewardDataMap();
			rewards[1] = new System.Collections.Generic.List<UserRewardData>();
			Assert.Null(rewards[1]);   // an empty list reads as none
		}

		[Fact]
		public void RequestSurvivesAProtobufRoundTrip()
		{
			var request = new UserStatusUpdateRequest { registry = true, stamina = true, ctoken = "c1", time = 42 };
			var stream = new MemoryStream();
			Serializer.Serialize(stream, request);
			stream.Position = 0;
			var back = Serializer.Deserialize<UserStatusUpdateRequest>(stream);
			Assert.True(back.registry);
			Assert.False(back.profile);
			Assert.True(back.stamina);
			Assert.Equal("c1", back.ctoken);
			Assert.Equal(42u, back.time);
		}

		[Fact]
		public void LogStringOfAMapListsEachPairAndNullLogsEmpty()
		{
			var map = new UserTicketExpirationDataMap();
			map[100] = 2;
			map[200] = 3;
			var ticket = new UserTicketData { amount = 5, expirations = map };
			Assert.Equal("amount=5,expirations=<<expiresAt=100,amount=2>,<expiresAt=200,amount=3>>", ticket.ToLogString());
			Assert.Equal(string.Empty, LoggingUtils.ObjectToString(null));
		}
	}
}

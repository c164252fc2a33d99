using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Job 7's helpers: the list HelperSelectionScreen.LoadHelpers shows and the help history MenuController.StartQuest counts.
	public class HelperTests
	{
		static UserPublicProfileData Profile(uint characterId, uint secondsAgo, string nickName = "Player")
		{
			return new UserPublicProfileData { nickName = nickName, rank = 2, lastAccessAt = MenuWorld.Now - secondsAgo,
				leader = new UserPublicLeaderData { characterId = characterId, level = 1 } };
		}

		// Gun 101, bit 201 and sword 301; two friends drawn, at least three shown, one help per friend; a friend of
		// the user's rank may help for 24 hours after their last access.
		static MasterData Master()
		{
			MasterData master = MenuWorld.Master();
			for (uint weapon = 1; weapon <= 3; weapon++)
			{
				master.characters[weapon * 100 + 1] = new MasterCharacterData { weaponType = weapon, maxLevel = 10 };
			}
			MasterCommonDefinitionsData common = master.commonDefinitions;
			common.maxBattleFriends = 2;
			common.maxBattleNotFriends = 2;
			common.minBattleHelperDisplay = 3;
			common.minBattleNotFriends = 1;
			common.maxHelpCount = 1;
			common.remainingTimeMax = 24;
			common.remainingTimeMin = 1;
			common.remainingTimeRankMarginMax = 50;
			return master;
		}

		// A quest without swords, with a bit and a sword NPC helper.
		static MasterQuestData Quest()
		{
			var npcs = new MasterQuestNpcHelperDataMap();
			foreach (uint id in new uint[] { 7, 8 })
			{
				var name = new TranslatedString();
				name["ja"] = name["en"] = "Guide" + id;
				npcs[id] = new MasterQuestNpcHelperData { profile = new MasterQuestNpcHelperProfileData { nickName = name, rank = 10,
					leader = new UserPublicLeaderData { characterId = id == 7 ? 201u : 301u, level = 1 } } };
			}
			return new MasterQuestData { npcHelpers = npcs, restriction = new MasterQuestRestrictionData {
				allowGunCharacter = true, allowBitCharacter = true, allowShieldCharacter = true } };
		}

		// HelperSelectionScreen with the parts LoadHelpers sets up (header, grid, sort button). Its row prefab is blank
		// here: the screen's OnWillAddHelper hook takes each helper the grid would show, in order, and leaves its row out.
		static HelperSelectionScreen Screen(List<UserPublicProfileProxy> rows)
		{
			var go = new GameObject("HelperSelection");
			go.SetActive(false);
			Phone.Child(go, "Contents/TopPanel/Bar/Caption/Label").AddComponent<LocalizedUILabelHelper>();
			Phone.Child(go, "Contents/TopPanel/Bar/Caption/Background").AddComponent<UIWidget>();
			GameObject grid = Phone.Child(go, "Contents/MiddlePanel/List/Container/Grid");
			grid.AddComponent<UIPanel>();
			grid.AddComponent<UISimpleGrid>();
			var screen = go.AddComponent<HelperSelectionScreen>();
			var prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			screen.sortButtonPrefab = Phone.Child(prefabs, "SortButton");
			screen.sortButtonPrefab.AddComponent<UIAnchorEx>();
			Phone.Button(screen.sortButtonPrefab, "Button");
			Phone.Child(screen.sortButtonPrefab, "TextLabel").AddComponent<LocalizedUILabelHelper>();
			screen.rowPrefab = Phone.Child(prefabs, "Row");
			screen.rowPrefab.AddComponent<UISimpleGridCell>();
			screen.descriptionRowPrefab = Phone.Child(prefabs, "Description");
			screen.descriptionRowPrefab.AddComponent<UISimpleGridCell>();
			screen.descriptionRowPrefab.AddComponent<UIAnchorExAnimator>();
			Phone.Child(screen.descriptionRowPrefab, "Label").AddComponent<LocalizedUILabelHelper>();
			screen.OnWillAddHelper = helper => { rows.Add(helper); return null; };
			go.SetActive(true);
			return screen;
		}

		static string[] Ids(List<UserPublicProfileProxy> list) { return list.Select(h => h.userId).ToArray(); }

		[Fact]
		public void ListShowsAllowedNpcsThenDrawnFriendsAndOthersByLastAccess()
		{
			UserData user = MenuWorld.User();
			user.helpers = new UserPublicProfileDataMap { { "h1", Profile(101, 50) }, { "h2", Profile(301, 10) }, { "f1", Profile(101, 100) },
				{ "bad", Profile(101, 5, "") } };
			user.friends = new UserPublicProfileDataMap { { "f1", Profile(101, 100) }, { "f2", Profile(201, 200) }, { "f3", Profile(101, 150) },
				{ "f4", Profile(101, 25 * 3600) } };
			MenuWorld.Start(user, Master());
			SG2Instance.UserHelperHistory.AddHelperCount("f3");

			MasterQuestData quest = Quest();
			var shown = new List<UserPublicProfileProxy>();
			HelperSelectionScreen screen = Screen(shown);
			screen.LoadHelpers(new QuestStartDetailInfo { quest = quest });
			Assert.Equal(Ids(screen.Helpers), Ids(shown));
			// f3 has used its help, f4 is out of time, h2 and NPC 8 carry swords, "bad" has no name; one other fills the three.
			Assert.Equal(new[] { "7", "h1", "f1", "f2" }, Ids(shown));
			Assert.True(shown[0].IsNpc);
			Assert.Equal("Guide7", shown[0].nickName);
			Assert.Same(quest.npcHelpers[7], ((UserNpcHelperProxy)shown[0]).NpcData);
			Assert.True(shown[2].IsFriend);
			Assert.False(shown[1].IsFriend);
		}

		[Fact]
		public void HelpCountIsKeptUntilTheFriendIsOnlineAgainOrAWeekOld()
		{
			MasterData master = Master();
			UserData user = MenuWorld.User();
			user.friends = new UserPublicProfileDataMap { { "f1", Profile(101, 100) }, { "old", Profile(101, 8 * 24 * 3600) } };
			MenuWorld.Start(user, master);
			UserHelperHistoryManager history = SG2Instance.UserHelperHistory;
			history.AddHelperCount("f1");
			history.AddHelperCount("old");
			history.AddHelperCount("nobody");   // not a helper nor a friend: not counted
			Assert.Equal(0u, history.GetHelpCount("nobody"));
			Assert.Empty(new UserHelperListProxy().All);

			// The next run of the game reads the counts back.
			GameStart.Reboot();
			SG2Instance.Master.Data = master;
			SG2Instance.User.Data = user;
			history = SG2Instance.UserHelperHistory;
			Assert.Equal(1u, history.GetHelpCount("f1"));

			// A status brings f1's newer access: its count starts over; the week-old entry is dropped.
			UserPublicProfileDataMap friends = new UserPublicProfileDataMap { { "f1", Profile(101, 10) }, { "old", user.friends["old"] } };
			Assert.Null(SG2Instance.User.UpdateData((prev, cur, now) => cur.ReadFriends(friends, now)));
			Assert.Equal(new[] { "f1" }, Ids(new UserHelperListProxy().All));
			Assert.Equal(0u, history.GetHelpCount("f1"));
			Assert.Equal(0u, history.GetHelpCount("old"));
		}
	}
}

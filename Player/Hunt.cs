// The Menu scene's hunt event screens, as a notice's link opens them: the hunt dungeon's screen (its banner and its row),
// the point reward list, the trophy exchange and its popup; and the hunt reward row the mission clear's hunt alert also
// shows. Each prefab a blank object carrying the components, named children and fields the code reads.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		// The hunt dungeon's screen (MenuController.huntQuestPrefab): the mode button back to the dungeons, the event's banner
		// (its publish message, quest and detail buttons) whose quest button pushes the Menu's quest list, and the row with the
		// points, trophies and next reward, whose two buttons push the point reward list and the trophy exchange. Both lists
		// (with their back buttons, each row in sight at once) show a frame behind a header (the points or trophies had) and a
		// row a reward; a row's exchange asks its popup first.
		static GameObject Hunt(Transform prefabs, GameObject dungeons)
		{
			GameObject go = Node(prefabs, "HuntDungeonSelection");
			HuntDungeonSelectionScreen screen = go.AddComponent<HuntDungeonSelectionScreen>();
			screen.listPrefab = ListPrefab(prefabs);
			screen.normalModeButton = Node(go.transform, "NormalMode");
			Node(screen.normalModeButton.transform, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton));
			screen.bannerPrefab = Slider<HuntBannerSlider>(prefabs, "HuntBanner").gameObject;
			screen.selectQuestPrefab = dungeons.GetComponent<DungeonSelectionScreen>().selectQuestPrefab;
			screen.rowPrefab = Parts(Row(prefabs, "HuntRow", typeof(HuntDungeonSelectionRow)).GetComponent<HuntDungeonSelectionRow>());

			GameObject header = Row(prefabs, "HuntHeader", typeof(UIAnchorEx));
			Label(Node(header.transform, "HaveHuntPoint").transform, "Value");
			GameObject frame = Node(prefabs, "HuntFrame", typeof(UISprite), typeof(UIStretchEx));
			GameObject list = ClippedList(prefabs);
			HuntPointRewardScreen rewards = Pushed<HuntPointRewardScreen>(prefabs, "HuntPointReward", list);
			rewards.headerPrefab = header;
			rewards.framePrefab = frame;
			rewards.rowPrefab = Parts(HuntRow<HuntPointRewardRow>(Row(prefabs, "HuntPointRow", typeof(UIAnchorEx))));
			screen.rewordListPrefab = rewards.gameObject;

			HuntTrophyExchangeScreen exchange = Pushed<HuntTrophyExchangeScreen>(prefabs, "HuntTrophyExchange", list);
			exchange.headerPrefab = header;
			exchange.framePrefab = frame;
			HuntTrophyExchangeRow row = HuntRow<HuntTrophyExchangeRow>(Row(prefabs, "HuntExchangeRow", typeof(UIAnchorEx)));
			row.wordExchange = Node(row.gameObject.transform, "wordExchange", typeof(UISprite), typeof(LocalizedStateUISpriteHelper)).GetComponent<LocalizedStateUISpriteHelper>();
			exchange.rowPrefab = Parts(row);
			HuntTrophyExchangePopup popup = MessagePopup<HuntTrophyExchangePopup>(prefabs, "HuntTrophyExchangePopup");
			popup.rewardIcon = HuntIcon(popup.gameObject.transform);
			exchange.trophyExchangePopupPrefab = popup.gameObject;
			screen.exchangeListPrefab = exchange.gameObject;
			return go;
		}

		// A hunt reward row of type T on the object given, with its reward's icon; the caller fills the row's other parts.
		static T HuntRow<T>(GameObject go) where T : HuntRewardRow
		{
			T row = go.AddComponent<T>();
			row.rewardIcon = HuntIcon(go.transform);
			return row;
		}

		// A hunt reward's icon: the item's sprite or the character's SD picture, and the background and word a closed
		// reward hides.
		static HuntRewardIcon HuntIcon(Transform parent)
		{
			HuntRewardIcon icon = Part<HuntRewardIcon>(parent, "rewardIcon");
			icon.characterSD = Node(icon.gameObject.transform, "characterSD", typeof(UITexture), typeof(CharacterSDTexture)).GetComponent<CharacterSDTexture>();
			Parts(icon);
			return icon;
		}
	}
}

// The Menu scene's screens for a returning user: the day's login bonus (its stage of reward icons, the leader running
// to today's, its banner and the two reward popups), the cumulative login popup and the play mode select (its solo,
// create and join rows, and the dungeon banner), each prefab a blank object carrying the components and named children
// the code finds.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		// The login bonus: the banner's anchor, the shades, the skip button over the screen and the "tap to next" mark.
		static GameObject LoginBonus(Transform prefabs)
		{
			GameObject go = Node(prefabs, "LoginBonus");
			LoginBonusScreen screen = go.AddComponent<LoginBonusScreen>();
			screen.loginBonusBannerPrefab = LoginBonusBanner(prefabs);
			screen.loginBonusStagePrefab = LoginBonusStage(prefabs);
			screen.loginBonusCharacterPrefab = Node(prefabs, "LoginBonusCharacter", typeof(LoginBonusCharacter));
			LoginBonusCurrentPopup current = MessagePopup<LoginBonusCurrentPopup>(prefabs, "LoginBonusCurrentPopup");
			current.bonusIcon = LoginBonusIcon(current.gameObject.transform);
			screen.loginBonusCurrentPopupPrefab = Parts(current);
			LoginBonusNextPopup next = MessagePopup<LoginBonusNextPopup>(prefabs, "LoginBonusNextPopup");
			next.iconRoot = Node(next.gameObject.transform, "IconRoot");
			next.bonusIcon = LoginBonusIcon(next.iconRoot.transform);
			next.messageAnchor = next.localizedMessage.gameObject.AddComponent<UIAnchorEx>();
			screen.loginBonusNextPopupPrefab = next.gameObject;
			return Parts(screen);
		}

		// The banner: its title, the title that flashes over it (both found by name) and the ribbon, on a panel.
		static GameObject LoginBonusBanner(Transform prefabs)
		{
			GameObject go = Node(prefabs, "LoginBonusBanner", typeof(UIPanel), typeof(LoginBonusBannerDirector), typeof(LoginBonusBanner));
			LoginBonusBanner banner = go.GetComponent<LoginBonusBanner>();
			banner._spriteTitle = Part<UISprite>(go.transform, "SpriteTitle");
			banner._enphasizeSpriteTitle = Part<UISprite>(go.transform, "EnphasizeSpriteTitle");
			banner.particleGlitter = Part<ParticleSystem>(go.transform, "Glitter");
			banner.particleFlash = Part<ParticleSystem>(go.transform, "Flash");
			return Parts(banner);
		}

		// The stage: a unit a day (its route, pop sprite, day label and icon) in a row under the progress anchor.
		static GameObject LoginBonusStage(Transform prefabs)
		{
			GameObject unit = Node(prefabs, "LoginBonusUnit");
			LoginBonusProgressUnit contents = unit.AddComponent<LoginBonusProgressUnit>();
			contents.daysLabel = Label(unit.transform, "Days").gameObject;
			contents.bonusIconPrefab = LoginBonusIcon(prefabs).gameObject;
			Parts(contents);
			LoginBonusProgress progress = Node(prefabs, "LoginBonusProgress", typeof(LoginBonusProgress)).GetComponent<LoginBonusProgress>();
			progress.progressUnitPrefab = unit;
			LoginBonusStage stage = Node(prefabs, "LoginBonusStage", typeof(LoginBonusStage)).GetComponent<LoginBonusStage>();
			stage.progressPrefab = progress.gameObject;
			return Parts(stage);
		}

		// A reward's icon: the item's sprite or the character's SD picture, the count, the part that scales and shakes, and
		// the glitter.
		static LoginBonusIcon LoginBonusIcon(Transform parent)
		{
			LoginBonusIcon icon = Node(parent, "LoginBonusIcon", typeof(LoginBonusIcon)).GetComponent<LoginBonusIcon>();
			Transform t = icon.gameObject.transform;
			icon.iconParent = Node(t, "IconParent");
			icon.iconSprite = Node(icon.iconParent.transform, "Icon", typeof(UISprite));
			icon.unitIconSprite = Node(icon.iconParent.transform, "Unit", typeof(UITexture), typeof(CharacterSDTexture));
			icon.valueLabel = Label(t, "Value").gameObject;
			icon.particleGlitter = Part<ParticleSystem>(t, "Glitter");
			return icon;
		}

		// The cumulative login popup: today's reward (its icon and the label found by name) or the next one, the count and
		// the words each layout shows, and the OK button.
		public static GameObject CumulativeLogin(Transform prefabs)
		{
			CumulativeLoginPopup popup = Popup<CumulativeLoginPopup>(prefabs, "CumulativeLogin");
			Transform t = popup.gameObject.transform;
			popup.todaysReward = Node(t, "Today").transform;
			SysFontLabel(popup.todaysReward, "RewadLabel");
			popup.rewardIcon = Part<UISprite>(popup.todaysReward, "Icon");
			popup.characterSdTexture = Node(popup.todaysReward, "Character", typeof(UITexture), typeof(CharacterSDTexture)).GetComponent<CharacterSDTexture>();
			popup.particle = Part<ParticleSystem>(t, "Particle");
			foreach (string anchor in new string[] { "anchorRestDays", "anchorBonus", "anchorBonusContents" })
				typeof(CumulativeLoginPopup).GetField(anchor).SetValue(popup, Part<UIAnchorEx>(t, anchor));
			return Parts(popup);
		}

		// The play mode select: the menu row (solo, create a room, join one: the lobby's popup and party select) and the
		// dungeon banner; a banner's tap opens the dungeon's quests.
		static GameObject PlayMode(Transform prefabs, GameObject dungeons)
		{
			GameObject go = Node(prefabs, "PlayModeSelect");
			PlayModeSelectScreen screen = go.AddComponent<PlayModeSelectScreen>();
			screen.listPrefab = ListPrefab(prefabs);
			GameObject row = Row(prefabs, "PlayModeMenu");
			PlayModeMenu menu = row.AddComponent<PlayModeMenu>();
			menu.btnSelectSolo = Button(Node(row.transform, "Solo").transform);
			menu.btnSelectCreateRoom = Button(Node(row.transform, "CreateRoom").transform);
			menu.btnSelectJoinRoom = Button(Node(row.transform, "JoinRoom").transform);
			menu.roomConfigPopup = RoomConfig(prefabs);
			menu.multiPlayPartySelectPrefab = PartySelect(prefabs, dungeons);
			Serialized(screen, "menuPrefab", row);
			Serialized(screen, "bannerPrefab", Slider<PlayModeBannerSlider>(prefabs, "DungeonBanner").gameObject);
			Serialized(screen, "selectQuestPrefab", dungeons.GetComponent<DungeonSelectionScreen>().selectQuestPrefab);
			return go;
		}

		// A banner slider in a list row: the grid of banner textures under its clipping panel, the outline that sizes a
		// cell, the detail container and the buttons.
		static T Slider<T>(Transform prefabs, string name) where T : BannerSlider
		{
			GameObject go = Row(prefabs, name);
			T slider = go.AddComponent<T>();
			Transform bottom = Node(go.transform, "Bottom", typeof(UIAnchorExAnimator)).transform;
			Node(Node(bottom, "GridAdjust", typeof(UIPanel)).transform, "Grid");
			Part<UIStretchEx>(bottom, "Outline");
			Node(go.transform, "DetailContainer", typeof(UIAnchorEx));
			slider.texturePrefab = Node(prefabs, "BannerTexture", typeof(BannerTexture));
			Node(slider.texturePrefab.transform, "Texture", typeof(UITexture), typeof(UIStretchEx));
			foreach (string button in new string[] { "prevButton", "nextButton" })
			{
				GameObject b = Node(go.transform, button, typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton), typeof(TweenPosition));
				typeof(BannerSlider).GetField(button).SetValue(slider, b.GetComponent<SimpleButton>());
				typeof(BannerSlider).GetField(button + "TweenPos").SetValue(slider, b.GetComponent<TweenPosition>());
			}
			Parts(slider);
			return slider;
		}
	}
}

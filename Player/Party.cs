// The Menu scene's party screens: the party menu's list and the screens its rows open (formation with its list, fortify,
// evolution, sell, catalogue), each on the deck box with its thumbs, overlays and sort popup; the material box and the
// fortify animation; each prefab a blank object carrying the components and named children the code finds.
using UnityEngine;
using SG2;

namespace Player
{
	public static partial class Scenes
	{
		// The party menu: a list of rows (title, explanation, icon, the button on "Background"), a screen for each.
		public static GameObject PartyScreen(Transform prefabs)
		{
			GameObject detail = CharacterDetailScreen(prefabs);
			GameObject go = Node(prefabs, "PartyMain");
			PartyMainScreen screen = go.AddComponent<PartyMainScreen>();
			screen.listPrefab = ListPrefab(prefabs);
			screen.rowPrefab = MenuRow(prefabs, "PartyMainRow");
			screen.formationPrefab = FormationScreen(prefabs, detail);
			PartyFortifyScreen fortify = MaterialScreen<PartyFortifyScreen>(prefabs, "PartyFortify", detail);
			fortify.animPrefab = FortifyAnimation(prefabs, detail, fortify.thumbPrefab);
			screen.fortifyPrefab = fortify.gameObject;
			PartyEvolutionScreen evolution = MaterialScreen<PartyEvolutionScreen>(prefabs, "PartyEvolution", detail);
			evolution.animPrefab = fortify.animPrefab;
			screen.evolutionPrefab = evolution.gameObject;
			screen.sellPrefab = MaterialScreen<PartySellScreen>(prefabs, "PartySell", detail).gameObject;
			screen.catalogPrefab = Parts(DeckScreen<PartyCatalogScreen>(prefabs, "PartyCatalog", detail));
			return go;
		}

		// A party screen: its background and the thumbs and overlays it shows.
		static T PartyBase<T>(Transform prefabs, string name, GameObject detail) where T : PartyBaseScreen
		{
			T screen = Node(prefabs, name, typeof(T)).GetComponent<T>();
			screen.backgroundSprite = Part<UISprite>(screen.gameObject.transform, "Background");
			screen.thumbPrefab = Thumb(prefabs, detail);
			screen.overlayPrefab = ThumbOverlay(prefabs);
			return screen;
		}

		// A deck screen: the deck box between its top and bottom marks (placed by the background), with its sort button's
		// popup; the caller adds the screen's parts.
		static T DeckScreen<T>(Transform prefabs, string name, GameObject detail) where T : PartyBaseScreen
		{
			T screen = PartyBase<T>(prefabs, name, detail);
			screen.backgroundSprite.gameObject.AddComponent<UIAnchorEx>();
			screen.backgroundSprite.gameObject.AddComponent<UIStretchEx>();
			screen.deckBoxContainer = Node(screen.gameObject.transform, "DeckBoxContainer").transform;
			foreach (string mark in new string[] { "Top", "Bottom" }) Part<UIAnchorEx>(screen.deckBoxContainer, mark);
			screen.deckBoxPrefab = DeckBox(prefabs, screen.thumbPrefab);
			screen.sortMenuPopupPrefab = SortMenu(prefabs);
			return screen;
		}

		// The deck box: the grid of thumbs, its sort button (with its label) and the counters.
		static GameObject DeckBox(Transform prefabs, GameObject thumb)
		{
			GameObject box = Node(prefabs, "DeckBox");
			DeckBox deckBox = box.AddComponent<DeckBox>();
			Transform grid = Node(Node(box.transform, "Contents").transform, "Grid", typeof(UIPanel), typeof(UIPanelClipRangeAdapt), typeof(UITableGrid)).transform;
			// The clip range the grid shows: five thumbs a line, ten lines.
			grid.GetComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 500f, 1000f);
			deckBox.characterThumbPrefab = thumb;
			GameObject sort = Node(box.transform, "Sort");
			deckBox.sortButton = Button(sort.transform);
			Label(sort.transform, "Label");
			deckBox.characterMaxCounter = SysFontLabel(box.transform, "MaxCounter");
			deckBox.characterCurrentCounter = SysFontLabel(box.transform, "CurrentCounter");
			return box;
		}

		// The sort popup: the parts its sort buttons (a button and a label each) go under, its window and the done button.
		static GameObject SortMenu(Transform prefabs)
		{
			SortMenuPopup popup = Popup<SortMenuPopup>(prefabs, "SortMenu");
			Transform t = popup.gameObject.transform;
			SortButton sort = Node(prefabs, "SortMenuButton", typeof(SortButton)).GetComponent<SortButton>();
			sort.button = Button(sort.gameObject.transform);
			sort.label = SysFontLabel(sort.gameObject.transform, "Label").GetComponent<UISysFontLabel>();
			popup.sortButtonPrefab = sort.gameObject;
			popup.movePartsPrefab = Node(t, "MoveParts");
			popup.sortWindowPrefab = Node(t, "Window", typeof(UISprite));
			popup.doneButtonPrefab = Button(Node(t, "Done").transform);
			return popup.gameObject;
		}

		// A screen that puts materials to a base (fortify, evolution, sell): the material box's frame and thumb container,
		// the parameters and the buttons.
		static T MaterialScreen<T>(Transform prefabs, string name, GameObject detail) where T : PartyMaterialBaseScreen
		{
			T screen = DeckScreen<T>(prefabs, name, detail);
			screen.materialBoxFrame = Node(screen.gameObject.transform, "MaterialBoxFrame", typeof(UISprite), typeof(UIStretchEx)).GetComponent<UIWidget>();
			GameObject container = Node(prefabs, "BoxThumbContainer", typeof(UIAnchorEx), typeof(UIAnchorExAnimator), typeof(BoxCharacterThumbContainer));
			Thumb(container.transform, detail);
			screen.thumbContainerPrefab = container;
			Parts(screen);
			return screen;
		}

		// The fortify animation (also the evolution's): the base's detail, its SD picture and thumb, the materials flying to
		// it with their line effect, the light effects.
		static GameObject FortifyAnimation(Transform prefabs, GameObject detail, GameObject thumb)
		{
			PartyFortifyAnimationScreen animation = Node(prefabs, "PartyFortifyAnimation", typeof(PartyFortifyAnimationScreen)).GetComponent<PartyFortifyAnimationScreen>();
			animation.infoPrefab = detail;
			animation.characterSDPrefab = Node(prefabs, "FortifySD", typeof(UITexture), typeof(CharacterSDTexture));
			animation.thumbPrefab = thumb;
			PartyFortifyAnimationMaterialCharacter material = Node(prefabs, "FortifyMaterial", typeof(PartyFortifyAnimationMaterialCharacter)).GetComponent<PartyFortifyAnimationMaterialCharacter>();
			material.lineEffectPrefabs = new GameObject[] { Bundles.Particle(prefabs, "FortifyLine") };
			animation.animatedMaterialPrefab = Parts(material);
			// The materials fly to the base through one mid-point.
			animation.animatedMaterialPathMidPoints = new Vector2[] { Vector2.zero };
			animation.lightEffectPrefab = Bundles.Particle(prefabs, "FortifyLight");
			animation.lightEffectPrefabC = Bundles.Particle(prefabs, "FortifyLightC");
			animation.lightEffectPrefabD = Bundles.Particle(prefabs, "FortifyLightD");
			return Parts(animation);
		}

		// The formation: the parties as pages of slots (a thumb each, with its row of skills under it), the party's
		// parameters (an attack a weapon), and the list screen a slot's tap opens to pick its character.
		static GameObject FormationScreen(Transform prefabs, GameObject detail)
		{
			PartyFormationScreen screen = PartyBase<PartyFormationScreen>(prefabs, "PartyFormation", detail);
			Transform t = screen.gameObject.transform;
			screen.attackParametersLabel = new I18n.LocalizableBase[4];
			for (int i = 0; i < screen.attackParametersLabel.Length; i++) screen.attackParametersLabel[i] = Label(t, "Attack" + i);
			PartySlider slider = Slider(t, prefabs);
			slider.gridCellName = "Party";
			screen.partyCharacters = slider.gameObject.transform;
			screen.slotsPrefab = Node(prefabs, "FormationSlots");
			Node(screen.slotsPrefab.transform, "CellSize", typeof(UIStretchEx));
			for (int i = 0; i < UserPartyData.SIZE; i++) Node(screen.slotsPrefab.transform, "Slot" + i);
			GameObject row = Node(prefabs, "CharaRow", typeof(PartyCharaRowContents));
			Node(row.transform, "Background", typeof(BoxCollider), typeof(UISlicedSprite), typeof(SimpleButton));
			Skills(row.GetComponent<PartyCharaRowContents>(), Node(row.transform, "UserData").transform);
			screen.charaRowPrefab = row;
			screen.partyFormationListContentsPrefab = Parts(DeckScreen<PartyFormationListScreen>(prefabs, "PartyFormationList", detail));
			return Parts(screen);
		}

		// The parties' pages: their grid (each page named after gridCellName), the outline that sizes a page, the previous and
		// next buttons and the paging icons.
		static PartySlider Slider(Transform parent, Transform prefabs)
		{
			PartySlider slider = Part<PartySlider>(parent, "Slider");
			Transform t = slider.gameObject.transform;
			slider.grid = Node(t, "Grid").transform;
			slider.outline = Part<UIStretchEx>(t, "Outline");
			slider.prevButton = Node(t, "Prev", typeof(BoxCollider), typeof(SimpleButton), typeof(TweenPosition)).GetComponent<SimpleButton>();
			slider.prevButtonTweenPos = slider.prevButton.GetComponent<TweenPosition>();
			slider.nextButton = Node(t, "Next", typeof(BoxCollider), typeof(SimpleButton), typeof(TweenPosition)).GetComponent<SimpleButton>();
			slider.nextButtonTweenPos = slider.nextButton.GetComponent<TweenPosition>();
			slider.pagingIconManager = Part<PagingIconManager>(t, "Paging");
			slider.pagingIconManager.iconPrefab = Node(prefabs, "PagingIcon", typeof(UISprite), typeof(PagingIcon));
			return slider;
		}

		// A row's "UserData": the skill's and leader skill's title and explanation (and the text for no leader skill), and
		// the abilities: the header the icons line up after and the text for none (serialized).
		static void Skills(CharacterThumbRowContents row, Transform user)
		{
			foreach (string skill in new string[] { "Skill", "LeaderSkill" })
			{
				Transform s = Node(user, skill).transform;
				Label(s, "Title");
				Label(s, "Explanation");
			}
			Label(user.Find("LeaderSkill"), "TitleNone");
			Transform ability = Node(user, "Ability").transform;
			Serialized(row, "transAbilityHeader", Part<UISprite>(ability, "Header").transform);
			Serialized(row, "transAbilityNoneText", SysFontLabel(ability, "None").transform);
		}

		// The services' UIPartsCreator with its ability icon: a sprite that takes a press (the ability's popup). The icon goes
		// under an inactive child of the creator, so it lives across the scenes as the creator does.
		static GameObject PartsCreator(Transform prefabs)
		{
			GameObject creator = Node(prefabs, "UIPartsCreator", typeof(UIPartsCreator));
			GameObject kept = Node(creator.transform, "Prefabs");
			kept.SetActive(false);
			Serialized(creator.GetComponent<UIPartsCreator>(), "abilityIconTemplate", Node(kept.transform, "AbilityIcon", typeof(UISprite), typeof(BoxCollider), typeof(SimpleButton), typeof(AbilityIcon)));
			return creator;
		}

		// A character's thumb: its picture on "Character" (the button that takes the press), the empty and loading sprites,
		// the "Level" label; the detail screen on a long press.
		static GameObject Thumb(Transform parent, GameObject detail)
		{
			CharacterThumb thumb = Node(parent, "CharacterThumb", typeof(CharacterThumb)).GetComponent<CharacterThumb>();
			GameObject character = Node(thumb.gameObject.transform, "Character", typeof(UITexture), typeof(ResourceUITexture), typeof(BoxCollider), typeof(SimpleButton));
			thumb.character = character.GetComponent<ResourceUITexture>();
			thumb.button = character.GetComponent<SimpleButton>();
			thumb.localizedLevel = Label(thumb.gameObject.transform, "Level");
			thumb.infoPrefab = detail;
			return Parts(thumb);
		}

		// The overlay over a thumb: the sprites it finds by name.
		static GameObject ThumbOverlay(Transform prefabs)
		{
			GameObject go = Node(prefabs, "Overlay", typeof(CharacterThumbOverlay));
			foreach (string part in new string[] { "Background", "Number", "Favorite" }) Part<UISprite>(go.transform, part);
			foreach (string part in new string[] { "Foreground", "Frame" }) Node(go.transform, part, typeof(UISprite), typeof(TweenColor));
			foreach (string part in new string[] { "CenterSprite", "SkillLevelIcon", "SellIcon" }) Node(go.transform, part, typeof(UISprite), typeof(TweenAlpha));
			return go;
		}
	}
}

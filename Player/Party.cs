// The Menu scene's party screens: the party menu's list and the fortify screen with its deck box, thumbs, overlays,
// material box and the fortify animation, each prefab a blank object carrying the components and named children the
// code finds.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		// The party menu: a list of rows (title, explanation, icon, the button on "Background"), fortify among them.
		static GameObject PartyScreen(Transform prefabs)
		{
			GameObject detail = CharacterDetailScreen(prefabs);
			GameObject go = Node(prefabs, "PartyMain");
			PartyMainScreen screen = go.AddComponent<PartyMainScreen>();
			screen.listPrefab = ListPrefab(prefabs);
			GameObject row = Node(prefabs, "PartyMainRow", typeof(UISimpleGridCell), typeof(UIAnchorExAnimator));
			foreach (string label in new string[] { "Title", "Explanation" }) Label(row.transform, label).gameObject.AddComponent<UIAnchorEx>();
			Part<UISprite>(row.transform, "Icon");
			Node(row.transform, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton));
			screen.rowPrefab = row;
			screen.fortifyPrefab = FortifyScreen(prefabs, detail);
			return go;
		}

		// The fortify screen: the deck box between its top and bottom marks, the chosen base's place, the material box
		// and its frame, the parameters, the buttons; the thumbs and overlays the deck and the boxes show.
		static GameObject FortifyScreen(Transform prefabs, GameObject detail)
		{
			GameObject go = Node(prefabs, "PartyFortify");
			PartyFortifyScreen screen = go.AddComponent<PartyFortifyScreen>();
			screen.backgroundSprite = Node(go.transform, "Background", typeof(UISprite), typeof(UIAnchorEx), typeof(UIStretchEx)).GetComponent<UISprite>();
			screen.deckBoxContainer = Node(go.transform, "DeckBoxContainer").transform;
			foreach (string mark in new string[] { "Top", "Bottom" }) Part<UIAnchorEx>(screen.deckBoxContainer, mark);
			screen.materialBoxFrame = Node(go.transform, "MaterialBoxFrame", typeof(UISprite), typeof(UIStretchEx)).GetComponent<UIWidget>();
			Parts(screen);
			GameObject thumb = Thumb(prefabs, detail);
			screen.thumbPrefab = thumb;
			screen.overlayPrefab = ThumbOverlay(prefabs);
			GameObject container = Node(prefabs, "BoxThumbContainer", typeof(UIAnchorEx), typeof(UIAnchorExAnimator), typeof(BoxCharacterThumbContainer));
			Thumb(container.transform, detail);
			screen.thumbContainerPrefab = container;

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
			screen.deckBoxPrefab = box;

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
			Parts(animation);
			screen.animPrefab = animation.gameObject;
			return go;
		}

		// A character's thumb: its picture on "Character", the empty and loading sprites, the "Level" label and the button;
		// the detail screen on a long press.
		static GameObject Thumb(Transform parent, GameObject detail)
		{
			CharacterThumb thumb = Node(parent, "CharacterThumb", typeof(CharacterThumb)).GetComponent<CharacterThumb>();
			thumb.character = Node(thumb.gameObject.transform, "Character", typeof(UITexture), typeof(ResourceUITexture)).GetComponent<ResourceUITexture>();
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

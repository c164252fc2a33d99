// The Menu scene's shop, gacha, hunt event and achievement screens, and the age popup the stone purchase asks first,
// each prefab a blank object carrying the components, named children and fields the code reads.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		// The shop: the party menu's list and rows (buy stones, recover stamina, expand the box); the buy-stones screen and
		// the two spend popups go on the scene's controller.
		static GameObject Shop(ScreenController controller, Transform prefabs, GameObject party)
		{
			GameObject go = Node(prefabs, "ShopMain");
			ShopMainScreen screen = go.AddComponent<ShopMainScreen>();
			screen.listPrefab = party.GetComponent<PartyMainScreen>().listPrefab;
			screen.rowPrefab = party.GetComponent<PartyMainScreen>().rowPrefab;
			controller.extendCharacterPopupPrefab = controller.staminaRecoverPopupPrefab = SpendPopupPrefab(prefabs);
			Part<UILabel>(Node(controller.staminaRecoverPopupPrefab.transform, "Character").transform, "Value");
			return go;
		}

		// The age manager the first scene makes (it lives on across the scenes), with its age popup kept under an inactive
		// child: its three buttons, one an age group.
		static GameObject AgeManager(Transform prefabs)
		{
			GameObject go = Node(prefabs, "AgeAuthenticationManager", typeof(AgeAuthenticationManager));
			GameObject kept = Node(go.transform, "Prefabs");
			kept.SetActive(false);
			FlexiblePopup popup = Popup<FlexiblePopup>(kept.transform, "AgeAuthentication");
			foreach (string age in new string[] { "FifteenOrLess", "SixteenToNineteen", "TwentyOrMore" })
				Node(Node(Node(popup.gameObject.transform, age).transform, "Button").transform, "Background", typeof(BoxCollider), typeof(SimpleButton));
			Serialized(go.GetComponent<AgeAuthenticationManager>(), "_ageAuthenticationPrefab", popup.gameObject);
			return go;
		}
	}
}

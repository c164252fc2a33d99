using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// The effects pool as the battle's UI registers it and hands out its damage labels.
	public class UiHelperTests
	{
		// The quest scene's battle UI with blank effect prefabs; the damage label carries the label its set-up finds.
		static BattleUIController BattleUI()
		{
			GameStart.NewData();
			new GameObject("UI Root", typeof(UIRoot), typeof(UIRootHelper));
			var go = new GameObject("Battle");
			go.SetActive(false);
			foreach (string layer in new string[] { "BottomLayer", "MiddleLayer", "TopLayer", "UILayer", "ScreenLeft" })
				Phone.Child(go, "BottomRight/Stage/" + layer);
			var ui = go.AddComponent<BattleUIController>();
			var prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			ui.hitPointsStringPrefab = Phone.Child(prefabs, "HitPointsString");
			Phone.Child(ui.hitPointsStringPrefab, "Label").AddComponent<UILabel>();
			ui.hitPointsStringPrefab.AddComponent<AnimatedHitPointsLabel>();
			ui.huntPointsStringPrefab = Phone.Child(prefabs, "HuntPointsString");
			ui.huntPointsEffectPrefab = Phone.Child(prefabs, "HuntPointsEffect");
			ui.coinsGrantPrefab = Phone.Child(prefabs, "CoinsGrant");
			ui.characterGrantPrefab = Phone.Child(prefabs, "CharacterGrant");
			ui.podPrefab = Phone.Child(prefabs, "Pod");
			ui.cellBallEffectPrefab = new CellBallEffectLOD[0];
			go.SetActive(true);
			ui.Initialize();
			return ui;
		}

		[Fact]
		public void DamageLabelsAreRecycledAfterTheirDelayHandedBackBeforeANewOneAndKeptUpToTheMax()
		{
			BattleUIController ui = BattleUI();
			Assert.Equal(2, ui.UILayer.childCount);       // two hunt point effects made beforehand
			Assert.Equal(3, ui.MiddleLayer.childCount);   // two pods and a coin effect

			var labels = new AnimatedHitPointsLabel[11];
			for (int i = 0; i < labels.Length; i++)
				labels[i] = ui.InstantiateHitPoints(new Vector2(i, 0));
			Assert.Equal(13, ui.UILayer.childCount);
			Assert.Equal(new Vector3(3, 0, 0), labels[3].transform.localPosition);

			foreach (AnimatedHitPointsLabel label in labels)
				ui.RecycleHitPoints(label);
			Engine.Step(1f);
			Assert.True(labels[0].gameObject.activeSelf);   // still shown until its delay is over
			Engine.Step(1f);
			Engine.Step(0.1f);
			Assert.False(labels[0].gameObject.activeSelf);
			Assert.Equal(12, ui.UILayer.childCount);      // ten kept, one past the max destroyed
			AnimatedHitPointsLabel again = ui.InstantiateHitPoints(Vector2.zero);
			Assert.Contains(again, labels);
			Assert.True(again.gameObject.activeSelf);
			Assert.Equal(12, ui.UILayer.childCount);
		}
	}
}

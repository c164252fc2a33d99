using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// The game's own UI helpers: the effects pool.
	public class UiHelperTests
	{
		[Fact]
		public void PoolHandsBackARecycledInstanceBeforeMakingANewOneAndKeepsNoMoreThanItsMax()
		{
			GameStart.NewData();
			Transform layer = new GameObject("UILayer").transform;
			var prefab = new GameObject("HitPointsString");
			ObjectPool pool = ObjectPool.Instance;
			pool.Register(prefab, 1, 2, BattleUIController.CreateEffectInstantiator(layer), null);
			Assert.Equal(1, layer.childCount);   // made beforehand

			GameObject first = pool.Instantiate(prefab, true);
			GameObject second = pool.Instantiate(prefab, true);
			Assert.Equal(2, layer.childCount);
			ObjectPool.SafeRecycle(first);
			Assert.False(first.activeSelf);
			Assert.Same(first, pool.Instantiate(prefab, true));
			Assert.True(first.activeSelf);
			Assert.Equal(2, layer.childCount);

			GameObject third = pool.Instantiate(prefab, true);
			ObjectPool.SafeRecycle(first);
			ObjectPool.SafeRecycle(second);
			ObjectPool.SafeRecycle(third);   // past the max: destroyed
			var loose = new GameObject("NotPooled");
			ObjectPool.SafeRecycle(loose);
			Engine.Step(0.1f);
			Assert.True(third == null);
			Assert.True(loose == null);
			Assert.False(first == null);
			ObjectPool.SafeClear(prefab);
		}
	}
}

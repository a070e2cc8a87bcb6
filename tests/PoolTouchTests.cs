using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The pool and touch rules that the game's jobs rest on, through the game's own classes on the engine stand-in.
/// </summary>
public class PoolTouchTests
{
	[Fact]
	public void RingPoolReservesFreesAndCounts()
	{
		// Root and its instance holder are reused when another test has already built them, so
		// every ring ends up under that one holder, as checked below.
		GameObject root = GameObject.Find("/Root") ?? new GameObject("Root");
		if (root.transform.Find("#[Instancied]") == null)
		{
			new GameObject("#[Instancied]").transform.parent = root.transform;
		}
		GameObject prefab = new GameObject("Ring");
		prefab.AddComponent<Ring>();
		Engine.RegisterPrefab(prefab);

		// The pool is expected to have all 64 slots filled and inactive as soon as it is
		// constructed.
		RingPool pool = new RingPool();
		Assert.Same(pool, RingPool.instance);
		Assert.Equal(64, pool.GetCapacity());
		Assert.Equal(64, pool.GetNbFree());
		Assert.All(pool.GetArray(), r => Assert.False(r.gameObject.activeSelf));
		Assert.All(pool.GetArray(), r => Assert.Same(root.transform.Find("#[Instancied]"), r.transform.parent));

		Ring first = pool.Reserve();
		Assert.True(first.IsActive());
		Assert.True(first.gameObject.activeSelf);
		Assert.Equal(63, pool.GetNbFree());

		pool.TryFree(first);
		// Freeing the same ring twice must leave the free count at 64, not 65.
		pool.TryFree(first);
		Assert.False(first.IsActive());
		Assert.False(first.gameObject.activeSelf);
		Assert.Equal(64, pool.GetNbFree());

		for (int i = 0; i < 64; ++i)
		{
			Assert.NotNull(pool.Reserve());
		}
		// With all 64 slots taken, Reserve returns null and the pool does not grow.
		Assert.Null(pool.Reserve());
		Assert.Equal(0, pool.GetNbFree());

		pool.FreeAll();
		Assert.Equal(64, pool.GetNbFree());
		Assert.All(pool.GetArray(), r => Assert.False(r.IsActive()));
	}

	[Fact]
	public void TouchGoesDownHeldUpThenGone()
	{
		TouchManager touches = TouchManager.instance;
		// -1 means that no finger is tracked.
		Assert.Equal(-1, touches.GetCurrentMaxFingerID());

		Input.SetTouch(3, new Vector2(700, 500));
		touches.Update();
		InputTouch.Touch touch = touches.SearchTouchWithFingerId(3);
		Assert.True(touch.IsTouchDown());
		Assert.True(touch.IsHeld());
		Assert.Equal(3, touches.GetCurrentMaxFingerID());
		// (124, 140) is (700, 500) less (576, 360), the point that the start tests tap.
		Assert.Equal(new Vector2(124, 140), touch.CpuCenteredPos());

		// One frame later the same finger is no longer new but is still held.
		Engine.RunFrame();
		touches.Update();
		touch = touches.SearchTouchWithFingerId(3);
		Assert.False(touch.IsTouchDown());
		Assert.True(touch.IsHeld());

		Input.ReleaseTouch(3);
		touches.Update();
		touch = touches.SearchTouchWithFingerId(3);
		Assert.True(touch.IsTouchUp());
		Assert.False(touch.IsHeld());

		// One frame after the finger lifts, the touch is dropped and the max id falls back to -1.
		Engine.RunFrame();
		touches.Update();
		Assert.Null(touches.SearchTouchWithFingerId(3));
		Assert.Equal(-1, touches.GetCurrentMaxFingerID());
	}
}

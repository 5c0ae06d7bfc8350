using rhyme;
using UnityEngine;
using Xunit;
using T = rhyme.zenderiaFXBinary.DATA_TYPE;

namespace rhyme.Tests
{
	// Job 2: an effect component in a scene.
	public class JobSceneTests : FxTest
	{
		private static zenderiaFXBinary AddEffect(GameObject go, byte[] bytes)
		{
			var fx = go.AddComponent<zenderiaFXBinary>();
			fx.BinaryData = Effect.Asset(bytes);
			return fx;
		}

		[Fact]
		public void UnderAMovingParentOnlyTheExtendPositionEffectFollows()
		{
			var parent = new GameObject();
			var pinned = new GameObject();
			var follows = new GameObject();
			pinned.transform.parent = parent.transform;
			follows.transform.parent = parent.transform;
			AddEffect(pinned, Effect.File(100, 1, r => r.Plug(0, 100), target: 0xC));
			AddEffect(follows, Effect.File(100, 1, r => r.Plug(0, 100), target: 0xE));
			Run();

			parent.transform.position = new Vector3(5, 0, 0);
			Run();
			Assert.Equal(0, pinned.transform.position.x, 4);
			Assert.Equal(5, follows.transform.position.x, 4);
			Object.DestroyImmediate(parent);
		}

		[Fact]
		public void LoopFoldsBackToItsTopUntilLoopEnd()
		{
			var fx = AddEffect(new GameObject(), Effect.File(40, 1, r => r.Plug(0, 40), loop_top: 10, loop_last: 30, flags: 1));
			Run(35);
			Assert.InRange(fx.GetCurFrame(), 14.9f, 15.1f);
			Assert.False(fx.IsEnd());

			fx.LoopEnd = true;
			Run(30);
			Assert.True(fx.IsEnd());
			Assert.Equal(40, fx.GetCurFrame());
			Object.DestroyImmediate(fx.gameObject);
		}

		[Fact]
		public void WaitPlayRateAndStopFlagsHoldOrScaleTheFrame()
		{
			var fx = AddEffect(new GameObject(), Effect.File(1000, 1, r => r.Plug(0, 1000)));
			fx.Wait = 0.25f;
			Run(16);
			Assert.Equal(0, fx.GetCurFrame());
			Run(10);
			Assert.InRange(fx.GetCurFrame(), 9.9f, 10.1f);

			fx.PlayRate = 2;
			Run(5);
			Assert.InRange(fx.GetCurFrame(), 19.9f, 20.1f);

			fx.StopFlags = 1;
			Run(5);
			Assert.InRange(fx.GetCurFrame(), 19.9f, 20.1f);
			fx.StopFlags = 0;
			zenderiaFXManager.MasterPlayRate = 0.5f;
			Run(2);
			Assert.InRange(fx.GetCurFrame(), 21.9f, 22.1f);

			// Reset starts the frames over on the same plug objects.
			fx.Reset = true;
			Run();
			Assert.InRange(fx.GetCurFrame(), 0.9f, 1.1f);
			Assert.Equal(1, fx.transform.childCount);
			Object.DestroyImmediate(fx.gameObject);
		}
	}
}

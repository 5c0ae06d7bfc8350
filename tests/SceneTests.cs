/*
 * Attaches effect components to game objects and checks how target flags decide which of a
 * parent's moves, turns and scaling an effect's object follows. It then checks how loop, wait,
 * play rate, stop flags, master play rate and reset drive the current frame. Each effect plays
 * from its own component as frames run, without a manager Create.
 */
using rhyme;
using UnityEngine;
using Xunit;
using T = rhyme.zenderiaFXBinary.DATA_TYPE;

namespace rhyme.Tests
{
	// An effect component in a scene.
	public class SceneTests : FxTest
	{
		/// <summary>
		/// Adds the component and hands it the bytes wrapped as an asset.
		/// </summary>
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
			// The two targets differ only in bit 0x2. After the parent moves 5 along x, the 0xC
			// object stays at x 0 and the 0xE one moves with it.
			AddEffect(pinned, Effect.File(100, 1, r => r.Plug(0, 100), target: 0xC));
			AddEffect(follows, Effect.File(100, 1, r => r.Plug(0, 100), target: 0xE));
			Run();

			parent.transform.position = new Vector3(5, 0, 0);
			Run();
			Assert.Equal(0, pinned.transform.position.x, 4);
			Assert.Equal(5, follows.transform.position.x, 4);
			Object.DestroyImmediate(parent);
		}

		/// <summary>
		/// Creates a child at the given local x under the parent, carrying an effect with the given
		/// target flags.
		/// </summary>
		private static GameObject Child(Transform parent, float x, uint target)
		{
			var go = new GameObject();
			go.transform.parent = parent;
			go.transform.localPosition = new Vector3(x, 0, 0);
			AddEffect(go, Effect.File(100, 1, r => r.Plug(0, 100), target: target));
			return go;
		}

		[Fact]
		public void UnderAScaledAndTurnedParentTheOffsetAndSizeFollowOnlyWhatTheFlagsSay()
		{
			var parent = new GameObject();
			parent.transform.localScale = new Vector3(2, 2, 2);
			parent.transform.rotation = new Quaternion(0, Mathf.Sin(Mathf.PI / 4), 0, Mathf.Sin(Mathf.PI / 4));
			var turns = Child(parent.transform, 1, 0x6);
			var scales = Child(parent.transform, 1, 0xA);
			Run();
			// Both start 2 along -z. Following position and rotation, not scale: the offset turns
			// with the parent. Following position and scale, not rotation: it keeps its direction.
			Assert.Equal(-2, turns.transform.position.z, 4);
			Assert.Equal(-2, scales.transform.position.z, 4);
			// A half turn about y. The rotation-following child's offset of 1 local x, scaled by
			// 2, now points along -x, while the other keeps its captured -z offset.
			parent.transform.rotation = new Quaternion(0, 1, 0, 0);
			Run();
			Assert.Equal(-2, turns.transform.position.x, 4);
			Assert.Equal(-2, scales.transform.position.z, 4);

			// Back at scale one, the local scale (0.5 under the parent's 2) and offset captured at
			// the start come back.
			parent.transform.localScale = Vector3.one;
			Run();
			Assert.Equal(0.5f, turns.transform.lossyScale.x, 4);
			Assert.Equal(-2, turns.transform.position.x, 4);
			Object.DestroyImmediate(parent);
		}

		[Fact]
		public void LoopFoldsBackToItsTopUntilLoopEnd()
		{
			var fx = AddEffect(new GameObject(), Effect.File(40, 1, r => r.Plug(0, 40), loop_top: 10, loop_last: 30, flags: 1));
			// Thirty-five runs pass 30 and fold back to 10, so five frames on the frame reads 15.
			Run(35);
			Assert.InRange(fx.GetCurFrame(), 14.9f, 15.1f);
			Assert.False(fx.IsEnd());

			// With LoopEnd set, the frame runs from 15 past 30 to the end at 40 and stays there,
			// and the effect reports its end.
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
			// The wait holds the frame at 0 through 16 runs; the next 10 runs add one frame each.
			fx.Wait = 0.25f;
			Run(16);
			Assert.Equal(0, fx.GetCurFrame());
			Run(10);
			Assert.InRange(fx.GetCurFrame(), 9.9f, 10.1f);

			// At play rate 2, five runs add 10 frames.
			fx.PlayRate = 2;
			Run(5);
			Assert.InRange(fx.GetCurFrame(), 19.9f, 20.1f);

			fx.StopFlags = 1;
			Run(5);
			Assert.InRange(fx.GetCurFrame(), 19.9f, 20.1f);
			fx.StopFlags = 0;
			// A master rate of 0.5 times a play rate of 2 gives one frame per run, so two runs
			// reach 22.
			zenderiaFXManager.MasterPlayRate = 0.5f;
			Run(2);
			Assert.InRange(fx.GetCurFrame(), 21.9f, 22.1f);

			// Reset starts the frames over on the same plug objects.
			fx.Reset = true;
			Run();
			Assert.InRange(fx.GetCurFrame(), 0.9f, 1.1f);
			// One run after Reset shows frame 1, and the object still has one child, so no second
			// plug object was made.
			Assert.Equal(1, fx.transform.childCount);
			Object.DestroyImmediate(fx.gameObject);
		}
	}
}

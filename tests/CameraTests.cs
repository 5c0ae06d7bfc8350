/*
 * Checks how a playing effect is culled, hidden and given a camera, reading each outcome from the
 * draw calls the Graphics stub records for the last frame.
 */
using rhyme;
using UnityEngine;
using Xunit;

namespace rhyme.Tests
{
	// Cameras and culling.
	public class CameraTests : FxTest
	{
		private static readonly byte[] SPRITE = Effect.File(100, 1, r => r.Plug(0, 100, p => p.Sprite(1, 1)));

		[Fact]
		public void AnEffectOutsideTheFrustumIsCulledAndDrawsNothing()
		{
			var fx = Play(SPRITE);
			Run();
			Assert.Equal(1, Draws);
			Assert.False(fx.IsCull());

			// With the test camera at z = -10, a point 100 units to the side leaves the view, so
			// the next frame culls the effect and records no draw.
			fx.transform.position = new Vector3(100, 0, 0);
			Run();
			Assert.True(fx.IsCull());
			Assert.Equal(0, Draws);
		}

		[Fact]
		public void TheEffectsOrMasterCamerasComeBeforeCameraMainAndAnAncestorsCamera()
		{
			var own = new GameObject().AddComponent<Camera>();
			var master = new GameObject().AddComponent<Camera>();
			var holder = new GameObject().AddComponent<Camera>();

			var fx = Play(SPRITE);
			fx.Cameras = new[] { own };
			Run();
			Assert.Same(own, Graphics.DrawCalls[0].camera);

			fx.Cameras = null;
			zenderiaFXManager.MasterCameras = new[] { master };
			Run();
			Assert.Same(master, Graphics.DrawCalls[0].camera);

			zenderiaFXManager.MasterCameras = null;
			var child = Play(SPRITE, "child");
			child.transform.parent = holder.transform;
			fx.transform.position = new Vector3(0, 0, 1);
			Run();
			// The root effect, under no camera, draws with the base class's camera, while the
			// child under holder draws with holder; their z positions tell the two draws apart.
			Assert.Same(camera, Graphics.DrawCalls.Find(c => c.position.z == 1).camera);
			Assert.Same(holder, Graphics.DrawCalls.Find(c => c.position.z == 0).camera);
			// The scene is static and shared by all tests, so the extra cameras must go before the
			// next test.
			foreach (var c in new Camera[] { own, master, holder }) Object.DestroyImmediate(c.gameObject);
		}

		[Fact]
		public void InvisibleFlagsHideTheEffect()
		{
			var fx = Play(SPRITE);
			fx.InvisibleFlags = 1;
			Run();
			Assert.Equal(0, Draws);
			fx.InvisibleFlags = 0;
			// Either flag alone hides the effect, and clearing both brings its draw back.
			zenderiaFXManager.MasterInvisibleFlags = 2;
			Run();
			Assert.Equal(0, Draws);
			zenderiaFXManager.MasterInvisibleFlags = 0;
			Run();
			Assert.Equal(1, Draws);
		}

		[Fact]
		public void ViewShiftMovesTheDrawAlongTheCameraLineAndEachDrawAFurtherStep()
		{
			var fx = Play(Effect.File(100, 1, r => r.Plug(0, 100, p => p.Sprite(1, 1).Sprite(1, 1))));
			fx.ViewShift = -2;
			fx.DrawPrioViewShift = -0.5f;
			Run();
			// The first draw is shifted by ViewShift, -2, and the second by a further -0.5, giving
			// -2.5; the 4 is the decimal precision of the comparison.
			Assert.Equal(-2, Graphics.DrawCalls[0].position.z, 4);
			Assert.Equal(-2.5f, Graphics.DrawCalls[1].position.z, 4);
		}
	}
}

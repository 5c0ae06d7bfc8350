using rhyme;
using UnityEngine;
using Xunit;
using T = rhyme.zenderiaFXBinary.DATA_TYPE;

namespace rhyme.Tests
{
	// Sprites and trails.
	public class SpriteTrailTests : FxTest
	{
		[Fact]
		public void SpriteIsOneColouredQuadOfItsSizeFacingTheCameraWhileItsPlugIsEnabled()
		{
			camera.transform.position = new Vector3(-10, 0, 0);
			camera.transform.rotation = new Quaternion(0, Mathf.Sin(Mathf.PI / 4), 0, Mathf.Sin(Mathf.PI / 4));
			Play(Effect.File(40, 1, r => r.Plug(5, 15, p => {
				p.Tag(T.WORK).Tag(T.WORK_FIX_COLOR).F(1, 0.5f, 0, 1);
				p.Sprite(2, 1, 1);
			})));
			Run(4);
			Assert.Equal(0, Draws);

			Run(2);
			Assert.Equal(1, Draws);
			var call = Graphics.DrawCalls[0];
			Assert.Equal(1, Quads(call));
			// Billboarded: its width runs along the camera's right, which is -z here.
			Assert.Equal(1, call.vertices[0].z, 4);
			Assert.Equal(-1, call.vertices[1].z, 4);
			Assert.Equal(0, call.vertices[1].x, 4);
			Assert.Equal(-0.5f, call.vertices[0].y, 4);
			Assert.Equal(0.5f, call.colors[3].g, 4);

			Run(10);
			Assert.Equal(0, Draws);
		}

		[Fact]
		public void TrailOnAMovingPlugFollowsThePathFadesAndIsWaitedFor()
		{
			var fx = Play(Effect.File(20, 1, r => r.Plug(0, 20, p => {
				p.Linear(T.WORK_LINAER_POS, new float[] { 0, 1 }, 0, 0, 0, 20, 0, 0);
				p.Trail(10, 0.5f, 8);
			}), flags: 2));
			Run(6);
			var call = Graphics.DrawCalls[0];
			Assert.Equal(5, Quads(call));
			// Behind the head along -x, relative to the plug, half the width to each side.
			Assert.Equal(-1, call.vertices[16].x, 3);
			Assert.Equal(0, call.vertices[19].x, 3);
			Assert.Equal(0.25f, System.Math.Abs(call.vertices[19].y), 3);
			Assert.True(call.colors[0].a < call.colors[19].a);
			Assert.Equal(1, call.colors[19].a, 3);

			// The plug ends at 20; the effect waits until the last point has lived its 10 frames.
			Run(20);
			Assert.True(fx);
			Run(10);
			Assert.False(fx);
		}

		[Fact]
		public void TrailAsAParticleChildDrawsOneRibbonPerLiveParticle()
		{
			var p2 = new P2 { emit_num = 1, emit_span = 4, life = 100, init_speed = 0.2f, dir = 1, area = 4,
				area_size = new float[] { 1, 1, 1, 0, 0 }, child_count = 1 };
			p2.childs = r => P2.Child(r, 0, 0, 1, 0, T.OBJECT_TRAIL, c => c.Trail(100, 0.1f, 4, 0, false));
			Play(Effect.File(200, 1, r => r.Plug(0, 200, p => p2.Write(p))));
			Run(17);
			Assert.Equal(2, Draws);
			Assert.Equal(5, Quads(Graphics.DrawCalls[0]));
			// Each of the five particles has its ribbon of four points, three quads.
			Assert.Equal(3 * 4 + 1, Quads(Graphics.DrawCalls[1]));
		}
	}
}

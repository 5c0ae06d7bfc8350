/*
 * Plays a single particle emitter as the only object of a 200-frame effect and counts live
 * particles as the non-zero quads of the recorded draws.
 */
using System;
using rhyme;
using UnityEngine;
using Xunit;
using T = rhyme.zenderiaFXBinary.DATA_TYPE;

namespace rhyme.Tests
{
	// Particle emitters.
	public class ParticleTests : FxTest
	{
		private static zenderiaFX PlayEmitter(P2 p2)
		{
			return Play(Effect.File(200, 1, r => r.Plug(0, 200, p => p2.Write(p))));
		}

		[Fact]
		public void EmitsTheKeyedNumberPerSpanAndParticlesDieAtTheirLife()
		{
			PlayEmitter(new P2 { emit_num = 3, emit_span = 10, life = 15 });
			// Frame 1 emits the first three and frame 11 the next three.
			Run();
			Assert.Equal(3, Quads(Graphics.DrawCalls[0]));
			Run(10);
			Assert.Equal(6, Quads(Graphics.DrawCalls[0]));
			// The first three are 15 frames old at frame 15 and gone after it.
			Run(4);
			Assert.Equal(6, Quads(Graphics.DrawCalls[0]));
			Run(1);
			Assert.Equal(3, Quads(Graphics.DrawCalls[0]));
		}

		/// <summary>
		/// The middle of the first particle's quad, taken from its first and fourth vertex.
		/// </summary>
		private static float CentreY(Graphics.DrawCall call)
		{
			return (call.vertices[0].y + call.vertices[3].y) * 0.5f;
		}

		[Fact]
		public void AnAccelForceMovesParticlesFurtherEachFrame()
		{
			// A span of 1000 frames means one particle for the whole test, and the force's y value
			// of 0.01 makes each frame's step larger than the last.
			var p2 = new P2 { emit_num = 1, emit_span = 1000, life = 100, force_count = 1 };
			p2.forces = r => P2.Force(r, 1, 0, 0, (uint)zenderiaFXParticleForceBase.FLAG.ENABLE, 0, 0.01f, 0);
			PlayEmitter(p2);
			Run(3);
			float y0 = CentreY(Graphics.DrawCalls[0]);
			Run();
			float y1 = CentreY(Graphics.DrawCalls[0]);
			Run();
			float y2 = CentreY(Graphics.DrawCalls[0]);
			Assert.True(y1 > y0);
			Assert.True(y2 - y1 > y1 - y0);
		}

		[Fact]
		public void AChildEmitterPerParticleDrawsThroughTheSharedChildMesh()
		{
			var child = new P2 { emit_num = 1, emit_span = 5, life = 50 };
			var p2 = new P2 { emit_num = 2, emit_span = 1000, life = 100, init_speed = 0.1f, dir = 1, area = 4,
				area_size = new float[] { 1, 1, 1, 0, 0 }, child_count = 1 };
			p2.childs = r => P2.Child(r, 0, 0, 1, 0, T.OBJECT_PARTICLE2, c => child.Write(c, false));
			PlayEmitter(p2);
			Run(12);
			// One draw for the parents and one for the child mesh they share; in 12 frames each
			// parent emits children at frames 1, 6 and 11.
			Assert.Equal(2, Draws);
			Assert.Equal(2, Quads(Graphics.DrawCalls[0]));
			// Two particles, each emitting one child particle every 5 frames.
			Assert.Equal(6, Quads(Graphics.DrawCalls[1]));
		}
	}
}

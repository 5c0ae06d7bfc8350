// Test helper: the recipe of examples/Play/Resources/sample.bytes, the exported sample effect.
using T = rhyme.zenderiaFXBinary.DATA_TYPE;

namespace rhyme.Tests
{
	public static class SampleEffect
	{
		public static byte[] Build()
		{
			// A billboard box emitter, 2 particles every 4 frames living 20 frames, radiating out,
			// each with a trail.
			var emitter = new P2 { area = 4, dir = 1, draw_mode = 1, area_size = new float[] { 0.5f, 0.5f, 0.5f, 0, 0 },
				emit_num = 2, emit_span = 4, life = 20, init_speed = 0.05f, max = 32, child_count = 1 };
			emitter.childs = r => P2.Child(r, 0, 0, 1, 0, T.OBJECT_TRAIL, c => c.Trail(8, 0.1f, 8, 0, false));

			return Effect.File(60, 1, r => r.Plug(0, 50, p => {
				p.Linear(T.WORK_LINAER_POS, new float[] { 0, 1 }, 0, 0, 0, 2, 1, 0);
				p.Linear(T.WORK_LINAER_COLOR, new float[] { 0, 1 }, 1, 0.8f, 0.4f, 1, 1, 0.2f, 0.1f, 0.5f);
				p.Sprite(1, 1, 1);
				emitter.Write(p);
				p.Sound(0, 1);
			}), shaders: new[] { "FX/Additive" }, textures: new[] { "sample_tex" }, objects: new[] { "sample" },
			sounds: new[] { new Effect.Sound { id = 1, ratio = 0.5f, clip = "sample_clip" } });
		}
	}
}

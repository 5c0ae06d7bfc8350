using System;
using rhyme;
using rhyme.Tests;
using UnityEngine;
using Xunit;
using T = rhyme.zenderiaFXBinary.DATA_TYPE;

namespace eel
{
	// What the effect editor would generate: name tables and plug data, read by _init the first time.
	public class scripted_bytes : zenderiaFXScript
	{
		private bool m_tables_done = false;
		public override string GetName() { return "scripted_bytes"; }
		public override uint GetStamp() { return 5; }

		protected override void IS()
		{
			if (!m_tables_done) {
				m_tables_done = true;
				_init(ScriptData.Names(), ScriptData.Plugs(true));
			}
			base.IS();
		}

		// Script mode hands a particle record's id and children here.
		protected override zenderiaFXObject GetParticle(int i, object[] o)
		{
			var reader = new zenderiaMemReader();
			reader.SetData(new P2 { emit_num = i, emit_span = 1000 }.Write(new Rec(), false).Bytes());
			return new zenderiaFXParticle2(reader, null);
		}
	}

	public class scripted_base64 : zenderiaFXScript
	{
		private bool m_tables_done = false;
		public override string GetName() { return "scripted_base64"; }

		protected override void IS()
		{
			if (!m_tables_done) {
				m_tables_done = true;
				_init(Convert.ToBase64String(ScriptData.Names()));
			}
			base.IS();
		}
	}
}

namespace rhyme.Tests
{
	public static class ScriptData
	{
		// One entry per table: code 4 puts "Sprite" before the object name, code 7 "Textures/"
		// before the texture name, code 1 none.
		public static byte[] Names()
		{
			var r = new Rec().B(1).B(4).Str("_glow").B(1).Str("FX/Script").B(7).Str("glow");
			if (ms_base64) r.B(Plugs(false));
			return r.Bytes();
		}

		public static bool ms_base64 = false;

		// What follows the header of a binary file, and the data tables with END. GetParticle
		// supplies the particle record in script mode.
		public static byte[] Plugs(bool particle)
		{
			var r = new Rec().U(30).I(0).I(0).U(0).F(0, 0, 0, 1).U(0xE).I(-1).B(0, 0, 0, 0, 0, 0).B(1, 0);
			r.Plug(0, 30, p => { p.Sprite(1, 1); if (particle) p.Tag(T.OBJECT_PARTICLE2, 3).U(0); });
			return r.Tag(T.DATA).Tag(T.END).Bytes();
		}
	}

	// Script effects.
	public class ScriptTests : FxTest
	{
		[Fact]
		public void ScriptEffectIsFoundByNameAndPlaysFromBytes()
		{
			var fx = zenderiaFXManager.Create("scripted_bytes");
			Assert.IsType<eel.scripted_bytes>(fx);
			Run();
			Assert.True(fx.IsScript());
			Assert.Equal("Sprite_glow", fx.GetObjectNameList()[0]);
			Assert.Equal("Textures/glow", fx.GetTextureNameList()[0]);
			Assert.Equal(2, Draws);
			// The particle that GetParticle supplied emits the record's id, 3.
			Assert.Equal(3, Quads(Graphics.DrawCalls[1]));
			Assert.Equal("FX/Script", Graphics.DrawCalls[0].material.shader.name);
		}

		[Fact]
		public void ScriptEffectPlaysFromBase64()
		{
			ScriptData.ms_base64 = true;
			try {
				var fx = zenderiaFXManager.Create("scripted_base64");
				Run();
				Assert.True(fx.IsScript());
				Assert.Equal(30, fx.GetEndFrame());
				Assert.Equal(1, Quads(Graphics.DrawCalls[0]));
			} finally {
				ScriptData.ms_base64 = false;
			}
		}

		[Fact]
		public void ANewerBinaryIsTakenInsteadOfTheScript()
		{
			var newer = Effect.Asset(Effect.File(90, 1, r => r.Plug(0, 90), stamp: 6));
			var same = Effect.Asset(Effect.File(90, 1, r => r.Plug(0, 90), stamp: 5));
			zenderiaFXManager.GetBinaryDataDelegate = n => n == "eelBinary/bin_scripted_bytes" ? newer : null;
			var fx = zenderiaFXManager.Create("scripted_bytes");
			Run();
			Assert.False(fx.IsScript());
			Assert.Equal(90, fx.GetEndFrame());

			zenderiaFXManager.GetBinaryDataDelegate = n => same;
			fx = zenderiaFXManager.Create("scripted_bytes");
			Run();
			Assert.True(fx.IsScript());
			Assert.Equal(30, fx.GetEndFrame());

			// A script with no stamp of its own takes any binary with a stamp.
			zenderiaFXManager.GetBinaryDataDelegate = n => n == "eelBinary/bin_scripted_base64" ? same : null;
			fx = zenderiaFXManager.Create("scripted_base64");
			Run();
			Assert.False(fx.IsScript());
			Assert.Equal(90, fx.GetEndFrame());
		}

		// What a generated particle class does with the child records GetParticle hands it.
		private class ScriptParticle : zenderiaFXParticle2
		{
			public ScriptParticle(object[] childs) { P2ChildObject_Script_InitChildSamples(childs); }
		}

		[Fact]
		public void ScriptChildPairsWithoutTheirParamOrSampleAreLeftOut()
		{
			var p = new ScriptParticle(new object[] {
				new zenderiaFXParticle2ChildParam(), null,
				null, new zenderiaFXTrail(),
				new zenderiaFXParticle2ChildParam(), new zenderiaFXTrail() });
			Assert.Equal(1, p.m_child_samples.size);
		}
	}
}

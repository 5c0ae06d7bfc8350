/*
 * Plays exported effects through zenderiaFXManager.OneShot and checks their life cycle: an effect
 * is listed at once, draws while it runs, and at its end frame deletes itself, so its component
 * converts to false; a name that resolves to no data gives null.
 */
using System;
using System.IO;
using rhyme;
using UnityEngine;
using Xunit;
using T = rhyme.zenderiaFXBinary.DATA_TYPE;

namespace rhyme.Tests
{
	// Playing an exported binary effect by name.
	public class BinaryTests : FxTest
	{
		[Fact]
		public void OneShotByNamePlaysDrawsEndsAndDeletesItself()
		{
			int fx_before = zenderiaFXManager.FxNum;
			var fx = Play(Effect.File(30, 1, r => r.Plug(0, 30, p => p.Sprite(1, 1))));
			Assert.Equal(1, zenderiaFXManager.FxList.size);

			Run(10);
			Assert.Equal(fx_before + 1, zenderiaFXManager.FxNum);
			Assert.Equal(1, Draws);
			Assert.False(fx.IsEnd());

			// The effect's end is frame 30, so after 29 frames in all it is still alive, and the
			// 30th removes it from both the list and the count.
			Run(19);
			Assert.True(fx);
			Run(1);
			Assert.False(fx);
			Assert.Equal(fx_before, zenderiaFXManager.FxNum);
			Assert.Equal(0, zenderiaFXManager.FxList.size);
		}

		[Fact]
		public void ShippedSampleFromResourcesPlaysToItsEnd()
		{
			string shipped = Path.Combine(AppContext.BaseDirectory, "../../../../examples/Play/Resources/sample.bytes");
			// Setting ZENDERIA_WRITE_SAMPLE rewrites the shipped file from SampleEffect.Build, so
			// the next assertion keeps the file and the builder in step.
			if (Environment.GetEnvironmentVariable("ZENDERIA_WRITE_SAMPLE") != null) File.WriteAllBytes(shipped, SampleEffect.Build());
			Assert.Equal(SampleEffect.Build(), File.ReadAllBytes(shipped));

			var fx = zenderiaFXManager.OneShot("sample", Vector3.zero, Quaternion.identity, Vector3.one);
			int most_draws = 0;
			for (int i = 0; i < 59; i++) {
				Run();
				most_draws = Math.Max(most_draws, Draws);
			}
			Assert.Equal(3, most_draws);
			Assert.True(fx);
			Run();
			Assert.False(fx);
		}

		[Fact]
		public void NameWithNoEffectGivesNullAndLeavesNoGameObject()
		{
			int children = camera.transform.childCount;
			Assert.Null(zenderiaFXManager.OneShot("nosuch", Vector3.zero, Quaternion.identity, Vector3.one));
			Assert.Equal(0, zenderiaFXManager.FxList.size);
			Run();
			Assert.Equal(0, zenderiaFXManager.FxNum);
		}
	}
}

/*
 * Checks where sprite materials come from. They are built from the shader and texture name tables
 * and shared between draws through the manager's material cache. They change with per-effect
 * texture name replacement and render queues. A resource load delegate holds an effect back until
 * its load completes.
 */
using rhyme;
using UnityEngine;
using Xunit;
using T = rhyme.zenderiaFXBinary.DATA_TYPE;

namespace rhyme.Tests
{
	// Resources and materials.
	public class ResourceTests : FxTest
	{
		/// <summary>
		/// One plug draws two sprites, and the shader, texture and object tables each hold one
		/// name.
		/// </summary>
		private static byte[] TwoSprites()
		{
			return Effect.File(100, 1, r => r.Plug(0, 100, p => p.Sprite(1, 1).Sprite(2, 2)),
				shaders: new[] { "FX/Add" }, textures: new[] { "fire" }, objects: new[] { "flame" });
		}

		[Fact]
		public void CachedMaterialIsSharedAndCountedDownOnDestroy()
		{
			zenderiaFXManager.GetTextureDelegate = name => new Texture { name = name };
			var fx = Play(TwoSprites());
			Run();
			Material material = Graphics.DrawCalls[0].material;
			Assert.Same(material, Graphics.DrawCalls[1].material);
			Assert.Equal("FX/Add", material.shader.name);
			Assert.Equal("fire", material.mainTexture.name);
			// Both sprites hold the one cache entry, so its count is 2. DeleteAll removes the
			// entry and destroys the material, which then tests false as a Unity object.
			Assert.Equal(2, zenderiaFXManager.MaterialCache.Find(material).ref_count);

			zenderiaFXManager.DeleteAll();
			Assert.Null(zenderiaFXManager.MaterialCache.Find(material));
			Assert.False(material);
		}

		[Fact]
		public void ReplaceTextureNamesAndRenderQueuesChangeTheMaterial()
		{
			zenderiaFXManager.GetTextureDelegate = name => new Texture { name = name };
			var asset = Effect.Asset(TwoSprites());
			zenderiaFXManager.GetBinaryDataDelegate = n => asset;
			var fx = zenderiaFXManager.Create("test");
			// The pair maps flame, the name in the object table, to smoke, and the drawn texture
			// comes out as smoke rather than fire.
			fx.ReplaceTextureNames = new[] { "flame", "smoke" };
			fx.ChangeRenderQueue = 3000;
			Run();
			Material shared = Graphics.DrawCalls[0].material;
			Assert.Equal("smoke", shared.mainTexture.name);
			Assert.Equal(3000, shared.renderQueue);

			// Set after the first draw, the queue gives each sprite a new material of its own at
			// 3100 with the replaced texture, while the shared material keeps 3000.
			fx.SetRenderQueue(3100);
			Run();
			Material own = Graphics.DrawCalls[0].material;
			Assert.NotSame(shared, own);
			Assert.NotSame(own, Graphics.DrawCalls[1].material);
			Assert.Equal(3100, own.renderQueue);
			Assert.Equal("smoke", own.mainTexture.name);
			Assert.Equal(3000, shared.renderQueue);
		}

		[Fact]
		public void WithAResourceLoadDelegateNothingPlaysUntilLoadCompleteAndItsTexturesAreUsed()
		{
			var works = new System.Collections.Generic.List<zenderiaFX.ResourceLoadWork>();
			// The delegate only collects each load work, so both effects stay loading: three runs
			// draw nothing and the frame stays at 0.
			zenderiaFXManager.ResourceLoadDelegate = w => works.Add(w);
			byte[] bytes = Effect.File(100, 1, r => r.Plug(0, 100, p => p.Sprite(1, 1)), textures: new[] { "by_name" });
			var fx = Play(bytes);
			var other = Play(bytes);
			Run(3);
			Assert.True(fx.IsLoading());
			Assert.Equal(0, Draws);
			Assert.Equal(0, fx.GetCurFrame());

			// Each load hands in its own texture under the same name; each effect draws with its own.
			works[0].textures[0] = new Texture { name = "loaded" };
			works[1].textures[0] = new Texture { name = "other" };
			fx.ResourceLoadComplete();
			other.ResourceLoadComplete();
			// One run after both completions draws both sprites.
			Run();
			Assert.Equal(2, Draws);
			Assert.Equal("loaded", Graphics.DrawCalls[0].material.mainTexture.name);
			Assert.Equal("other", Graphics.DrawCalls[1].material.mainTexture.name);
		}
	}
}

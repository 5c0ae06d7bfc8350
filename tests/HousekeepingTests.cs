/*
 * Checks the manager's clean-up: DeleteAll, the destroy veto delegate, reading an effect's name
 * lists without building its plugs, and the pools that take back what a finished effect used.
 */
using System.Text;
using rhyme;
using UnityEngine;
using Xunit;

namespace rhyme.Tests
{
	// Housekeeping.
	public class HousekeepingTests : FxTest
	{
		/// <summary>
		/// A 5-frame effect with a sprite and one sound trigger, plus one sound info whose clip is
		/// named none.
		/// </summary>
		private static readonly byte[] SHORT = Effect.File(5, 1, r => r.Plug(0, 5, p => p.Sprite(1, 1).Sound(0, 1)),
			sounds: new[] { new Effect.Sound { id = 1, ratio = 2, clip = "none" } });

		[Fact]
		public void DeleteAllEmptiesTheListAndAVetoKeepsAnAutoDeleteEffect()
		{
			Play(SHORT, "a");
			Play(SHORT, "b");
			Assert.Equal(2, zenderiaFXManager.FxList.size);
			zenderiaFXManager.DeleteAll();
			Assert.Equal(0, zenderiaFXManager.FxList.size);

			zenderiaFX asked = null;
			// The veto records the effect it was asked about and refuses, so after the effect's 5
			// frames it has ended yet stays alive.
			zenderiaFXManager.QueryDestroyFxDelegate = f => { asked = f; return false; };
			var fx = Play(SHORT);
			Run(10);
			Assert.Same(fx, asked);
			Assert.True(fx);
			Assert.True(fx.IsEnd());
		}

		[Fact]
		public void InitForCollectInformationFillsTheListsWithoutMakingPlugObjects()
		{
			var asset = Effect.Asset(SHORT);
			zenderiaFXManager.GetBinaryDataDelegate = n => asset;
			var fx = zenderiaFXManager.Create("info");
			fx.InitForCollectInformation();
			Assert.Equal("FX/Add", fx.GetShaderNameList()[0]);
			Assert.Equal("none", fx.GetSoundInfoList()[0].clip_name);
			Assert.Equal(0, fx.transform.childCount);
			Assert.False(zenderiaFX.IsInitForCollectInformation);
		}

		[Fact]
		public void PoolsTakeBackWhatAnEffectUsedAndClearPoolObjectsEmptiesThem()
		{
			// Empties the pools first, so their sizes count only what this effect gives back.
			zenderiaFXManager.ClearPoolObjects();
			// Broken files elsewhere may leave lists lent out; only this effect's part is compared.
			int plugs = zenderiaTPool<zenderiaFXPlug>.lentCount;
			int plug_lists = zenderiaTPool<zenderiaList<zenderiaFXPlug>>.lentCount;
			var p2 = new P2();
			Play(Effect.File(5, 1, r => r.Plug(0, 5, p => { p.Plug(0, 5, c => c.Trail(4, 1, 4)); p2.Write(p); }, childs: 1)));
			Run(10);
			Assert.Equal(0, zenderiaFXManager.FxNum);

			var sb = new StringBuilder();
			zenderiaFXManager.DumpPoolInfo(sb);
			string dump = sb.ToString();
			// pool=2 because the top plug and its child plug both went back.
			Assert.Contains("rhyme.zenderiaFXPlug listCapacity=32 pool=2 use=" + plugs + "\n", dump);
			Assert.Contains("[rhyme.zenderiaFXPlug] listCapacity=32 pool=2 use=" + plug_lists + "\n", dump);
			Assert.Contains("rhyme.zenderiaMemReader listCapacity=32 pool=1 use=0\n", dump);
			Assert.Contains("rhyme.zenderiaFXTrail listCapacity=32 pool=1 use=0\n", dump);

			zenderiaFXManager.ClearPoolObjects();
			zenderiaFXManager.DumpPoolInfo(sb);
			// sb still holds the first dump, whose lines read listCapacity=32, so these lines can
			// match only the second dump.
			Assert.Contains("rhyme.zenderiaFXPlug listCapacity=0 pool=0 use=0\n", sb.ToString());
			Assert.Contains("rhyme.zenderiaMemReader listCapacity=0 pool=0 use=0\n", sb.ToString());
		}
	}
}

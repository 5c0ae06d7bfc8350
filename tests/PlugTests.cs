/*
 * Plays one-plug effects frame by frame and checks two things: linear works moving, scaling and
 * turning the plug by its span ratio, and a fixed colour reaching a child plug's sprite once the
 * child's start frame has passed.
 */
using rhyme;
using UnityEngine;
using Xunit;
using T = rhyme.zenderiaFXBinary.DATA_TYPE;

namespace rhyme.Tests
{
	// The plug tree and its works.
	public class PlugTests : FxTest
	{
		[Fact]
		public void LinearWorksMoveThePlugAtTheRatio()
		{
			var fx = Play(Effect.File(40, 1, r => r.Plug(0, 20, p => {
				p.Linear(T.WORK_LINAER_POS, new float[] { 0, 1 }, 0, 0, 0, 10, 0, 0);
				p.Linear(T.WORK_LINAER_SCALE, new float[] { 0, 1 }, 1, 1, 1, 3, 3, 3);
				p.Linear(T.WORK_LINAER_ROT, new float[] { 0, 1 }, 0, 0, 0, 0, 0, Mathf.PI);
			})));
			// Frame 10 is ratio 0.5 of the plug's 0 to 20 span, so x going 0 to 10 gives 5, scale
			// going 1 to 3 gives 2, and half of the PI turn about z points up along -x.
			Run(10);
			Transform plug = fx.GetPlugs()[0].transform;
			Assert.Same(fx.transform, plug.parent);
			Assert.Equal(5, plug.localPosition.x, 3);
			Assert.Equal(2, plug.localScale.y, 3);
			Assert.Equal(-1, plug.up.x, 2);

			// Frame 30 is past the plug's end at 20, and x holds its end value of 10.
			Run(20);
			Assert.Equal(10, plug.localPosition.x, 3);
		}

		[Fact]
		public void ColourPassesDownToAChildPlugThatDrawsOnlyFromItsStart()
		{
			var fx = Play(Effect.File(40, 1, r => r.Plug(0, 40, p => {
				p.Tag(T.WORK).Tag(T.WORK_FIX_COLOR).F(0.5f, 0.25f, 1, 1);
				p.Plug(10, 40, c => c.Sprite(1, 1));
			}, childs: 1)));
			// The sprite's expected colour is this base colour times the fixed colour, component
			// by component: 1*0.5, 1*0.25 and 0.5*1.
			fx.BaseColor = new Color(1, 1, 0.5f, 1);
			Run(5);
			Assert.Equal(0, Draws);

			// Eleven frames in is past the child's start at 10, so its sprite draws once.
			Run(6);
			Assert.Equal(1, Draws);
			Color c = Graphics.DrawCalls[0].colors[0];
			Assert.Equal(0.5f, c.r, 4);
			Assert.Equal(0.25f, c.g, 4);
			Assert.Equal(0.5f, c.b, 4);
		}
	}
}

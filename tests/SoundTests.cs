/*
 * Plays effects with one sound record and checks when the sound fires. With PlaySoundDelegate set,
 * it fires once per pass at its ratio of the plug's span, and again each time a loop brings the
 * frame back to it. Without the delegate, an AudioSource is added to the effect's object and
 * played with the clip.
 */
using System.Collections.Generic;
using rhyme;
using UnityEngine;
using Xunit;

namespace rhyme.Tests
{
	// Sound triggers.
	public class SoundTests : FxTest
	{
		/// <summary>
		/// One sound, id 7, at ratio 0.5 of its plug, using the clip named boom.
		/// </summary>
		private static readonly Effect.Sound[] SOUNDS = { new Effect.Sound { id = 7, ratio = 0.5f, clip = "boom" } };

		[Fact]
		public void PlaySoundDelegateGetsTheInfoOnceAtItsRatioAndAgainAfterALoop()
		{
			var played = new List<int>();
			zenderiaFXManager.PlaySoundDelegate = (fx, info) => played.Add(info.id);
			var effect = Play(Effect.File(20, 1, r => r.Plug(0, 20, p => p.Sound(0, 1)), loop_last: 20, flags: 1, sounds: SOUNDS));
			effect.LoopEnd = false;
			// Ratio 0.5 of the 0 to 20 plug is frame 10, so nine runs play nothing and the tenth
			// plays once.
			Run(9);
			Assert.Empty(played);
			Run(1);
			Assert.Equal(new[] { 7 }, played);
			Run(9);
			Assert.Single(played);
			// Twelve more runs loop at 20 and pass frame 10 again, giving a second play.
			Run(12);
			Assert.Equal(new[] { 7, 7 }, played);

			// A sound right at the loop top plays again when the loop comes back to it.
			zenderiaFXManager.DeleteAll();
			played.Clear();
			// Ratio 0.5 of the 0 to 30 plug is frame 15, the loop top, and three quarter-second
			// steps still give two plays.
			effect = Play(Effect.File(30, 1, r => r.Plug(0, 30, p => p.Sound(0, 1)), loop_top: 15, loop_last: 30, flags: 1, sounds: SOUNDS));
			effect.LoopEnd = false;
			for (int i = 0; i < 3; i++) PlayerLoop.RunFrame(0.25f);
			Assert.Equal(new[] { 7, 7 }, played);
		}

		[Fact]
		public void WithoutADelegateAnAudioSourceWithTheClipIsAddedAndPlayed()
		{
			// Clips come from this delegate by name; after 10 frames the added source holds boom
			// and is playing, with playOnAwake off.
			zenderiaFXManager.GetAudioClipDelegate = name => new AudioClip { name = name };
			var fx = Play(Effect.File(20, 1, r => r.Plug(0, 20, p => p.Sound(0, 1)), sounds: SOUNDS));
			Run(10);
			var source = fx.GetComponent<AudioSource>();
			Assert.Equal("boom", source.clip.name);
			Assert.True(source.isPlaying);
			Assert.False(source.playOnAwake);
		}
	}
}

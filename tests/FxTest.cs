// Test helper: the scene every test starts from, and the host's frames.
using System;
using rhyme;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace rhyme.Tests
{
	/// <summary>
	/// xUnit builds a new instance for each test and disposes it afterwards, so each test starts
	/// with a fresh camera and a manager reset to defaults; the manager and scene are static, hence
	/// tests run one at a time.
	/// </summary>
	public abstract class FxTest : IDisposable
	{
		protected readonly Camera camera;

		protected FxTest()
		{
			// Resetting first clears effects and delegates an earlier test left behind.
			Reset();
			camera = new GameObject().AddComponent<Camera>();
			camera.transform.position = new Vector3(0, 0, -10);
		}

		public void Dispose()
		{
			zenderiaFXManager.DeleteAll();
			UnityEngine.Object.DestroyImmediate(camera.gameObject);
			Reset();
		}

		private static void Reset()
		{
			zenderiaFXManager.DeleteAll();
			zenderiaFXManager.GetBinaryDataDelegate = null;
			zenderiaFXManager.PlaySoundDelegate = null;
			zenderiaFXManager.QueryDestroyFxDelegate = null;
			zenderiaFXManager.ResourceLoadDelegate = null;
			zenderiaFXManager.GetTextureDelegate = null;
			zenderiaFXManager.GetAudioClipDelegate = null;
			zenderiaFXManager.MasterCameras = null;
			zenderiaFXManager.MasterInvisibleFlags = 0;
			zenderiaFXManager.MasterStopFlags = 0;
			zenderiaFXManager.MasterPlayRate = 1;
			zenderiaFXManager.EnableLog = false;
		}

		// The effect bytes are handed over as the game would: by name, through the delegate.
		protected static zenderiaFX Play(byte[] bytes, string name = "test")
		{
			var asset = Effect.Asset(bytes);
			// Each Play replaces the delegate, so only the latest name resolves: after Play(bytes,
			// "a") and Play(bytes, "b"), asking for a gives null.
			zenderiaFXManager.GetBinaryDataDelegate = n => n == name ? asset : null;
			return zenderiaFXManager.OneShot(name, Vector3.zero, Quaternion.identity, Vector3.one);
		}

		protected static void Run(int frames = 1)
		{
			for (int i = 0; i < frames; i++) PlayerLoop.RunFrame(1 / 60f);
		}

		/// <summary>
		/// Only the last frame's draws, since RunFrame clears the list.
		/// </summary>
		protected static int Draws { get { return Graphics.DrawCalls.Count; } }

		// Quads with a non-zero vertex in a draw.
		protected static int Quads(Graphics.DrawCall call)
		{
			int n = 0;
			// Vertices are read in groups of four and a trailing partial group is skipped; a quad
			// counts when any of its vertices is non-zero, so all-zero slots are left out.
			for (int i = 0; i + 3 < call.vertices.Length; i += 4) {
				for (int k = 0; k < 4; k++) {
					if (!call.vertices[i + k].Equals(Vector3.zero)) { n++; break; }
				}
			}
			return n;
		}
	}
}

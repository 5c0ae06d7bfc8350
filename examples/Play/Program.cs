// The host's part, which Unity plays in a game: a camera, one effect started by name, and frames
// run until the effect has destroyed itself. What is drawn is read back from the stand-in.
using System;
using rhyme;
using UnityEngine;

public static class Program
{
	private const int FRAME_CAP = 600;

	public static int Main(string[] args)
	{
		string name = args.Length > 0 ? args[0] : "sample";

		var camera = new GameObject().AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 0, -10);

		zenderiaFX fx = zenderiaFXManager.OneShot(name, Vector3.zero, Quaternion.identity, Vector3.one);
		if (fx == null) {
			Console.Error.WriteLine("no such effect: " + name + " (looked for Resources/" + name + ".bytes)");
			return 1;
		}

		int frame = 0;
		do {
			PlayerLoop.RunFrame(1 / 60f);
			frame++;
			int quads = 0;
			foreach (var call in Graphics.DrawCalls) {
				for (int i = 0; i + 3 < call.vertices.Length; i += 4) {
					if (!call.vertices[i].Equals(Vector3.zero) || !call.vertices[i + 3].Equals(Vector3.zero)) quads++;
				}
			}
			string cur = fx ? fx.GetCurFrame().ToString("F0") : "-";
			Console.WriteLine("frame " + frame + ": effect frame " + cur + ", " + Graphics.DrawCalls.Count + " draws, " + quads + " quads");
		} while (zenderiaFXManager.FxNum > 0 && frame < FRAME_CAP);

		Console.WriteLine(fx ? "the effect is still playing after " + frame + " frames" : "the effect ended and was destroyed after " + frame + " frames");
		return 0;
	}
}

// A stand-in for the Unity engine, not the engine: the host's frame, its clock and log, the sound
// source and the draw calls (no renderer, no audio device: they record what they are asked to do).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		private static readonly Stopwatch ms_clock = Stopwatch.StartNew();

		public static int frameCount { get; internal set; }
		public static float deltaTime { get; internal set; }

		public static float realtimeSinceStartup
		{
			get { return (float)ms_clock.Elapsed.TotalSeconds; }
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild
		{
			get { return true; }
		}

		public static void Log(object message)
		{
			Console.Out.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1;
		public bool playOnAwake { get; set; } = true;
		public float minDistance { get; set; } = 1;
		public float maxDistance { get; set; } = 500;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
			Debug.Log("AudioSource: plays " + (clip != null ? clip.name : "no clip"));
		}
	}

	public static class Graphics
	{
		public class DrawCall
		{
			public Vector3[] vertices;
			public Color[] colors;
			public Vector2[] uv;
			public Vector3 position;
			public Quaternion rotation;
			public Material material;
			public int layer;
			public Camera camera;
		}

		// The draws of the current frame.
		public static readonly List<DrawCall> DrawCalls = new List<DrawCall>();

		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera)
		{
			DrawCalls.Add(new DrawCall {
				vertices = mesh.vertices, colors = mesh.colors, uv = mesh.uv,
				position = position, rotation = rotation, material = material, layer = layer, camera = camera,
			});
		}
	}

	public static class PlayerLoop
	{
		private static readonly List<MonoBehaviour> ms_behaviours = new List<MonoBehaviour>();

		internal static void Add(MonoBehaviour behaviour)
		{
			ms_behaviours.Add(behaviour);
		}

		// One frame of the host: Start on the behaviours not yet started, then LateUpdate on every
		// live started one, in the order they were added.
		public static void RunFrame(float delta_time)
		{
			Time.deltaTime = delta_time;
			Time.frameCount++;
			Graphics.DrawCalls.Clear();
			ms_behaviours.RemoveAll(b => !b);
			foreach (var behaviour in ms_behaviours.ToArray()) {
				if (behaviour && !behaviour.m_started) {
					behaviour.m_started = true;
					behaviour.SendMessage("Start");
				}
			}
			foreach (var behaviour in ms_behaviours.ToArray()) {
				if (behaviour && behaviour.m_started) behaviour.SendMessage("LateUpdate");
			}
		}
	}
}

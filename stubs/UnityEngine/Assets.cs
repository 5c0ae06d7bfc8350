// A stand-in for the Unity engine, not the engine: assets (no GPU, no shader compiler, no decoder;
// they hold what the scripts set so a host or test can read it back) and Resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Texture : Object
	{
	}

	public class AudioClip : Object
	{
	}

	public class TextAsset : Object
	{
		public byte[] bytes { get; private set; }

		public TextAsset(byte[] data)
		{
			bytes = data;
		}
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, int> ms_property_ids = new Dictionary<string, int>();

		public static Shader Find(string shader_name)
		{
			if (string.IsNullOrEmpty(shader_name)) return null;
			// Any non-empty name yields a new Shader in this stub, unlike Unity, whose Shader.Find
			// returns null when no shader of that name exists.
			return new Shader { name = shader_name };
		}

		// The same non-zero id for the same name.
		public static int PropertyToID(string property_name)
		{
			int id;
			if (!ms_property_ids.TryGetValue(property_name, out id)) {
				id = ms_property_ids.Count + 1;
				ms_property_ids[property_name] = id;
			}
			return id;
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
		private readonly Dictionary<int, Color> m_colors = new Dictionary<int, Color>();

		public Shader shader { get; private set; }
		public Texture mainTexture { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			shader = source.shader;
			mainTexture = source.mainTexture;
			renderQueue = source.renderQueue;
			name = source.name;
			m_floats = new Dictionary<int, float>(source.m_floats);
			m_colors = new Dictionary<int, Color>(source.m_colors);
		}

		public void SetFloat(int name_id, float value)
		{
			m_floats[name_id] = value;
		}

		public void SetColor(int name_id, Color value)
		{
			m_colors[name_id] = value;
		}

		public Color GetColor(int name_id)
		{
			Color color;
			return m_colors.TryGetValue(name_id, out color) ? color : new Color(0, 0, 0, 0);
		}
	}

	public class Mesh : Object
	{
		private Vector3[] m_vertices = new Vector3[0];
		private int[] m_triangles = new int[0];
		private Vector2[] m_uv = new Vector2[0];
		private Color[] m_colors = new Color[0];

		// The setters copy the arrays, as Unity's do.
		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
		public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = (int[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])m_colors.Clone(); } set { m_colors = (Color[])value.Clone(); } }
		public Bounds bounds { get; set; }

		public void Clear()
		{
			m_vertices = new Vector3[0];
			m_triangles = new int[0];
			m_uv = new Vector2[0];
			m_colors = new Color[0];
		}

		public void MarkDynamic()
		{
		}
	}

	public static class Resources
	{
		private static readonly Dictionary<Type, string[]> ms_extensions = new Dictionary<Type, string[]> {
			{ typeof(TextAsset), new[] { ".bytes", ".txt" } },
			{ typeof(Texture), new[] { ".png", ".jpg", ".tga" } },
			{ typeof(AudioClip), new[] { ".wav", ".ogg" } },
		};

		// Reads the folder Resources beside the running program; null when there is none.
		public static Object Load(string path, Type type)
		{
			string[] extensions;
			if (string.IsNullOrEmpty(path) || !ms_extensions.TryGetValue(type, out extensions)) return null;
			foreach (string extension in extensions) {
				// This stub reads loose files from disk beside the program, trying each listed
				// extension in turn, unlike Unity, which loads assets built into the player from
				// any Resources folder.
				string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + extension);
				if (!File.Exists(file)) continue;
				string asset_name = Path.GetFileName(path);
				if (type == typeof(TextAsset)) return new TextAsset(File.ReadAllBytes(file)) { name = asset_name };
				if (type == typeof(Texture)) return new Texture { name = asset_name };
				return new AudioClip { name = asset_name };
			}
			return null;
		}
	}
}

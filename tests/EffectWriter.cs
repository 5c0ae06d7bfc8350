// Test helper: writes effect bytes in the exported layout (../shared/design.md, "Binary layout").
using System;
using System.IO;
using System.Text;
using rhyme;
using UnityEngine;
using T = rhyme.zenderiaFXBinary.DATA_TYPE;

namespace rhyme.Tests
{
	/// <summary>
	/// Appends little-endian values to one growing MemoryStream; every writer returns this, so a
	/// whole record is built in one chain, and Bytes copies out what has been written.
	/// </summary>
	public class Rec
	{
		private readonly MemoryStream m_stream = new MemoryStream();
		private readonly BinaryWriter m_w;

		public Rec() { m_w = new BinaryWriter(m_stream); }

		public Rec U(uint v) { m_w.Write(v); return this; }
		public Rec I(int v) { m_w.Write(v); return this; }
		public Rec F(params float[] v) { foreach (var f in v) m_w.Write(f); return this; }
		public Rec B(params byte[] v) { m_w.Write(v); return this; }
		/// <summary>
		/// The UTF-8 bytes end with a single zero byte and carry no length prefix, unlike
		/// BinaryWriter.Write(string).
		/// </summary>
		public Rec Str(string s) { m_w.Write(Encoding.UTF8.GetBytes(s)); m_w.Write((byte)0); return this; }
		/// <summary>
		/// Each tag takes four bytes: the type, then a count such as the number of names or nested
		/// plugs that follow.
		/// </summary>
		public Rec Tag(T type, int count = 0) { m_w.Write((ushort)type); m_w.Write((ushort)count); return this; }
		public int Pos { get { return (int)m_stream.Position; } }
		public byte[] Bytes() { return m_stream.ToArray(); }

		/// <summary>
		/// Overwrites four bytes at pos and puts the stream back where it was, so a value known
		/// only later, such as the table offset, fills a slot reserved earlier.
		/// </summary>
		public void Patch(int pos, uint v)
		{
			long keep = m_stream.Position;
			m_stream.Position = pos;
			m_w.Write(v);
			m_stream.Position = keep;
		}

		// A plug record: childs is the number of nested plugs the body writes.
		public Rec Plug(float start, float end, Action<Rec> body = null, int childs = 0, bool loop = false)
		{
			// The record is the tag, the start and end frames, a loop word and four zero bytes,
			// then the body, then PLUG_END; only the tag carries childs, so it must match what
			// body writes.
			Tag(T.PLUG, childs).F(start, end).U(loop ? 1u : 0u).B(0, 0, 0, 0);
			body?.Invoke(this);
			return Tag(T.PLUG_END);
		}

		// A linear work: one ratio per key and 3 (4 for colour) floats per key.
		public Rec Linear(T type, float[] ratios, params float[] values)
		{
			Tag(T.WORK).Tag(type).U((uint)ratios.Length).F(ratios).F(values);
			return this;
		}

		public Rec Sprite(float width, float height, byte draw_mode = 0, uint res = 0)
		{
			return Tag(T.OBJECT).Tag(T.OBJECT_SPRITE).U(res).F(width, height).B(draw_mode, 0, 0, 0);
		}

		public Rec Trail(float life, float width, uint max_points, uint res = 0, bool marker = true)
		{
			// With marker false only the body is written, for places where an enclosing record
			// already gives the type.
			if (marker) Tag(T.OBJECT).Tag(T.OBJECT_TRAIL);
			return U(res).F(life, width).U(max_points);
		}

		public Rec Sound(uint first, uint count)
		{
			return Tag(T.TRIGGER).Tag(T.TRIGGER_SOUND).U(first).U(count);
		}

		// A keyed value (zenderiaFX4KeyAnimValue.Param) with one key and no random.
		public Rec Key(params float[] values)
		{
			return Keys(1, values);
		}

		// key_num keys per component, components one after another.
		public Rec Keys(int key_num, params float[] values)
		{
			// The component count is values.Length / key_num, rounded down: Key(0, 0, 0) gives one
			// key of three components, and Keys(2, 1, 2, 3, 4) two keys for each of two
			// components.
			return Keyed(0, key_num, values.Length / key_num, 0, 0, 0, new byte[3], new float[2], values);
		}

		public Rec Keyed(uint loop, int key_num, int value_num, byte rand, byte rand_share, byte rand_ratio, byte[] types, float[] ratios, float[] datas)
		{
			// After loop, the data count, the ratios and the type bytes, value_num and key_num go
			// out as single bytes, so counts above 255 wrap; the data floats come last.
			U(loop).U((uint)datas.Length).F(ratios).B(types).B((byte)value_num, (byte)key_num, rand, rand_share, rand_ratio);
			return F(datas);
		}
	}

	// An emitter (OBJECT_PARTICLE2 body); the fields are the editor's parameters.
	public class P2
	{
		public uint res = 0, flags = 0, max = 32;
		public byte draw_mode = 1, dir = 0, area = 0;
		public float[] area_size = { 0, 0, 0, 0, 0 };
		public float emit_num = 1, emit_span = 10, life = 20, init_speed = 0;
		public float[] dir_rot = { 0, 0, 0 };
		public Action<Rec> forces = null;
		public int force_count = 0;
		public Action<Rec> childs = null;
		public int child_count = 0;
		public Action<Rec> emit_num_key = null;

		public Rec Write(Rec r, bool marker = true)
		{
			// The order of the writes is the layout; the fixed zeros and ones fill the parameters
			// these tests never vary.
			if (marker) r.Tag(T.OBJECT).Tag(T.OBJECT_PARTICLE2);
			r.U(res).U(flags).F(0, 0).F(1, 1).F(0.5f, 0.5f).F(dir_rot).F(0);
			r.B(0, 0, 0, 0, draw_mode, dir, area, 0, 0, 0, 0, 0).U(0).I(0).F(0, 0, 0).B(0, 0).B(new byte[14]);
			r.Key(area_size).Key(0, 0, 0);
			if (emit_num_key != null) emit_num_key(r); else r.Key(emit_num);
			r.Key(emit_span).Key(life).Key(init_speed).Key(0, 0, 0).Key(1, 1, 1);
			r.Key(1).Key(0, 0, 0).Key(1, 1, 1).Key(1, 1, 1).Key(1).Key(0, 0).Key(0);
			// force_count and child_count go out ahead of what forces and childs write, so each
			// must equal the number of records its delegate adds.
			r.U(max).U((uint)force_count);
			forces?.Invoke(r);
			r.U((uint)child_count);
			childs?.Invoke(r);
			return r;
		}

		// A force: type, start, end, flags as ints; x, y, z and the type's extra floats.
		public static void Force(Rec r, int type, int start, int end, uint flags, params float[] floats)
		{
			r.U(4).I(type).I(start).I(end).I((int)flags).U((uint)floats.Length).F(floats);
		}

		// A child record: the child param, then the tag and body of the child object.
		public static void Child(Rec r, uint flags, float start, float end, float frame, T type, Action<Rec> body)
		{
			// The child's type is a plain 4-byte word here, not a tag, so body must write the
			// object without its marker, as Write(c, false) does.
			r.U((uint)T.OBJECT_P2CHILD).U(flags).F(0, 0, 0).F(start, end, frame).U((uint)type);
			body(r);
		}
	}

	public static class Effect
	{
		public class Sound
		{
			public uint id;
			public float ratio;
			public string clip;
		}

		// A whole file: header, the top-level plugs, then the data tables at the offset.
		public static byte[] File(uint end, int plug_count, Action<Rec> plugs, int loop_top = 0, int loop_last = 0,
			uint flags = 0, uint target = 0xE, float cull_radius = 1, uint stamp = 1, int render_queue = -1,
			string[] shaders = null, string[] textures = null, string[] objects = null, Sound[] sounds = null,
			float cull_x = 0)
		{
			var r = new Rec();
			r.U(0x004C6545).U(stamp).U(1).U(1);
			// Four words are reserved after the header; the first is patched with the position
			// where the data tables start, once the plugs are written.
			int offset_pos = r.Pos;
			r.U(0).U(0).U(0).U(0);
			r.U(end).I(loop_top).I(loop_last).U(flags).F(cull_x, 0, 0, cull_radius).U(target).I(render_queue);
			// After six zero bytes the plug count goes out as a 16-bit value, low byte first.
			r.B(0, 0, 0, 0, 0, 0).B((byte)plug_count, (byte)(plug_count >> 8));
			plugs(r);
			r.Patch(offset_pos, (uint)r.Pos);
			Tables(r, shaders ?? new[] { "FX/Add" }, textures ?? new[] { "tex" }, objects, sounds);
			return r.Bytes();
		}

		public static void Tables(Rec r, string[] shaders, string[] textures, string[] objects, Sound[] sounds)
		{
			r.Tag(T.DATA);
			// With no object names given, one null per shader is written, and Names turns each
			// null into obj.
			Names(r, T.DATA_OBJECT_NAMES, objects ?? new string[shaders.Length]);
			Names(r, T.DATA_SHADER_NAMES, shaders);
			Names(r, T.DATA_TEXTURE_NAMES, textures);
			if (sounds != null) {
				r.Tag(T.DATA_SOUND_INFOS, sounds.Length);
				foreach (var s in sounds) r.U(s.id).B(2, 0, 0, 0).F(s.ratio, 1, 0, 0).Str(s.clip);
			}
			r.Tag(T.END);
		}

		private static void Names(Rec r, T type, string[] names)
		{
			r.Tag(type, names.Length);
			foreach (var n in names) r.Str(n ?? "obj");
		}

		public static TextAsset Asset(byte[] bytes)
		{
			return new TextAsset(bytes);
		}
	}
}

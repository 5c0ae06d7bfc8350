/*
 * Loads an effect definition from a binary TextAsset, taken from BinaryData or fetched by
 * BinaryName through zenderiaFXManager. IB checks a fixed signature and the stamp, then reads the
 * header. It jumps to the data block so ParseData can fill the name tables and sound infos, and
 * returns to parse the plug tree through Parse and the recursive ParsePlug. Every record in the
 * stream opens with a ushort type tag and a ushort parameter count. Readers, lists and parsed
 * elements come from zenderiaTPool, and OnDestroy hands the data lists and sound infos back to it.
 */
using UnityEngine;


namespace rhyme
{
	[AddComponentMenu("EeL/zenderiaFXBinary")] 
	public class zenderiaFXBinary : zenderiaFX
	{
		/// <summary>
		/// Shared list that OnDestroy skips when releasing name lists, so the one static instance
		/// is never cleared or returned to the pool.
		/// </summary>
		protected static readonly zenderiaList<string> STR_LIST_EMPTY = new zenderiaList<string>();
		
		/// <summary>
		/// Bits of the first flags word in Parse.
		/// </summary>
		private enum FX_FLAG { LOOP=0x00000001, PLUGEND_WAIT=0x00000002 };
		/// <summary>
		/// Bits of the second flags word in Parse; bit 0x1 is not read here.
		/// </summary>
		private enum TARGET_FLAG { EXTEND_POS=0x00000002, EXTEND_ROT=0x00000004, EXTEND_SCALE=0x00000008 };
		/// <summary>
		/// Record tags of the stream: the 1xxxx values make up the plug tree and the 2xxxx values
		/// the data block, with END closing either one.
		/// </summary>
		public enum DATA_TYPE : ushort
		{
			PLUG						= 10000,
			WORK						= 11000,
			WORK_FIX_POS				= 11100,
			WORK_FIX_POS_RND			= 11101,
			WORK_FIX_ROT				= 11110,
			WORK_FIX_ROT_RND			= 11111,
			WORK_FIX_SCALE				= 11120,
			WORK_FIX_SCALE_RND			= 11121,
			WORK_FIX_COLOR				= 11130,
			WORK_LINAER_POS				= 11200,
			WORK_LINAER_POS_RND			= 11201,
			WORK_LINAER_ROT				= 11210,
			WORK_LINAER_ROT_RND			= 11211,
			WORK_LINAER_SCALE			= 11220,
			WORK_LINAER_SCALE_RND		= 11221,
			WORK_LINAER_COLOR			= 11230,
			OBJECT						= 12000,
			OBJECT_SPRITE				= 12100,
			OBJECT_PARTICLE2			= 12200,
			OBJECT_P2CHILD				= 12210,
			OBJECT_TRAIL				= 12300,
			TRIGGER						= 13000,
			TRIGGER_SOUND				= 13100,
			PLUG_END					= 19990,
			
			DATA						= 20000,
			DATA_OBJECT_NAMES			= 20100,
			DATA_SHADER_NAMES			= 20200,
			DATA_TEXTURE_NAMES			= 20300,
			DATA_SOUND_INFOS			= 20400,
			END							= 30000,
		}

		private uint m_fx_version;
		private uint m_data_version;
		
		/// <summary>
		/// Stamp of the last accepted binary, returned by GetStamp.
		/// </summary>
		private uint m_stamp;
		protected zenderiaList<string> m_object_names;
		protected zenderiaList<string> m_shader_names;
		protected zenderiaList<string> m_texture_names;
		protected zenderiaList<zenderiaFXSoundInfo> m_sound_infos;

		public override zenderiaList<string> GetObjectNameList() { return m_object_names; }
		public override zenderiaList<string> GetShaderNameList() { return m_shader_names; }
		public override zenderiaList<string> GetTextureNameList() { return m_texture_names; }
		public override zenderiaList<zenderiaFXSoundInfo> GetSoundInfoList() { return m_sound_infos; }
		public override uint GetStamp() { return m_stamp; }

		/// <summary>
		/// Returns false when no asset can be found, the signature does not match or the stamp
		/// check fails; otherwise it fills the data lists and m_plugs and returns true.
		/// </summary>
		protected override bool IB()
		{
			// A resolved asset is written back to BinaryData, so later calls skip the name lookup;
			// with no asset and an empty name it stays null.
			TextAsset binary_data = BinaryData;
			if(BinaryData == null)
			{
				if(!string.IsNullOrEmpty(BinaryName))
				{
					binary_data = zenderiaFXManager.GetBinaryData(BinaryName);
				}
				BinaryData = binary_data;
			}
			if(binary_data == null) return false;
			
			// The pooled reader is cleared and released on each exit path below.
			zenderiaMemReader reader = zenderiaTPool<zenderiaMemReader>.Get();
			
			reader.SetData(binary_data.bytes);

			// The first uint must equal the fixed signature, or the data is rejected.
			uint signature = reader.popUInt();
			if(signature != 0x004C6545)
			{
				reader.Clear();zenderiaTPool<zenderiaMemReader>.Release(ref reader);
				return false;
			}
			
			// The file's stamp is compared with the one already held before it is stored.
			uint stamp = reader.popUInt();
			// With m_check_binary set, only a strictly newer stamp passes: if 5 is held, a file
			// stamped 5 is rejected and one stamped 6 is loaded.
			if(m_check_binary && stamp <= GetStamp())
			{
				reader.Clear();zenderiaTPool<zenderiaMemReader>.Release(ref reader);
				return false;
			}
			m_stamp = stamp;
			
			// Header: fx version, data version, byte offset of the data block, then three uints
			// that are read and discarded.
			m_fx_version	= reader.popUInt();
			m_data_version	= reader.popUInt();
			int data_pos	= (int)reader.popUInt();
			reader.popUInt();
			reader.popUInt();
			reader.popUInt();
			
			// The data block is parsed first, and the cursor then goes back to the header's end,
			// where the plug tree begins.
			int	tag_cur = reader.GetCur();
			reader.SetCur(data_pos);
			ParseData(reader);
			reader.SetCur(tag_cur);

			// m_script is cleared before base.IB() and Parse run, and ParsePlug reads it to choose
			// how particles are built.
			m_script = false;
			base.IB();
			
			m_plugs = Parse(reader);
			
			reader.Clear();zenderiaTPool<zenderiaMemReader>.Release(ref reader);
			
			return true;
		}

		/// <summary>
		/// Reads the effect-wide settings, then the top-level plugs, returning null when the count
		/// is zero, a top-level record is not PLUG or a plug fails to parse.
		/// </summary>
		protected zenderiaList<zenderiaFXPlug> Parse(zenderiaMemReader b)
		{
			m_end_frame		= b.popUInt();
			m_loop_top_frame	= b.popInt();
			m_loop_last_frame	= b.popInt();
			
			uint flags = b.popUInt();
			m_loop			= (flags & (uint)FX_FLAG.LOOP)!=0;
			m_plug_end_wait	= (flags & (uint)FX_FLAG.PLUGEND_WAIT)!=0;

			m_cull_pos.x = b.popFloat();
			m_cull_pos.y = b.popFloat();
			m_cull_pos.z = b.popFloat();
			m_cull_radius	= b.popFloat();

			flags = b.popUInt();
			m_extend_pos	= (flags & (uint)TARGET_FLAG.EXTEND_POS)!=0;
			m_extend_rot	= (flags & (uint)TARGET_FLAG.EXTEND_ROT)!=0;
			m_extend_scale	= (flags & (uint)TARGET_FLAG.EXTEND_SCALE)!=0;
			m_render_queue	= b.popInt();
			// Six bytes after the render queue are skipped to reach the child count.
			b.Skip(6);

			int	child_num = b.popUShort();
			if(child_num == 0) return null;
			var plugs = zenderiaTPool<zenderiaList<zenderiaFXPlug>>.Get();
			for(int i=0, end=child_num;i<end;++i)
			{
				DATA_TYPE	data_type	= (DATA_TYPE)b.popUShort();
				int			param_num	= b.popUShort();
				// Each top-level record must be a PLUG; its parameter count becomes the number of
				// child plugs passed to ParsePlug.
				if(data_type != DATA_TYPE.PLUG) return null;
				plugs.Add(ParsePlug(b, param_num));
				if(plugs[i] is zenderiaFXPlug == false)return null;
			}
			return plugs;
		}
		
		/// <summary>
		/// Reads one plug's header, then consumes records until PLUG_END, which builds the plug
		/// from the collected lists; END or an unknown tag returns null.
		/// </summary>
		private zenderiaFXPlug ParsePlug(zenderiaMemReader b, int child_plug_num)
		{
			zenderiaList<zenderiaFXWork> works = null;
			zenderiaList<zenderiaFXObject> objects = null;
			zenderiaList<zenderiaFXTrigger> triggers = null;
			zenderiaList<zenderiaFXPlug> plugs = null;
			
			// The child plug list exists only if the header gave a positive count, so a nested
			// PLUG record needs one.
			if(child_plug_num > 0)	plugs = zenderiaTPool<zenderiaList<zenderiaFXPlug>>.Get();
			else					plugs = null;
			
			// Plug header: start time, end time, a uint loop flag, a one-byte work id, then three
			// skipped bytes.
			float	start_time	= b.popFloat();
			float	end_time	= b.popFloat();
			bool	loop		= b.popUInt() != 0;
			int		plug_work_id= b.popByte();
			b.Skip(3);
			
			uint	elem_num	= 0;
			zenderiaList<float>	offsets	= null;
			zenderiaList<float>	valueA	= null;
			zenderiaList<float>	valueB	= null;
			while(true)
			{
				DATA_TYPE	data_type	= (DATA_TYPE)b.popUShort();
				ushort		param_num	= b.popUShort();
				switch(data_type)
				{
				case DATA_TYPE.PLUG:
					plugs.Add(ParsePlug(b, param_num));
					break;
				// WORK, OBJECT and TRIGGER records only create their list once, so each must
				// precede the item records that append to it.
				case DATA_TYPE.WORK:
					if(works != null) break;
					zenderiaTPool<zenderiaList<zenderiaFXWork>>.Get(ref works);
					break;
				case DATA_TYPE.WORK_FIX_POS:
					works.Add(zenderiaTPool<zenderiaFXWorkFixPos>.Get());
					works.Last().SetParam(b.popFloatArray(3), null);
					break;
				// The base triple is read into valueA before the random-range triple, keeping the
				// stream order explicit.
				case DATA_TYPE.WORK_FIX_POS_RND:
					works.Add(zenderiaTPool<zenderiaFXWorkFixPos>.Get());
					valueA = b.popFloatArray(3);
					works.Last().SetParam(valueA, b.popFloatArray(3));
					break;
				case DATA_TYPE.WORK_FIX_ROT:
					works.Add(zenderiaTPool<zenderiaFXWorkFixRot>.Get());
					works.Last().SetParam(b.popFloatArray(3), null);
					break;
				case DATA_TYPE.WORK_FIX_ROT_RND:
					works.Add(zenderiaTPool<zenderiaFXWorkFixRot>.Get());
					valueA = b.popFloatArray(3);
					works.Last().SetParam(valueA, b.popFloatArray(3));
					break;
				case DATA_TYPE.WORK_FIX_SCALE:
					works.Add(zenderiaTPool<zenderiaFXWorkFixScale>.Get());
					works.Last().SetParam(b.popFloatArray(3), null);
					break;
				case DATA_TYPE.WORK_FIX_SCALE_RND:
					works.Add(zenderiaTPool<zenderiaFXWorkFixScale>.Get());
					valueA = b.popFloatArray(3);
					works.Last().SetParam(valueA, b.popFloatArray(3));
					break;
				case DATA_TYPE.WORK_FIX_COLOR:
					works.Add(zenderiaTPool<zenderiaFXWorkFixColor>.Get());
					works.Last().SetParam(b.popFloatArray(4), null);
					break;
				case DATA_TYPE.WORK_LINAER_POS:
					works.Add(zenderiaTPool<zenderiaFXWorkLinearPos>.Get());
					// A count of keys precedes the key offsets, and each key carries three floats.
					elem_num = b.popUInt();
					offsets = b.popFloatArray(elem_num);
					// elem_num * 2 + elem_num gives three values per key: 4 keys give 4 offsets
					// and 12 values.
					elem_num = (elem_num << 1) + elem_num;
					valueA = b.popFloatArray(elem_num);
					works.Last().SetParam(offsets, valueA, null);
					break;
				case DATA_TYPE.WORK_LINAER_POS_RND:
					works.Add(zenderiaTPool<zenderiaFXWorkLinearPos>.Get());
					elem_num = b.popUInt();
					offsets = b.popFloatArray(elem_num);
					elem_num = (elem_num << 1) + elem_num;
					valueA = b.popFloatArray(elem_num);
					valueB = b.popFloatArray(elem_num);
					works.Last().SetParam(offsets, valueA, valueB);
					break;
				case DATA_TYPE.WORK_LINAER_ROT:
					works.Add(zenderiaTPool<zenderiaFXWorkLinearRot>.Get());
					elem_num = b.popUInt();
					offsets = b.popFloatArray(elem_num);
					elem_num = (elem_num << 1) + elem_num;
					valueA = b.popFloatArray(elem_num);
					works.Last().SetParam(offsets, valueA, null);
					break;
				case DATA_TYPE.WORK_LINAER_ROT_RND:
					works.Add(zenderiaTPool<zenderiaFXWorkLinearRot>.Get());
					elem_num = b.popUInt();
					offsets = b.popFloatArray(elem_num);
					elem_num = (elem_num << 1) + elem_num;
					valueA = b.popFloatArray(elem_num);
					valueB = b.popFloatArray(elem_num);
					works.Last().SetParam(offsets, valueA, valueB);
					break;
				case DATA_TYPE.WORK_LINAER_SCALE:
					works.Add(zenderiaTPool<zenderiaFXWorkLinearScale>.Get());
					elem_num = b.popUInt();
					offsets = b.popFloatArray(elem_num);
					elem_num = (elem_num << 1) + elem_num;
					valueA = b.popFloatArray(elem_num);
					works.Last().SetParam(offsets, valueA, null);
					break;
				case DATA_TYPE.WORK_LINAER_SCALE_RND:
					works.Add(zenderiaTPool<zenderiaFXWorkLinearScale>.Get());
					elem_num = b.popUInt();
					offsets = b.popFloatArray(elem_num);
					elem_num = (elem_num << 1) + elem_num;
					valueA = b.popFloatArray(elem_num);
					valueB = b.popFloatArray(elem_num);
					works.Last().SetParam(offsets, valueA, valueB);
					break;
				case DATA_TYPE.WORK_LINAER_COLOR:
					works.Add(zenderiaTPool<zenderiaFXWorkLinearColor>.Get());
					elem_num = b.popUInt();
					offsets = b.popFloatArray(elem_num);
					// Colour keys carry four floats each, so 4 keys give 16 values.
					elem_num <<= 2;
					valueA = b.popFloatArray(elem_num);
					works.Last().SetParam(offsets, valueA, null);
					break;
				case DATA_TYPE.OBJECT:
					if(objects != null) break;
					objects = zenderiaTPool<zenderiaList<zenderiaFXObject>>.Get();
					break;
				// Objects parse their own parameters from the reader, so the cursor moves past
				// them.
				case DATA_TYPE.OBJECT_SPRITE:
					var sprite = zenderiaTPool<zenderiaFXSprite>.Get();
					sprite.SetParam(b);
					objects.Add(sprite);
					break;
				// The record's parameter count is passed to ParseParticle2 as the particle id;
				// while m_script is false a pooled particle is used instead.
				case DATA_TYPE.OBJECT_PARTICLE2:
					zenderiaFXObject obj = null;
					if(m_script == false)
					{
						var ptcl = zenderiaTPool<zenderiaFXParticle2>.Get();
						ptcl.SetParam(b, null);
						obj = ptcl;
					}else{
						obj = ParseParticle2(b, param_num);
					}
					objects.Add(obj);
					break;
				case DATA_TYPE.OBJECT_TRAIL:
					var trail = zenderiaTPool<zenderiaFXTrail>.Get();
					trail.SetParam(b, null);
					objects.Add(trail);
					break;
				case DATA_TYPE.TRIGGER:
					if(triggers != null) break;
					triggers = zenderiaTPool<zenderiaList<zenderiaFXTrigger>>.Get();
					break;
				case DATA_TYPE.TRIGGER_SOUND:
					triggers.Add(zenderiaTPool<zenderiaFXSoundTrigger>.Get());
					triggers.Last().SetParam(b);
					break;
				// Collected lists that were never created are passed as null.
				case DATA_TYPE.PLUG_END:
					var plug = zenderiaTPool<zenderiaFXPlug>.Get();
					plug.SetParam(start_time, end_time, loop, plug_work_id, works, objects, triggers, plugs);
					return plug;
				case DATA_TYPE.END:
					return null;
				default:
					if(zenderiaFXManager.EnableLog) zenderiaFXManager.LogError("Binary Error:ParsePlug:" + BinaryName + ":" + b.GetCur() + ":" + m_script);
					return null;
				}
			}
		}

		/// <summary>
		/// Reads the data block into the name lists and sound infos until END or an unknown tag;
		/// for the list records the parameter count is the number of entries.
		/// </summary>
		protected void ParseData(zenderiaMemReader b)
		{
			while(true)
			{
				DATA_TYPE	data_type	= (DATA_TYPE)b.popUShort();
				ushort		param_num	= b.popUShort();
				switch(data_type)
				{
				// The DATA tag only opens the block and carries nothing.
				case DATA_TYPE.DATA:
					break;
				case DATA_TYPE.DATA_OBJECT_NAMES:
					m_object_names = zenderiaTPool<zenderiaList<string>>.Get();
					for(uint i=0;i<param_num;++i)
					{
						var str = b.popString();
						m_object_names.Add(str);
					}
					break;
				case DATA_TYPE.DATA_SHADER_NAMES:
					m_shader_names = zenderiaTPool<zenderiaList<string>>.Get();
					for(uint i=0;i<param_num;++i)
					{
						var str = b.popString();
						m_shader_names.Add(str);
					}
					break;
				case DATA_TYPE.DATA_TEXTURE_NAMES:
					m_texture_names = zenderiaTPool<zenderiaList<string>>.Get();
					for(uint i=0;i<param_num;++i)
					{
						var str = b.popString();
						m_texture_names.Add(str);
					}
					break;
				case DATA_TYPE.DATA_SOUND_INFOS:
					m_sound_infos = zenderiaTPool<zenderiaList<zenderiaFXSoundInfo>>.Get();
					for(uint i=0;i<param_num;++i)
					{
						var info = zenderiaTPool<zenderiaFXSoundInfo>.Get();
						info.id				= (int)b.popUInt();
						info.type			= (zenderiaFXSoundInfo.SOUNDTYPE)b.popByte();
						info.loop			= b.popByte() != 0;
						b.Skip(2);
						info.ratio			= b.popFloat();
						info.volume			= b.popFloat();
						info.distance_min	= b.popFloat();
						info.distance_max	= b.popFloat();
						info.clip_name		= b.popString();
						
						// 2D sounds get float.MaxValue for both distances, replacing the values
						// read from the file.
						if(info.type == zenderiaFXSoundInfo.SOUNDTYPE.ST_2D)
						{
							info.distance_min = float.MaxValue;
							info.distance_max = float.MaxValue;
						}
						
						m_sound_infos.Add(info);
					}
					break;
				case DATA_TYPE.END:
					return;
				default:
					if(zenderiaFXManager.EnableLog) zenderiaFXManager.LogError("Binary Error:ParseData:" + BinaryName + ":" + b.GetCur() + ":" + m_script);
					return;
				}
			}
		}

		/// <summary>
		/// Reads a uint count, then twice that many child records: a count of 3 gives 6 entries; a
		/// count of 0 gives null, and any other tag ends with null.
		/// </summary>
		private object[] ParseChildObjects(zenderiaMemReader b)
		{
			uint	elem_num = b.popUInt();
			if(elem_num == 0) return null;
			elem_num <<= 1;
			
			var	objects		= new object[elem_num];
			for(uint i=0;i<elem_num;++i)
			{
				DATA_TYPE	data_type	= (DATA_TYPE)b.popUShort();
				ushort		param_num	= b.popUShort();

				switch(data_type)
				{
				case DATA_TYPE.OBJECT_P2CHILD:
					var param = zenderiaTPool<zenderiaFXParticle2ChildParam>.Get();
					param.SetParam(b);
					objects[i] = param;
					break;
				case DATA_TYPE.OBJECT_PARTICLE2:
					objects[i] = ParseParticle2(b, param_num);
					break;
				case DATA_TYPE.OBJECT_TRAIL:
					var trail = zenderiaTPool<zenderiaFXTrail>.Get();
					trail.SetParam(b, null);
					objects[i] = trail;
					break;
				default:
					return null;
				}
			}
			return objects;
		}
		/// <summary>
		/// The child objects are read before GetParticle, which receives them together with the id.
		/// </summary>
		private zenderiaFXObject ParseParticle2(zenderiaMemReader b, int ptcl_id)
		{
			var	childs = ParseChildObjects(b);
			return GetParticle(ptcl_id, childs);
		}
		/// <summary>
		/// Returns null here; subclasses override it to build a particle object from the id and its
		/// children.
		/// </summary>
		protected virtual zenderiaFXObject GetParticle(int i, object[] o)
		{
			return null;
		}

		/// <summary>
		/// Returns the data lists to their pools after the base cleanup.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
		
			if(m_object_names != null && m_object_names != STR_LIST_EMPTY) { m_object_names.Clear();zenderiaTPool<zenderiaList<string>>.Release(ref m_object_names); }
			if(m_shader_names != null && m_shader_names != STR_LIST_EMPTY) { m_shader_names.Clear();zenderiaTPool<zenderiaList<string>>.Release(ref m_shader_names); }
			if(m_texture_names != null && m_texture_names != STR_LIST_EMPTY) { m_texture_names.Clear();zenderiaTPool<zenderiaList<string>>.Release(ref m_texture_names); }
			
			// Each sound info is cleared and released before the list that holds it.
			if(m_sound_infos != null)
			{
				for(int i=0, end=m_sound_infos.size;i<end;++i)
				{
					var info = m_sound_infos[i];
					info.Clear();zenderiaTPool<zenderiaFXSoundInfo>.Release(ref info);
				}
				m_sound_infos.Clear();zenderiaTPool<zenderiaList<zenderiaFXSoundInfo>>.Release(ref m_sound_infos);
			}
		}
	}
	
}

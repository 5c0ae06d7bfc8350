/*
 * Decodes an effect script's name tables and plug data, either from a pair of byte arrays or from
 * a single Base64 string. Both _init overloads read one count byte, then call _name three times
 * with that count to fill the object, shader and texture name lists, sharing one pooled
 * StringBuilder. They then call IS, run Parse and ParseData on the same pooled reader, and log
 * errors if Parse returns null or bytes remain unread.
 */
using System;
using System.Text;

using UnityEngine;

namespace rhyme {
    public abstract class zenderiaFXScript : zenderiaFXBinary {
        public zenderiaFXScript() {
            m_check_binary = zenderiaFXManager.EnableCheckTimestamp;
            m_script = true;
        }

        /// <summary>
        /// Reads len names, each led by a tag byte. A tag of 128 or more copies the name already
        /// stored at index tag-128, so tag 131 repeats entry 3. Tag 0 reads nothing and leaves the
        /// slot unwritten. Tags 2 to 13 put a fixed path fragment in front of the text read by
        /// popString, and any other tag reads the string with no prefix.
        /// </summary>
        protected zenderiaList<string> _name(zenderiaMemReader r, int len, StringBuilder sb) {
            zenderiaList<string> ret = zenderiaTPool<zenderiaList<string>>.Get();
            // Size is set up front so the loop can write into buffer by index instead of
            // appending.
            ret.Capacity = len;
            ret.size = len;

            for (int i=0 ; i<len ; ++i) {
                byte t = r.popByte();
                if (t >= 128) {
                    ret.buffer[i] = ret[t - 128];
                    continue;
                }

                // Clears the previous name's text, because one builder is shared across all three
                // lists.
                sb.Length = 0;
                switch (t) {
                case 0:
                    continue;
                case 2:
                    sb.Append("EeL/blend");
                    break;
                case 3:
                    sb.Append("Particle");
                    break;
                case 4:
                    sb.Append("Sprite");
                    break;
                case 5:
                    sb.Append("Trail");
                    break;
                case 6:
                    sb.Append("Model");
                    break;
                case 7:
                    sb.Append("Textures/");
                    break;
                case 8:
                    sb.Append("textures/");
                    break;
                case 9:
                    sb.Append("Texture/");
                    break;
                case 10:
                    sb.Append("texture/");
                    break;
                case 11:
                    sb.Append("Tex/");
                    break;
                case 12:
                    sb.Append("tex/");
                    break;
                case 13:
                    sb.Append("eelTextures/");
                    break;
                }

                r.popString(sb);
                ret.buffer[i] = sb.ToString();
            }
            return ret;
        }

        /// <summary>
        /// r holds the name tables and d holds the plug data. An empty r gives the shared empty
        /// lists and returns without reading d.
        /// </summary>
        protected void _init(byte[] r, byte[] d) {
            if (r.Length == 0) {
                m_object_names  = zenderiaFXBinary.STR_LIST_EMPTY;
                m_shader_names  = zenderiaFXBinary.STR_LIST_EMPTY;
                m_texture_names = zenderiaFXBinary.STR_LIST_EMPTY;
                return;
            }

            // 需要资源以及脚本的项目
            zenderiaMemReader rr = zenderiaTPool<zenderiaMemReader>.Get();
            rr.SetData(r);

            StringBuilder temp = zenderiaTPool<StringBuilder>.Get();
            // One count serves all three lists, so each has name_num entries, at most 255.
            int name_num = rr.popByte();
            m_object_names  = _name(rr, name_num, temp);
            m_shader_names  = _name(rr, name_num, temp);
            m_texture_names = _name(rr, name_num, temp);

            temp.Length = 0;
            zenderiaTPool<StringBuilder>.Release(ref temp);

            IS();
            // The reader is repointed at d, so Parse and ParseData start at d's first byte.
            rr.SetData(d);

            m_plugs = Parse(rr);
            ParseData(rr);
            if (m_plugs == null) {
                if (zenderiaFXManager.EnableLog) {
                    zenderiaFXManager.LogError("zenderiaFXScript:_init:error! 1");
                }
            }

            // Remaining bytes mean the data holds more than Parse and ParseData consumed.
            if (!rr.IsEnd()) {
                if (zenderiaFXManager.EnableLog) {
                    zenderiaFXManager.LogError("zenderiaFXScript:_init:error! 2");
                }
            }

            rr.Clear();
            zenderiaTPool<zenderiaMemReader>.Release(ref rr);
        }

        /// <summary>
        /// Here the plug data follows the name tables in one decoded array, so the reader is not
        /// switched before Parse.
        /// </summary>
        protected void _init(string base64_str) {
            if (base64_str.Length == 0) {
                m_object_names  = zenderiaFXBinary.STR_LIST_EMPTY;
                m_shader_names  = zenderiaFXBinary.STR_LIST_EMPTY;
                m_texture_names = zenderiaFXBinary.STR_LIST_EMPTY;
                return;
            }

            // Invalid Base64 throws FormatException here, before any pooled object is taken.
            byte[] a = Convert.FromBase64String(base64_str);
            zenderiaMemReader rr = zenderiaTPool<zenderiaMemReader>.Get();
            rr.SetData(a);

            StringBuilder temp = zenderiaTPool<StringBuilder>.Get();
            int name_num = rr.popByte();
            m_object_names  = _name(rr, name_num, temp);
            m_shader_names  = _name(rr, name_num, temp);
            m_texture_names = _name(rr, name_num, temp);

            temp.Length = 0;
            zenderiaTPool<StringBuilder>.Release(ref temp);

            IS();

            m_plugs = Parse(rr);
            ParseData(rr);
            if (m_plugs == null) {
                if (zenderiaFXManager.EnableLog) {
                    zenderiaFXManager.LogError("zenderiaFXScript:_init:error! 1");
                }
            }

            if (!rr.IsEnd()) {
                if (zenderiaFXManager.EnableLog) {
                    zenderiaFXManager.LogError("zenderiaFXScript:_init:error! 2");
                }
            }

            rr.Clear();
            zenderiaTPool<zenderiaMemReader>.Release(ref rr);
        }
    }
}

/*
 * Holds per-child particle settings read from a binary stream, and a keyframe animator that
 * evaluates scalar or vector values over two to four keys, with easing per segment and optional
 * random ranges. Param holds the packed keys and ranges for one animated value. InitWork can bake
 * one random variant of those keys into a WorkAccess buffer, and the WorkAccess overloads of
 * GetValue later read that buffer back in the same component order. The zenderiaXorShift overloads
 * draw fresh randomness on every evaluation instead. Each multi-key evaluation runs InitParam
 * first, which fixes the time ratio and key layout and rewinds a cursor over Param.datas. Each
 * later per-component read advances that cursor, so components must be read in order, and the
 * segment found for the first component is reused for the rest.
 */
#undef FX_USE_DEBUG
using System;
using UnityEngine;

namespace rhyme
{
    /// <summary>
    /// Settings for a child of a particle: FLAG bits, an Euler rotation in rot, and start, end and
    /// frame values. The fields are filled either from a stream or directly by a constructor.
    /// </summary>
    public class zenderiaFXParticle2ChildParam
    {
        /// <summary>
        /// Bit values meant to be combined with OR and stored in flags.
        /// </summary>
        public enum FLAG
        {
            EXTEND_COLOR = 0x01,
            EXTEND_ALPHA = 0x02,
            EXTEND_ROT = 0x04,
            EXTEND_SCALE = 0x08,
            DELETE_WITH_PARENT = 0x10,
        }

        /// <summary>
        /// Combination of FLAG bits, read as a raw uint, so bits outside FLAG are kept as they are.
        /// </summary>
        public uint flags;
        /// <summary>
        /// Euler angles; zenderiaFXParticle2ChildWork treats an exact zero vector as no rotation.
        /// </summary>
        public Vector3 rot;
        public float start;
        public float end;
        public float frame;

        public zenderiaFXParticle2ChildParam() { }

        public zenderiaFXParticle2ChildParam(zenderiaMemReader r)
        {
            SetParam(r);
        }

        /// <summary>
        /// Reads seven values in a fixed order: flags as a uint, then rot x, y, z, start, end and
        /// frame as floats. The stream layout must match exactly.
        /// </summary>
        public void SetParam(zenderiaMemReader r)
        {
            flags = r.popUInt();
            rot.x = r.popFloat();
            rot.y = r.popFloat();
            rot.z = r.popFloat();
            start = r.popFloat();
            end = r.popFloat();
            frame = r.popFloat();
        }

        public zenderiaFXParticle2ChildParam(uint flags_, float rot_x, float rot_y, float rot_z, float start_, float end_, float frame_)
        {
            flags = flags_;
            rot.x = rot_x;
            rot.y = rot_y;
            rot.z = rot_z;
            start = start_;
            end = end_;
            frame = frame_;
        }

        /// <summary>
        /// Variant without rotation; rot is zeroed, so a work built from it takes the identity
        /// path.
        /// </summary>
        public zenderiaFXParticle2ChildParam(uint flags_, float start_, float end_, float frame_)
        {
            flags = flags_;
            rot.x = 0;
            rot.y = 0;
            rot.z = 0;
            start = start_;
            end = end_;
            frame = frame_;
        }
    }

    /// <summary>
    /// Pairs a child parameter set with its sample object and root particle, and derives the
    /// rotation from param once here, at set-up.
    /// </summary>
    public class zenderiaFXParticle2ChildWork
    {
        public zenderiaFXParticle2ChildParam param;

        // spawnするサンプル
        public zenderiaFXObject sample;

        public zenderiaFXParticle2Base root;

        // paramから計算しておく回転
        public Quaternion rot;
        /// <summary>
        /// True when param.rot was exactly zero and rot is therefore the identity.
        /// </summary>
        public bool is_rot_identity;

        /// <summary>
        /// Hands param back to zenderiaTPool; sample, root and rot are not reset here.
        /// </summary>
        public void Clear()
        {
            if (param != null)
                zenderiaTPool<zenderiaFXParticle2ChildParam>.Release(ref param);
        }

        public zenderiaFXParticle2ChildWork() { }

        public zenderiaFXParticle2ChildWork(zenderiaMemReader r, zenderiaFXParticle2Base root_)
        {
            SetParam(r, root_);
        }

        /// <summary>
        /// Takes a parameter object from the pool and fills it from the stream, then initializes
        /// without a sample, so sample is null after this path.
        /// </summary>
        public void SetParam(zenderiaMemReader r, zenderiaFXParticle2Base root_)
        {
            var param_ = zenderiaTPool<zenderiaFXParticle2ChildParam>.Get();
            param_.SetParam(r);
            Init(param_, null, root_);
        }

        public zenderiaFXParticle2ChildWork(zenderiaFXParticle2ChildParam param_, zenderiaFXObject sample_, zenderiaFXParticle2Base root_)
        {
            SetParam(param_, sample_, root_);
        }

        public void SetParam(zenderiaFXParticle2ChildParam param_, zenderiaFXObject sample_, zenderiaFXParticle2Base root_)
        {
            Init(param_, sample_, root_);
        }

        /// <summary>
        /// Stores the three references and derives rot: an all-zero Euler vector gives the identity
        /// and sets is_rot_identity, and any other vector is converted with QuaternionZXY.
        /// </summary>
        public void Init(zenderiaFXParticle2ChildParam param_, zenderiaFXObject sample_, zenderiaFXParticle2Base root_)
        {
            param = param_;
            sample = sample_;
            root = root_;

            // Vector3.Equals compares components exactly, so even a tiny nonzero angle goes
            // through the conversion.
            if (param.rot.Equals(Vector3.zero))
            {
                is_rot_identity = true;
                rot = Quaternion.identity;
            }
            else
            {
                is_rot_identity = false;
                // param.rot is passed as z, x, y, so reordering these arguments changes the
                // resulting rotation.
                zenderiaUtil.QuaternionZXY(out rot, param.rot.z, param.rot.x, param.rot.y);
            }
        }
    }

    /// <summary>
    /// Holds a transform, an enable flag, an end value and a color. The field initializers and
    /// Clear give the same defaults, so a cleared instance matches a new one.
    /// </summary>
    public class zenderiaFXParticle2ChildPlug
    {
        public Vector3 pos = Vector3.zero;
        public Quaternion rot = Quaternion.identity;
        public Vector3 scale = Vector3.one;
        public bool enable = true;
        public float end;
        public Color color = Color.white;

        public void Clear()
        {
            pos = Vector3.zero;
            rot = Quaternion.identity;
            scale = Vector3.one;
            enable = true;
            end = 0;
            color = Color.white;
        }
    }

    /// <summary>
    /// Evaluates one animated value of value_num components, each defined by key_num keys placed
    /// between the normalized times 0 and 1. An instance keeps evaluation state between calls, so
    /// it must not evaluate two values interleaved.
    /// </summary>
    public class zenderiaFX4KeyAnimValue
    {
        /// <summary>
        /// Cursor over a float list: Param.InitWork writes prebuilt random keys here, and the
        /// WorkAccess overloads of GetValue read them back in the same order.
        /// </summary>
        public class WorkAccess
        {
            /// <summary>
            /// The list being read or written; Clear only drops this reference.
            /// </summary>
            public zenderiaList<float> m_works;
            /// <summary>
            /// Next index to read or write; each access advances it by one.
            /// </summary>
            public int m_cur;

            public WorkAccess()
            {
            }

            public void Clear()
            {
                m_works = null;
                m_cur = 0;
            }

            /// <summary>
            /// Writes straight into the backing buffer, so the list must already hold enough floats
            /// beyond m_cur; nothing here grows it.
            /// </summary>
            public void Write(float f)
            {
                m_works.buffer[m_cur++] = f;
            }
        }

        /// <summary>
        /// Packed description of one animated value, as stored in the stream.
        /// </summary>
        public class Param
        {
            /// <summary>
            /// Easing applied within a key segment; GetKeyValue treats any value it does not list
            /// like LINEAR.
            /// </summary>
            public enum EASING_TYPE : byte
            {
                LINEAR,
                STEP,
                POW2_IN,
                POW2_OUT
            };

            /// <summary>
            /// Loop length in frames; when nonzero, InitParam derives the time ratio from frame and
            /// ignores the ratio it was passed.
            /// </summary>
            public uint loop;
            /// <summary>
            /// Times of the inner keys: ratios[0] places key 1 when there are three or four keys,
            /// and ratios[1] places key 2 when there are four.
            /// </summary>
            public float[] ratios = new float[2];
            /// <summary>
            /// Easing type for each segment, one per gap between keys, so three covers four keys.
            /// </summary>
            public byte[] types = new byte[3];
            public byte value_num; // スカラー:1 ベクトル:2,3...
            public byte key_num; // 2,3,4...
            /// <summary>
            /// Nonzero when datas also carries random ranges.
            /// </summary>
            public byte rand;
            /// <summary>
            /// Nonzero when a single set of range keys, stored after all base keys, serves every
            /// component; zero when each component's base keys are followed by its own range keys.
            /// </summary>
            public byte rand_share;
            public byte rand_ratio; // 0なら加算 それ以外は乗算

            /// <summary>
            /// Layout with k = key_num and n = value_num: no rand gives n*k bases; unshared rand
            /// gives, per component, k bases then k ranges; shared rand gives n*k bases then k
            /// ranges. With n = 2, k = 3 and unshared rand, component 1 has its bases at 6 to 8 and
            /// its ranges at 9 to 11.
            /// </summary>
            public zenderiaList<float> datas;

            public Param()
            {
            }

            public Param(zenderiaMemReader r)
            {
                Init(r);
            }

            /// <summary>
            /// Reads the header fields in a fixed order, then data_num floats into a pooled list.
            /// data_num must cover the layout implied by value_num, key_num and the rand flags,
            /// since the readers index datas from those counts alone.
            /// </summary>
            public void Init(zenderiaMemReader r)
            {
                loop = r.popUInt();
                uint data_num = r.popUInt();
                ratios[0] = r.popFloat();
                ratios[1] = r.popFloat();
                types[0] = r.popByte();
                types[1] = r.popByte();
                types[2] = r.popByte();
                value_num = r.popByte();
                key_num = r.popByte();
                rand = r.popByte();
                rand_share = r.popByte();
                rand_ratio = r.popByte();
                zenderiaTListPool<zenderiaList<float>>.Get(ref datas, data_num, true);

                for (uint i = 0; i < data_num; i++)
                    datas.buffer[i] = r.popFloat();
            }

            /// <summary>
            /// Empties datas and returns it to the pool.
            /// </summary>
            public void Clear()
            {
                if (datas != null)
                {
                    datas.Clear();
                    zenderiaTPool<zenderiaList<float>>.Release(ref datas);
                }
            }

            /// <summary>
            /// Bakes one random variant of every key into wa as value_num*key_num floats in
            /// component order, so the same variant can be replayed later. It does nothing when
            /// rand is zero, and wa must already point at a list large enough for GetWorkCount
            /// floats.
            /// </summary>
            public void InitWork(WorkAccess wa, zenderiaXorShift rand_gen)
            {
                if (rand == 0)
                    return;

                int cur = 0;

                // Unshared: every key of every component gets its own draw from the range stored
                // right after that component's k bases, so cur skips both blocks.
                if (rand_share == 0)
                {
                    if (rand_ratio == 0)
                    {
                        for (int i = 0; i < value_num; i++)
                        {
                            // Additive mode: the base plus a GetFloatSymmetry draw over the
                            // matching range.
                            for (int j = 0; j < key_num; j++)
                                wa.Write(datas[cur + j] + rand_gen.GetFloatSymmetry(datas[cur + key_num + j]));

                            cur += key_num + key_num;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < value_num; i++)
                        {
                            // Multiplicative mode: the base times one minus a GetFloat draw over
                            // the matching range.
                            for (int j = 0; j < key_num; j++)
                                wa.Write(datas[cur + j] * (1.0f - rand_gen.GetFloat(datas[cur + key_num + j])));

                            cur += key_num + key_num;
                        }
                    }
                }
                else
                {
                    // Shared ranges start after all n*k bases; with n = 3 and k = 2 that is index
                    // 6.
                    int rcur = cur + key_num * value_num;
                    // One draw per key index, shared by every component; the four slots cap
                    // key_num at four here.
                    float[] rands = new float[4];
                    int i, j;

                    if (rand_ratio == 0)
                    {
                        for (i = 0; i < key_num; i++)
                            rands[i] = rand_gen.GetFloatSymmetry(datas[rcur + i]);

                        for (i = 0; i < value_num; i++)
                        {
                            for (j = 0; j < key_num; j++)
                                wa.Write(datas[cur + j] + rands[j]);

                            // The shared layout packs bases back to back, so each component
                            // advances by k only.
                            cur += key_num;
                        }
                    }
                    else
                    {
                        for (i = 0; i < key_num; i++)
                            rands[i] = 1.0f - rand_gen.GetFloat(datas[rcur + i]);

                        for (i = 0; i < value_num; i++)
                        {
                            for (j = 0; j < key_num; j++)
                                wa.Write(datas[cur + j] * rands[j]);

                            cur += key_num;
                        }
                    }
                }
            }

            /// <summary>
            /// Number of floats InitWork writes for these settings: with value_num 3 and key_num 4
            /// it is 12, and 0 when rand is off.
            /// </summary>
            public uint GetWorkCount()
            {
                if (rand == 0)
                    return 0;

                return (uint)value_num * (uint)key_num;
            }

            /// <summary>
            /// True when every stored float, ranges included, is exactly zero.
            /// </summary>
            public bool IsZero()
            {
                for (int i = 0, end = datas.size; i < end; i++)
                    if (datas[i] != 0)
                        return false;

                return true;
            }
        }

        /// <summary>
        /// Keys of the component being evaluated, filled just before each GetKeyValue.
        /// </summary>
        float[] m_key_values = new float[4];
        /// <summary>
        /// Normalized key times. Only Clear writes index 0, so the first key sits at 0, and
        /// InitParam sets the rest.
        /// </summary>
        float[] m_key_times = new float[4];
        byte[] m_key_types = new byte[3];
        /// <summary>
        /// Settings from the last InitParam, used by the evaluators that take no Param.
        /// </summary>
        Param m_param;
        float m_ratio;
        /// <summary>
        /// Cursor over m_param.datas, rewound to 0 by every InitParam; it is pooled and kept across
        /// calls.
        /// </summary>
        WorkAccess m_init_work;
        /// <summary>
        /// Caller's baked work buffer, or null to evaluate without randomness.
        /// </summary>
        WorkAccess m_rand_work;
        int m_key_idx0;
        int m_key_idx1;
        /// <summary>
        /// Eased position within the chosen segment; -1 marks it as not yet computed since the last
        /// InitParam.
        /// </summary>
        float m_key_ratio;

        public zenderiaFX4KeyAnimValue() { }

        /// <summary>
        /// Resets the key arrays and segment state and returns the cursor object to the pool.
        /// m_param is not reset, so InitParam must run again before the next evaluation.
        /// </summary>
        public void Clear()
        {
            for (int i = 0, end = m_key_values.Length; i < end; i++)
                m_key_values[i] = 0;

            for (int i = 0, end = m_key_times.Length; i < end; i++)
                m_key_times[i] = 0;

            for (int i = 0, end = m_key_types.Length; i < end; i++)
                m_key_types[i] = 0;

            zenderiaTPool<WorkAccess>.Release(ref m_init_work);
            m_rand_work = null;
            m_key_idx0 = 0;
            m_key_idx1 = 0;
            m_key_ratio = 0;
        }

        /// <summary>
        /// Evaluates a scalar, drawing fresh randomness from rand_gen on every call.
        /// </summary>
        public void GetValue(out float out_, Param param, float ratio, float frame, zenderiaXorShift rand_gen)
        {
            // A single key needs no interpolation; with value_num 1, datas[1] is the range in both
            // the shared and unshared layouts.
            if (param.key_num == 1)
            {
                if (param.rand == 0)
                {
                    out_ = param.datas[0];
                    return;
                }

                var datas = param.datas;

                float rand = datas[1];

                if (param.rand_ratio == 0)
                {
                    // 加算
                    out_ = datas[0] + rand_gen.GetFloatSymmetry(rand);
                }
                else
                {
                    // 乗算
                    out_ = datas[0] * (1f - rand_gen.GetFloat(rand));
                }

                return;
            }

            // With several keys, GetValue(rand_gen) applies any unshared random itself. A shared
            // range is then read as the next k floats, interpolated at the same time and applied
            // once.
            InitParam(param, ratio, frame, null);
            out_ = GetValue(rand_gen);

            if (m_param.rand_share != 0)
            {
                float rand = GetValue(rand_gen);

                if (m_param.rand_ratio == 0)
                {
                    // 加算
                    out_ += rand_gen.GetFloatSymmetry(rand);
                }
                else
                {
                    // 乗算
                    out_ *= (1f - rand_gen.GetFloat(rand));
                }
            }
        }

        /// <summary>
        /// Two-component form. With one key, unshared data is (x, rx, y, ry) and shared data is (x,
        /// y, r), which sets the indices used below.
        /// </summary>
        public void GetValue(out Vector2 out_, Param param, float ratio, float frame, zenderiaXorShift rand_gen)
        {
            if (param.key_num == 1)
            {
                if (param.rand == 0)
                {
                    out_.x = param.datas[0];
                    out_.y = param.datas[1];
                    return;
                }

                var datas = param.datas;

                if (param.rand_share == 0)
                {
                    if (param.rand_ratio == 0)
                    {
                        // 加算
                        out_.x = datas[0] + rand_gen.GetFloatSymmetry(datas[1]);
                        out_.y = datas[2] + rand_gen.GetFloatSymmetry(datas[3]);
                    }
                    else
                    {
                        // 乗算
                        out_.x = datas[0] * (1f - rand_gen.GetFloat(datas[1]));
                        out_.y = datas[2] * (1f - rand_gen.GetFloat(datas[3]));
                    }
                }
                else
                {
                    float rand = datas[2];

                    if (param.rand_ratio == 0)
                    {
                        // 加算
                        rand = rand_gen.GetFloatSymmetry(rand);
                        out_.x = datas[0] + rand;
                        out_.y = datas[1] + rand;
                    }
                    else
                    {
                        // 乗算
                        rand = 1f - rand_gen.GetFloat(rand);
                        out_.x = datas[0] * rand;
                        out_.y = datas[1] * rand;
                    }
                }

                return;
            }

            // x must be read before y, since each call takes the next component's keys from the
            // shared cursor.
            InitParam(param, ratio, frame, null);
            out_.x = GetValue(rand_gen);
            out_.y = GetValue(rand_gen);

            if (m_param.rand_share != 0)
            {
                float rand = GetValue(rand_gen);

                if (m_param.rand_ratio == 0)
                {
                    // 加算
                    rand = rand_gen.GetFloatSymmetry(rand);
                    out_.x += rand;
                    out_.y += rand;
                }
                else
                {
                    // 乗算
                    out_ *= (1f - rand_gen.GetFloat(rand));
                }
            }
        }

        /// <summary>
        /// Three-component form. With one key, the unshared layout is three (value, range) pairs,
        /// and the shared range sits at datas[3].
        /// </summary>
        public void GetValue(out Vector3 out_, Param param, float ratio, float frame, zenderiaXorShift rand_gen)
        {
            if (param.key_num == 1)
            {
                if (param.rand == 0)
                {
                    out_.x = param.datas[0];
                    out_.y = param.datas[1];
                    out_.z = param.datas[2];
                    return;
                }

                var datas = param.datas;

                if (param.rand_share == 0)
                {
                    if (param.rand_ratio == 0)
                    {
                        // 加算
                        out_.x = datas[0] + rand_gen.GetFloatSymmetry(datas[1]);
                        out_.y = datas[2] + rand_gen.GetFloatSymmetry(datas[3]);
                        out_.z = datas[4] + rand_gen.GetFloatSymmetry(datas[5]);
                    }
                    else
                    {
                        // 乗算
                        out_.x = datas[0] * (1f - rand_gen.GetFloat(datas[1]));
                        out_.y = datas[2] * (1f - rand_gen.GetFloat(datas[3]));
                        out_.z = datas[4] * (1f - rand_gen.GetFloat(datas[5]));
                    }
                }
                else
                {
                    float rand = datas[3];

                    if (param.rand_ratio == 0)
                    {
                        // 加算
                        rand = rand_gen.GetFloatSymmetry(rand);
                        out_.x = datas[0] + rand;
                        out_.y = datas[1] + rand;
                        out_.z = datas[2] + rand;
                    }
                    else
                    {
                        // 乗算
                        rand = 1f - rand_gen.GetFloat(rand);
                        out_.x = datas[0] * rand;
                        out_.y = datas[1] * rand;
                        out_.z = datas[2] * rand;
                    }
                }

                return;
            }

            InitParam(param, ratio, frame, null);
            out_.x = GetValue(rand_gen);
            out_.y = GetValue(rand_gen);
            out_.z = GetValue(rand_gen);

            // A shared draw adds the same offset to all three components, or scales all three by
            // the same factor.
            if (m_param.rand_share != 0)
            {
                float rand = GetValue(rand_gen);

                if (m_param.rand_ratio == 0)
                {
                    // 加算
                    rand = rand_gen.GetFloatSymmetry(rand);
                    out_.x += rand;
                    out_.y += rand;
                    out_.z += rand;
                }
                else
                {
                    // 乗算
                    out_ *= (1f - rand_gen.GetFloat(rand));
                }
            }
        }

        // value_numが動的に決まるので可変長配列で受けとります
        public void GetValue(float[] out_, Param param, float ratio, float frame, zenderiaXorShift rand_gen)
        {
            // out_ must hold at least value_num floats; only the first value_num entries are
            // written.
            int cur = 0;

            if (param.key_num == 1)
            {
                var datas = param.datas;

                if (param.rand == 0)
                {
                    for (int i = 0; i < param.value_num; i++)
                        out_[cur++] = datas[i];

                    return;
                }

                if (param.rand_share == 0)
                {
                    if (param.rand_ratio == 0)
                    {
                        // 加算
                        for (int i = 0; i < param.value_num; i++)
                            out_[cur++] = datas[i * 2] + rand_gen.GetFloatSymmetry(datas[i * 2 + 1]);
                    }
                    else
                    {
                        // 乗算
                        for (int i = 0; i < param.value_num; i++)
                            out_[cur++] = datas[i * 2] * (1f - rand_gen.GetFloat(datas[i * 2 + 1]));
                    }
                }
                else
                {
                    // The shared range for a single key follows all value_num bases; with
                    // value_num 4 it is datas[4].
                    float rand = datas[param.value_num];

                    if (param.rand_ratio == 0)
                    {
                        // 加算
                        rand = rand_gen.GetFloatSymmetry(rand);

                        for (int i = 0; i < param.value_num; i++)
                            out_[cur++] = datas[i] + rand;
                    }
                    else
                    {
                        // 乗算
                        rand = 1f - rand_gen.GetFloat(rand);

                        for (int i = 0; i < param.value_num; i++)
                            out_[cur++] = datas[i] * rand;
                    }
                }

                return;
            }

            InitParam(param, ratio, frame, null);
            // A second index lets the shared adjustment walk out_ again from the start, after cur
            // has moved past the values.
            int raddr = 0;

            for (int i = 0; i < param.value_num; i++)
                out_[cur++] = GetValue(rand_gen);

            if (m_param.rand_share != 0)
            {
                float rand = GetValue(rand_gen);

                if (m_param.rand_ratio == 0)
                {
                    // 加算
                    rand = rand_gen.GetFloatSymmetry(rand);

                    for (int i = 0; i < param.value_num; i++)
                        out_[raddr++] += rand;
                }
                else
                {
                    // 乗算
                    rand = (1f - rand_gen.GetFloat(rand));

                    for (int i = 0; i < param.value_num; i++)
                        out_[raddr++] *= rand;
                }
            }
        }

        // WorkAccessを利用する

        public void GetValue(out float out_, Param param, float ratio, float frame, WorkAccess wa)
        {
            // With a single key, values come straight from datas when there is no randomness or no
            // buffer; otherwise the next baked float is taken from wa, advancing its cursor.
            if (param.key_num == 1)
            {
                // datas[0] is the first base in every layout, so no stride is needed here.
                if (param.rand == 0 || wa == null)
                {
                    out_ = param.datas[0];
                    return;
                }

                out_ = wa.m_works[wa.m_cur++];
                return;
            }

            // wa is stored as m_rand_work, which the parameterless GetValue reads.
            InitParam(param, ratio, frame, wa);
            out_ = GetValue();
        }

        public void GetValue(out Vector2 out_, Param param, float ratio, float frame, WorkAccess wa)
        {
            if (param.key_num == 1)
            {
                if (param.rand == 0 || wa == null)
                {
                    // An unshared range follows each value, so the values sit every second float.
                    int step = (param.rand != 0 && param.rand_share == 0) ? 2 : 1;
                    out_.x = param.datas[0];
                    out_.y = param.datas[step];
                    return;
                }

                // Takes two floats from wa, the same count InitWork wrote for a one-key,
                // two-component value.
                out_.x = wa.m_works[wa.m_cur++];
                out_.y = wa.m_works[wa.m_cur++];
                return;
            }

            // Each GetValue() call consumes one component's k keys from either wa or datas, so x
            // must be read before y.
            InitParam(param, ratio, frame, wa);
            out_.x = GetValue();
            out_.y = GetValue();
        }

        public void GetValue(out Vector3 out_, Param param, float ratio, float frame, WorkAccess wa)
        {
            if (param.key_num == 1)
            {
                if (param.rand == 0 || wa == null)
                {
                    // An unshared range follows each value, so the values sit every second float.
                    int step = (param.rand != 0 && param.rand_share == 0) ? 2 : 1;
                    out_.x = param.datas[0];
                    out_.y = param.datas[step];
                    // With step 2 the bases are read from 0, 2 and 4; with step 1 from 0, 1 and 2.
                    out_.z = param.datas[step * 2];
                    return;
                }

                out_.x = wa.m_works[wa.m_cur++];
                out_.y = wa.m_works[wa.m_cur++];
                out_.z = wa.m_works[wa.m_cur++];
                return;
            }

            InitParam(param, ratio, frame, wa);
            out_.x = GetValue();
            out_.y = GetValue();
            out_.z = GetValue();
        }

        // value_numが動的に決まるので可変長配列で受けとります
        public void GetValue(float[] out_, Param param, float ratio, float frame, WorkAccess wa)
        {
            int cur = 0;

            if (param.key_num == 1)
            {
                if (param.rand == 0 || wa == null)
                {
                    var datas = param.datas;
                    // An unshared range follows each value, so the values sit every second float.
                    int step = (param.rand != 0 && param.rand_share == 0) ? 2 : 1;

                    // With value_num 3 and interleaved unshared ranges, this reads datas 0, 2 and
                    // 4.
                    for (int i = 0; i < param.value_num; i++)
                        out_[cur++] = datas[i * step];

                    return;
                }

                for (int i = 0; i < param.value_num; i++)
                    out_[cur++] = wa.m_works[wa.m_cur++];

                return;
            }

            InitParam(param, ratio, frame, wa); // 隠れた引数 wa

            for (int i = 0; i < param.value_num; i++)
                out_[cur++] = GetValue();
        }

        /// <summary>
        /// Prepares a multi-key evaluation: fixes the time ratio, the key times and the segment
        /// easing, and rewinds the data cursor. The GetValue calls after it read components in
        /// order.
        /// </summary>
        private void InitParam(Param param, float ratio, float frame, WorkAccess wa)
        {
            // With a loop, time wraps to its fraction: loop 30 and frame 45 give 1.5, which
            // becomes 0.5. Exactly 1 is kept, so frame 30 stays on the last key, while frame 60
            // gives 2, which wraps to 0. Negative ratios are not wrapped.
            if (param.loop > 0)
            {
                ratio = frame / param.loop;
                if (ratio > 1f)
                    ratio -= (int)ratio;
            }

            // Only the times and types for key_num keys are written; key 0 stays at time 0 and the
            // last key sits at 1.
            switch (param.key_num)
            {
                case 2:
                    m_key_times[1] = 1.0f;
                    m_key_types[0] = param.types[0];
                    break;
                case 3:
                    m_key_times[1] = param.ratios[0];
                    m_key_times[2] = 1.0f;
                    m_key_types[0] = param.types[0];
                    m_key_types[1] = param.types[1];
                    break;
                case 4:
                    m_key_times[1] = param.ratios[0];
                    m_key_times[2] = param.ratios[1];
                    m_key_times[3] = 1.0f;
                    m_key_types[0] = param.types[0];
                    m_key_types[1] = param.types[1];
                    m_key_types[2] = param.types[2];
                    break;
            }

            m_param = param;
            m_ratio = ratio;
            if (m_init_work == null)
                m_init_work = zenderiaTPool<WorkAccess>.Get();

            m_init_work.m_works = param.datas;
            m_init_work.m_cur = 0;

            m_rand_work = wa;
            // Forces GetKeyValue to search for the segment again, since the ratio or the key times
            // may have changed.
            m_key_ratio = -1;
        }

        /// <summary>
        /// Reads one component's keys from datas and returns its value at m_ratio. With unshared
        /// ranges it also interpolates that component's range keys and applies a fresh draw. With
        /// shared ranges or none it reads only k floats and leaves the shared range to the caller.
        /// </summary>
        public float GetValue(zenderiaXorShift rand_gen)
        {
            if (m_param.rand == 0 || m_param.rand_share != 0)
            {
                for (int i = 0; i < m_param.key_num; i++)
                    m_key_values[i] = m_init_work.m_works[m_init_work.m_cur++];

                return GetKeyValue();
            }

            for (int i = 0; i < m_param.key_num; i++)
                m_key_values[i] = m_init_work.m_works[m_init_work.m_cur++];

            float val = GetKeyValue();

            for (int i = 0; i < m_param.key_num; i++)
                m_key_values[i] = m_init_work.m_works[m_init_work.m_cur++];

            // The range is interpolated with the same segment and easing as the value, because
            // m_key_ratio stays cached.
            float rand = GetKeyValue();

            if (m_param.rand_ratio == 0)
            {
                // 加算
                return val + rand_gen.GetFloatSymmetry(rand);
            }
            else
            {
                // 乗算
                return val * (1 - rand_gen.GetFloat(rand));
            }
        }

        /// <summary>
        /// Reads from the prebuilt work buffer when one was given and rand is set. Otherwise it
        /// reads only the base keys, so no randomness is applied; unshared ranges that follow a
        /// component's keys are stepped over.
        /// </summary>
        public float GetValue()
        {
            if (m_param.rand == 0 || m_rand_work == null)
            {
                for (int i = 0; i < m_param.key_num; i++)
                    m_key_values[i] = m_init_work.m_works[m_init_work.m_cur++];

                // Skips this component's k range floats so the cursor lands on the next
                // component's bases; shared ranges lie after all bases and are never reached here.
                if (m_param.rand != 0 && m_param.rand_share == 0)
                    m_init_work.m_cur += m_param.key_num;
            }
            else
                for (int i = 0; i < m_param.key_num; i++)
                    m_key_values[i] = m_rand_work.m_works[m_rand_work.m_cur++];

            return GetKeyValue();
        }

        /// <summary>
        /// Interpolates m_key_values at m_ratio. The segment and eased ratio are found only on the
        /// first call after InitParam and reused for every component, which holds because all
        /// components share the same key times and types.
        /// </summary>
        private float GetKeyValue()
        {
            if (m_key_ratio == -1)
            {
                int i, end = m_param.key_num - 1;

                // Finds the first segment whose end time lies beyond m_ratio. With times {0, 0.4,
                // 1} and ratio 0.7, the test fails at 0.4 and passes at 1, picking keys 1 and 2
                // with a linear ratio of (0.7 - 0.4) / 0.6 = 0.5.
                for (i = 0; i < end; i++)
                {
                    if (m_ratio < m_key_times[i + 1])
                    {
                        m_key_idx0 = i;
                        m_key_idx1 = i + 1;
                        break;
                    }
                }

                // No end time exceeded the ratio, as at exactly 1 or beyond, so the last key is
                // held with ratio 0.
                if (i == end)
                {
                    m_key_ratio = 0;
                    m_key_idx0 = end;
                    m_key_idx1 = end;
                }
                else
                {
                    m_key_ratio = (m_ratio - m_key_times[m_key_idx0])
                        / (m_key_times[m_key_idx1] - m_key_times[m_key_idx0]);
                }

                // Easing applies only between two distinct keys, and the index check keeps the
                // lookup within the three entries of m_key_types.
                if (m_key_idx0 != m_key_idx1 && m_key_idx0 < 3)
                {
                    // イージングタイプを設定
                    switch (m_key_types[m_key_idx0])
                    {
                        case (byte)Param.EASING_TYPE.STEP:
                            m_key_ratio = 0;
                            break;
                        // POW2_IN squares the ratio: 0.5 becomes 0.25, so key values {0, 10, 30}
                        // in the example give 10 + 20 * 0.25 = 15.
                        case (byte)Param.EASING_TYPE.POW2_IN:
                            m_key_ratio *= m_key_ratio;
                            break;
                        // POW2_OUT computes 2t minus t squared: 0.5 becomes 0.75, giving 25 in the
                        // same example. STEP holds the segment's first key until the next segment
                        // begins.
                        case (byte)Param.EASING_TYPE.POW2_OUT:
                            m_key_ratio = -m_key_ratio * (m_key_ratio - 2f);
                            break;
                    }
                }
            }

            // Linear blend of the two chosen keys; when both indices are equal, this returns that
            // key unchanged.
            return (m_key_values[m_key_idx0]
                + (m_key_values[m_key_idx1] - m_key_values[m_key_idx0])
                * m_key_ratio);
        }
    }
}

/*
 * Drives a particle emitter. SetParam reads the emitter's settings from a binary stream into
 * Param, along with any child samples. Init sizes the per-particle float work and allocates
 * 16-slot particle blocks and the mesh. Each Update runs UpdateEmitter, which spawns particles
 * through Emit while emission time is due, then runs _AddPkt, which moves every live particle and
 * writes four vertices, UVs and colors per particle. Draw then submits the mesh. A child sample is
 * copied per parent particle through CI; the copy shares the sample's Param but has its own plug
 * and clock, and writes its quads into the sample's arrays.
 */
using UnityEngine;
namespace rhyme
{
	//パーティクルエミッター
	public class zenderiaFXParticle2 : zenderiaFXParticle2Base
	{
		//------------------------------------------
		//下請け構造体
		//------------------------------------------
		//パラメータ
		public class Param
		{
			/// <summary>
			/// Bit values OR-ed into flags. In _AddPkt each EXTEND bit chooses whether a particle
			/// follows the emitter's current transform or keeps the one captured in base_pos,
			/// base_rot or base_scale when it was emitted.
			/// </summary>
			public enum FLAG
			{
				EXTEND_POS			= 1,	//! 座標を追従
				EXTEND_ROT			= 2,	//! 回転を追従
				EXTEND_SCALE		= 4,	//! スケールを追従
				ROT_REVERSE			= 8,	//! 1粒おきに回転を反転
				AREA_EDGE			= 16,	//! エリアの端に発生
				GLOBAL_FORCE		= 32,
				DRAW_CHILD_BEFORE	= 64,	//! 子を先に描画
				NODRAW_FOR_CHILD	= 128,	//! 子がある場合は自身を描画しない
			}

			public uint				flags;					//! FLAGの組み合わせ
			public float			skip_frame;				//! スキップフレーム
			/// <summary>
			/// Works with skip_frame in UpdateEmitter. The first skip_calc_frame frames of real
			/// playback are stretched over skip_frame frames of emitter time, so an effect can
			/// start partway through. SetParam raises this value to at least 1 whenever skip_frame
			/// is positive.
			/// </summary>
			public float			skip_calc_frame;		//! スキップ計算フレーム

			//色に関するパラメータ
			public byte 		color_mag;			//! カラー最大倍率

			/// <summary>
			/// InitRender turns this mode into two values for SetTwoColors. The seamless S modes
			/// put 1 in the second color's alpha, otherwise 0. The L2D1 modes pass a cycle of 1,
			/// otherwise 0.
			/// </summary>
			public enum C2 //! カラー2色目モード
			{
				NONE,	//!< なし
				L1D2,	//!< 一周期分の1/2が2色目
				L2D1,	//!< 2倍の周期の半分が2色目 
				L1D2S,	//!< 一周期分の1/2わ2色目（シームレス）
				L2D1S,	//!< 2倍の周期の半分が2色目 （シームレス）
			};
			public C2			col2_mode;		//! 2色目モード
			public Vector3		color2;			//! 2色目
			/// <summary>
			/// NORMAL and REVERSE fix the UV orientation for the whole emitter. RAND_REVERSE is
			/// decided per particle in _AddPkt from bit 0x2 (u) or bit 0x4 (v) of the particle's
			/// unique value.
			/// </summary>
			public enum UM
			{
				NORMAL,				//リピートしない
				REVERSE,			//リピートせず反転
				RAND_REVERSE,		//ランダムで反転
				MAX_UM
			};
			public UM			uv_mode_u;
			public UM			uv_mode_v;
			public enum AM
			{
				CLAMP,//繰り返さない
				REPEAT,//繰り返し
				MIRROR,//繰り返し
				MAX_AM
			}
			public AM			addr_mode_u;
			public AM			addr_mode_v;
			/// <summary>
			/// Base UV extent of one quad, named bw and bh in _AddPkt. When texture animation is
			/// on, InitRender divides it by the grid divisions to get the size of one cell.
			/// </summary>
			public float		uv_rate_u;
			public float		uv_rate_v;

			//表示の設定
			public enum DM // 描画方式
			{
				NORMAL,					//法線そのままつかう
				BILLBOARD ,				//カメラに正対
				BILLBOARD_MOVEDIR,		//カメラに正対：移動方向向き
				BILLBOARD_YAXIS,		//カメラに正対：Y軸固定

				MAX_DM
			}
			/// <summary>
			/// BILLBOARD_MOVEDIR makes InitBase reserve six extra work floats per particle. They
			/// hold the previous relative position and the last direction of travel.
			/// </summary>
			public DM			draw_mode;
			/// <summary>
			/// _AddPkt maps this so that 0.5 means no shift. For example, pivot.x = 0 gives an
			/// offset of +1 half-width, which puts the quad's left edge exactly on the particle
			/// position.
			/// </summary>
			public Vector2		pivot;			//! 原点

			public enum TA // テクスチャのアニメータイプ
			{
				NONE, //アニメーションなし
				NORMAL_PLAY, //順にアニメーション
				RAND_PLAY, //ランダムにアニメーション
				RAND_SEL, //ランダムに選択してアニメーションさせない
				MAX_TA
			}
			public TA			ta_type;//テクスチャアニメータイプ

			//テクスチャ情報
			public byte			ta_div_u;//!テクスチャ分割数
			public byte			ta_div_v;
			public byte			ta_top;//!開始位置
			/// <summary>
			/// When this is 0, InitRender uses ta_div_u * ta_div_v instead, and falls back to 1 if
			/// either division is 0.
			/// </summary>
			public byte			ta_num;//!個数(ta_div_u,ta_div_vから求まる場合:0)
			/// <summary>
			/// With 0, the animation frame comes from the particle's life ratio, so one loop spans
			/// the whole life. Otherwise it comes from frame / ta_loop with the whole part dropped,
			/// so a new loop starts every ta_loop frames.
			/// </summary>
			public uint			ta_loop;//!ループするフレーム（0の場合:ライフサイクルに1ループ）


			public enum DIR //速度や向きを決める時の基準
			{
				PARAM,			//! 初速と向きのパラメータに従う
				RADIATE,		//! 放射状
				NORMAL,			//! 法線に従う
				DIR_INIT_ROT_Y,	//! 初期回転のY軸にそって初速度ベクトルに乗算

				MAX_DIR
			}
			public DIR			dir;
			/// <summary>
			/// Euler angles. InitBase turns them into m_dir_vec, the up axis of a rotation built
			/// from them in z, x, y order, which DIR.PARAM uses as the launch direction.
			/// </summary>
			public Vector3		dir_rot;		//! 方向パラメータの回転（ローカル）
			/// <summary>
			/// Emit rotates the launch direction by a random angle in ±dir_rand about each of the
			/// three axes. At 0 this step is skipped.
			/// </summary>
			public float		dir_rand;		//! 方向ランダム

			/// <summary>
			/// Limits how many emission events may occur, counted against m_emit_count. 0 means no
			/// limit.
			/// </summary>
			public int				emit_count;

			/// <summary>
			/// Emit uses area_size as a half-extent, so a RECT with size x = 2 spans -2 to 2.
			/// PILLAR takes its radii from x and y and its half-height from z.
			/// </summary>
			public enum AREA // エリアのタイプ
			{
				POINT,			//! 点
				RECT,			//! 四角
				CIRCLE,			//! 円
				SPHERE,			//! 球
				BOX,			//! ボックス
				PILLAR,			//! 円柱(高: z,径:x)
				MESH,			//! メッシュ

				MAX_AREA
			}
			public AREA			area_type;
			/// <summary>
			/// Evaluated once per emission event into five floats: the x, y and z half-extents of
			/// the area and the rot_s and rot_e angle range used by CIRCLE, SPHERE and PILLAR.
			/// </summary>
			public zenderiaFX4KeyAnimValue.Param	area_param;
			/// <summary>
			/// Per-axis jitter added after area placement. A component of 0 skips the random draw
			/// for that axis.
			/// </summary>
			public zenderiaFX4KeyAnimValue.Param	pos_rnd;

			public zenderiaFX4KeyAnimValue.Param	emit_num;
			public zenderiaFX4KeyAnimValue.Param	emit_span;
			/// <summary>
			/// Evaluated per particle at emission. A life of 0 is rejected in Emit because life 0
			/// is also what marks a slot as free.
			/// </summary>
			public zenderiaFX4KeyAnimValue.Param life;

			public zenderiaFX4KeyAnimValue.Param	init_speed;
			public zenderiaFX4KeyAnimValue.Param	init_rot;
			public zenderiaFX4KeyAnimValue.Param	init_scale;

			//ワークを使うやつら
			public zenderiaFX4KeyAnimValue.Param		speed_rate;

			public zenderiaFX4KeyAnimValue.Param		rot;
			public zenderiaFX4KeyAnimValue.Param		scale;
			public zenderiaFX4KeyAnimValue.Param		color;
			public zenderiaFX4KeyAnimValue.Param		alpha;

			public zenderiaFX4KeyAnimValue.Param		uv_move;
			public zenderiaFX4KeyAnimValue.Param		uv_rot;

			/// <summary>
			/// Capacity request. InitPtclBlocks rounds it up to whole 16-slot blocks.
			/// </summary>
			public uint				max_ptcl_num;

			public zenderiaList<zenderiaFXParticleForceBase> forces;

			public	Param() {}

			/// <summary>
			/// The order of the pops is the stream layout: scalars and enums, a 14-byte gap,
			/// fourteen animation parameters, the particle cap, and then a counted list of forces.
			/// Reordering any line shifts every read after it.
			/// </summary>
			public void SetParam(zenderiaMemReader r)
			{
				flags				= r.popUInt();
				skip_frame			= r.popFloat();
				skip_calc_frame		= r.popFloat();

				uv_rate_u			= r.popFloat();
				uv_rate_v			= r.popFloat();

				pivot.x				= r.popFloat();
				pivot.y				= r.popFloat();

				dir_rot.x			= r.popFloat();
				dir_rot.y			= r.popFloat();
				dir_rot.z			= r.popFloat();
				dir_rand			= r.popFloat();

				uv_mode_u			= (UM)r.popByte();
				uv_mode_v			= (UM)r.popByte();
	
				addr_mode_u			= (AM)r.popByte();
				addr_mode_v			= (AM)r.popByte();

				draw_mode			= (DM)r.popByte();

				dir					= (DIR)r.popByte();

				area_type			= (AREA)r.popByte();

				ta_num				= r.popByte();
				ta_type				= (TA)r.popByte();
				ta_div_u			= r.popByte();
				ta_div_v			= r.popByte();
				ta_top				= r.popByte();

				ta_loop				= r.popUInt();

				emit_count			= r.popInt();

				color2.x			= r.popFloat();
				color2.y			= r.popFloat();
				color2.z			= r.popFloat();

				col2_mode			= (C2)r.popByte();//! 2色目モード

				color_mag			= r.popByte();

				// Fourteen bytes between the scalar header and the animation parameters are not
				// read, but they must be consumed so the next InitAnimParam starts at the right
				// offset.
				r.Skip(14);

				//アニメパラメータを初期化
				InitAnimParam(ref area_param, r);

				InitAnimParam(ref pos_rnd, r);

				InitAnimParam(ref emit_num, r);
				InitAnimParam(ref emit_span, r);
				InitAnimParam(ref life, r);

				InitAnimParam(ref init_speed, r);
				InitAnimParam(ref init_rot, r);
				InitAnimParam(ref init_scale, r);


				InitAnimParam(ref  speed_rate, r);

				InitAnimParam(ref rot, r);
				InitAnimParam(ref scale, r);
				InitAnimParam(ref color, r);
				InitAnimParam(ref alpha, r);
				InitAnimParam(ref uv_move, r);
				InitAnimParam(ref uv_rot, r);

				max_ptcl_num		= r.popUInt();

				uint	force_num	= r.popUInt();
				// The list is taken from the pool even when force_num is 0, so forces is non-null
				// after SetParam and ReleasePools must return it.
				zenderiaTPool<zenderiaList<zenderiaFXParticleForceBase>>.Get(ref forces);
				for (uint n = 0; n < force_num; ++n)
				{
					forces.Add(zenderiaFXParticleForceBase.Create(r));
				}

				// Skipping divides by skip_calc_frame in UpdateEmitter, so this keeps the divisor
				// at 1 or more whenever skipping is active.
				if (skip_frame > 0.0f && skip_calc_frame < 1.0f) {
					skip_calc_frame = 1.0f;
				}
			}

			/// <summary>
			/// Reuses an existing Param object and only takes one from the pool when the field is
			/// null, so re-reading into the same Param allocates nothing new.
			/// </summary>
			private void InitAnimParam(ref zenderiaFX4KeyAnimValue.Param param,  zenderiaMemReader r) {

				if (param == null) {
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Get(ref param);
				}
				param.Init(r);
			}

			/// <summary>
			/// Each non-null animation parameter is cleared and then returned to its pool. The
			/// Release call takes the field by reference. Forces are released one by one before
			/// their list goes back.
			/// </summary>
			public void ReleasePools()
			{
				//アニメパラメータを初期化
				if (area_param != null) {
					area_param.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref area_param);
				}
				
				if (pos_rnd != null) {
					pos_rnd.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref pos_rnd);
				}

				if (emit_num != null) {
					emit_num.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref emit_num);
				}

				if (emit_span != null) {
					emit_span.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref emit_span);
				}

				if (life != null) {
					life.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref life);
				}
				
				
				if (init_speed != null) {
					init_speed.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref init_speed);
				}
				
				if (init_rot != null) {
					init_rot.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref init_rot);
				}
				
				if (init_scale != null) {
					init_scale.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref init_scale);
				}
				
				
				if (speed_rate != null) {
					speed_rate.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref speed_rate);
				}

				if (rot != null) {
					rot.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref rot);
				}
				
				if (scale != null) {
					scale.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref scale);
				}
				
				if (color != null) {
					color.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref color);
				}
				
				if (alpha != null) {
					alpha.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref alpha);
				}
				
				if (uv_move != null) {
					uv_move.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref uv_move);
				}
				
				if (uv_rot != null) {
					uv_rot.Clear();
					zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Release(ref uv_rot);
				}

				if (forces != null) {
					for (int n = 0, n_max = forces.size; n < n_max; ++n) {
						zenderiaFXParticleForceBase tmp = forces[n];
						zenderiaFXParticleForceBase.ReleasePool(ref tmp);
					}
					forces.Clear();
					zenderiaTPool<zenderiaList<zenderiaFXParticleForceBase>>.Release(ref forces);
				}
			}
		};

		/// <summary>
		/// Number of particle slots per PtclWorkBlock. It is also the stride used to size blocks in
		/// InitPtclBlocks.
		/// </summary>
		private enum DEF
		{
			WORK_BLOCK_CAPACITY = 16,
		};

		//1粒単位の情報
		public class PtclWork {
			/// <summary>
			/// Emitter position captured at emission. It is used instead of the current transform
			/// when EXTEND_POS is off, and is also passed to forces.
			/// </summary>
			public Vector3 base_pos;
			public Quaternion base_rot;
			public Vector3 base_scale;

			/// <summary>
			/// Nonzero while the particle is live. AllocPtclWork treats 0 as a free slot, and
			/// FreePtclWork and ClearPtclWorkBlock reset it to 0.
			/// </summary>
			public float life;
			/// <summary>
			/// Reciprocal of life, so frame * inv_life gives the 0–1 life ratio without a division
			/// per particle.
			/// </summary>
			public float inv_life;
			/// <summary>
			/// Age in frames. Emit sets it negative when the particle was born partway through an
			/// update step. The next _AddPkt then advances it only by that amount: a frame of -2.5
			/// becomes 2.5, not a full step.
			/// </summary>
			public float frame;

			public Vector3 speed;

			/// <summary>
			/// Offset from the emitter in its local space. _AddPkt integrates it from speed and
			/// then scales, rotates and translates a copy of it each frame.
			/// </summary>
			public Vector3 pos;
			public Quaternion rot;
			public Vector3 scale;

			/// <summary>
			/// Random per-particle bits. _AddPkt reads bits 0x2 and 0x4 of it for random UV flips.
			/// </summary>
			public uint unique;

			/// <summary>
			/// Per-particle animation state, m_work_size floats long, written sequentially by
			/// InitWork in Emit and read back by GetValue in _AddPkt.
			/// </summary>
			public zenderiaList<float> works;

			/// <summary>
			/// One entry per child sample. null means the child is not created yet, and INVALID
			/// means its lifetime was handed to the root emitter's m_child_objs.
			/// </summary>
			public zenderiaList<zenderiaFXObjectBase> child_objects;
			
			/// <summary>
			/// Releases every non-null child entry through its buffer slot. The list itself stays
			/// allocated, so ClearPtclWorkBlock can reuse it.
			/// </summary>
			public void ReleaseChildObjects() {
				//子要素を解放
				if (child_objects != null) {
				
					for (int x = 0,max = child_objects.size; x < max; ++x) {
						if (child_objects[x] != null) {
							child_objects[x].ReleasePools();
							zenderiaFXObject.ReleasePool(ref child_objects.buffer[x]);
						}
					}
				}
			}

			/// <summary>
			/// Full teardown of one slot, returning both work lists to their pools. ReleasePools
			/// calls it before returning the PtclWork itself.
			/// </summary>
			public void Clear() {
				if (works != null) {
					works.Clear();
					zenderiaTPool<zenderiaList<float>>.Release(ref works);
				}

				ReleaseChildObjects();
				if (child_objects != null) {
					child_objects.Clear();
					zenderiaTPool<zenderiaList<zenderiaFXObjectBase>>.Release(ref child_objects);
				}
			}
		};

		//1ブロック
		public class PtclWorkBlock {
			/// <summary>
			/// Number of live slots in ptcls. Loops use it to skip empty blocks and to stop
			/// scanning once the last live particle is reached.
			/// </summary>
			public uint use_count;
			public PtclWork[] ptcls = new PtclWork[(int)DEF.WORK_BLOCK_CAPACITY];
		};

		//生成パラメータ
		public class EmitParam {
			/// <summary>
			/// Half-extents of the emission area for this event, taken from area_param.
			/// </summary>
			public Vector3	area_size;
			public float	rot_s;
			public float	rot_e;
			
			/// <summary>
			/// How many frames before the end of the current step this emission happened. Emit uses
			/// it to reject particles that would already be dead and to start them with a negative
			/// frame.
			/// </summary>
			public float	elapsed_frame;
			public float	now_frame;
			public float	ratio;
			
			public void Clear() {
				area_size = default(Vector3);
				rot_s = 0;
				rot_e = 0;
				
				elapsed_frame = 0;
				now_frame = 0;
				ratio = 0;
			}
		};
		//------------------------------------------

		private uint			m_rand_seed;
		/// <summary>
		/// Mixed into the hash used by RAND_PLAY and RAND_SEL texture animation, so different
		/// emitters pick different cells for the same slot.
		/// </summary>
		private uint			m_rand_unique;

		private zenderiaFX4KeyAnimValue m_calc;

		/// <summary>
		/// Particle blocks, filled by InitPtclBlocks. Slots are reused in place and never removed
		/// while the emitter lives.
		/// </summary>
		private zenderiaList<PtclWorkBlock> m_works;
		private Param			m_param;
		private float			m_update_frame;
		/// <summary>
		/// Hand-off from UpdateEmitter to _AddPkt. _AddPkt zeroes it at the end, so a rebuild with
		/// no new update only regenerates vertices and does not move particles.
		/// </summary>
		private	float			m_elapsed_frame;
		/// <summary>
		/// Sum of the work counts of the animated parameters, plus 6 for BILLBOARD_MOVEDIR.
		/// Computed in InitBase.
		/// </summary>
		private uint			m_param_work_size;
		private uint			m_work_size;//エフェクト内パラメータワーク＋自身のパラメータのワークサイズ
		/// <summary>
		/// Index in works where the rot state begins. It equals speed_rate's work count because
		/// speed_rate is stored first.
		/// </summary>
		private int				m_rot_work_offset; //自身のパラメータのワーク回転要素へのオフセット

		private Vector3			m_dir_vec;			//方向をパラメータから生成する時のベクトル

		/// <summary>
		/// UV size of one texture animation cell. Computed in InitRender, or copied from the sample
		/// in CI.
		/// </summary>
		private float			m_ta_w;
		private float			m_ta_h;
		private byte			m_ta_num;
		private byte			m_ta_div_u;
		private bool			m_is_uv_move;//uv切り替え.
		private bool			m_is_uv_rot;//uv回転あり
		/// <summary>
		/// Set when time advanced this update, and cleared by _AddPkt. The move-direction billboard
		/// only records a new direction while it is true.
		/// </summary>
		private bool			m_update_render;

		//カメラ情報のキャッシュ
		private static int			s_camera_tm_frame;
		/// <summary>
		/// The camera cache is static and shared by all emitters. It is refreshed the first time a
		/// new frame or a different camera transform instance ID is seen, so the transform is read
		/// once per frame per camera.
		/// </summary>
		private static int			s_camera_tm;
		private static Vector3		s_CAMERA_POS;
		private static Quaternion	s_CAMERA_ROT;
		private static Vector3		s_CAMERA_FORWARD;
		private static Vector3		s_CAMERA_UP;
		private static Vector3		s_CAMERA_RIGHT;

		/// <summary>
		/// Resets fields to their pool-fresh values. It only drops references; returning pooled
		/// objects is done in ReleasePools.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			m_rand_seed = 0;

			m_rand_unique = 0;
			m_calc		= null;
			m_works		= null;

			m_param		= null;

			m_update_frame = 0;
			m_elapsed_frame = 0;


			m_param_work_size = 0;
			m_work_size = 0;
			m_rot_work_offset = 0;

			m_dir_vec = default(Vector3);

			m_ta_w = 0;
			m_ta_h = 0;
			m_ta_num = 0;
			m_ta_div_u = 0;

			m_is_uv_move = false;
			m_is_uv_rot = false;
			m_update_render = false;
		}

		public zenderiaFXParticle2()
		{
		}

		public zenderiaFXParticle2(zenderiaMemReader r, zenderiaFXParticle2ChildWork work)
		{
			SetParam(r, work);
		}

		/// <summary>
		/// Order matters: the base SetParam runs first, then the calculator and child work are set,
		/// then the resource ID and Param are read. Seeds are drawn, and finally any child records
		/// are read. Each child record is a P2CHILD tag and its work parameters, followed by an
		/// object tag and that object's own data, which may recurse into this method.
		/// </summary>
		public void SetParam(zenderiaMemReader r, zenderiaFXParticle2ChildWork work)
		{
			SetParam();
			zenderiaTPool<zenderiaFX4KeyAnimValue>.Get(ref m_calc);
			
			m_p2child_work	= work;

			SetResID((int)r.popUInt());

			zenderiaTPool<Param>.Get(ref m_param);
			m_param.SetParam(r);

			// Random.Range over the float range up to 0xFFFFFFFF, truncated to uint, gives a seed
			// spread over the uint range.
			m_rand_seed		= (uint)Random.Range(0.0f, 0xFFFFFFFF);
			m_rand_unique	= (uint)Random.Range(0.0f, 0xFFFFFFFF);

			//子が設定されてるか？
			uint child_num = r.popUInt();
			// An emitter with children owns its own list of samples. Copies made by CI share it
			// instead.
			if (child_num > 0) {
				zenderiaTPool<zenderiaList<zenderiaFXObject>>.Get(ref m_child_samples);
				m_child_samples_owner = true;
				

				zenderiaFXParticle2Base rootp;
				// A null work means this is the top-level emitter. It becomes the root and gets
				// m_child_objs, which holds child effects whose lifetime outlives their parent
				// particle.
				if (work == null) {
					rootp = this;
					zenderiaTPool<zenderiaList<zenderiaFXObject>>.Get(ref m_child_objs);
				} else {
					rootp = work.root;
				}

				//数分回る
				for (uint i = 0; i < child_num; ++i) {
					//2重確認
					uint tag = r.popUInt();
					// On an unexpected tag the method returns at once, keeping the samples already
					// added and leaving the rest of the stream unread.
					if (tag != (uint)zenderiaFXBinary.DATA_TYPE.OBJECT_P2CHILD) {
						if (zenderiaFXManager.EnableLog) {
							zenderiaFXManager.LogError("tag != zenderiaFXBinary.DATA_TYPE.OBJECT_P2CHILD");
						}
						return;
					}
					//ワーク作って自身にセット
					zenderiaFXParticle2ChildWork init_work = zenderiaTPool<zenderiaFXParticle2ChildWork>.Get();
					init_work.SetParam(r, rootp);

					//サンプル作成
					tag = r.popUInt();
					if (tag == (uint)zenderiaFXBinary.DATA_TYPE.OBJECT_PARTICLE2) {
						zenderiaFXParticle2 new_obj = zenderiaTPool<zenderiaFXParticle2>.Get();
						new_obj.SetParam(r, init_work);
						init_work.sample = new_obj;

					} else if (tag == (uint)zenderiaFXBinary.DATA_TYPE.OBJECT_TRAIL) {
						zenderiaFXTrail new_obj = zenderiaTPool<zenderiaFXTrail>.Get();
						new_obj.SetParam(r, init_work);
						init_work.sample = new_obj;

					} else {
						if (zenderiaFXManager.EnableLog) {
							zenderiaFXManager.LogError("tag = ???");
						}
						return;
					}
					m_child_samples.Add(init_work.sample);
				}
			}
		}

		/// <summary>
		/// Both flag checks read m_param, so they require SetParam or CI to have run first.
		/// </summary>
		protected override bool GetDrawChildBeforeFlag()	{ return ((uint)Param.FLAG.DRAW_CHILD_BEFORE&m_param.flags) != 0;	}
		protected override bool GetNoDrawForChildFlag() 	{ return ((uint)Param.FLAG.NODRAW_FOR_CHILD&m_param.flags) != 0;	}

		//!初期化
		public override void Init()
		{
			// InitBase must come first because it computes m_work_size, which InitPtclBlocks uses
			// to size each slot's works. The block capacity it returns then sizes the mesh.
			InitBase();
			InitRender(InitPtclBlocks());

			if (m_child_samples != null) {
				// Samples get enough mesh room for the slot count that will actually be allocated.
				InitSamples(m_child_samples, (int)GetMaxPtclNum());
			}
		}

		private void InitBase()
		{
			m_max_ptcl_num = m_param.max_ptcl_num;
			// Rendering stays hidden while this is true. UpdateEmitter clears it once the skip
			// window has passed.
			m_is_skip_calc_now = m_param.skip_frame > 0;
			m_is_uv_move = !m_param.uv_move.IsZero();
			m_is_uv_rot = !m_param.uv_rot.IsZero();


			//パラメータ内のワークサイズを算出
			m_param_work_size = 0;
			// Sizes are added in the same order that Emit calls InitWork. The uv parameters count
			// only when they are nonzero, because Emit and _AddPkt also skip them in that case.
			m_param_work_size += m_param.speed_rate.GetWorkCount();

			m_param_work_size += m_param.rot.GetWorkCount();
			m_param_work_size += m_param.scale.GetWorkCount();
			m_param_work_size += m_param.color.GetWorkCount();
			m_param_work_size += m_param.alpha.GetWorkCount();

			if (m_is_uv_move) {
				m_param_work_size += m_param.uv_move.GetWorkCount();
			}
			if (m_is_uv_rot) {
				m_param_work_size += m_param.uv_rot.GetWorkCount();
			}
			//位置情報だけは独立なので含めない

			//回転情報へのオフセット
			m_rot_work_offset = (int)m_param.speed_rate.GetWorkCount();

			if (m_param.draw_mode == Param.DM.BILLBOARD_MOVEDIR) {//カメラ追従の移動方向の場合は
				// Three floats for the last relative position and three for the last unit
				// direction, appended after all parameter state.
				m_param_work_size += 3*2;//過去情報を追加
			}
			//自身の情報を含んだワークサイズ
			m_work_size = m_param_work_size;

			{//方向パラメータからベクトルを初期化
				// Angles are passed in z, x, y order. Up() takes the rotated up axis as the fixed
				// launch direction for DIR.PARAM.
				zenderiaMatrix3x3 tmp 	= new zenderiaMatrix3x3();
				tmp.FromZXY(m_param.dir_rot.z, m_param.dir_rot.x, m_param.dir_rot.y);
				tmp.Up(out m_dir_vec);
			}
			ResetEmitter();
		}
		//メッシュの初期化とPtclWorkBlockを作成
		private uint InitPtclBlocks()
		{
			uint ptcl_block_num	= ((m_param.max_ptcl_num)+(uint)DEF.WORK_BLOCK_CAPACITY-1)/(uint)DEF.WORK_BLOCK_CAPACITY;
			//1000を超えないように制約：DrawMeshを分けたほうがよい
			if (ptcl_block_num > 1000) {
				ptcl_block_num = 1000;
			}
			
			//基礎メモリがない場合は作成する
			if (m_works == null) {
				zenderiaTPool<zenderiaList<PtclWorkBlock>>.Get(ref m_works);
				
				for (uint n = 0; n < ptcl_block_num; ++n) {
					AddPtclWorkBlock();
				}
			}
			
			//上限数を出してみる
			return ptcl_block_num * (uint)DEF.WORK_BLOCK_CAPACITY;
		}

		//メッシュの初期化
		private void InitRender(uint create_poly_num)
		{
			if (create_poly_num > 0)
			{
				if (m_param.col2_mode != Param.C2.NONE) {
					float c2_mul = (m_param.col2_mode == Param.C2.L1D2S || m_param.col2_mode == Param.C2.L2D1S) ?
					1.0f : 0.0f;
					float cycle = (m_param.col2_mode == Param.C2.L2D1 || m_param.col2_mode == Param.C2.L2D1S)?
					1.0f : 0.0f;

					// color_mag is used as a power of two: a value of 2 passes a maximum
					// multiplier of 4.
					SetTwoColors(new Color(m_param.color2.x, m_param.color2.y, m_param.color2.z, c2_mul), cycle, (1 << m_param.color_mag));
				}

				InitMesh((int)create_poly_num, new Color(1, 1, 1, 1), ms_full_uvs);


				//テクスチャアニメーション
				if ( Param.TA.NONE != m_param.ta_type) {
					if (m_param.ta_num > 0) {
						m_ta_num = m_param.ta_num;
					} else if ((m_param.ta_div_u > 0)&&(m_param.ta_div_v > 0)) {
						m_ta_num = (byte)(m_param.ta_div_u * m_param.ta_div_v);
					} else {
						m_ta_num = 1;
					}

					m_ta_w = m_param.uv_rate_u;
					m_ta_h = m_param.uv_rate_v;

					// A cell is the UV extent divided by the grid size. For example, uv_rate_u = 1
					// with 4 divisions gives 0.25. m_ta_div_u is kept at 1 or more because _AddPkt
					// divides and takes modulo by it.
					if (m_param.ta_div_u > 1) {
						m_ta_w /= m_param.ta_div_u;
						m_ta_div_u = m_param.ta_div_u;
					} else {
						m_ta_div_u = 1;
					}

					if (m_param.ta_div_v > 1) {
						m_ta_h /= m_param.ta_div_v;
					}
				} else {
					// With no texture animation, all cell values are zeroed.
					m_ta_w = 
					m_ta_h = 
					m_ta_num = 
					m_ta_div_u = 0;
				}
			}
		}

		//ワークブロックを追加
		private void AddPtclWorkBlock()
		{
			// Every slot of a new block gets a works list of m_work_size floats and, when there
			// are child samples, one child entry per sample. ClearPtclWorkBlock then marks every
			// slot free.
			PtclWorkBlock block = zenderiaTPool<PtclWorkBlock>.Get();

			int child_num = (m_child_samples != null) ? m_child_samples.size : 0;
			uint work_size = m_work_size;

			for (int n = 0, n_max = block.ptcls.Length; n < n_max; ++n) {
				zenderiaTPool<PtclWork>.Get(ref block.ptcls[n]);
				PtclWork ptcl = block.ptcls[n];

				zenderiaTListPool<zenderiaList<float>>.Get(ref ptcl.works, work_size, true);
				if (child_num > 0) {
					zenderiaTListPool<zenderiaList<zenderiaFXObjectBase>>.Get(ref ptcl.child_objects, child_num, true);
				}
			}
			ClearPtclWorkBlock(block);
			m_works.Add(block);
		}

		//ワークブロックを空にする
		private void ClearPtclWorkBlock(PtclWorkBlock block)
		{
			block.use_count = 0;
			for (int n = 0, n_max = block.ptcls.Length; n < n_max; ++n) {
				PtclWork ptcl = block.ptcls[n];
				ptcl.life = 0;
				ptcl.ReleaseChildObjects();
			}
		}

		//空いている1粒を取り出す
		private PtclWork AllocPtclWork()
		{
			for (int bi = 0, bi_max = m_works.size; bi < bi_max; ++bi) {
				PtclWorkBlock block = m_works.buffer[bi];
				if (block.use_count < (uint)DEF.WORK_BLOCK_CAPACITY) {
					for (int pi = 0, pi_max = block.ptcls.Length; pi < pi_max; ++pi) {
						PtclWork ptcl = block.ptcls[pi];
						if (ptcl.life == 0) {
							++block.use_count;
							++m_active_num;
							return ptcl;
						}
					}
				}
			}
			return null;
		}

		//1粒を解放
		private void FreePtclWork(PtclWorkBlock block, PtclWork ptcl)
		{
			if (ptcl.child_objects != null) {
				FreeChild(ptcl.child_objects);
			}
			ptcl.life = 0;
			--block.use_count;
			--m_active_num;
		}

		//発生源をリセット
		private void ResetEmitter()
		{
			// Sets the emission countdown to 0, so the next update emits right away.
			m_emit_frame = 0;
			m_update_frame = -1;
			m_active_num = 0;
			m_looped = false;
			// Reseeding with the fixed seed makes a restarted emitter produce the same particles
			// as before.
			m_rand.SetSeed(m_rand_seed);

			if (m_works != null) {
				for (int n = 0, n_max = m_works.size; n < n_max; ++n) {
					ClearPtclWorkBlock(m_works[n]);
				}
			}
		}

		//プーリング開放
		public override void ReleasePools()
		{
			//プーリングコレクション
			if (m_calc != null) {
				m_calc.Clear();
				zenderiaTPool<zenderiaFX4KeyAnimValue>.Release(ref m_calc);
			}

			
			//親がパラメータをもっていない場合
			if ((m_p2child_plug == null) && (m_param != null)) {
				m_param.ReleasePools();
				zenderiaTPool<Param>.Release(ref m_param);
			}


			//ワークブロック
			if (m_works	!= null) {
				
				// Each slot is fully cleared and returned, then its block is returned, and the
				// list entry is nulled so the pooled list holds no stale reference.
				for (int n = 0, n_max = m_works.size; n < n_max; ++n) {
					PtclWorkBlock block = m_works[n];
					ClearPtclWorkBlock(block);

					for (int m = 0,  m_max = block.ptcls.Length; m < m_max; ++m) {
						block.ptcls[m].Clear();
						zenderiaTPool<PtclWork>.Release(ref block.ptcls[m]);
					}
					zenderiaTPool<PtclWorkBlock>.Release(ref block);
					m_works.buffer[n] = null;
				}
				m_works.Clear();
				zenderiaTPool<zenderiaList<PtclWorkBlock>>.Release(ref m_works);
			}
			
			//基礎クラスをリリース
			base.ReleasePools();
		}

		//発生源を更新
		private void UpdateEmitter(float elapsed_frame, float cur_frame, bool enable_skip)
		{
			zenderiaFX4KeyAnimValue calc 	= m_calc;
			Param param 				= m_param;

			//スキップの開始・終了フレームと現在フレームのオフセットフレームを算出
			float	start, end, offset_frame;

			bool	is_loop				= false;
			bool	is_enable			= false;


			//親情報がない場合
			if (m_p2child_plug == null) {
				start		= m_plug.start;
				end			= m_plug.end;
				offset_frame = cur_frame - start;

				is_loop = m_plug.IsLoop();
				is_enable = m_plug.IsEnable(cur_frame);

			} else {
				end			= m_p2child_plug.end;
				start		= 0;
				offset_frame	= cur_frame;
				is_loop		= false;
				is_enable	= cur_frame <= end;
			}
			
			//スキップ処理計算;
			if (enable_skip) {
				
				m_update_frame = cur_frame;
				
				//ループしないのなら
				if (false == m_looped) {
					//enableの時で開始が過ぎている
					if (is_enable && (elapsed_frame > 0) && (param.skip_frame > 0.0f)) {
						
						//過去側
						float prev_ofs		= offset_frame - elapsed_frame;
						
						// Example with skip_frame = 60 and skip_calc_frame = 10: a real offset of
						// 5 maps to 30 emitter frames. An offset of 12 maps to 12 - 10 + 60 = 62,
						// so after the window time runs at normal speed, 50 frames ahead.
						if (prev_ofs >= 0) {
							if (prev_ofs < param.skip_calc_frame) {
								prev_ofs = param.skip_frame * (prev_ofs/param.skip_calc_frame);
							} else {
								prev_ofs = prev_ofs - param.skip_calc_frame + param.skip_frame;
							}
						}
						
						//現在のフレーム位置
						float now_ofs	= 0;
						if(offset_frame < param.skip_calc_frame) {
							now_ofs = param.skip_frame * (offset_frame/param.skip_calc_frame);
						} else {
							// Once real time passes the window, the skip flag clears and Draw
							// starts rendering.
							m_is_skip_calc_now = false;
							now_ofs = offset_frame - param.skip_calc_frame + param.skip_frame;
						}
						
						// Runs the emitter over the remapped interval, whose length can be much
						// larger than the real step.
						UpdateEmitter(
							now_ofs - prev_ofs,//経過フレーム差分
							start + now_ofs, //計算用フレーム
							false);
						
						return;
					}
				}
			}
			
			//パラメータ設定
			if (param.forces != null) {
				zenderiaFXParticleForceBase.UpdateParam force_param = default(zenderiaFXParticleForceBase.UpdateParam);
				
				if (m_p2child_plug == null) {
					force_param.pos	= m_plug.transform.position;
					force_param.rot	= m_plug.transform.rotation;
					force_param.scale = m_plug.transform.lossyScale;
					
					force_param.fx_pos= m_plug.GetFx().transform.position;
				} else {
					force_param.pos	= m_p2child_plug.pos;
					force_param.rot	= m_p2child_plug.rot;
					
					force_param.fx_pos = m_p2child_work.root.m_plug.GetFx().transform.position;
					//スケールをオーバーライドするか？
					if ((m_p2child_work.param.flags&(uint)zenderiaFXParticle2ChildParam.FLAG.EXTEND_SCALE) != 0) {
						force_param.scale = m_p2child_plug.scale;
					} else {
						force_param.scale = m_p2child_work.root.m_plug.transform.lossyScale;
					}
				}
				
				
				//更新
				for (int n = 0, n_max = param.forces.size; n < n_max; ++n) {
					param.forces[n].Update(ref force_param);
				}
			}


			//動作中 かつ もしかしたら発生するかもしれない
			if (is_enable && CanEmit()) {
				//発生条件チェック
				zenderiaFXParticle2.EmitParam emit_param = zenderiaTPool<EmitParam>.Get();

				// m_emit_frame counts down to the next emission. One update can trigger several
				// emissions: with m_emit_frame = 1, elapsed = 3 and a span of 1, emissions happen
				// 2, 1 and 0 frames in the past.
				m_emit_frame -= elapsed_frame;
				if (m_emit_frame <= 0) {
					float cycle = end-start;
					
					while (m_emit_frame <= 0) {
						// When looping, the offset is wrapped into one cycle before the ratio is
						// taken, so the animation keys repeat each cycle.
						float calc_frame	= is_loop ? (offset_frame % cycle) : offset_frame;
						
						float ratio			= calc_frame/cycle;
						
						float emit_num;
						calc.GetValue(out emit_num, param.emit_num, ratio, calc_frame, m_rand);
						// Each emission event counts toward emit_count even when it spawns no
						// particles.
						if (param.emit_count == 0 || m_emit_count < param.emit_count) {
							// Truncates toward zero; the small tolerance lets values meant as whole
							// numbers survive rounding.
							int emit_num_n = (int)(emit_num + 0.0001f);//表に準拠する
							++m_emit_count;
							
							if (emit_num_n > 0) {

								// The area values are evaluated once per event and shared by every
								// particle it spawns.
								calc.GetValue(_emit_param_out, param.area_param, ratio, offset_frame, m_rand);
								emit_param.area_size.x = _emit_param_out[0];
								emit_param.area_size.y = _emit_param_out[1];
								emit_param.area_size.z = _emit_param_out[2];
								emit_param.rot_s = _emit_param_out[3];
								emit_param.rot_e = _emit_param_out[4];
								
								// m_emit_frame is 0 or less here, so this is how many frames ago
								// the emission was due.
								emit_param.elapsed_frame = -m_emit_frame;
								emit_param.now_frame = calc_frame;
								emit_param.ratio = ratio;

								while (emit_num_n > 0) {
									Emit(emit_param);
									--emit_num_n;
								}
							}
						}

						//次の発生区間を求める
						float emit_span;
						calc.GetValue(out emit_span, param.emit_span, ratio, calc_frame, m_rand);
						// A span of 0 or less leaves the countdown at 0 or below, so the emitter
						// fires again on every later update instead of looping here forever.
						if (emit_span <= 0) 
							break;
						
						m_emit_frame += emit_span;
					}
				}
				
				emit_param.Clear();
				zenderiaTPool<EmitParam>.Release(ref emit_param);
			}
			
			// Stored for _AddPkt, which moves particles by this amount and then zeroes it.
			m_elapsed_frame = elapsed_frame;
		}

		//!発生
		private void Emit(EmitParam emit_param)
		{
			zenderiaFX4KeyAnimValue calc = m_calc;
			Param param = m_param;


			//ライフフレームをキーから求める
			float life;
			calc.GetValue(out life, param.life, emit_param.ratio, emit_param.now_frame, m_rand);

			//求めたライフが、経過したフレームより長いときは発生しない
			if (emit_param.elapsed_frame > life || life == 0) {
				return;
			}

			//ブロック内の１粒を取り出す
			PtclWork work = AllocPtclWork();	
			if (work == null) {
				return;
			}

			//ライフを設定
			work.life = life;
			work.inv_life = 1/life;

			//エフェクトが発生してからの初期値
			if (emit_param.elapsed_frame > 0) {
				// A negative frame records the time already owed. The particle's first _AddPkt
				// advances it by that amount only.
				work.frame = -emit_param.elapsed_frame;
			} else {
				work.frame = 0;
			}

			// Captures the transform this particle keeps when the EXTEND flags are off. A child
			// copy takes it from its plug.
			if (m_p2child_plug == null) {
				work.base_pos 	= m_plug.transform.position;
				work.base_rot 	= m_plug.transform.rotation;
				work.base_scale 	= m_plug.transform.lossyScale;
			} else {
				work.base_pos 	= m_p2child_plug.pos;
				work.base_rot 	= m_p2child_plug.rot;
				work.base_scale 	= m_p2child_plug.scale;
			}
			
			work.unique = m_rand.GetUIntMax();

			Vector3 n_vec = Vector3.zero;
			Param.DIR dir = param.dir;

			// Positions are in the emitter's local space, scaled by the area half-extents. n_vec
			// receives the area's outward normal, which DIR.NORMAL uses as the launch direction.
			switch (param.area_type) {
			case Param.AREA.POINT:
				work.pos = Vector3.zero;

				switch (dir) {
				// For a point emitter, RADIATE cannot normalize a zero position, so a random unit
				// direction is stored in n_vec and the mode is switched to NORMAL.
				case Param.DIR.RADIATE:
					n_vec.Set(			m_rand.GetFloatSymmetry(), m_rand.GetFloatSymmetry(), m_rand.GetFloatSymmetry());
					n_vec = zenderiaUtil.Normalize(n_vec);
					dir = Param.DIR.NORMAL;
					break;
				case Param.DIR.NORMAL:
					n_vec = Vector3.zero;
					break;
				}
				break;
			case Param.AREA.RECT:
				//内部
				if ((param.flags & (uint)Param.FLAG.AREA_EDGE) == 0) {
					// Interior points are uniform in ±half-extent on x and y, lying in the z = 0
					// plane.
					work.pos.Set(		m_rand.GetFloatSymmetry(emit_param.area_size.x), m_rand.GetFloatSymmetry(emit_param.area_size.y), 0);
					//矩形エリアではzは常に最前面です
					n_vec.Set(0, 0, 1);
				} else { //端
					// rep_p is the random position along the chosen edge, and one of four edges is
					// picked by the draw.
					float rep_p	= m_rand.GetFloatSymmetry();
					uint rand = m_rand.GetUInt(4);

					if (rand == 0) {
						work.pos.Set(	rep_p*emit_param.area_size.x, emit_param.area_size.y, 0);
						n_vec.Set( 0,  1, 0);
					} else if (rand == 1) {
						work.pos.Set(	rep_p*emit_param.area_size.x, -emit_param.area_size.y, 0);
						n_vec.Set( 0, -1, 0);
					} else if (rand == 2) {
						work.pos.Set( emit_param.area_size.x,  rep_p*emit_param.area_size.y, 0);
						n_vec.Set( 1, 0, 0);
					} else {
						work.pos.Set(-emit_param.area_size.x,  rep_p*emit_param.area_size.y, 0);
						n_vec.Set(-1, 0, 0);
					} 
				}
				break;
			case Param.AREA.CIRCLE:
				{
					// The angle is drawn between rot_s and rot_e, so a partial range yields an arc
					// or sector.
					float rand_rot = m_rand.GetFloat(emit_param.rot_e-emit_param.rot_s)+emit_param.rot_s;
					float c, s;
					zenderiaSinCos.Get(rand_rot, out c, out s);


					//内部
					if ((param.flags & (uint)Param.FLAG.AREA_EDGE) == 0) {
						// Taking the square root of a uniform radius fraction spreads interior
						// points evenly over the disk's area instead of crowding the center.
						float sq_len = zenderiaUtil.FastSqrt(m_rand.GetFloat());
						work.pos.Set( sq_len*c*emit_param.area_size.x,  sq_len*s*emit_param.area_size.y, 0);
						//矩形エリアではzは常に最前面です
						n_vec.Set(0, 0, 1);
					} else {
						work.pos.Set( c*emit_param.area_size.x, s*emit_param.area_size.y, 0);
						n_vec.Set(c, s, 0);
					}
				}
				break;
			case Param.AREA.SPHERE:
				{
					// The angle range limits the sphere around the z axis in the same way as for
					// CIRCLE.
					float rand_rot = m_rand.GetFloat(emit_param.rot_e - emit_param.rot_s) + emit_param.rot_s;
					float c, s;
					zenderiaSinCos.Get(rand_rot, out c, out s);

					//内部
					if ((param.flags & (uint)Param.FLAG.AREA_EDGE) == 0) {
						//2つ目での傾き
						float sq_len = zenderiaUtil.FastSqrt(m_rand.GetFloat());
						work.pos.x = emit_param.area_size.x*sq_len * c;
						work.pos.y = emit_param.area_size.y*sq_len * s;

						//1つ目での傾き
						float s1, c1;
						zenderiaSinCos.Get(sq_len * Mathf.PI * 0.5f, out s1, out c1);

						//ランダムでconeをさかさにする
						sq_len = m_rand.GetFloatSymmetry();
						if (sq_len >= 0) {
							sq_len = 1 - (sq_len * sq_len);
						} else {
							sq_len = -1 + (sq_len * sq_len);
						}

						work.pos.z = emit_param.area_size.z * sq_len * zenderiaUtil.FastSqrt(c1);
						if (dir == Param.DIR.NORMAL)
							n_vec.Set(c * s1, s * s1, (sq_len >= 0) ? c1 : -c1);
					} else {
						// The edge case picks an angle from the pole: 0 to π/2 for the +z half and
						// π/2 to π for the -z half. It then builds a unit vector and scales it by
						// the half-extents.
						float sq_len = m_rand.GetFloatSymmetry();
						if (sq_len >= 0) {
							sq_len = zenderiaUtil.FastSqrt(sq_len) * Mathf.PI * 0.5f;
						} else {
							sq_len = Mathf.PI - (zenderiaUtil.FastSqrt(-sq_len) * Mathf.PI * 0.5f);
						}

						float c2, s2;
						zenderiaSinCos.Get(sq_len, out s2, out c2);

						//単位ベクトル
						n_vec.Set(c * s2, s * s2, c2);

						work.pos.x = emit_param.area_size.x * n_vec.x;
						work.pos.y = emit_param.area_size.y * n_vec.y;
						work.pos.z = emit_param.area_size.z * c2;
					}
				}
				break;
			case Param.AREA.BOX:
				//内部
				if ((param.flags & (uint)Param.FLAG.AREA_EDGE) == 0) {
					work.pos.Set(	m_rand.GetFloatSymmetry(emit_param.area_size.x),
					                m_rand.GetFloatSymmetry(emit_param.area_size.y),
					                m_rand.GetFloatSymmetry(emit_param.area_size.z)
					            );
					// The normal is the axis of the largest absolute coordinate, signed by that
					// coordinate. Ties fall to y or z.
					if (dir == Param.DIR.NORMAL) {
						Vector3 abs_p = new Vector3(
							(work.pos.x >= 0)? work.pos.x : -work.pos.x,
							(work.pos.y >= 0)? work.pos.y : -work.pos.y,
							(work.pos.z >= 0)? work.pos.z : -work.pos.z
						);

						if (abs_p.x > abs_p.y) {
							if (abs_p.x > abs_p.z) {
								n_vec.x = (work.pos.x >= 0) ? 1 : -1;
								n_vec.y = n_vec.z = 0;
							} else {
								n_vec.z = (work.pos.z >= 0) ?  1 : -1;
								n_vec.x =  n_vec.y = 0;
							}
						} else {
							if (abs_p.y > abs_p.z) {				
								n_vec.y= (work.pos.y >= 0)? 1 : -1;
								n_vec.z =  n_vec.x = 0;
							} else {
								n_vec.z = (work.pos.z >= 0) ?  1 : -1;
								n_vec.x =  n_vec.y = 0;
							}
						}
					}
				} else { //端に配置
					// a and b place the point on one of six faces, chosen by the draw, and the
					// normal points out of that face.
					float a 	= m_rand.GetFloatSymmetry(),
					      b 	= m_rand.GetFloatSymmetry();
					
					uint n	= m_rand.GetUInt(6);
					
					if (n == 0) {
						work.pos.Set(a*emit_param.area_size.x, b*emit_param.area_size.y, emit_param.area_size.z);
						n_vec.Set(0, 0, 1);
					} else if (n == 1) {
						work.pos.Set(a*emit_param.area_size.x, b*emit_param.area_size.y,-emit_param.area_size.z);
						n_vec.Set(0, 0, -1);
					} else if (n == 2) {
						work.pos.Set(a*emit_param.area_size.x,  emit_param.area_size.y, b*emit_param.area_size.z);
						n_vec.Set(0, 1, 0);
					} else if (n == 3) {
						work.pos.Set(a*emit_param.area_size.x, -emit_param.area_size.y, b*emit_param.area_size.z);
						n_vec.Set(0, -1, 0);
					} else if (n == 4) {
						work.pos.Set( emit_param.area_size.x, a*emit_param.area_size.y, b*emit_param.area_size.z);
						n_vec.Set(1, 0, 0);
					} else {
						work.pos.Set(-emit_param.area_size.x, a*emit_param.area_size.y, b*emit_param.area_size.z);
						n_vec.Set(-1, 0, 0);
					}
				}
				break;
			case Param.AREA.PILLAR:
				{
					float rand_rot = m_rand.GetFloat(emit_param.rot_e-emit_param.rot_s)+emit_param.rot_s;
					float c, s;
					zenderiaSinCos.Get(rand_rot, out c, out s);
				
					
					//内部
					if ((param.flags & (uint)Param.FLAG.AREA_EDGE) == 0) {
						// The radius is uniform by area, scaled by x. The y component is rescaled
						// by y / x to make an ellipse. z is uniform in ±z.
						float sq_len = zenderiaUtil.FastSqrt(m_rand.GetFloat()) * emit_param.area_size.x;

						work.pos.Set( sq_len*c,  sq_len*s * emit_param.area_size.y / emit_param.area_size.x, m_rand.GetFloatSymmetry(emit_param.area_size.z));
					} else {
						work.pos.Set( emit_param.area_size.x*c, emit_param.area_size.y*s,  m_rand.GetFloatSymmetry(emit_param.area_size.z));
					}
				
					// The pillar normal is always radial, whether the point is interior or on the
					// edge.
					n_vec.Set(c, s, 0);
				}
				break;
			case Param.AREA.MESH:
				break;
			}
			
			//位置のランダマイズ
			Vector3 rnd_pos;
			// The jitter ranges are evaluated per particle; an axis with 0 gets no random draw.
			calc.GetValue(out rnd_pos, param.pos_rnd, emit_param.ratio, emit_param.now_frame, m_rand);
			if (rnd_pos.x != 0) {
				work.pos.x += m_rand.GetFloatSymmetry(rnd_pos.x);
			}

			if (rnd_pos.y != 0 ) {
				work.pos.y += m_rand.GetFloatSymmetry(rnd_pos.y);
			}

			if (rnd_pos.z != 0) {
				work.pos.z += m_rand.GetFloatSymmetry(rnd_pos.z);
			}
			
			//初期回転
			Vector3 tmp_v;
			calc.GetValue(out tmp_v, param.init_rot, emit_param.ratio, emit_param.now_frame, m_rand);
			// Angles are passed in z, x, y order, the same convention as m_dir_vec.
			zenderiaUtil.QuaternionZXY(out work.rot, tmp_v.z, tmp_v.x, tmp_v.y);
			
			//方向パラメータの取得
			switch (dir) {
			case Param.DIR.PARAM:
				work.speed = m_dir_vec;
				break;
			case Param.DIR.RADIATE:
				work.speed = zenderiaUtil.Normalize(work.pos);
				break;
			case Param.DIR.NORMAL:
				work.speed = n_vec;
				break;
			case Param.DIR.DIR_INIT_ROT_Y:
				zenderiaUtil.QuaternionUp(out work.speed, ref work.rot);
				break;
			}
			
			//方向のランダマイズ
			if (param.dir_rand != 0) {
				zenderiaMatrix3x3  tmp_mtx 	= new zenderiaMatrix3x3() ;
				tmp_mtx.FromZXY(m_rand.GetFloatSymmetry(param.dir_rand), 
				                m_rand.GetFloatSymmetry(param.dir_rand), 
				                m_rand.GetFloatSymmetry(param.dir_rand));
				// Rotates the direction in place by the random matrix.
				tmp_mtx.GetRotate(out work.speed, ref work.speed);
			}
			
			//初期速度を適用する
			calc.GetValue(out tmp_v.x, param.init_speed, emit_param.ratio, emit_param.now_frame, m_rand);
			work.speed *= tmp_v.x;
			
			calc.GetValue(out work.scale, param.init_scale, emit_param.ratio, emit_param.now_frame, m_rand);
			
			zenderiaFX4KeyAnimValue.WorkAccess acs = zenderiaTPool<zenderiaFX4KeyAnimValue.WorkAccess>.Get();
			{
				// The cursor starts at 0, so each InitWork call writes its state right after the
				// previous one, in the layout that InitBase counted.
				acs.m_works = work.works;
				acs.m_cur = 0;
				
				//パラメータから利用ワークは初期化時に生成する
				param.speed_rate.InitWork(	acs, m_rand);
				param.rot.InitWork(			acs, m_rand);
				param.scale.InitWork(		acs, m_rand);
				param.color.InitWork(		acs, m_rand);
				param.alpha.InitWork(		acs, m_rand);
				
				if (m_is_uv_move) {
					param.uv_move.InitWork(	acs, m_rand);
				}
				if (m_is_uv_rot) {
					param.uv_rot.InitWork(	acs, m_rand);
				}
				
				//カメラに正対する移動方向は参照する向きを積む
				if (param.draw_mode == Param.DM.BILLBOARD_MOVEDIR) {
					// MaxValue is a sentinel. The first three floats mean no previous position
					// yet, and the last three mean no direction yet; _AddPkt checks for both.
					acs.Write(float.MaxValue);
					acs.Write(float.MaxValue);
					acs.Write(float.MaxValue);
					
					acs.Write(float.MaxValue);
					acs.Write(float.MaxValue);
					acs.Write(float.MaxValue);
				}
			}
			acs.Clear();
			zenderiaTPool<zenderiaFX4KeyAnimValue.WorkAccess>.Release(ref acs);
		}

		//!描画頂点情報生成
		void _AddPkt()
		{
			//カメラ
			Camera cam				= zenderiaFXObject._camera;

			//計算用のキー
			zenderiaFX4KeyAnimValue calc = m_calc;

			//エフェクトパラメータ
			Param param 			= m_param;



			//子要素を（画面外でも）更新してみる
			int child_num = m_child_samples != null ? m_child_samples.size : 0;
			// Builds this frame's geometry. It advances handed-over children, gathers the emitter
			// transform and the cached camera axes, and then, for each live particle, integrates
			// its position and evaluates rotation, scale, color and UVs. It applies forces, builds
			// a quad facing according to draw_mode, and creates or updates its child effects.
			float elapsed_frame = m_elapsed_frame;
			// Only the root holds m_child_objs, the children whose lifetime was handed over. When
			// CUI reports false, the child is released and removed, and n and n_max step back so
			// the next element is not skipped.
			if (m_child_objs != null) {
				if (elapsed_frame > 0) {
					for (int n = 0, n_max = m_child_objs.size; n < n_max; ++n) {
						zenderiaFXObject work = m_child_objs[n];

						//寿命ではない場合は何もしない
						if (work.CUI(elapsed_frame)) {
							work.CA();

						} else {
							//寿命なので削除
							m_child_objs[n].ReleasePools();
							zenderiaFXObject.ReleasePool(ref m_child_objs.buffer[n]);
							m_child_objs.RemoveAt(n);
							--n;
							--n_max;
						}
					}
				} else {
					//時間が進んでいない場合は頂点だけ作る
					for (int n = 0, n_max = m_child_objs.size; n < n_max; ++n) {
						m_child_objs[n].CA();
					}
				}
			}

			//ワーク内を回転のオフセット
			int rot_ofs		= m_rot_work_offset;


			//親が無い状態のフレーム
			Vector3 pos, work_pos;
			Quaternion rot;
			Vector3	scale;
			Color	owner_color;


			zenderiaFXObject child_parent = null;
			int child_pi = 0;
			Vector3[] verts = m_verts;
			Vector2[] uvs = m_uvs;
			Color[] colors = m_colors;

			//親が無い状態
			if (m_p2child_plug == null) {
				//トランスフォーム情報取得
				Transform tm	= m_plug.transform;
				pos				= tm.position;
				rot				= tm.rotation;
				scale			= tm.lossyScale;
				owner_color		= m_plug.real_color;

				work_pos		= pos;
			
			} 
			//親がある状態
			else {
				//トランスフォーム情報取得
				pos				= m_p2child_plug.pos;
				rot				= m_p2child_plug.rot;
				owner_color		= m_p2child_plug.color;
				// Vertices are stored relative to work_pos. For a child copy this is the root
				// emitter's position.
				work_pos		= m_p2child_work.root.m_plug.transform.position;

				child_parent	= m_p2child_work.sample;
				child_pi		= child_parent.m_child_pi;
				verts			= child_parent.m_verts;
				uvs				= child_parent.m_uvs;
				colors			= child_parent.m_colors;

				//スケールをオーバーライドするか？
				if ((m_p2child_work.param.flags&(uint)zenderiaFXParticle2ChildParam.FLAG.EXTEND_SCALE) != 0) {
					scale = m_p2child_plug.scale;
				} else {
					scale			= m_p2child_work.root.m_plug.transform.lossyScale;
				}
			}


			Transform cam_tm 			= cam.transform;
			// The camera transform is read only once per frame and camera, and the result is
			// shared by every emitter through the static fields.
			if (s_camera_tm_frame != Time.frameCount || s_camera_tm != cam_tm.GetInstanceID()) {
				s_camera_tm_frame		= Time.frameCount;
				s_camera_tm				= cam_tm.GetInstanceID();
				s_CAMERA_POS			= cam_tm.position;
				s_CAMERA_ROT			= cam_tm.rotation;
				s_CAMERA_FORWARD		= cam_tm.forward;
				s_CAMERA_UP				= cam_tm.up;
				s_CAMERA_RIGHT			= cam_tm.right;
			}

			Vector3 camera_pos			= s_CAMERA_POS;
			Quaternion camera_rot		= s_CAMERA_ROT;
			Vector3 camera_right		= s_CAMERA_RIGHT;

			bool					flags_extend	= (param.flags & (uint)Param.FLAG.EXTEND_POS) != 0;
			bool					flags_extend_rot	= (param.flags & (uint)Param.FLAG.EXTEND_ROT) != 0;
			bool					flags_extend_scale= (param.flags & (uint)Param.FLAG.EXTEND_SCALE) != 0;
			bool					flags_rot_reverse = (param.flags& (uint)Param.FLAG.ROT_REVERSE) != 0;

			bool					draw_bb = param.draw_mode == Param.DM.BILLBOARD;
			bool					draw_bb_dir = param.draw_mode== Param.DM.BILLBOARD_MOVEDIR;
			bool					draw_bb_y = param.draw_mode== Param.DM.BILLBOARD_YAXIS;
			bool					draw_bb_all	= draw_bb ||draw_bb_dir|| draw_bb_y;

			bool					is_uv_reverse_u = param.uv_mode_u == Param.UM.RAND_REVERSE;
			bool					is_uv_reverse_v = param.uv_mode_v == Param.UM.RAND_REVERSE;
			bool					is_uv_reverse = is_uv_reverse_u || is_uv_reverse_v;

			bool					is_uv_move 		= m_is_uv_move;
			bool					is_uv_rot 		= m_is_uv_rot;

			// When the owner color is exactly white, the per-particle multiply by it is skipped.
			bool 					is_owner_color	= (owner_color.r != 1) || (owner_color.g != 1) || (owner_color.b != 1) || (owner_color.a != 1);

			// Only non-billboard and Y-axis modes fold the emitter rotation into the particle
			// rotation. The other camera-facing modes get their orientation from the camera or
			// from the motion.
			bool					is_mul_owner_rot = (draw_bb == false) && (draw_bb_dir == false);

			//！uv変化パターン４種類
			//左上下
			//0,1		1,1
			//0,0		1,0

			float bw		= param.uv_rate_u;
			float bh		= param.uv_rate_v;

			// Turns pivot into an offset in half-sizes: 0.5 gives 0, 0 gives +1 on x, and 1 gives
			// +1 on y.
			Vector2 pivot	= new Vector2( -(param.pivot.x-0.5f)*2 , (param.pivot.y-0.5f)*2 );


			Vector2 uv_l_u = new Vector2(			0,			0);
			Vector2 uv_l_d = new Vector2(			0,			0);
			Vector2 uv_r_u = new Vector2(			0,			0);
			Vector2 uv_r_d = new Vector2(			0,			0);

			//基準のUV
			Vector2 o_uv_l_u = new Vector2(		0,			0);
			Vector2 o_uv_l_d = new Vector2(		0,			0);
			Vector2 o_uv_r_u = new Vector2(		0,			0);


			// Base UV corners are set up once for fixed flips. RAND_REVERSE leaves them for the
			// per-particle code below.
			switch (param.uv_mode_u) {
			case Param.UM.NORMAL: //原表示
				o_uv_l_d.x = o_uv_l_u.x = 0;
				o_uv_r_u.x = bw;
				break;
			case Param.UM.REVERSE: //横反転
				o_uv_l_d.x = o_uv_l_u.x = bw;
				o_uv_r_u.x = 0;
				break;
			case Param.UM.RAND_REVERSE:
				break;
			}
			switch (param.uv_mode_v) {
			case Param.UM.NORMAL: //原表示
				o_uv_r_u.y = o_uv_l_u.y = bh;
				o_uv_l_d.y = 0;
				break;
			case Param.UM.REVERSE: //縦反転
				o_uv_r_u.y = o_uv_l_u.y = 0;
				o_uv_l_d.y = bh;
				break;
			case Param.UM.RAND_REVERSE:
				break;
			}

			// A local copy, because particles that expire with children switch it off for the rest
			// of this pass.
			bool					update_render = m_update_render;

			zenderiaFXParticle2Base     root_emit	= (m_p2child_work != null) ? m_p2child_work.root : this;


			//参照用負荷が高いので、無駄に毎フレーム宣言しない
			Vector3			p_pos		= new Vector3(0, 0, 0);
			Quaternion		p_rot		= Quaternion.identity;
			Vector3			p_scale		= new Vector3(1.0f, 1.0f, 1.0f);

			zenderiaFX4KeyAnimValue.WorkAccess acs	= zenderiaTPool<zenderiaFX4KeyAnimValue.WorkAccess>.Get();

			Quaternion rev_rot			= Quaternion.identity;
			Vector3	   calc_rot			= new Vector3(0, 0, 0);
			Vector3	   calc_scale		= new Vector3(1.0f, 1.0f, 1.0f);
			Vector3	   calc_col			= new Vector3(1.0f, 1.0f, 1.0f);
			Color	   calc_color		= new Color(1.0f, 1.0f, 1.0f, 1.0f);
			Vector2    uv_offset		= new Vector2(0,0);

			//ループ毎に参照しなくても良い様に、変数宣言を外に
			zenderiaFXParticleForceBase.ApplyParam		force_apply_param = zenderiaTPool<zenderiaFXParticleForceBase.ApplyParam>.Get();
			Vector3									end_pos		= new Vector3(0,0,0);
			Vector3									vert_left_bottom	= new Vector3(0,0,0);
			Vector3									vert_left_top		= new Vector3(0,0,0);
			Vector3									vert_right_top		= new Vector3(0,0,0);
			Vector3									vert_right_bottom	= new Vector3(0,0,0);
			Vector3									os_scale	= new Vector3(0,0,0);

			//ビルボード用の一次元
			Vector3			vx = new Vector3(1.0f, 1.0f, 1.0f);
			Vector3			vy = new Vector3(1.0f, 1.0f, 1.0f);
			Vector3			rel_pos = new Vector3(0,0,0);

			//パーティクルをループ
			for (int bi = 0, bi_max = m_works.size; bi < bi_max; ++bi) {
				//ブロック
				PtclWorkBlock block = m_works.buffer[bi];
				//確認
				if (block.use_count > 0) {
					//カウント
					uint ptcl_num = block.use_count;
					for (int pi = 0, pi_max = (int)DEF.WORK_BLOCK_CAPACITY; pi < pi_max; ++pi) {
						//粒子
						PtclWork ptcl = block.ptcls[pi];
						//粒子が生きてるか
						if (ptcl.life != 0) 
						{
							bool is_enable = true;
							float param_frame_ratio;

							//ワークから位置、速度を求める作業開始
							if (elapsed_frame > 0) {
								//経過フレーム
								float advance_frame;
								//過去のフレーム
								if (ptcl.frame >= 0) {
									// A particle emitted this step still holds its negative
									// catch-up age, and advances only by that instead of the whole
									// step.
									advance_frame = elapsed_frame;
									ptcl.frame += advance_frame;
								} else {
									advance_frame = -ptcl.frame;
									ptcl.frame = advance_frame;
								}

								//寿命が尽きたか
								if (ptcl.frame > ptcl.life) {
									//余剰寿命
									if (child_num == 0)
									{//子供が無いので描画しない
										FreePtclWork(block, ptcl);
										--ptcl_num;
										//寿命は無い。これ以上描かない
										if (ptcl_num == 0) {
											break;
										}
										continue;
									} else {
										float leftover_life = ptcl.frame -ptcl.life;
										advance_frame -= leftover_life;
										ptcl.frame = ptcl.life;
										param_frame_ratio = 1.0f;
										
										//子だけ更新して自身は描画しない
										is_enable = false;
										// Stops the move-direction record from updating; it is
										// restored before the child update below.
										update_render = false;
									}
								} else {
									//カウンタ
									param_frame_ratio	= ptcl.frame * ptcl.inv_life;
								}

								//フレームワークを初期化
								acs.m_works		= ptcl.works;
								acs.m_cur		= 0;

								//速度の係数
								float speed_rate;
								// speed_rate's state is first in works, which is why the cursor
								// was reset to 0 just above.
								calc.GetValue(out speed_rate, param.speed_rate, param_frame_ratio, ptcl.frame, acs);

								// The position advances by speed × rate × frames. For example, a
								// speed of (0, 1, 0) with a rate of 2 over 1.5 frames moves the
								// particle +3 in y.
								speed_rate *= advance_frame;
								ptcl.pos.x += ptcl.speed.x * speed_rate;
								ptcl.pos.y += ptcl.speed.y * speed_rate;
								ptcl.pos.z += ptcl.speed.z * speed_rate;


							} else {
								//操作しない
								param_frame_ratio = ptcl.frame * ptcl.inv_life;
							}

							//uvランダムリバース
							if (is_uv_reverse) {
								if (param.uv_mode_u == Param.UM.RAND_REVERSE) {
									if ((ptcl.unique & 0x002) != 0) {
										o_uv_l_d.x = o_uv_l_u.x = bw;
										o_uv_r_u.x = 0;
									} else {
										o_uv_l_d.x = o_uv_l_u.x = 0;
										o_uv_r_u.x = bw;
									}
								}
								if (param.uv_mode_v == Param.UM.RAND_REVERSE) {
									if ((ptcl.unique & 0x004) != 0) {
										o_uv_r_u.y = o_uv_l_u.y = 0;
										o_uv_l_d.y = bh;
									} else {
										o_uv_r_u.y = o_uv_l_u.y = bh;
										o_uv_l_d.y = 0;
									}
								}
							}


							//回転
							acs.m_works 	= ptcl.works;
							// rot's state starts at this offset. The later reads of scale, color,
							// alpha and the uv parameters continue in layout order, and the
							// move-direction block below reads its six slots at the cursor they
							// leave behind.
							acs.m_cur		= rot_ofs;
							calc.GetValue(out calc_rot, param.rot, param_frame_ratio, ptcl.frame, acs);

							//回転の設定
							if (draw_bb_dir == false) 
							{
								// The reversal goes by slot index within the block, odd slots
								// only, not by emission order.
								if ((flags_rot_reverse != false) && ((pi&0x01) != 0)) {
									calc_rot.x = -calc_rot.x;
									calc_rot.y = -calc_rot.y;
									calc_rot.z = -calc_rot.z;
								}


								// A zero animated rotation keeps the initial rotation. Otherwise
								// the animated rotation is composed after the initial one, which
								// is skipped when the initial rotation's w is exactly 1.
								if((calc_rot.x == 0) && (calc_rot.y == 0) && (calc_rot.z == 0)) {
									rev_rot = ptcl.rot;
								} else {
									zenderiaUtil.QuaternionZXY(out rev_rot, calc_rot.z, calc_rot.x, calc_rot.y);
									if (ptcl.rot.w != 1.0f) {
										rev_rot = ptcl.rot * rev_rot;
									}
								}
							} else {
								// The move-direction billboard derives its axes from motion, so
								// the rotation is reset to identity here.
								rev_rot.x = rev_rot.y = rev_rot.z = 0;
								rev_rot.w = 1.0f;
							}

							//スケール
							calc.GetValue(out calc_scale, param.scale, param_frame_ratio, ptcl.frame, acs);

							//色を計算
							calc.GetValue(out calc_col, param.color, param_frame_ratio, ptcl.frame, acs);
							calc.GetValue(out calc_color.a, param.alpha, param_frame_ratio, ptcl.frame, acs);

							if (is_owner_color) {
								calc_color.r = calc_col.x*owner_color.r;
								calc_color.g = calc_col.y*owner_color.g;
								calc_color.b = calc_col.z*owner_color.b;
								calc_color.a = calc_color.a*owner_color.a;
							} else {
								//色だけ積む
								calc_color.r = calc_col.x;
								calc_color.g = calc_col.y;
								calc_color.b = calc_col.z;
							}

							// Each channel is clamped into 0–1 after the owner color is applied.
							if (calc_color.r < 0) {			calc_color.r = 0;		} else if (calc_color.r > 1) {			calc_color.r = 1;		}
							if (calc_color.g < 0) {			calc_color.g = 0;		} else if (calc_color.g > 1) {			calc_color.g = 1;		}
							if (calc_color.b < 0) {			calc_color.b = 0;		} else if (calc_color.b > 1) {			calc_color.b = 1;		}
							if (calc_color.a < 0) {			calc_color.a = 0;		} else if (calc_color.a > 1) {			calc_color.a = 1;		}

							if (is_uv_move) {
								calc.GetValue(out uv_offset, param.uv_move, param_frame_ratio, ptcl.frame, acs);
								// uv_move shifts all four corners by the same offset.
								uv_l_u.x = uv_l_d.x	=	o_uv_l_u.x	+ uv_offset.x;
								uv_r_u.x = uv_r_d.x	=	o_uv_r_u.x	+ uv_offset.x;
								uv_l_u.y = uv_r_u.y	=	o_uv_l_u.y	+ uv_offset.y;
								uv_l_d.y = uv_r_d.y	=	o_uv_l_d.y	+ uv_offset.y;
							} else {
								uv_l_u.x =	uv_l_d.x	=	o_uv_l_u.x	;	uv_r_u.x =	uv_r_d.x	=	o_uv_r_u.x	;
								uv_l_u.y =	uv_r_u.y	=	o_uv_l_u.y	;	uv_l_d.y =	uv_r_d.y	=	o_uv_l_d.y	;
							}

							//テクスチャアニメーション
							if (param.ta_type != Param.TA.NONE) {

								uint calc_ta_index;
								if (param.ta_type != Param.TA.RAND_SEL) {

									if (param.ta_loop == 0) {
										calc_ta_index = (uint)(m_ta_num * param_frame_ratio);
									} else {
										// Example: with ta_loop = 10 and frame 25, the value 2.5
										// becomes 0.5, halfway through the loop.
										float ta_param_frame = ptcl.frame / param.ta_loop;
										if (ta_param_frame > 1.0f)
											ta_param_frame -= (int)ta_param_frame;

										calc_ta_index = (uint)(m_ta_num * ta_param_frame);
									}

									if (calc_ta_index == m_ta_num) {
										//参照出来てしまうので一個減らす
										--calc_ta_index;
									}
								} else {
									calc_ta_index = 0;
								}

								if (param.ta_type != Param.TA.NORMAL_PLAY) {
									calc_ta_index = (zenderiaUtil.GetLCG((calc_ta_index+1) | ((uint)(pi<<8)) | ((uint)(bi<<16) + m_rand_unique))) % m_ta_num;
								}
								// Shifts the index to start at ta_top. Values past ta_top + ta_num
								// are reduced modulo ta_num.
								calc_ta_index+=param.ta_top;
								if (calc_ta_index >= (uint)(m_ta_num+param.ta_top)) {
									calc_ta_index %= m_ta_num;
								}

								//横移動方向
								if (uv_l_u.x < uv_r_u.x) { //正の方向
									uv_l_u.x = uv_l_d.x		= uv_l_u.x	+ (calc_ta_index%m_ta_div_u)*m_ta_w;
									uv_r_u.x = uv_r_d.x		= uv_l_u.x + m_ta_w;
								} else { //負の方向
									uv_r_u.x = uv_r_d.x		= uv_r_u.x + (calc_ta_index%m_ta_div_u)*m_ta_w;
									uv_l_u.x = uv_l_d.x		= uv_r_u.x +  m_ta_w;
								}
								//縦移動方向
								if (uv_l_u.y > uv_l_d.y) { //正の方向
									uv_l_d.y = uv_r_d.y		= uv_l_d.y + (calc_ta_index/m_ta_div_u)*m_ta_h;
									uv_l_u.y = uv_r_u.y		= uv_l_d.y + m_ta_h;
								} else { //負の方向
									uv_l_u.y = uv_r_u.y		= uv_l_u.y + (calc_ta_index/m_ta_div_u)*m_ta_h;
									uv_l_d.y = uv_r_d.y		= uv_l_u.y + m_ta_h;
								}
							}
							//0未満と1以上にならないようにする
							float uv_len = uv_r_u.x - uv_l_u.x;
							if (uv_len >= 0) {
								uv_l_u.x = uv_l_d.x		= uv_l_d.x - (int)uv_l_u.x;
								uv_r_u.x = uv_r_d.x		= uv_l_u.x + uv_len;
							} else {
								uv_r_u.x = uv_r_d.x		= uv_r_d.x - (int)uv_r_u.x;
								uv_l_u.x = uv_l_d.x		= uv_r_u.x - uv_len;
							}

							uv_len = uv_l_u.y - uv_l_d.y;
							if (uv_len >= 0) {
								uv_l_d.y = uv_r_d.y		= uv_r_d.y - (int)uv_l_d.y;
								uv_l_u.y = uv_r_u.y		= uv_l_d.y + uv_len;
							} else {
								uv_l_u.y = uv_r_u.y		= uv_r_u.y - (int)uv_l_u.y;
								uv_l_d.y = uv_r_d.y		= uv_l_u.y - uv_len;
							}
							//UVの回転
							if (is_uv_rot) {
								float uv_rot;
								calc.GetValue(out uv_rot, param.uv_rot, param_frame_ratio, ptcl.frame, acs);

								float s,c;
								zenderiaSinCos.Get(-uv_rot, out s, out c);

								//中央座標
								float center_x = (uv_l_u.x +uv_r_u.x)*0.5f;
								float center_y = (uv_l_u.y +uv_l_d.y)*0.5f;

								//中央原点からの移動座標
								float now_x = uv_l_u.x-center_x;
								float now_y = uv_l_u.y-center_y;

								float x = c-s;
								float y = s+c;

								// 回転行列を掛け算し、元の座標が回転した際の新しい座標を出力する
								float x0 = x * now_x;
								float y0 = y * now_y;
								float x1 = y * now_x;
								float y1 = x * now_y;

								uv_l_u.x = x0+center_x;	uv_l_u.y = y0+center_y;
								uv_l_d.x = x1+center_x;	uv_l_d.y = -y1+center_y;
								uv_r_u.x = -x1+center_x;uv_r_u.y = y1+center_y;
								uv_r_d.x = -x0+center_x;uv_r_d.y = -y0+center_y;
							}

							//参照で作業
							p_pos = ptcl.pos;

							//スケールを加味した座標を算出
							if (flags_extend_scale) {
								p_scale	= scale;

								calc_scale.x 	= calc_scale.x	* p_scale.x;
								calc_scale.y 	= calc_scale.y	* p_scale.y;
								calc_scale.z 	= calc_scale.z	* p_scale.z;
							} else {
									p_scale = ptcl.base_scale;
							}

							p_pos.x 			= p_pos.x	* p_scale.x;
							p_pos.y 			= p_pos.y	* p_scale.y;
							p_pos.z 			= p_pos.z	* p_scale.z;

							//回転要素を加味した座標を算出
							if (flags_extend_rot) {
								p_rot		= rot;
								
								//ビルボード系は式を変える
								if (is_mul_owner_rot)
									zenderiaUtil.QuaternionMul(ref rev_rot, ref p_rot);
							} else {
								p_rot		= ptcl.base_rot;
							}
							zenderiaUtil.QuaternionRotate(out p_pos, ref p_pos, ref p_rot);

							//座標を加味した座標を算出
							if (flags_extend) {
								p_pos.x += 		pos.x;
								p_pos.y += 		pos.y;
								p_pos.z += 		pos.z;
							} else {
									p_pos.x += ptcl.base_pos.x;
									p_pos.y += ptcl.base_pos.y;
									p_pos.z += ptcl.base_pos.z;
							}
							// Final quad half-size, the animated scale times the initial scale. A
							// value of 2 gives a quad 4 units wide.
							os_scale.x	=	calc_scale.x * ptcl.scale.x;
							os_scale.y	=	calc_scale.y * ptcl.scale.y;
							os_scale.z	=	calc_scale.z * ptcl.scale.z;

							//力を加味する
							if ( (param.forces != null) && (param.forces.size > 0)  ) { //力を加える条件
								force_apply_param.pos		= p_pos;
								force_apply_param.base_pos	= ptcl.base_pos;
								force_apply_param.mtx.FromQuaternion(ref ptcl.base_rot);
								force_apply_param.is_delete	= false;
								
								if (m_p2child_plug == null) {
									force_apply_param.scale		= ptcl.base_scale;
								} else {
									force_apply_param.scale.x	= ptcl.base_scale.x * scale.x;
									force_apply_param.scale.y	= ptcl.base_scale.y * scale.y;
									force_apply_param.scale.z	= ptcl.base_scale.z * scale.z;
								}
								
								for (int i = 0, max = param.forces.size; i < max; ++i) {
									zenderiaFXParticleForceBase force = param.forces[i];
									
									if ((force.GetFlags()&(uint)zenderiaFXParticleForceBase.FLAG.ENABLE) != 0) {
										force_apply_param.frame			= ptcl.frame;
										
										float force_calc_start			= force.GetStartFrame();
										
										//開始条件を満たしているか？
										if ( force_calc_start <= force_apply_param.frame ) {
											float force_calc_end		= force.GetEndFrame();
											
											//計算中かどうか
											if ((force_apply_param.frame < force_calc_end) || (force_calc_end == 0)) {
												//計算中の場合は、開始フレームへのオフセットを計算
												force_apply_param.frame -= force_calc_start;
											} else { //計算終了状態の条件になる
												force_apply_param.frame = force_calc_end - force_calc_start;
											}

											force.Apply(force_apply_param);
										}
										
										//計算
										if (force_apply_param.is_delete) {
											is_enable = false;
											
											break;
										}
									}
								}
								//読み取り
								p_pos				= force_apply_param.pos;
							}


							//向きが決まったか
							bool has_dir = true;

							//表示対象?
							if (is_enable || (child_num != 0)) {
								//コピー
								end_pos = p_pos;
								
								if (draw_bb_all) {//全てのビルボード：カメラに正対
									
									//ビルボード方式で大きく異なる
									if (draw_bb != false) {
										// Plain billboards face the camera by composing the
										// particle rotation with the camera rotation.
										zenderiaUtil.QuaternionMul(ref rev_rot, ref camera_rot);
										zenderiaUtil.QuaternionRightUp(out vx, out vy, ref rev_rot );
										
									} else {
										if (draw_bb_dir != false) {
											//移動方向に正対
											rel_pos = p_pos;
											// Motion is measured relative to the emitter when the
											// particle follows it, so emitter movement alone
											// doesn't change the facing.
											if (flags_extend) {
												rel_pos.x -= pos.x;
												rel_pos.y -= pos.y;
												rel_pos.z -= pos.z;
											}

											
											//移動方向データ生成
											if (acs.m_works[acs.m_cur] == float.MaxValue) {
												acs.m_works.buffer[acs.m_cur]	= rel_pos.x;
												acs.m_works.buffer[acs.m_cur+1]	= rel_pos.y;
												acs.m_works.buffer[acs.m_cur+2]	= rel_pos.z;

												//最初は向きが決まらない
												has_dir = false;
											} else if (update_render) {
												vy.x = rel_pos.x - acs.m_works[acs.m_cur];
												vy.y = rel_pos.y - acs.m_works[acs.m_cur+1];
												vy.z = rel_pos.z - acs.m_works[acs.m_cur+2];
												
												//0ベクトルになったらセーブしない
												float dir_sq_len = vy.x * vy.x + vy.y * vy.y + vy.z * vy.z;
												// Moves too small to normalize keep the previous
												// direction, and the stored position is not
												// advanced.
												if (dir_sq_len > Mathf.Epsilon) {
													vy *= 1.0f/zenderiaUtil.Sqrt(dir_sq_len);
													
													//次フレーム
													acs.m_works.buffer[acs.m_cur]	= rel_pos.x;
													acs.m_works.buffer[acs.m_cur+1]	= rel_pos.y;
													acs.m_works.buffer[acs.m_cur+2]	= rel_pos.z;
													acs.m_works.buffer[acs.m_cur+3]	= vy.x;
													acs.m_works.buffer[acs.m_cur+4]	= vy.y;
													acs.m_works.buffer[acs.m_cur+5]	= vy.z;
												} else {
													//前の向きを利用する
													if (acs.m_works[acs.m_cur+3] != float.MaxValue) {
														vy.x = acs.m_works[acs.m_cur+3];
														vy.y = acs.m_works[acs.m_cur+4];
														vy.z = acs.m_works[acs.m_cur+5];
													} else {
														has_dir = false;
													}
												}
											} else {
												if (acs.m_works[acs.m_cur+3] != float.MaxValue) {
													vy.x = acs.m_works[acs.m_cur+3];
													vy.y = acs.m_works[acs.m_cur+4];
													vy.z = acs.m_works[acs.m_cur+5];
												} else {
													has_dir = false;
												}
											}
											
											// vx is the cross product of the travel direction with
											// the line toward the camera, so the quad stretches
											// along its motion and turns its face toward the
											// viewer. A zero direction falls back to the camera's
											// right axis.
											if (has_dir) {
												//真ではない場合はどうにもならない...
												if (vy.x == 0.0f && vy.y == 0.0f && vy.z == 0.0f) {
													vx = camera_right;
												} else {
													float t0 = camera_pos.x - p_pos.x;
													float t1 = camera_pos.y - p_pos.y;
													float t2 = camera_pos.z - p_pos.z;
													
													vx.x = (vy.y * t2) - (t1 * vy.z);
													vx.y = (vy.z * t0) - (t2 * vy.x);
													vx.z = (vy.x * t1) - (t0 * vy.y);
													
													//単位ベクトル化
													vx = zenderiaUtil.Normalize( vx);
												}
											}
										} else { //Y軸固定
											
											//Y軸に正対するように回転を制限
											zenderiaUtil.QuaternionUp(out vy, ref rev_rot);
											
											//カメラから自身へのベクトルを算出
											float calc_x = p_pos.x - camera_pos.x;
											float calc_y = p_pos.y - camera_pos.y;
											float calc_z = p_pos.z - camera_pos.z;
											//ビルボードしない時の軸を換算する
											vx.x = (vy.y * calc_z) - (calc_y * vy.z);
											vx.y = (vy.z * calc_x) - (calc_z * vy.x);
											vx.z = (vy.x * calc_y) - (calc_x * vy.y);
											
											//単位ベクトル化
											vx = zenderiaUtil.Normalize( vx);
										}

										//子に渡す回転
										if (has_dir && (child_num != 0)) {
											rev_rot.SetLookRotation(
												Vector3.Cross(vx, vy),
												vy);
										}
									}
									
								} else {//掛け算するごとに正規化しないとおかしくなるため一度セットアップ
									// Non-billboard quads take both axes straight from the
									// particle rotation.
									zenderiaUtil.QuaternionRightUp(out vx, out vy, ref rev_rot);
								}
								
								// A quad is emitted only when an axis pair exists and the particle
								// is visible. The corners are the center plus or minus the
								// half-size axes, after the pivot shift.
								if (has_dir && is_enable) {
									//原点をずらす
									if (pivot.x != 0) {
										float scale_bw = pivot.x*os_scale.x;
										end_pos.x += vx.x * scale_bw;
										end_pos.y += vx.y * scale_bw;
										end_pos.z += vx.z * scale_bw;
									}
									
									if (pivot.y != 0) {
										float scale_bh = pivot.y*os_scale.y;
										end_pos.x += vy.x * scale_bh;
										end_pos.y += vy.y * scale_bh;
										end_pos.z += vy.z * scale_bh;
									}

									//大きさを掛ける
									vx.x = vx.x * os_scale.x;
									vx.y = vx.y * os_scale.x;
									vx.z = vx.z * os_scale.x;
									vy.x = vy.x * os_scale.y;
									vy.y = vy.y * os_scale.y;
									vy.z = vy.z * os_scale.y;

									//描画原点からの相対座標
									end_pos -= work_pos;

									//左上
									vert_left_top.x 	= end_pos.x - vx.x + vy.x;
									vert_left_top.y 	= end_pos.y - vx.y + vy.y;
									vert_left_top.z 	= end_pos.z - vx.z + vy.z;

									//右上
									vert_right_top.x 	= end_pos.x + vx.x + vy.x;
									vert_right_top.y 	= end_pos.y + vx.y + vy.y;
									vert_right_top.z 	= end_pos.z + vx.z + vy.z;

									//右下
									vert_right_bottom.x = end_pos.x + vx.x - vy.x;
									vert_right_bottom.y = end_pos.y + vx.y - vy.y;
									vert_right_bottom.z = end_pos.z + vx.z - vy.z;

									//左下
									vert_left_bottom.x 	= end_pos.x - vx.x - vy.x;
									vert_left_bottom.y 	= end_pos.y - vx.y - vy.y;
									vert_left_bottom.z 	= end_pos.z - vx.z - vy.z;
									
									// A child copy can outgrow the sample's mesh. ExtendMesh grows
									// it, and the arrays are re-read because they may have been
									// replaced.
									if (child_parent != null) {
										if (child_pi >= child_parent.m_max_poly_idx) {
											child_parent.ExtendMesh();
										}
										verts = child_parent.m_verts;
										uvs = child_parent.m_uvs;
										colors = child_parent.m_colors;
									}
									//格納
									verts[child_pi]		= vert_left_bottom;
									verts[child_pi+1]	= vert_right_bottom;
									verts[child_pi+2]	= vert_left_top;
									verts[child_pi+3]	= vert_right_top;
									
									colors[child_pi]	= calc_color;
									colors[child_pi+1]	= calc_color;
									colors[child_pi+2]	= calc_color;
									colors[child_pi+3]	= calc_color;

									//上下UVが逆になってる
									uv_l_u.y = 1.0f - uv_l_u.y;
									uv_l_d.y = 1.0f - uv_l_d.y;
									uv_r_u.y = 1.0f - uv_r_u.y;
									uv_r_d.y = 1.0f - uv_r_d.y;
									
									uvs[child_pi]		= uv_l_u;
									uvs[child_pi+1]		= uv_r_u;
									uvs[child_pi+2]		= uv_l_d;
									uvs[child_pi+3]		= uv_r_d;


									// Every drawn particle takes four consecutive vertex slots.
									child_pi+=4;
								}
							}

							//子の更新
							if (has_dir && (child_num != 0)) {
								update_render = m_update_render;
								if (elapsed_frame > 0) {
									for (int ei = 0; ei < child_num; ++ei) {
										zenderiaFXObjectBase own_child		= ptcl.child_objects[ei];
										
										//子連動が作られていない場合
										if (own_child == null) {
											zenderiaFXObject emit_child		= m_child_samples[ei];
											zenderiaFXParticle2ChildWork child_work	= emit_child.m_p2child_work;
											zenderiaFXParticle2ChildParam child_init_param= child_work.param;
											
											if (child_init_param.start <= param_frame_ratio) {
												own_child					= emit_child.CI(ptcl.life);
												if (own_child != null) {
													if (child_init_param.frame <= 0)
														ptcl.child_objects.buffer[ei]	= own_child;
													else { //ライフ管理は親エミッターが持つ
														root_emit.m_child_objs.Add((zenderiaFXObject)own_child);
														ptcl.child_objects.buffer[ei]	= zenderiaFXObjectBase.INVALID;
													}
												}
											}
										} 
										
										//子が作られている場合は更新する
										if ((own_child != null) && (own_child != zenderiaFXObjectBase.INVALID)) {
											zenderiaFXObject own_c			= (zenderiaFXObject)own_child;
											
											zenderiaFXParticle2ChildPlug c_plug	= own_c.m_p2child_plug;
											zenderiaFXParticle2ChildWork c_work	= own_c.m_p2child_work;
											uint flags =	c_work.param.flags;
											// Per its flags, the child's plug takes this
											// particle's alpha, color, rotation and scale. It
											// always takes the position.
											if ( (flags & (uint)zenderiaFXParticle2ChildParam.FLAG.EXTEND_ALPHA) != 0) { //透明度
												c_plug.color.a			= calc_color.a;
											}
											if ((flags & (uint)zenderiaFXParticle2ChildParam.FLAG.EXTEND_COLOR) != 0) { //色
												c_plug.color.r		= calc_color.r;
												c_plug.color.g		= calc_color.g;
												c_plug.color.b		= calc_color.b;
											}
											if ((flags & (uint)zenderiaFXParticle2ChildParam.FLAG.EXTEND_ROT) != 0) {
												//回転
												if (c_work.is_rot_identity) {
													c_plug.rot					= rev_rot;
												} else {
													c_plug.rot		= c_work.rot;
													zenderiaUtil.QuaternionMul(ref c_plug.rot, ref rev_rot);
												}
											} else if (!c_work.is_rot_identity) {
												c_plug.rot					= c_work.rot;
											}
											
											if ((flags & (uint)zenderiaFXParticle2ChildParam.FLAG.EXTEND_SCALE) != 0) { //スケール
												c_plug.scale			= calc_scale;
											}
											
											//座標
											c_plug.pos					= p_pos;
											//実際にやる
											if (ptcl.child_objects[ei] != zenderiaFXObjectBase.INVALID) {
												//ライフ
												if (own_child.CUD(elapsed_frame)) {
													c_plug.enable		= param_frame_ratio <= c_work.param.end;
													own_child.CA();
												} else {//ライフ管理を預かる
													root_emit.m_child_objs.Add((zenderiaFXObject)own_child);
													ptcl.child_objects.buffer[ei]	= zenderiaFXObjectBase.INVALID;
												}
											}
										}
									}
								} else { //更新時間==0
									// With no time passing, existing children only rebuild their
									// vertices.
									for (int ei = 0; ei < child_num; ++ei) {
										zenderiaFXObjectBase own_child		= ptcl.child_objects[ei];
										
										//作られている場合のみ頂点を作る
										if ((own_child != null) && (own_child != zenderiaFXObjectBase.INVALID)) {
											own_child.CA();
										}
									}
								}
							}//子のチェックここまで

							if (is_enable == false) {
								//フラグはfalseなので破棄します
								FreePtclWork(block, ptcl);
							}
							
							--ptcl_num;
							//寿命は無い。これ以上描かない
							if (ptcl_num == 0) {
								 break;
							}
						}
					}
				}
			}//ブロックを回しまくる
			m_update_render	= false;//更新してしまった
			
			// A child copy stores its end index back on the sample, so the next copy continues
			// writing after it.
			if (m_p2child_plug == null) {
				SetLastUsePolyIdx(child_pi);
			} else {
				m_p2child_work.sample.m_child_pi = child_pi;
			}

			//プーリング開放
			acs.Clear();
			zenderiaTPool<zenderiaFX4KeyAnimValue.WorkAccess>.Release(ref acs);


			//エフェクトフォースをプーリング開放
			force_apply_param.Clear();
		    zenderiaTPool<zenderiaFXParticleForceBase.ApplyParam>.Release(ref force_apply_param);

			m_elapsed_frame = 0;
		}

		//!計算更新
		public override void Update(Camera camera, float elapsed_frame)
		{
			//FXのフレームを先に求める
			m_fx_cur_frame					= m_fx.GetCurFrame();
			
			//子連動のパーティクルを計算
			if (m_child_samples != null) {
				// Child samples are brought up to date before this emitter creates or drives
				// copies of them.
				UpdateSamples( m_child_samples);
			}

			// Emission runs only when time advances, but _AddPkt always runs so the quads keep
			// facing the camera.
			if (elapsed_frame > 0) {
				m_update_render = true;
				UpdateEmitter(elapsed_frame, m_fx_cur_frame, true);
			}

			_AddPkt();
		}

		//!描画
		public override void Draw(Camera camera)
		{
			// The mesh arrays are assigned every draw because _AddPkt rewrote them in place.
			m_mesh.colors		= m_colors;
			m_mesh.vertices		= m_verts;
			m_mesh.uv			= m_uvs;

			bool enable_render;
			// Rendering is suppressed while the root emitter is still in its skip window.
			if (m_p2child_work == null) {
				enable_render = (m_is_skip_calc_now == false);
			} else {
				enable_render = m_p2child_work.root.IsSkipCalcNow() == false;
			}

			if (null == m_child_samples) {
				if ((enable_render != false) && IsDraw()) {
					if (m_enable_twocolor) {
						m_mate.SetColor(zenderiaFXParticle2Base.ms_propid_color, m_color2*m_plug.real_color);
					}
					Graphics.DrawMesh(m_mesh, 
					                  m_plug.transform.position + m_fx.draw_view_shift,
					                  Quaternion.identity,
					                  m_mate,
					                  m_fx.gameObject.layer,
					                  camera);
				
					// Each draw adds the effect's view-shift step, so successive meshes are offset
					// from one another.
					m_fx.draw_view_shift += m_fx.add_view_shift;
				}
			} else {
				// DRAW_CHILD_BEFORE controls whether the child samples' meshes are drawn before or
				// after this one. NODRAW_FOR_CHILD hides this emitter's own mesh.
				if (GetDrawChildBeforeFlag()) {
					DrawSamples(m_child_samples);

					if ((enable_render != false) && IsDraw() && (GetNoDrawForChildFlag() == false)) {
						//２色対応
						if (m_enable_twocolor) {
							m_mate.SetColor(zenderiaFXParticle2Base.ms_propid_color, m_color2*m_plug.real_color);
						}
						Graphics.DrawMesh(m_mesh, 
						                  m_plug.transform.position + m_fx.draw_view_shift,
						                  Quaternion.identity, 
						                  m_mate,
						                  m_fx.gameObject.layer,
						                  camera);
						m_fx.draw_view_shift += m_fx.add_view_shift;
					}
				} else { //後
					if ((enable_render != false) && IsDraw() && (GetNoDrawForChildFlag() == false)) {
						//２色対応
						if (m_enable_twocolor) {
							m_mate.SetColor(zenderiaFXParticle2Base.ms_propid_color, m_color2*m_plug.real_color);
						}
						Graphics.DrawMesh(m_mesh, 
						                  m_plug.transform.position + m_fx.draw_view_shift,
						                  Quaternion.identity, 
						                  m_mate,
						                  m_fx.gameObject.layer,
						                  camera);
						m_fx.draw_view_shift += m_fx.add_view_shift;
					}
					DrawSamples(m_child_samples);
				}
			}

		}

		/// <summary>
		/// Makes a runtime copy of this sample for one parent particle. The copy shares Param and
		/// the derived sizes and cells, gets its own calculator, random generator and plug, and its
		/// lifetime end is the parent particle's life.
		/// </summary>
		public override zenderiaFXObject CI(float ptcl_life)
		{
			//インスタンスを作る
			zenderiaFXParticle2 obj		= zenderiaTPool<zenderiaFXParticle2>.Get();

			//ライフサイクル更新
			if (obj != null) {
				obj.m_fx			= m_p2child_work.root.m_fx;


				//計算用のキー
				zenderiaTPool<zenderiaFX4KeyAnimValue>.Get(ref obj.m_calc);
				if (obj.m_rand == null) {
					zenderiaTPool<zenderiaXorShift>.Get(ref obj.m_rand);
				}

				//親情報
				obj.m_p2child_work	= m_p2child_work;

				//据え置き代入するパラメータ
				obj.m_param			= m_param;
				obj.m_param_work_size = m_param_work_size;
				obj.m_work_size		= m_work_size;
				obj.m_rot_work_offset = m_rot_work_offset;
	
				obj.m_dir_vec		= m_dir_vec;
				
				obj.m_ta_w			= m_ta_w;
				obj.m_ta_h			= m_ta_h;
				obj.m_ta_num		= m_ta_num;
				obj.m_ta_div_u		= m_ta_div_u;

				obj.m_is_uv_move	= m_is_uv_move;
				obj.m_is_uv_rot		= m_is_uv_rot;

				//リセットする
				obj.m_rand.SetSeed(obj.m_rand_seed);
				obj.m_child_samples = m_child_samples;
				obj.m_fx_cur_frame	= 0;
				obj.m_emit_frame	= 0;
				obj.m_active_num	= 0;
				obj.m_update_frame	=  -1;
				obj.m_looped		= false;


                obj.m_p2child_plug = zenderiaTPool<zenderiaFXParticle2ChildPlug>.Get();
				//寿命を配置する
				obj.m_p2child_plug.end = ptcl_life;

				// Blocks are sized from the shared Param. The copy draws into the sample's mesh,
				// so InitRender is not called.
				obj.InitPtclBlocks();
				
				//！複製元のマテリアルを複製生成する。
				if (obj.m_mate == null) {
					// Each copy gets its own clone of the sample material, but only when it has
					// none yet.
					obj.m_mate	= new Material(m_mate);
				}
			}



			return obj;
		}

		//!子のオブジェクトを更新
		public override bool CUD(float elapsed_frame)
		{
			// Advances the copy's own clock and emitter. Unlike CUI it never limits time, and
			// always returns true.
			m_update_render = true;
			m_fx_cur_frame += elapsed_frame;

			UpdateEmitter(elapsed_frame, m_fx_cur_frame, true)
			;

			return true;
		}
		
		//子のオブジェクトを更新
		public override bool CUI(float elapsed_frame)
		{
			m_update_render = true;
			
			// The clock is capped at the child's frame setting: at 28 with frame 30 and a step of
			// 5, it stops at 30 and the step is cut to 2.
			if (m_fx_cur_frame < m_p2child_work.param.frame) {
				m_fx_cur_frame += elapsed_frame;
				
				//指定のフレームよりも多い場合はその時間分更新しない
				if (m_fx_cur_frame > m_p2child_work.param.frame) {
					elapsed_frame -= m_fx_cur_frame-m_p2child_work.param.frame;
					m_fx_cur_frame = m_p2child_work.param.frame;
				}
			} else {
				// Once the frame setting is reached, emission stops. The copy reports false only
				// when it has no active particles left, so existing ones play out.
				m_p2child_plug.enable			= false;
				//エミッターなので、再生しきった時点で破棄する
				if (IsActive() == false) {
					return false;
				}
			}
			
			UpdateEmitter(elapsed_frame, m_fx_cur_frame, true);
			return true;
		}

		//子のオブジェクトをアクティベート
		public override void CA()
		{
			_AddPkt();
		}

		//子のメッシュ情報を構築しなおす
		public override void CSI(int num)
		{
			InitBase();

			//0になる可能性があるので16
			uint calc_max_ptcl_num	= m_param.max_ptcl_num * (uint)num;
			if (calc_max_ptcl_num < 16) {
				calc_max_ptcl_num	= 16;
			}

			InitRender(calc_max_ptcl_num);
		}

		/// <summary>
		/// A scratch buffer shared by all instances, which receives the five area values in
		/// UpdateEmitter.
		/// </summary>
		private static float[] _emit_param_out = new float[5];
	}
}

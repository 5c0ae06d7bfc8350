/*
 * Abstract base for particle emitters that build all their particles as quads in one mesh and can
 * attach child FX objects to each particle. It holds a pooled random generator, emit counters and
 * an optional two-colour material mode; SetTwoColors must run before InitMesh, and InitMesh builds
 * the material before creating the mesh. Child objects start as templates in m_child_samples.
 * P2ChildObject_Script_InitChildSamples runs first with the param/object array and then with the
 * root, which links every template to the root. Per particle, P2ChildObject_Script_Proc makes
 * instances from the templates and moves them with the particle. Children cut loose from their
 * particle go to the root's m_child_objs, where the list overload of P2ChildObject_Script_Proc
 * runs them until they go inactive and then releases them.
 */
using UnityEngine;
using System;

namespace rhyme
{
	public abstract class zenderiaFXParticle2Base : zenderiaFXObject {
		/// <summary>
		/// Shader property IDs shared by all instances, looked up lazily in InitMesh the first time
		/// a two-colour material is built, while ms_propid_color is still 0.
		/// </summary>
		protected static int ms_propid_color;
		protected static int ms_propid_color_mag;
		protected static int ms_propid_mode;

		/// <summary>
		/// Pooled generator: taken in SetParam, reseeded by Reset and OnLooped, handed back in
		/// ReleasePools.
		/// </summary>
		protected zenderiaXorShift m_rand;

		protected float m_emit_frame;

		protected uint m_max_ptcl_num;

		protected uint m_poly_max;

		protected int m_find_x,m_find_y;

		/// <summary>
		/// Count of live particles; IsActive and IsDraw treat any value above 0 as alive.
		/// </summary>
		protected int m_active_num;

		protected bool m_looped;

		/// <summary>
		/// Frames run so far when this object runs as a child; CUI clamps it to the child
		/// parameter's frame limit.
		/// </summary>
		protected float m_fx_cur_frame;
		protected int m_emit_count;
		protected bool m_is_skip_calc_now;

		/// <summary>
		/// In two-colour mode this colour, multiplied by the plug's real_color, is written to
		/// _Color on every draw.
		/// </summary>
		protected Color m_color2 = new Color(0, 0, 0, 0);
		protected bool m_enable_twocolor;
		protected float m_color_mag;
		protected float m_color_mode;

	/// <summary>
	/// Template children used to create per-particle instances; only an owner releases them in
	/// OnDestroy, and instances made by P2ChildObject_Script_Instantiate_Init share the list
	/// without owning it.
	/// </summary>
	public	zenderiaList<zenderiaFXObject>	m_child_samples;
		public	bool	m_child_samples_owner;
	/// <summary>
	/// Allocated only on the root; holds children that no longer follow a particle but are still
	/// running.
	/// </summary>
	public	zenderiaList<zenderiaFXObject>	m_child_objs;

		/// <summary>
		/// Per-call state passed by ref into P2ChildObject_Script_Proc; child_objects slots match
		/// child_samples by index, and pos, rot, scale and color are the particle's values that
		/// children may take over.
		/// </summary>
		protected struct P2ChildObject_Script_ChildProcInfo
		{
			public float elapsed_frame;
			public zenderiaList<zenderiaFXObject> child_samples;

			public float ratio;
			public float life;

			public zenderiaFXObjectBase[] child_objects;

			public Vector3			pos;
			public Quaternion		rot;
			public Vector3			scale;
			public Color			color;

			public P2ChildObject_Script_ChildProcInfo( float elapsed_frame_, zenderiaList<zenderiaFXObject> child_samples_ )
			{
				elapsed_frame   = elapsed_frame_;
				child_samples   = child_samples_;
				ratio           = 0.0f;
				life            = 0.0f;
				child_objects   = null;
				pos				= Vector3.zero;
				rot				= Quaternion.identity;
				scale			= Vector3.one;
				color			= Color.white;
			}
		}

		/// <summary>
		/// Only drops references here; pooled members go back to their pools in ReleasePools and
		/// OnDestroy.
		/// </summary>
		public override void Clear () {
			base.Clear ();

			m_rand = null;

			m_emit_frame = 0.0f;

			m_max_ptcl_num = 0;

			m_poly_max = 0;

			m_find_x = m_find_y = 0;

			m_active_num = 0;

			m_looped = false;

			m_fx_cur_frame = 0.0f;
			m_emit_count = 0;
			m_is_skip_calc_now = false;

			m_color2 = new Color(0, 0, 0, 0);
			m_enable_twocolor = false;
			m_color_mag = 0.0f;
			m_color_mode = 0.0f;

			m_child_samples = null;
			m_child_samples_owner = false;

			m_child_objs = null;
		}

		public zenderiaFXParticle2Base()
		{
			SetParam();
		}

		public zenderiaFXParticle2Base( int res_id ) : base(res_id)
		{
			SetParam();
		}

		/// <summary>
		/// Takes a generator from the pool only when none is held, so calling this again just
		/// reseeds it.
		/// </summary>
		public void SetParam()
		{
			if ( m_rand == null )
			{
				zenderiaTPool<zenderiaXorShift>.Get(ref m_rand);
			}

			m_rand.SetSeed( (uint)UnityEngine.Random.Range( 0.0f, UInt32.MaxValue ));
		}

		/// <summary>
		/// Must come before InitMesh, which reads m_enable_twocolor to choose the material path and
		/// copies mag and mode into the material only when it creates one.
		/// </summary>
		protected void SetTwoColors( Color color, float mode, float mag  )
		{
			m_enable_twocolor = true;
			m_color2 = color;
			m_color_mode = mode;
			m_color_mag = mag;
		}

		/// <summary>
		/// In two-colour mode the material is built here: the texture comes from the resource load
		/// work of this FX, or of the root's plug for a child, and falls back to a manager lookup
		/// by name when that slot is null.
		/// </summary>
		protected void InitMesh( int ptcl_max, Color color, Vector2[] uvs ){
			if ( m_enable_twocolor == false )
			{
				InitMaterial();	// materialの生成はmeshを作成する前に行う
			}
			else
			{
				if ( m_mate == null )
				{
					m_mate = new Material(zenderiaFXManager.GetShader(m_fx.GetShaderNameList()[m_res_id]));
					Texture texture = null;
					zenderiaFX.ResourceLoadWork rlwork = null;
					if ( m_p2child_work == null ) {
						rlwork	= m_plug.GetFx().GetResourceLoadWork();
					}else{
						rlwork	= m_p2child_work.root.m_plug.GetFx().GetResourceLoadWork();
					}
					if (rlwork != null) {
						texture	= rlwork.textures[m_res_id];
					}
					if (texture == null) {
						m_mate.mainTexture = zenderiaFXManager.GetTexture(m_fx.GetTextureNameList()[m_res_id]);
					}else{
						m_mate.mainTexture = texture;
					}
					if ( ms_propid_color == 0 ) {
						ms_propid_color		= Shader.PropertyToID("_Color");
						ms_propid_color_mag	= Shader.PropertyToID("_ColorMag");
						ms_propid_mode		= Shader.PropertyToID("_Mode");
					}
					m_mate.SetFloat( ms_propid_color_mag, m_color_mag );
					m_mate.SetFloat( ms_propid_mode, m_color_mode );
				}

				var rq = m_fx.GetRenderQueue();
				// A negative render queue leaves the shader's own queue in place.
				if ( rq >= 0 ){
					m_mate.renderQueue = rq;
				}
			}

			// A request of 0 or fewer particles still gets room for one quad, so m_poly_max is at
			// least 1.
			if(ptcl_max < 1){
				ptcl_max = 1;
			}

			CreateMesh( ptcl_max, color, uvs );	// ※create_mesh の前に material を生成すること.

			m_poly_max = (uint)ptcl_max;
		}

		/// <summary>
		/// Also stays active while any detached child in m_child_objs is active, so a root with no
		/// particles left lives until those children finish.
		/// </summary>
		public override bool IsActive()
		{
			if( m_active_num > 0 ) return true;

			if ( m_child_objs != null ){
				for ( int i=0, iz=m_child_objs.size; i < iz; i++ ) {
					if ( m_child_objs.buffer[i].IsActive() ){
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Restarts emission only; m_active_num is left as is, so particles already alive keep
		/// running.
		/// </summary>
		public override void Reset()
		{
			m_emit_frame = 0.0f;		// 0.0f に設定しておく.
			m_emit_count = 0;
			m_looped = false;
			m_rand.SetSeed( (uint)UnityEngine.Random.Range( 0, int.MaxValue ));
		}

		/// <summary>
		/// Marks the loop and restarts the emit count and the random sequence, but leaves the emit
		/// frame as it is, unlike Reset.
		/// </summary>
		public override void OnLooped()
		{
			m_looped = true;
			m_rand.SetSeed( (uint)UnityEngine.Random.Range( 0, int.MaxValue ));
			m_emit_count = 0;
		}

		protected override bool IsDraw()
		{
			if ( m_active_num > 0 )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Vertex positions are offsets from the plug position, and the mesh is drawn there with
		/// identity rotation. draw_view_shift then grows by add_view_shift, so each later draw in
		/// the same FX is pushed a little further.
		/// </summary>
		public override void Draw( Camera camera )
		{
			if ( IsDraw() )
			{
				base.Draw( camera );

				if( m_enable_twocolor == true )
				{
					m_mate.SetColor( ms_propid_color, m_color2 * m_plug.real_color );
				}
				Graphics.DrawMesh(	m_mesh, m_plug.transform.position + m_fx.draw_view_shift,
                                    Quaternion.identity, m_mate, m_fx.gameObject.layer, camera );
				m_fx.draw_view_shift += m_fx.add_view_shift;
			}
		}

		/// <summary>
		/// Running children are destroyed and pooled first; templates are released only when this
		/// object owns them.
		/// </summary>
		public override void OnDestroy()
		{
			if ( m_child_objs != null ){
				for ( int i=0, iz=m_child_objs.size; i < iz; i++ ) {
					if ( m_child_objs[i] != null ){
						m_child_objs[i].OnDestroy();
						zenderiaFXObject.ReleasePool( ref m_child_objs.buffer[i] );
					}
				}
				m_child_objs.Clear();
				zenderiaTPool<zenderiaList<zenderiaFXObject>>.Release( ref m_child_objs );
			}

			if ( m_child_samples != null && m_child_samples_owner == true ){
				for ( int i=0, iz=m_child_samples.size; i < iz; i++ ) {
					if ( m_child_samples[i] != null ){
						m_child_samples[i].OnDestroy();
						zenderiaFXObject.ReleasePool( ref m_child_samples.buffer[i] );
					}
				}
				m_child_samples.Clear();
				zenderiaTPool<zenderiaList<zenderiaFXObject>>.Release( ref m_child_samples );
			}

			base.OnDestroy();
		}

		public override void ReleasePools()
		{
			if ( m_rand != null ){
				m_rand.Reset();
				zenderiaTPool<zenderiaXorShift>.Release( ref m_rand );
			}

			base.ReleasePools();
		}

		/// <summary>
		/// InitSamples uses this to size child template buffers.
		/// </summary>
		protected virtual uint GetMaxPtclNum()
		{
			return m_max_ptcl_num;
		}

		/// <summary>
		/// When a subclass returns true, DrawSamples draws this object's children before the object
		/// itself.
		/// </summary>
		protected virtual bool GetDrawChildBeforeFlag()
		{
			return false;
		}

		protected virtual bool GetNoDrawForChildFlag()
		{
			return false;
		}

		public bool IsSkipCalcNow()
		{
			return m_is_skip_calc_now;
		}

		protected void FreeChild( zenderiaList<zenderiaFXObjectBase> child_objects )
		{
			FreeChild( child_objects.buffer, child_objects.size );
		}
		protected void FreeChild( zenderiaFXObjectBase[] child_objects )
		{
			FreeChild( child_objects, child_objects.Length );
		}
		/// <summary>
		/// Every slot is nulled, including INVALID ones. Without the DELETE_WITH_PARENT flag, a
		/// live child goes back to the emitter list: the root's if this is a child, otherwise this
		/// object's own. With the flag, it returns to the pool.
		/// </summary>
		protected void FreeChild( zenderiaFXObjectBase[] child_objects, int size )
		{
			for ( int i=0; i < size; i++ ){
				var work = child_objects[i];
				if ( work != null && work != zenderiaFXObjectBase.INVALID ){
					var obj = (zenderiaFXObject)work;
					// The flag decides whether a child may outlive its particle; without it the
					// child moves to the root's running list instead of being released.
					if ( (obj.m_p2child_work.param.flags&(uint)zenderiaFXParticle2ChildParam.FLAG.DELETE_WITH_PARENT) == 0 ) {
						// エミッターに戻す.
						if ( m_p2child_work != null ){
							m_p2child_work.root.m_child_objs.Add( obj );
						}else{
							m_child_objs.Add( obj );
						}
					}else{
						// プールへ返す.
						obj.ReleasePools();
						zenderiaFXObject.ReleasePool( ref obj );
					}
				}
				child_objects[i] = null;
			}
		}

		/// <summary>
		/// Reads the array as pairs, a parameter at each even index and its object at the next one,
		/// so the length must be even; a pair where either cast fails is skipped, and the template
		/// index then no longer equals the pair index.
		/// </summary>
		protected void P2ChildObject_Script_InitChildSamples( object[] child_objects ){
			zenderiaTPool<zenderiaList<zenderiaFXObject>>.Get( ref m_child_samples );
			m_child_samples_owner = true;

			for ( int i=0, iz=child_objects.Length; i<iz; i += 2 ){
				var param = child_objects[ i ] as zenderiaFXParticle2ChildParam;
				var child = child_objects[ i+1 ] as zenderiaFXObject;
				if ( param != null && child != null ){
					zenderiaTPool<zenderiaFXParticle2ChildWork>.Get( ref child.m_p2child_work );
					child.m_p2child_work.SetParam( param, child, null );
					m_child_samples.Add( child );
				}
			}
		}

		/// <summary>
		/// Second pass, recursing through all templates so that each one at any depth records the
		/// same root; only the root allocates m_child_objs, so detached children from every level
		/// end up in one list.
		/// </summary>
		protected void P2ChildObject_Script_InitChildSamples( zenderiaFXParticle2Base root ){
			if ( m_child_samples == null ){ // 子がいない.
				return;
			}
			if ( root == this ){
				zenderiaTPool<zenderiaList<zenderiaFXObject>>.Get( ref m_child_objs );
			}
			for ( int i=0, iz=m_child_samples.size; i<iz; i++ ){
				var child = m_child_samples[i];
				child.m_p2child_work.root = root;

				var p2 = child as zenderiaFXParticle2Base;
				if ( p2 != null ){
					p2.P2ChildObject_Script_InitChildSamples( root );
				}
			}
		}

		/// <summary>
		/// Runs detached children on the root. When CUI returns false, the child is pooled and
		/// removed, and i and iz are each cut by one so the next element, moved into slot i, is not
		/// skipped.
		/// </summary>
		protected static void P2ChildObject_Script_Proc( zenderiaList<zenderiaFXObject> child_objects, float elapsed_frame ){
			for ( int i=0, iz=child_objects.size; i<iz; i++ ){
				var child = child_objects.buffer[i];
				if ( child.CUI( elapsed_frame ) == true ){
					child.CA();
				}else{
					child.ReleasePools();
					zenderiaFXObject.ReleasePool( ref child );
					child_objects.RemoveAt( i );
					i--;iz--;
				}
			}
		}

		/// <summary>
		/// For each template slot, an instance is created once the particle's life ratio reaches
		/// param.start, then given the particle's transform and updated. With elapsed_frame of 0
		/// the existing children are only redrawn through CA.
		/// </summary>
		protected static void P2ChildObject_Script_Proc( ref P2ChildObject_Script_ChildProcInfo info, zenderiaFXObjectBase[] child_objects, float ratio ){
			info.child_objects = child_objects;
			info.ratio = ratio;

			if ( info.elapsed_frame > 0.0f ){

				for ( int i=0, iz=info.child_objects.Length; i<iz; i++ ){
					var work = info.child_objects[i];

					if ( work == null ){
						var child = info.child_samples[i];
						var childwork = child.m_p2child_work;
						var param = childwork.param;

						// Example: start 0.3 means no instance exists until the first call whose
						// ratio is at least 0.3; a null slot keeps retrying each call until CI
						// returns an object.
						if ( param.start <= info.ratio ){
							work = child.CI( info.life );
							if ( work != null ){
								// A child with a positive frame limit is handed to the root right
								// away and runs from there; INVALID marks the slot as used so it
								// is never filled again.
								if ( param.frame <= 0.0f ){
									info.child_objects[ i ] = work;
								}else{
									childwork.root.m_child_objs.Add( (zenderiaFXObject)work );
									info.child_objects[i] = zenderiaFXObjectBase.INVALID;
								}
							}
						}
					}

					if ( work != null && work != zenderiaFXObjectBase.INVALID ){
						var child = (zenderiaFXObject)work;
						var plug = child.m_p2child_plug;
						var childwork = child.m_p2child_work;
						var flags = childwork.param.flags;

						// パーティクルのステータスに適用させる設定.
						if ( (flags&(uint)zenderiaFXParticle2ChildParam.FLAG.EXTEND_ALPHA) != 0 ){
							plug.color.a = info.color.a;
						}
						if ( (flags&(uint)zenderiaFXParticle2ChildParam.FLAG.EXTEND_COLOR) != 0 ){
							plug.color.r = info.color.r;
							plug.color.g = info.color.g;
							plug.color.b = info.color.b;
						}
						if ( (flags&(uint)zenderiaFXParticle2ChildParam.FLAG.EXTEND_ROT) != 0 ){
							if ( childwork.is_rot_identity ){
								plug.rot = info.rot;
							}else{
								plug.rot = info.rot * childwork.rot;
							}
						}else if ( childwork.is_rot_identity == false ){
							plug.rot = childwork.rot;
						}
						if ( (flags&(uint)zenderiaFXParticle2ChildParam.FLAG.EXTEND_SCALE) != 0 ){
							plug.scale = info.scale;
						}
						// Position always follows the particle. Rotation, scale and colour follow
						// it only when their EXTEND flag is set.
						plug.pos = info.pos;

						if ( info.child_objects[i] != zenderiaFXObjectBase.INVALID ){ // 子が親を経由して更新される場合は取消.

							if ( child.CUD( info.elapsed_frame ) == true ){
								// A child stops showing once the particle's ratio passes
								// param.end, but keeps being updated.
								plug.enable = info.ratio <= childwork.param.end;

								child.CA();
							}else{
								// A child whose update reports false moves to the root's list and
								// its slot is marked INVALID.
								childwork.root.m_child_objs.Add( (zenderiaFXObject)work );
								info.child_objects[ i ] = zenderiaFXObjectBase.INVALID;
							}
						}
					}
				}

			}else{
				for ( int i=0, iz=info.child_objects.Length; i<iz; i++ ){
					var child = info.child_objects[i];
					if ( child != null && child != zenderiaFXObjectBase.INVALID ){
						child.CA();
					}
				}
			}
		}
		/// <summary>
		/// Sets up a new instance from this template: it shares the template's child work and
		/// template list, gets a pooled plug whose end is the particle's life, and copies this
		/// template's material when it has none. Only local Init is run.
		/// </summary>
		public zenderiaFXObject P2ChildObject_Script_Instantiate_Init( zenderiaFXParticle2Base p, float ptcl_life ){
			if ( p == null ){ return null; }
			p.m_fx = m_p2child_work.root.m_fx;
			p.m_p2child_work = m_p2child_work;
			p.m_child_samples = m_child_samples;
			zenderiaTPool<zenderiaFXParticle2ChildPlug>.Get( ref p.m_p2child_plug );
			p.m_p2child_plug.end = ptcl_life;
			if ( p.m_mate == null ){
				p.m_mate = new Material(m_mate);
			}
			p.Init(); // ローカルな初期化のみ.
			return p;
		}

		/// <summary>
		/// Update for a child driven by its particle: counts frames with no limit and returns true.
		/// </summary>
		public override bool CUD( float elapsed_frame )
		{
			m_fx_cur_frame += elapsed_frame;
			Update( _camera, elapsed_frame );
			return true;
		}

		/// <summary>
		/// Update for a child on the root's list. Example: frame limit 10, current 9, elapsed 3
		/// makes current 12, so elapsed is cut to 1 and current set to 10. The next call disables
		/// the plug and returns false once no particles or children remain. With a limit of 0 or
		/// less, the first call already disables the plug.
		/// </summary>
		public override bool CUI( float elapsed_frame )
		{
			if ( m_fx_cur_frame < m_p2child_work.param.frame ){
				m_fx_cur_frame += elapsed_frame;
				if ( m_fx_cur_frame > m_p2child_work.param.frame ){
					elapsed_frame -= m_fx_cur_frame - m_p2child_work.param.frame; // 現在の経過フレームは親の設定寿命.
					m_fx_cur_frame = m_p2child_work.param.frame;
				}
			}else{
				m_p2child_plug.enable = false;
				if ( IsActive() == false ){
					return false;
				}
			}
			Update( _camera, elapsed_frame );
			return true;
		}

		///@brief サンプルの初期化を行う.
		protected void InitSamples(){
			InitSamples( m_child_samples, (int)GetMaxPtclNum() );
		}
		/// <summary>
		/// Buffer sizes multiply down the tree: with num 100 and a child template whose
		/// GetMaxPtclNum is 8, that template's own templates are sized for 800.
		/// </summary>
		protected void InitSamples( zenderiaList<zenderiaFXObject> samples, int num ){
			for ( int i=0, iz=samples.size; i<iz; i++ ){
				var child = samples[i];

				child.m_fx			= m_fx;
				child.CSI( num );

				var p2 = child as zenderiaFXParticle2Base;
				if ( p2 != null ){
					if ( p2.m_child_samples != null ){
						InitSamples( p2.m_child_samples, num * (int)p2.GetMaxPtclNum() );
					}
				}
			}
		}

		///@brief サンプルの更新を行う.
		protected void UpdateSamples(){
			UpdateSamples( m_child_samples );
		}
		/// <summary>
		/// Depth-first: each template is updated before its own templates.
		/// </summary>
		protected void UpdateSamples( zenderiaList<zenderiaFXObject> samples ){
			for ( int i=0,iz=samples.size; i<iz; i++ ){
				var child = samples[i];
				child.CSU();

				var p2 = child as zenderiaFXParticle2Base;
				if ( p2 != null ){
					if ( p2.m_child_samples != null ){
						UpdateSamples( p2.m_child_samples );
					}
				}
			}
		}

		///@brief サンプルの描画　- FX - 親子の関係を模倣.
		protected void DrawSamples(){
			DrawSamples( m_child_samples );
		}
		/// <summary>
		/// Follows parent and child draw order: children come after their parent unless the
		/// parent's GetDrawChildBeforeFlag is true.
		/// </summary>
		protected void DrawSamples( zenderiaList<zenderiaFXObject> samples ){
			for ( int i=0, iz=samples.size; i<iz; i++ ){
				var child = samples[i];
				child.m_fx = m_fx;

				var p2 = child as zenderiaFXParticle2Base;
				if ( p2 == null ){
					child.CSA();
				}else{
					if ( p2.m_child_samples == null ){
						child.CSA();
					}else{
						if ( p2.GetDrawChildBeforeFlag() == true ){
							DrawSamples( p2.m_child_samples );
							child.CSA();
						}else{
							child.CSA();
							DrawSamples( p2.m_child_samples );
						}
					}
				}
			}
		}

		/// <summary>
		/// m_child_pi of 0 means no quads were written this frame, so nothing is uploaded or drawn.
		/// Otherwise the arrays are copied into the mesh and drawn at the root's position.
		/// </summary>
		public override void CSA(){
			if ( m_child_pi == 0 ){ return; }

			SetLastUsePolyIdx( m_child_pi );

			m_mesh.colors = m_colors;
			m_mesh.vertices = m_verts;
			m_mesh.uv = m_uvs;

			if( m_enable_twocolor == true )
			{
				m_mate.SetColor( ms_propid_color, m_color2 * m_p2child_work.root.m_plug.real_color );
			}
			Graphics.DrawMesh(	m_mesh, m_p2child_work.root.m_plug.transform.position + m_fx.draw_view_shift,
                                Quaternion.identity, m_mate, m_fx.gameObject.layer, _camera );
			m_fx.draw_view_shift += m_fx.add_view_shift;
		}

		/// <summary>
		/// Returns true when the world scale differs from 1 on any axis; _pos, _vx and _vy are only
		/// zeroed for the caller to fill.
		/// </summary>
		public bool GetTRS( out Vector3 pos, out Quaternion rot, out Vector3 scale, out zenderiaMatrix3x3 mrot, out Vector3 _pos, out Vector3 _vx, out Vector3 _vy )
		{
			pos		= m_plug.transform.position;
			rot		= m_plug.transform.rotation;
			scale	= m_plug.transform.lossyScale;
			mrot	= new zenderiaMatrix3x3( ref rot );
			_pos = _vx = _vy = Vector3.zero;

			return	scale.x != 1.0f || scale.y != 1.0f || scale.z != 1.0f;
		}

		/// <summary>
		/// Child variant that takes the particle's own scale from the child plug; GetTRS_C below
		/// uses the root's world scale instead.
		/// </summary>
		public bool GetTRS_C_ExendScale( out Vector3 pos, out Vector3 draw_pos, out Quaternion rot, out Vector3 scale, out zenderiaMatrix3x3 mrot, out Vector3 _pos, out Vector3 _vx, out Vector3 _vy )
		{
			pos			= m_p2child_plug.pos;
			draw_pos	= m_p2child_work.root.m_plug.transform.position;
			rot			= m_p2child_plug.rot;
			scale		= m_p2child_plug.scale;
			mrot		= new zenderiaMatrix3x3( ref rot );
			_pos = _vx = _vy = Vector3.zero;

			return	scale.x != 1.0f || scale.y != 1.0f || scale.z != 1.0f;
		}

		public bool GetTRS_C( out Vector3 pos, out Vector3 draw_pos, out Quaternion rot, out Vector3 scale, out zenderiaMatrix3x3 mrot, out Vector3 _pos, out Vector3 _vx, out Vector3 _vy )
		{
			pos			= m_p2child_plug.pos;
			draw_pos	= m_p2child_work.root.m_plug.transform.position;
			rot		= m_p2child_plug.rot;
			scale	= m_p2child_work.root.m_plug.transform.lossyScale;
			mrot	= new zenderiaMatrix3x3( ref rot );
			_pos = _vx = _vy = Vector3.zero;

			return	scale.x != 1.0f || scale.y != 1.0f || scale.z != 1.0f;
		}

		/// <summary>
		/// vx and vy are half-extents. With vx (1,0,0) and vy (0,1,0), corners vi to vi+3 become
		/// (-1,-1), (1,-1), (-1,1), (1,1), the layout SetVtxUV expects.
		/// </summary>
		public void SetVtxPos( int vi, ref Vector3 pos, ref Vector3 vx, ref Vector3 vy )
		{
			Vector3 po;

			po.x = pos.x - vx.x - vy.x;
			po.y = pos.y - vx.y - vy.y;
			po.z = pos.z - vx.z - vy.z;
			m_verts[vi] = po;

			po.x = pos.x - vx.x + vy.x;
			po.y = pos.y - vx.y + vy.y;
			po.z = pos.z - vx.z + vy.z;
			m_verts[vi+2] = po;

			po.x = pos.x + vx.x + vy.x;
			po.y = pos.y + vx.y + vy.y;
			po.z = pos.z + vx.z + vy.z;
			m_verts[vi+3] = po;

			po.x = pos.x + vx.x - vy.x;
			po.y = pos.y + vx.y - vy.y;
			po.z = pos.z + vx.z - vy.z;
			m_verts[vi+1] = po;
		}

		/// <summary>
		/// Writes into the template's shared buffers. When vi reaches the template's m_max_poly_idx
		/// the mesh is extended, and the caller's uv and colour references are repointed to the
		/// template's current arrays. Vertices are read only after that step.
		/// </summary>
		public void SetVtxPos_C( int vi, ref Vector3 pos, ref Vector3 vx, ref Vector3 vy, ref Vector2[]_uvs, ref Color[] _colors )
		{
			var samp = m_p2child_work.sample;
			if ( vi >= samp.m_max_poly_idx ){
				samp.ExtendMesh();
				_uvs	= samp.m_uvs;
				_colors	= samp.m_colors;
			}

			Vector3[] _verts = m_p2child_work.sample.m_verts;

			Vector3 po;

			po.x = pos.x - vx.x - vy.x;
			po.y = pos.y - vx.y - vy.y;
			po.z = pos.z - vx.z - vy.z;
			_verts[vi] = po;

			po.x = pos.x - vx.x + vy.x;
			po.y = pos.y - vx.y + vy.y;
			po.z = pos.z - vx.z + vy.z;
			_verts[vi+2] = po;

			po.x = pos.x + vx.x + vy.x;
			po.y = pos.y + vx.y + vy.y;
			po.z = pos.z + vx.z + vy.z;
			_verts[vi+3] = po;

			po.x = pos.x + vx.x - vy.x;
			po.y = pos.y + vx.y - vy.y;
			po.z = pos.z + vx.z - vy.z;
			_verts[vi+1] = po;
		}

		/// <summary>
		/// Collapses the quad to a single point at the origin so it draws nothing.
		/// </summary>
		public void ClearVtx( int vi )
		{
			m_verts[ vi ]	= m_verts[ vi+1 ] = m_verts[ vi+2 ] = m_verts[ vi+3 ] = Vector3.zero;
		}

		public static void SetVtxColor( Color[] _colors, int vi, ref Color color )
		{
			_colors[ vi ] = _colors[ vi+1 ] = _colors[ vi+2 ] = _colors[ vi+3 ] = color;
		}

		/// <summary>
		/// Changes only alpha, keeping each vertex's RGB.
		/// </summary>
		public static void SetVtxAlpha( Color[] _colors, int vi, ref Color color )
		{
			float aa;
			aa = color.a;
			_colors[ vi ].a		= aa;
			_colors[ vi+1 ].a	= aa;
			_colors[ vi+2 ].a	= aa;
			_colors[ vi+3 ].a	= aa;
		}

		/// <summary>
		/// uv0 and uv1 are opposite corners: vi gets uv0, vi+3 gets uv1, vi+1 (uv1.x, uv0.y) and
		/// vi+2 (uv0.x, uv1.y).
		/// </summary>
		public static void SetVtxUV( Vector2[] _uvs, int vi, ref Vector2 uv0, ref Vector2 uv1 )
		{
			_uvs[vi]		= uv0;
			_uvs[vi+1].x	= uv1.x; _uvs[vi+1].y = uv0.y;
			_uvs[vi+2].x	= uv0.x; _uvs[vi+2].y = uv1.y;
			_uvs[vi+3]		= uv1;
		}

		/// <summary>
		/// Same four corners as SetVtxUV, each moved one slot around the quad: vi gets (uv0.x,
		/// uv1.y), vi+1 uv0, vi+2 uv1, vi+3 (uv1.x, uv0.y).
		/// </summary>
		public static void SetVtxUVRot90( Vector2[] _uvs, int vi, ref Vector2 uv0, ref Vector2 uv1 )
		{
			_uvs[vi+0].x = uv0.x; _uvs[vi+0].y = uv1.y;
			_uvs[vi+1]   = uv0;
			_uvs[vi+2]   = uv1;
			_uvs[vi+3].x = uv1.x; _uvs[vi+3].y = uv0.y;
		}

		public static void SetVtxUVRot180( Vector2[] _uvs, int vi, ref Vector2 uv0, ref Vector2 uv1 )
		{
			_uvs[vi]		= uv1;
			_uvs[vi+1].x	= uv0.x; _uvs[vi+1].y = uv1.y;
			_uvs[vi+2].x	= uv1.x; _uvs[vi+2].y = uv0.y;
			_uvs[vi+3]		= uv0;
		}

		public static void SetVtxUVRot270( Vector2[] _uvs, int vi, ref Vector2 uv0, ref Vector2 uv1 )
		{
			_uvs[vi+0].x = uv1.x; _uvs[vi+0].y = uv0.y;
			_uvs[vi+1]   = uv1;
			_uvs[vi+2]   = uv0;
			_uvs[vi+3].x = uv0.x; _uvs[vi+3].y = uv1.y;
		}

		/// <summary>
		/// Turns the UV corners about the rectangle's centre. At rad 0, tmp0 and tmp1 are both 1
		/// and the result equals SetVtxUV: vi is uv0, vi+1 is (uv1.x, uv0.y), vi+2 is (uv0.x,
		/// uv1.y), vi+3 is uv1.
		/// </summary>
		public static void SetVtxUVRot( Vector2[] _uvs, int vi, float rad, ref Vector2 uv0, ref Vector2 uv1 )
		{
			float sinv, cosv;
			zenderiaSinCos.Get( rad, out sinv, out cosv );
			float cx = ( uv0.x + uv1.x ) * 0.5f;
			float cy = ( uv0.y + uv1.y ) * 0.5f;
			float px = ( uv0.x - cx );
			float py = ( uv0.y - cy );

			float tmp0 = ( cosv-sinv );
			float tmp1 = ( sinv+cosv );

			float tx = tmp0 * px;
			float ty = tmp1 * py;
			float srx = tmp0 * py;
			float sry = tmp1 * px;

			_uvs[vi].x = tx + cx;
			_uvs[vi].y = ty + cy;

			_uvs[vi+1].x = -sry + cx;
			_uvs[vi+1].y = srx + cy;

			_uvs[vi+2].x = sry + cx;
			_uvs[vi+2].y = -srx + cy;

			_uvs[vi+3].x = -tx + cx;
			_uvs[vi+3].y = -ty + cy;
		}

		/// <summary>
		/// Same as the radian overload with the two factors given directly; _rx = _ry = 1 gives the
		/// unrotated layout.
		/// </summary>
		public static void SetVtxUVRot( Vector2[] _uvs, int vi, float _rx, float _ry, ref Vector2 uv0, ref Vector2 uv1 )
		{
			float cx = ( uv0.x + uv1.x ) * 0.5f;
			float cy = ( uv0.y + uv1.y ) * 0.5f;
			float px = ( uv0.x - cx );
			float py = ( uv0.y - cy );
			float tx = _rx * px;
			float ty = _ry * py;
			float srx = _rx * py;
			float sry = _ry * px;
			_uvs[vi].x = tx + cx;
			_uvs[vi].y = ty + cy;
			_uvs[vi+1].x = -sry + cx;
			_uvs[vi+1].y = srx + cy;
			_uvs[vi+2].x = sry + cx;
			_uvs[vi+2].y = -srx + cy;
			_uvs[vi+3].x = -tx + cx;
			_uvs[vi+3].y = -ty + cy;
		}

		public void Rot2Vec( out Vector3 vx, out Vector3 vy, ref Quaternion qrot ){
			zenderiaUtil.QuaternionRightUp( out vx, out vy, ref qrot );
		}
		/// <summary>
		/// Turns the given vx and vy through the matrix in place.
		/// </summary>
		public void Rot2Vec( ref Vector3 vx, ref Vector3 vy, ref zenderiaMatrix3x3 wrot ){
			wrot.GetRotate( out vx, ref vx );
			wrot.GetRotate( out vy, ref vy );
		}
		/// <summary>
		/// Combines the particle rotation with the camera rotation before taking the right and up
		/// axes, so the quad faces the camera.
		/// </summary>
		public void Rot2VecBB( out Vector3 vx, out Vector3 vy, ref Quaternion qrot )
		{
			zenderiaUtil.QuaternionMul( ref qrot, ref _cam_rot );
			zenderiaUtil.QuaternionRightUp( out vx, out vy, ref qrot );
		}
		/// <summary>
		/// Up comes from the particle rotation; right is at right angles to both up and the
		/// direction from the particle to the camera, so the quad turns only about its up axis to
		/// face the camera.
		/// </summary>
		public void Rot2VecBBY( out Vector3 vx, out Vector3 vy, ref Quaternion qrot, ref Vector3 pos )
		{
			zenderiaUtil.QuaternionUp( out vy, ref qrot );
			vx = zenderiaUtil.Normalize( Vector3.Cross( _cam_pos - pos, vy ) );
		}
	}
}

using UnityEngine;

namespace rhyme
{
	/// <summary>
	/// A ribbon along the recent positions of what it follows: its plug, or, as a particle child,
	/// the particle. Consecutive points make one quad each, widened across the direction to the
	/// camera, fading from the head to the end of a point's life.
	/// </summary>
	public class zenderiaFXTrail : zenderiaFXObject
	{
		public class zenderiaFXTrailPoint
		{
			public Vector3 pos;
			public float age;

			public void Clear()
			{
				pos = Vector3.zero;
				age = 0;
			}
		}

		public class zenderiaFXTrailParam
		{
			public float life;			//! 点の寿命（フレーム）
			public float width;
			public uint max_points;

			public void Clear()
			{
				life = 0;
				width = 0;
				max_points = 0;
			}
		}

		private zenderiaFXTrailParam m_param;
		//! 古い順（先頭が一番古い）
		private zenderiaList<zenderiaFXTrailPoint> m_points;
		//! 子として自身で数えるフレーム
		private float m_frame;

		public zenderiaFXTrail()
		{
		}

		public override void Clear()
		{
			base.Clear();
			m_param = null;
			m_points = null;
			m_frame = 0;
		}

		public void SetParam( zenderiaMemReader r, zenderiaFXParticle2ChildWork work )
		{
			m_p2child_work = work;
			SetResID( (int)r.popUInt() );
			zenderiaTPool<zenderiaFXTrailParam>.Get( ref m_param );
			m_param.life = r.popFloat();
			m_param.width = r.popFloat();
			m_param.max_points = r.popUInt();
		}

		private int GetQuadMax()
		{
			return ( m_param.max_points > 1 ) ? (int)m_param.max_points - 1 : 1;
		}

		private void ReleasePoints()
		{
			if( m_points != null )
			{
				for( int i = 0, e = m_points.size; i < e; i++ )
				{
					zenderiaFXTrailPoint point = m_points[i];
					point.Clear();
					zenderiaTPool<zenderiaFXTrailPoint>.Release( ref point );
				}
				m_points.Clear();
				zenderiaTPool<zenderiaList<zenderiaFXTrailPoint>>.Release( ref m_points );
			}
		}

		/// <summary>
		/// When time passes, every point ages and the ones past their life go; an emitting trail
		/// then adds a point at pos, dropping the oldest when max_points are there.
		/// </summary>
		private void Step( Vector3 pos, float elapsed_frame, bool emit )
		{
			if( elapsed_frame <= 0 )
			{
				return;
			}

			zenderiaTPool<zenderiaList<zenderiaFXTrailPoint>>.Get( ref m_points );
			for( int i = 0, e = m_points.size; i < e; i++ )
			{
				m_points[i].age += elapsed_frame;
			}
			while( m_points.size > 0 && ( m_points[0].age > m_param.life || ( emit && m_param.max_points > 0 && m_points.size >= m_param.max_points ) ) )
			{
				zenderiaFXTrailPoint point = m_points[0];
				m_points.RemoveAt( 0 );
				point.Clear();
				zenderiaTPool<zenderiaFXTrailPoint>.Release( ref point );
			}

			if( emit )
			{
				zenderiaFXTrailPoint point = zenderiaTPool<zenderiaFXTrailPoint>.Get();
				point.pos = pos;
				point.age = 0;
				m_points.Add( point );
			}
		}

		/// <summary>
		/// Writes the quads into dst's buffers from vertex vi on, relative to origin, growing dst when
		/// it is full; gives the vertex index after the last quad.
		/// </summary>
		private int WriteRibbon( zenderiaFXObject dst, int vi, Vector3 origin, Color owner_color )
		{
			if( m_points == null )
			{
				return vi;
			}

			int n = m_points.size;
			float half_width = m_param.width * 0.5f;
			float inv_life = ( m_param.life > 0 ) ? 1.0f / m_param.life : 0;
			float du = ( n > 1 ) ? 1.0f / ( n - 1 ) : 0;
			for( int i = 0; i + 1 < n; i++ )
			{
				if( vi >= dst.m_max_poly_idx )
				{
					dst.ExtendMesh();
				}

				zenderiaFXTrailPoint p0 = m_points[i];
				zenderiaFXTrailPoint p1 = m_points[i + 1];
				Vector3 to_cam = _cam_pos - ( p0.pos + p1.pos ) * 0.5f;
				Vector3 side = zenderiaUtil.Normalize( Vector3.Cross( p1.pos - p0.pos, to_cam ) ) * half_width;
				Vector3 q0 = p0.pos - origin;
				Vector3 q1 = p1.pos - origin;

				// Corners in zenderiaFXParticle2Base.SetVtxPos's order: u runs along, v across.
				dst.m_verts[vi] = q0 - side;
				dst.m_verts[vi + 1] = q1 - side;
				dst.m_verts[vi + 2] = q0 + side;
				dst.m_verts[vi + 3] = q1 + side;

				float u0 = i * du;
				float u1 = ( i + 1 ) * du;
				dst.m_uvs[vi] = new Vector2( u0, 0 );
				dst.m_uvs[vi + 1] = new Vector2( u1, 0 );
				dst.m_uvs[vi + 2] = new Vector2( u0, 1 );
				dst.m_uvs[vi + 3] = new Vector2( u1, 1 );

				Color c0 = owner_color;
				Color c1 = owner_color;
				c0.a *= Fade( p0.age * inv_life );
				c1.a *= Fade( p1.age * inv_life );
				dst.m_colors[vi] = dst.m_colors[vi + 2] = c0;
				dst.m_colors[vi + 1] = dst.m_colors[vi + 3] = c1;

				vi += 4;
			}
			return vi;
		}

		private static float Fade( float age_ratio )
		{
			return ( age_ratio >= 1 ) ? 0 : 1 - age_ratio;
		}

		// ---- on a plug

		public override void Init()
		{
			InitMaterial();
			CreateMesh( GetQuadMax(), Color.white, ms_full_uvs );
			ReleasePoints();
		}

		public override void Update( Camera camera, float elapsed_frame )
		{
			Vector3 pos = m_plug.transform.position;
			Step( pos, elapsed_frame, m_plug.IsEnable( m_fx.GetCurFrame() ) && CanEmit() );
			SetLastUsePolyIdx( WriteRibbon( this, 0, pos, m_plug.real_color ) );
		}

		public override void Draw( Camera camera )
		{
			if( m_last_use_poly_idx == 0 )
			{
				return;
			}

			// The ribbon fades every frame, so its colours always go up.
			m_mesh.vertices = m_verts;
			m_mesh.uv = m_uvs;
			m_update_color = true;
			base.Draw( camera );
			Graphics.DrawMesh( m_mesh, m_plug.transform.position + m_fx.draw_view_shift, Quaternion.identity, m_mate, m_fx.gameObject.layer, camera );
			m_fx.draw_view_shift += m_fx.add_view_shift;
		}

		public override bool IsActive()
		{
			return m_points != null && m_points.size > 0;
		}

		// ---- as a particle child

		//! サンプル：num本分のメッシュを作る
		public override void CSI( int num )
		{
			InitMaterial();
			CreateMesh( GetQuadMax() * ( ( num > 0 ) ? num : 1 ), Color.white, ms_full_uvs );
		}

		//! 粒子ごとのインスタンス：パラメータとワークはサンプルと共有
		public override zenderiaFXObject CI( float ptcl_life )
		{
			zenderiaFXTrail obj = zenderiaTPool<zenderiaFXTrail>.Get();
			obj.m_fx = m_p2child_work.root.m_fx;
			obj.m_p2child_work = m_p2child_work;
			obj.m_param = m_param;
			obj.m_frame = 0;
			zenderiaTPool<zenderiaFXParticle2ChildPlug>.Get( ref obj.m_p2child_plug );
			obj.m_p2child_plug.end = ptcl_life;
			return obj;
		}

		public override bool CUD( float elapsed_frame )
		{
			Step( m_p2child_plug.pos, elapsed_frame, CanEmit() );
			return true;
		}

		/// <summary>
		/// Counts its own frames up to the child param's frame, then stops emitting and reports false
		/// once no point is left.
		/// </summary>
		public override bool CUI( float elapsed_frame )
		{
			float frame = m_p2child_work.param.frame;
			if( m_frame < frame )
			{
				m_frame += elapsed_frame;
				if( m_frame > frame )
				{
					elapsed_frame -= m_frame - frame;
					m_frame = frame;
				}
			}
			else
			{
				m_p2child_plug.enable = false;
				if( IsActive() == false )
				{
					return false;
				}
			}
			Step( m_p2child_plug.pos, elapsed_frame, CanEmit() );
			return true;
		}

		//! サンプルの共有バッファへ書き込む
		public override void CA()
		{
			zenderiaFXObject sample = m_p2child_work.sample;
			sample.m_child_pi = WriteRibbon( sample, sample.m_child_pi, m_p2child_work.root.m_plug.transform.position, m_p2child_plug.color );
		}

		//! サンプル：共有メッシュをルートの位置に描く
		public override void CSA()
		{
			if( m_child_pi == 0 )
			{
				return;
			}

			SetLastUsePolyIdx( m_child_pi );
			m_mesh.colors = m_colors;
			m_mesh.vertices = m_verts;
			m_mesh.uv = m_uvs;
			Graphics.DrawMesh( m_mesh, m_p2child_work.root.m_plug.transform.position + m_fx.draw_view_shift, Quaternion.identity, m_mate, m_fx.gameObject.layer, _camera );
			m_fx.draw_view_shift += m_fx.add_view_shift;
		}

		/// <summary>
		/// The param goes back only from the trail that read it, not from an instance made by CI.
		/// </summary>
		public override void ReleasePools()
		{
			ReleasePoints();
			if( m_p2child_plug == null && m_param != null )
			{
				m_param.Clear();
				zenderiaTPool<zenderiaFXTrailParam>.Release( ref m_param );
			}
			base.ReleasePools();
		}
	}
}

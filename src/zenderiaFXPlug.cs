using UnityEngine;

namespace rhyme
{
	/// <summary>
	/// One node of an effect's plug tree. It lives between its start and end frame (or from its
	/// start on when it loops), owns a GameObject under its parent's transform, and carries works,
	/// objects, triggers and child plugs.
	/// </summary>
	public class zenderiaFXPlug
	{
		public float start { get; private set; }
		public float end { get; private set; }
		public Transform transform = null;
		//! 色（ワークが書き込む）
		public Color color = Color.white;
		//! 親の色を掛けた実際の色
		public Color real_color = Color.white;
		//! real_colorが変わったフレームだけtrue
		public bool update_color = false;

		private bool m_loop = false;
		private int m_work_id = 0;
		private bool m_color_done = false;
		private zenderiaFX m_fx = null;
		private zenderiaFXPlug m_parent = null;
		private GameObject m_game_object = null;
		private zenderiaList<zenderiaFXWork> m_works = null;
		private zenderiaList<zenderiaFXObject> m_objects = null;
		private zenderiaList<zenderiaFXTrigger> m_triggers = null;
		private zenderiaList<zenderiaFXPlug> m_plugs = null;

		public zenderiaFXPlug()
		{
		}

		public zenderiaXorShift rand
		{
			get { return m_fx.GetRand(); }
		}

		/// <summary>
		/// Takes the lists over; any of them may be null.
		/// </summary>
		public void SetParam( float start_frame, float end_frame, bool loop, int work_id, zenderiaList<zenderiaFXWork> works, zenderiaList<zenderiaFXObject> objects, zenderiaList<zenderiaFXTrigger> triggers, zenderiaList<zenderiaFXPlug> plugs )
		{
			start = start_frame;
			end = end_frame;
			m_loop = loop;
			m_work_id = work_id;
			m_works = works;
			m_objects = objects;
			m_triggers = triggers;
			m_plugs = plugs;
		}

		public zenderiaFX GetFx()
		{
			return m_fx;
		}

		public bool IsLoop()
		{
			return m_loop;
		}

		public bool IsEnable( float frame )
		{
			return frame >= start && ( m_loop || frame <= end );
		}

		public void SetWorkRot( ref Quaternion q )
		{
			transform.localRotation = q;
		}

		/// <summary>
		/// A second Init (reset, resource load) reuses the GameObject made by the first.
		/// </summary>
		public void Init( zenderiaFX fx, zenderiaFXPlug parent, Transform parent_transform )
		{
			m_fx = fx;
			m_parent = parent;

			if( m_game_object == null )
			{
				m_game_object = new GameObject();
				m_game_object.name = "plug";
				m_game_object.layer = fx.gameObject.layer;
				transform = m_game_object.transform;
				transform.parent = parent_transform;
			}

			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
			color = Color.white;
			m_color_done = false;

			if( m_works != null )
			{
				for( int i = 0, e = m_works.size; i < e; i++ )
				{
					m_works[i].Init( this );
				}
				for( int i = 0, e = m_works.size; i < e; i++ )
				{
					m_works[i].InitDown( this );
				}
			}

			if( m_objects != null )
			{
				for( int i = 0, e = m_objects.size; i < e; i++ )
				{
					m_objects[i].Init( fx, this );
				}
			}

			if( m_triggers != null )
			{
				for( int i = 0, e = m_triggers.size; i < e; i++ )
				{
					m_triggers[i].Init( this );
				}
			}

			if( m_plugs != null )
			{
				for( int i = 0, e = m_plugs.size; i < e; i++ )
				{
					m_plugs[i].Init( fx, this, transform );
				}
			}
		}

		/// <summary>
		/// (frame - start) / (end - start); a looping plug past its end wraps it into 0..1.
		/// </summary>
		private float GetRatio( float frame )
		{
			float span = end - start;
			if( span <= 0 )
			{
				return ( frame < start ) ? -1 : 1;
			}

			float ratio = ( frame - start ) / span;
			if( m_loop && ratio > 1 )
			{
				ratio -= (int)ratio;
			}
			return ratio;
		}

		public void Update( Camera camera, float elapsed_frame )
		{
			float frame = m_fx.GetCurFrame();
			float ratio = GetRatio( frame );

			if( m_works != null && IsEnable( frame ) )
			{
				float work_ratio = ( ratio < 0 ) ? 0 : ( ratio > 1 ) ? 1 : ratio;
				for( int i = 0, e = m_works.size; i < e; i++ )
				{
					m_works[i].Update( this, work_ratio );
				}
			}

			// A trigger also hears about the frames before start; it skips a negative ratio itself.
			if( m_triggers != null )
			{
				for( int i = 0, e = m_triggers.size; i < e; i++ )
				{
					m_triggers[i].Update( this, ratio );
				}
			}

			Color new_color;
			if( m_parent != null )
			{
				new_color = color * m_parent.real_color;
			}
			else
			{
				new_color = color * m_fx.BaseColor * zenderiaFXManager.MasterColor;
			}
			update_color = ! m_color_done || new_color.r != real_color.r || new_color.g != real_color.g || new_color.b != real_color.b || new_color.a != real_color.a;
			real_color = new_color;
			m_color_done = true;

			if( m_objects != null )
			{
				bool visible = ! m_fx.IsCull() && m_fx.InvisibleFlags == 0 && zenderiaFXManager.MasterInvisibleFlags == 0;
				for( int i = 0, e = m_objects.size; i < e; i++ )
				{
					// Objects keep updating after the plug's end, so particles can live out their life.
					m_objects[i].Update( camera, elapsed_frame );
					if( visible )
					{
						m_objects[i].Draw( camera );
					}
				}
			}

			if( m_plugs != null )
			{
				for( int i = 0, e = m_plugs.size; i < e; i++ )
				{
					m_plugs[i].Update( camera, elapsed_frame );
				}
			}
		}

		/// <summary>
		/// Called after the effect's frame has folded back into its loop.
		/// </summary>
		public void OnLooped()
		{
			if( m_triggers != null )
			{
				float ratio = GetRatio( m_fx.GetCurFrame() );
				for( int i = 0, e = m_triggers.size; i < e; i++ )
				{
					m_triggers[i].OnLooped( ratio );
				}
			}

			if( m_objects != null )
			{
				for( int i = 0, e = m_objects.size; i < e; i++ )
				{
					m_objects[i].OnLooped();
				}
			}

			if( m_plugs != null )
			{
				for( int i = 0, e = m_plugs.size; i < e; i++ )
				{
					m_plugs[i].OnLooped();
				}
			}
		}

		public void SetRenderQueue( int render_queue )
		{
			if( m_objects != null )
			{
				for( int i = 0, e = m_objects.size; i < e; i++ )
				{
					m_objects[i].SetRenderQueue( render_queue );
				}
			}

			if( m_plugs != null )
			{
				for( int i = 0, e = m_plugs.size; i < e; i++ )
				{
					m_plugs[i].SetRenderQueue( render_queue );
				}
			}
		}

		public bool IsActive()
		{
			if( m_objects != null )
			{
				for( int i = 0, e = m_objects.size; i < e; i++ )
				{
					if( m_objects[i].IsActive() )
					{
						return true;
					}
				}
			}

			if( m_plugs != null )
			{
				for( int i = 0, e = m_plugs.size; i < e; i++ )
				{
					if( m_plugs[i].IsActive() )
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Gives everything the plug holds back to its pool; the plug itself is cleared and pooled by
		/// its owner.
		/// </summary>
		public void OnDestroy()
		{
			if( m_objects != null )
			{
				for( int i = 0, e = m_objects.size; i < e; i++ )
				{
					m_objects[i].OnDestroy();
					zenderiaFXObject.ReleasePool( ref m_objects.buffer[i] );
				}
				m_objects.Clear();
				zenderiaTPool<zenderiaList<zenderiaFXObject>>.Release( ref m_objects );
			}

			if( m_works != null )
			{
				for( int i = 0, e = m_works.size; i < e; i++ )
				{
					zenderiaFXWork.ReleasePool( ref m_works.buffer[i] );
				}
				m_works.Clear();
				zenderiaTPool<zenderiaList<zenderiaFXWork>>.Release( ref m_works );
			}

			if( m_triggers != null )
			{
				for( int i = 0, e = m_triggers.size; i < e; i++ )
				{
					zenderiaFXTrigger.ReleasePool( ref m_triggers.buffer[i] );
				}
				m_triggers.Clear();
				zenderiaTPool<zenderiaList<zenderiaFXTrigger>>.Release( ref m_triggers );
			}

			ReleasePool( ref m_plugs );

			if( m_game_object != null )
			{
				Object.Destroy( m_game_object );
			}
		}

		/// <summary>
		/// Each plug of the list is torn down, cleared and pooled, then the list itself.
		/// </summary>
		public static void ReleasePool( ref zenderiaList<zenderiaFXPlug> plugs )
		{
			if( plugs != null )
			{
				for( int i = 0, e = plugs.size; i < e; i++ )
				{
					plugs[i].OnDestroy();
					plugs[i].Clear();
					zenderiaTPool<zenderiaFXPlug>.Release( ref plugs.buffer[i] );
				}
				plugs.Clear();
				zenderiaTPool<zenderiaList<zenderiaFXPlug>>.Release( ref plugs );
			}
		}

		public void Clear()
		{
			start = 0;
			end = 0;
			transform = null;
			color = Color.white;
			real_color = Color.white;
			update_color = false;
			m_loop = false;
			m_work_id = 0;
			m_color_done = false;
			m_fx = null;
			m_parent = null;
			m_game_object = null;
			m_works = null;
			m_objects = null;
			m_triggers = null;
			m_plugs = null;
		}
	}
}

/*
 * Drives a frame-based visual effect on a Unity object. Each LateUpdate it can pin the object's
 * position, rotation or scale against its parent, turn elapsed seconds into frames, and advance,
 * clamp or wrap the current frame. It then hands the frame step to its plugs once for each chosen
 * camera. Start does the setup: it picks binary or script init through the overridable IB and IS,
 * applies pairwise shader and texture name replacements, and then either initializes the plugs at
 * once or waits for an outside resource loader to call ResourceLoadComplete. Static manager
 * delegates can veto destruction, observe init and destroy, and load resources, and the frustum
 * planes are cached statically and shared by every instance.
 */
using UnityEngine;

namespace rhyme
{
	public abstract class zenderiaFX : MonoBehaviour
	{
		// PUBLIC MEMBERS

		public int StopFlags = 0;
		public int InvisibleFlags = 0;
		/// <summary>
		/// Start delay in scaled seconds, counted down before the 60x frame conversion; updates
		/// return early until it reaches 0.
		/// </summary>
		public float Wait = 0;
		public bool AutoDelete = false;
		/// <summary>
		/// When set, a looping effect stops wrapping and runs to m_end_frame like a non-looping
		/// one.
		/// </summary>
		public bool LoopEnd = false;
		/// <summary>
		/// ViewShift and DrawPrioViewShift are distances along the camera direction, turned into
		/// draw_view_shift and add_view_shift by UpdatePlugs for each camera.
		/// </summary>
		public float ViewShift = 0;
		public float DrawPrioViewShift = -0.0001f;
		public bool UseRealTime = false;
		public bool CameraCulling = true;
		/// <summary>
		/// Cameras to update against; when null or empty, the manager's MasterCameras and then a
		/// single fallback camera are used instead.
		/// </summary>
		public Camera[] Cameras = null;
		/// <summary>
		/// Flat pairs of object name followed by new name, read two at a time by ReplaceResNames.
		/// </summary>
		public string[] ReplaceShaderNames = null;
		public string[] ReplaceTextureNames = null;
		/// <summary>
		/// Checked at the top of each UpdateFx; setting it restarts the effect from frame 0 and
		/// re-initializes the plugs.
		/// </summary>
		public bool Reset = false;
		public Color BaseColor = new Color( 1, 1, 1, 1 );
		public float PlayRate = 1;
		/// <summary>
		/// Render queue override: any value above -1 wins over m_render_queue in GetRenderQueue,
		/// and SetRenderQueue puts it back to -1.
		/// </summary>
		public int ChangeRenderQueue = -1;
		/// <summary>
		/// When both this and BinaryData are empty, InitFx fills in a default path built from
		/// GetName before calling IB.
		/// </summary>
		public string BinaryName = "";
		public TextAsset BinaryData = null;
		[HideInInspector] public Vector3 add_view_shift = Vector3.zero;
		[HideInInspector] public Vector3 draw_view_shift = Vector3.zero;

		// PROTECTED MEMBERS

		protected bool m_check_binary = false;
		protected bool m_script = false;
		/// <summary>
		/// Frame counters are in frame units (seconds x 60 x play rates); m_cur_frame is clamped to
		/// m_end_frame when not looping, or wrapped between m_loop_top_frame and m_loop_last_frame
		/// when looping.
		/// </summary>
		protected float m_end_frame = 0;
		protected float m_cur_frame = 0;
		protected float m_loop_top_frame = 0;
		protected float m_loop_last_frame = 0;
		protected bool m_loop = false;
		/// <summary>
		/// When set, reaching m_end_frame marks the effect ended only once no plug reports
		/// IsActive.
		/// </summary>
		protected bool m_plug_end_wait = false;
		protected bool m_play_end = false;
		/// <summary>
		/// Cull sphere centre, as an offset from the effect position, and its radius; UpdatePlugs
		/// scales both by the average lossy scale.
		/// </summary>
		protected Vector3 m_cull_pos = Vector3.zero;
		protected float m_cull_radius = 0;
		protected bool m_cull = false;
		/// <summary>
		/// Taken from the pool in Awake and returned, after Reset, in OnDestroy.
		/// </summary>
		protected zenderiaXorShift m_rand = null;
		protected zenderiaList<zenderiaFXPlug> m_plugs = null;
		/// <summary>
		/// List this effect was added to through AddList, kept so RemoveList and OnDestroy can take
		/// it out again.
		/// </summary>
		protected zenderiaList<zenderiaFX> m_fx_list = null;
		/// <summary>
		/// Captured by UpdateExtendInfo and used by LateUpdate to hold the transform parts that do
		/// not follow the parent.
		/// </summary>
		protected Vector3 m_init_pos = Vector3.zero;
		protected Quaternion m_init_rot = new Quaternion( 0, 0, 0, 0 );
		protected Vector3 m_init_scale = Vector3.zero;
		protected int m_render_queue = -1;
		/// <summary>
		/// True until the values are captured; LateUpdate skips all pinning while it stays true,
		/// which is the case while there is no parent.
		/// </summary>
		protected bool m_update_extend_info = true;
		/// <summary>
		/// Whether position, rotation and scale follow the parent; each false flag makes LateUpdate
		/// pin that part against the captured values.
		/// </summary>
		protected bool m_extend_pos = true;
		protected bool m_extend_rot = true;
		protected bool m_extend_scale = true;

		// PROPERTIES

		public Transform _transform{ get; private set; }

		// DELEGATES

		public delegate void CallbackFunction( zenderiaFX fx );
		/// <summary>
		/// Static hooks shared by every effect, called from the matching Unity callbacks and from
		/// OnEditorUpdate when set.
		/// </summary>
		public static CallbackFunction OnDrawGizmosDelegate = null;
		public static CallbackFunction OnEnableDelegate = null;
		public static CallbackFunction OnDisableDelegate = null;
		public static CallbackFunction OnEditorUpdateDelegate = null;

		public ResourceLoadWork GetResourceLoadWork()
		{
			return m_res_load_work;
		}

		public bool IsLoading()
		{
			// True from the moment InitFx hands work to the manager's ResourceLoadDelegate until
			// ResourceLoadComplete or OnDestroy; LateUpdate does nothing during that time.
			return ( m_res_load_work != null );
		}

		/// <summary>
		/// Called by the loader once resources are ready: it finishes the plug setup InitFx put off
		/// and unlinks the work object in both directions. Calls with no pending work are ignored.
		/// </summary>
		public void ResourceLoadComplete()
		{
			if( m_res_load_work != null )
			{
				InitPlugs();

				m_res_load_work.fx = null;
				m_res_load_work = null;
			}
		}

		public virtual zenderiaList<string> GetObjectNameList()
		{
			return null;
		}

		public virtual zenderiaList<string> GetShaderNameList()
		{
			return null;
		}

		public virtual zenderiaList<string> GetTextureNameList()
		{
			return null;
		}

		public virtual zenderiaList<zenderiaFXSoundInfo> GetSoundInfoList()
		{
			return null;
		}

		public bool IsScript()
		{
			return m_script;
		}

		public virtual uint GetStamp()
		{
			return 0;
		}

		public virtual string GetName()
		{
			return string.Empty;
		}

		public bool IsEnd()
		{
			return m_play_end;
		}

		public float GetEndFrame()
		{
			return m_end_frame;
		}

		public float GetCurFrame()
		{
			return m_cur_frame;
		}

		public bool IsLoop()
		{
			return m_loop;
		}

		public float GetLoopTopFrame()
		{
			return m_loop_top_frame;
		}

		public float GetLoopLastFrame()
		{
			return m_loop_last_frame;
		}

		public bool IsCull()
		{
			return m_cull;
		}

		public zenderiaXorShift GetRand()
		{
			return m_rand;
		}

		public zenderiaFXPlug[] GetPlugs()
		{
			if( m_plugs == null )
			{
				return null;
			}

			return m_plugs.buffer;
		}

		public void DestroyImmediate()
		{
			Object.DestroyImmediate( gameObject );
		}

		/// <summary>
		/// The manager's QueryDestroyFxDelegate, when set, can veto the destroy by returning false;
		/// otherwise the game object is destroyed at once.
		/// </summary>
		public void Destroy()
		{
			if( zenderiaFXManager.QueryDestroyFxDelegate != null )
			{
				if( ! zenderiaFXManager.QueryDestroyFxDelegate( this ) )
				{
					return;
				}
			}

			DestroyImmediate();
		}

		/// <summary>
		/// Restarts playback: clears the end and Reset flags, asks the next LateUpdate to
		/// re-capture parent-relative info when a parent exists, and re-initializes the plugs
		/// before rewinding to frame 0.
		/// </summary>
		public void ResetImmediate()
		{
			Reset = false;
			LoopEnd = false;
			m_play_end = false;
			m_update_extend_info = true;
			InitPlugs();
			m_cur_frame = 0;
		}

		/// <summary>
		/// Leaves any previous list first, so this method keeps the effect in at most one list; a
		/// null list just detaches it.
		/// </summary>
		public void AddList( zenderiaList<zenderiaFX> list )
		{
			RemoveList();
			m_fx_list = list;

			if( list != null )
			{
				list.Add( this );
			}
		}

		public void RemoveList()
		{
			if( m_fx_list != null )
			{
				m_fx_list.Remove( this );
				m_fx_list = null;
			}
		}

		/// <summary>
		/// Example: with ChangeRenderQueue 3000 and m_render_queue 2500 it returns 3000; with
		/// ChangeRenderQueue -1 it returns 2500.
		/// </summary>
		public int GetRenderQueue()
		{
			if( ChangeRenderQueue > -1 )
			{
				return ChangeRenderQueue;
			}
			else
			{
				return m_render_queue;
			}
		}

		/// <summary>
		/// Acts only when plugs exist and the value changes. It drops any ChangeRenderQueue
		/// override, so GetRenderQueue reports the new value, and then pushes that value to each
		/// plug.
		/// </summary>
		public void SetRenderQueue( int render_queue )
		{
			if( m_plugs != null )
			{
				if( m_render_queue != render_queue )
				{
					ChangeRenderQueue = -1;
					m_render_queue = render_queue;

					for( int i = 0, e = m_plugs.size; i < e; i++ )
					{
						m_plugs[i].SetRenderQueue( render_queue );
					}
				}
			}
		}

		/// <summary>
		/// Captures the transform state that LateUpdate restores. Callers check for a parent first,
		/// because the parent's transform is read when m_extend_pos is set. Example with
		/// m_extend_rot off and m_extend_scale on: a parent at the origin with lossy scale 2 and
		/// the effect at (4,0,0) give m_init_pos (2,0,0), and LateUpdate multiplies back to
		/// (4,0,0).
		/// </summary>
		public void UpdateExtendInfo()
		{
			if( m_extend_pos )
			{
				// m_init_pos is stored as an offset from the parent when m_extend_pos is set, and
				// as a world position otherwise. LateUpdate relies on this split. With m_extend_rot,
				// LateUpdate turns the offset by the parent's rotation, so it is kept in the parent's
				// axes; with only m_extend_scale, it scales it by the parent's scale, so that is
				// taken out.
				Transform parent_transform = transform.parent.transform;
				m_init_pos = _transform.position - parent_transform.position;

				if( m_extend_rot )
				{
					m_init_pos = Quaternion.Inverse( parent_transform.rotation ) * m_init_pos;
				}
				else if( m_extend_scale )
				{
					// A zero axis is left undivided, so there is no division by zero; LateUpdate
					// later multiplies by that same zero.
					Vector3 scale = parent_transform.lossyScale;
					m_init_pos.x = ( scale.x != 0 ) ? m_init_pos.x / scale.x : m_init_pos.x;
					m_init_pos.y = ( scale.y != 0 ) ? m_init_pos.y / scale.y : m_init_pos.y;
					m_init_pos.z = ( scale.z != 0 ) ? m_init_pos.z / scale.z : m_init_pos.z;
				}
			}
			else
			{
				m_init_pos = _transform.position;
			}

			// When rotation does not follow, identity is stored, so LateUpdate pins the world
			// rotation to identity rather than to the rotation seen at capture time.
			if( m_extend_rot )
			{
				m_init_rot = _transform.rotation;
			}
			else
			{
				m_init_rot = Quaternion.identity;
			}

			// The local scale at capture is the size that LateUpdate keeps in world terms when
			// m_extend_scale is off.
			m_init_scale = _transform.localScale;
			m_update_extend_info = false;
		}

		public void SetShaderName( string object_name, string new_shader_name )
		{
			SetResName( GetObjectNameList(), GetShaderNameList(), object_name, new_shader_name );
		}

		public void SetTextureName( string object_name, string new_texture_name )
		{
			SetResName( GetObjectNameList(), GetTextureNameList(), object_name, new_texture_name );
		}

		/// <summary>
		/// Object names and resource names are parallel lists matched by index. Every index whose
		/// object name matches is rewritten, and a null list on either side makes the call do
		/// nothing.
		/// </summary>
		private void SetResName( zenderiaList<string> object_names, zenderiaList<string> res_names, string object_name, string new_res_name )
		{
			if( object_names == null )
			{
				return;
			}

			if( res_names == null )
			{
				return;
			}

			for( int i = 0, e = object_names.size; i < e; i++ )
			{
				if( object_names[i].Equals( object_name ) )
				{
					res_names.buffer[i] = new_res_name;
				}
			}
		}

		/// <summary>
		/// True while any plug reports active; used to hold back the end of playback when
		/// m_plug_end_wait is set.
		/// </summary>
		private bool IsActive()
		{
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
		/// Each plug is initialized with this effect and its transform. This runs at first init,
		/// after a reset, and when put-off resource loading completes.
		/// </summary>
		private void InitPlugs()
		{
			if( m_plugs != null )
			{
				for( int i = 0, e = m_plugs.size; i < e; i++ )
				{
					m_plugs[i].Init( this, null, _transform );
				}
			}
		}

		/// <summary>
		/// Per-camera update: works out the cull flag and the two view shifts for this camera, then
		/// updates every plug with the frame step while the camera info is published through
		/// zenderiaFXObject.
		/// </summary>
		protected void UpdatePlugs( Camera camera, float elapsed_frame )
		{
			if( m_plugs != null )
			{
				Vector3 pos = _transform.position;
				m_cull = false;

				if( CameraCulling )
				{
					// カリング
					float cull_radius = -m_cull_radius;
					Vector3 lossy_scale = _transform.lossyScale;
					float average_scale;

					if( lossy_scale.x != 1 || lossy_scale.y != 1 || lossy_scale.z != 1 )
					{
						average_scale = ( lossy_scale.x + lossy_scale.y + lossy_scale.z ) * 0.33333333f;
						cull_radius *= average_scale;
					}
					else
					{
						average_scale = 1;
					}

					Vector3 cull_pos;

					// A zero offset means the effect position itself is the centre.
					if( m_cull_pos.x != 0 || m_cull_pos.y != 0 || m_cull_pos.z != 0 )
					{
						cull_pos = m_cull_pos;

						if( average_scale != 1 )
						{
							cull_pos *= average_scale;
						}
					
						cull_pos += pos;
					}
					else
					{
						cull_pos = pos;
					}

					// The plane cache is static and shared by all effects, so the planes are
					// rebuilt only when the camera or the frame differs from the last build.
					if( _cull_camera != camera || _cull_frame != Time.frameCount || _cull_planes == null )
					{
						_cull_camera = camera;
						_cull_frame = Time.frameCount;
						zenderiaUtil.CalculateFrustumPlanes( camera, ref _cull_planes );
					}

					for( int i = 0; i < 6; i++ )
					{
						if( _cull_planes[i].GetDistanceToPoint( cull_pos ) < cull_radius )
						{
							m_cull = true;
							break;
						}
					}
				}

				// Calc Shift
				zenderiaFXObject.SetCamInfo( camera );

				// カメラ方向のベクトルを計算する
				Vector3 dir;

				// Perspective uses the direction from the camera to the effect; orthographic uses
				// the camera's forward, which is the same for every effect.
				if( ! camera.orthographic )
				{
					dir = zenderiaUtil.Normalize( pos - zenderiaFXObject._cam_pos );
				}
				else
				{
					dir = zenderiaFXObject._cam_forward;
				}

				// ずらす距離がある場合はベクトルにかけて距離をつくる
				if( ViewShift != 0 )
				{
					draw_view_shift = dir * ViewShift;
				}
				else
				{
					draw_view_shift = Vector3.zero;
				}

				// ずらす距離がある場合はベクトルにかけて距離をつくる
				if( DrawPrioViewShift != 0 )
				{
					add_view_shift = dir * DrawPrioViewShift;
				}
				else
				{
					add_view_shift = Vector3.zero;
				}

				// Do Update
				for( int i = 0, e = m_plugs.size; i < e; i++ )
				{
					m_plugs[i].Update( camera, elapsed_frame );
				}

				// Cleared after the plug updates, so the camera info is published only while they
				// run.
				zenderiaFXObject.SetCamInfo( null );
			}
		}

		// PRIVATE FUNCTIONS

		protected void ReplaceResNames()
		{
			if( ReplaceShaderNames != null )
			{
				for( uint i = 0, e = (uint)( ReplaceShaderNames.Length & ~1 ); i < e; i += 2 )
				{
					SetShaderName( ReplaceShaderNames[i], ReplaceShaderNames[i + 1] );
				}
			}

			if( ReplaceTextureNames != null )
			{
				for( uint i = 0, e = (uint)( ReplaceTextureNames.Length & ~1 ); i < e; i += 2 )
				{
					SetTextureName( ReplaceTextureNames[i], ReplaceTextureNames[i + 1] );
				}
			}
		}

		/// <summary>
		/// Takes one of three paths. With m_check_binary it tries IB once and, on failure, falls
		/// back to script setup by clearing the binary source. Otherwise binary mode calls IB and
		/// only logs a failure, and script mode calls IS. Unless information is being collected, it
		/// then either initializes the plugs directly or, when a ResourceLoadDelegate exists,
		/// creates a ResourceLoadWork with one texture slot per texture name and waits for
		/// ResourceLoadComplete.
		/// </summary>
		private void InitFx()
		{
			// zenderiaSinCos setup is skipped during information collection.
			if( ! IsInitForCollectInformation )
			{
				zenderiaSinCos.Init();
			}

			if( m_check_binary == true )
			{
				if( BinaryData == null && string.IsNullOrEmpty( BinaryName ) )
				{
					BinaryName = "eelBinary/bin_" + GetName();
				}

				if( IB() == true )
				{
					if( Debug.isDebugBuild && ! IsInitForCollectInformation && zenderiaFXManager.EnableLog ) zenderiaFXManager.Log( "zenderiaFX:CheckedStamp:Run:Binary:" + this.ToString() + ":" + BinaryName );

					m_script = false;
				}
				else
				{
					BinaryName = "";
					BinaryData = null;
					m_script = true;
					IS();

					if( Debug.isDebugBuild && ! IsInitForCollectInformation && zenderiaFXManager.EnableLog ) zenderiaFXManager.Log( "zenderiaFX:CheckedStamp:Run:Script:" + this.ToString() );
				}

				m_check_binary = false;
			}
			else if( m_script == false )
			{
				if( BinaryData == null && string.IsNullOrEmpty( BinaryName ) )
				{
					BinaryName = "eelBinary/bin_" + GetName();
				}

				if( IB() == true )
				{
					if( Debug.isDebugBuild && ! IsInitForCollectInformation && zenderiaFXManager.EnableLog ) zenderiaFXManager.Log( "zenderiaFX:Run:Binary:" + this.ToString() + ":" + BinaryName );
				}
				else
				{
					if( Debug.isDebugBuild && ! IsInitForCollectInformation && zenderiaFXManager.EnableLog ) zenderiaFXManager.Log( "zenderiaFX:Run:Binary:" + this.ToString() + ":" + BinaryName + ":Error" );
				}
			}
			else
			{
				IS();

				if( Debug.isDebugBuild && ! IsInitForCollectInformation && zenderiaFXManager.EnableLog ) zenderiaFXManager.Log( "zenderiaFX:Run:Script:" + this.ToString() );
			}

			// Collection only runs the setup above, so plugs and resource loading are skipped.
			if( IsInitForCollectInformation )
			{
				return;
			}

			if( zenderiaFXManager.ResourceLoadDelegate == null )
			{
				InitPlugs();
				return;
			}

			m_res_load_work = new ResourceLoadWork();
			m_res_load_work.fx = this;

			if( GetTextureNameList() != null && GetTextureNameList().size > 0 )
			{
				m_res_load_work.textures = new Texture[GetTextureNameList().size];
			}

			zenderiaFXManager.ResourceLoadDelegate( m_res_load_work );
		}

		/// <summary>
		/// The base binary setup always reports success; during collection it returns at once,
		/// without replacing names or calling InitFxDelegate. The bool passed to InitFxDelegate is
		/// true here and false from IS.
		/// </summary>
		protected virtual bool IB()
		{
			if( IsInitForCollectInformation )
			{
				return true;
			}

			ReplaceResNames();

			if( zenderiaFXManager.InitFxDelegate != null )
			{
				zenderiaFXManager.InitFxDelegate( this, true );
			}

			return true;
		}

		protected virtual void IS()
		{
			if( IsInitForCollectInformation )
			{
				return;
			}

			ReplaceResNames();

			if( zenderiaFXManager.InitFxDelegate != null )
			{
				zenderiaFXManager.InitFxDelegate( this, false );
			}
		}

		private void Awake()
		{
			_transform = transform;
			m_rand = zenderiaTPool<zenderiaXorShift>.Get();
			// Counted where OnDestroy is paired, so an effect destroyed before its Start is not
			// taken off a count it never joined.
			zenderiaFXManager.FxNum++;
		}

		/// <summary>
		/// With all three extend flags on, nothing needs pinning, so the capture is marked done.
		/// Otherwise the capture happens now if a parent exists, or in LateUpdate once one does.
		/// </summary>
		private void Start()
		{
			InitFx();

			if( ( m_extend_pos ) && ( m_extend_rot ) && ( m_extend_scale ) )
			{
				m_update_extend_info = false;
			}
			else
			{
				if( _transform.parent != null )
				{
					UpdateExtendInfo();
				}
			}
		}

		/// <summary>
		/// Notifies the manager, unlinks any pending load work so the loader's object no longer
		/// points here, releases the plugs to their pool, leaves its list and returns the random
		/// generator to its pool.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if( zenderiaFXManager.DestroyFxDelegate != null )
			{
				zenderiaFXManager.DestroyFxDelegate( this );
			}

			if( m_res_load_work != null )
			{
				m_res_load_work.fx = null;
				m_res_load_work = null;
			}

			zenderiaFXPlug.ReleasePool( ref m_plugs );

			RemoveList();
			zenderiaFXManager.FxNum--;

			if( m_rand != null )
			{
				m_rand.Reset();
				zenderiaTPool<zenderiaXorShift>.Release( ref m_rand );
			}
		}

		/// <summary>
		/// Waits while resources load, applies the transform pinning, measures elapsed seconds and
		/// advances the effect with no camera override.
		/// </summary>
		private void LateUpdate()
		{
			if( m_res_load_work != null )
			{
				return;
			}

			if( ( m_update_extend_info ) && ( _transform.parent != null ) )
			{
				UpdateExtendInfo();
			}

			if( m_update_extend_info == false )
			{
				if( m_extend_pos == false )
				{
					if( _transform.position.Equals( m_init_pos ) == false )
					{
						_transform.position = m_init_pos;
					}

					if( m_extend_rot == false )
					{
						if( _transform.rotation.Equals( m_init_rot ) == false )
						{
							_transform.rotation = m_init_rot;
						}
					}
				}
				else
				{
					// When position follows but rotation does not, rotation and position are
					// rewritten only once the rotation has drifted. The position is the parent
					// position plus the offset, scaled per axis by the parent's lossy scale when
					// scale follows.
					if( m_extend_rot == false )
					{
						if( _transform.rotation.Equals( m_init_rot ) == false )
						{
							_transform.rotation = m_init_rot;

							if( m_extend_scale == false )
							{
								_transform.position = _transform.parent.transform.position + m_init_pos;
							}
							else
							{
								Vector3 scale = _transform.parent.transform.lossyScale;
								_transform.position = _transform.parent.transform.position + new Vector3( m_init_pos.x * scale.x, m_init_pos.y * scale.y, m_init_pos.z * scale.z );
							}
						}
					}
				}

				// Cancels the parent's scale so the world size stays at the captured local scale.
				// A zero parent axis falls back to 1 to avoid dividing by zero. Once the parent's
				// scale is back at one, this runs again to put the captured scale back. This path
				// dereferences the parent, so it requires one.
				if( m_extend_scale == false )
				{
					Transform target_transform = _transform.parent.transform;
					Vector3 target_lossy_scale = target_transform.lossyScale;

					if( target_lossy_scale.x != 1 || target_lossy_scale.y != 1 || target_lossy_scale.z != 1 || _transform.localScale.Equals( m_init_scale ) == false )
					{
						target_lossy_scale.x = ( target_lossy_scale.x != 0 ) ? m_init_scale.x / target_lossy_scale.x : 1;
						target_lossy_scale.y = ( target_lossy_scale.y != 0 ) ? m_init_scale.y / target_lossy_scale.y : 1;
						target_lossy_scale.z = ( target_lossy_scale.z != 0 ) ? m_init_scale.z / target_lossy_scale.z : 1;

						_transform.localScale = target_lossy_scale;

						// Resetting the local scale changes where the parent places the object, so
						// the position is rebuilt from the parent rotation and the stored
						// parent-axis offset, leaving out the parent's scale. Example: a parent at
						// the origin with no rotation and an offset of (1,0,0) give a world
						// position of (1,0,0) whatever the parent's scale.
						if( m_extend_pos && m_extend_rot )
						{
							// 追従位置にはローカル位置を一度加工して入れている構造上、要回避箇所
							// 逆回転位置込みでTransform内部の位置更新時点で正縮尺に置き換えている（親のScaleに関係なく正しい位置にしてる）
							_transform.position = target_transform.rotation * m_init_pos + target_transform.position;
						}
					}
				}
			}

			// 経過時間取得
			float elapsed_sec = 0;

			if( UseRealTime )
			{
				float now = Time.realtimeSinceStartup;

				// Zero marks the first real-time sample, which gives an elapsed time of 0 rather
				// than the whole time since startup.
				if( m_real_time == 0 )
				{
					m_real_time = now;
					elapsed_sec = 0;
				}
				else
				{
					elapsed_sec = now - m_real_time;
				}

				m_real_time = now;
			}
			else
			{
				elapsed_sec = Time.deltaTime;
			}

			UpdateFx( elapsed_sec, null, false );
		}

		/// <summary>
		/// Set only on the fallback camera path and only when zenderiaPoolBase.enableAll is true;
		/// once set, UpdateFx uses it before Cameras and MasterCameras.
		/// </summary>
		private Camera cachedCamera = null;
		private float m_real_time = 0;
		private ResourceLoadWork m_res_load_work = null;

		// public

		public static bool IsInitForCollectInformation { get; private set; }

		/// <summary>
		/// Runs InitFx with the static IsInitForCollectInformation flag set, which skips logging,
		/// plug setup and resource loading. Afterwards it restores BinaryName and BinaryData, which
		/// InitFx may rewrite. The flag is static, so every effect sees it during the call.
		/// </summary>
		public void InitForCollectInformation()
		{
			IsInitForCollectInformation = true;
			string t_binary_name = BinaryName;
			TextAsset t_binary_data = BinaryData;

			InitFx();

			BinaryName = t_binary_name;
			BinaryData = t_binary_data;

			IsInitForCollectInformation = false;
		}

		// public - Update

		public void UpdateFx( float delta_time, Camera only_camera, bool force_loop )
		{
			// A missing plug list triggers a rebuild: the children are deleted and InitFx runs
			// again before this step.
			if( m_plugs == null )
			{
				zenderiaUtil.DeleteChildren( gameObject );
				InitFx();
			}

			if( Reset )
			{
				ResetImmediate();
			}

			// 経過フレーム取得
			float elapsed_frame;

			// While playing, the step in seconds is scaled by PlayRate and by the manager's
			// MasterPlayRate; for example, 0.5 and 2 give a factor of 1.
			if( StopFlags == 0 && zenderiaFXManager.MasterStopFlags == 0 )
			{
				elapsed_frame = delta_time * PlayRate * zenderiaFXManager.MasterPlayRate;

				// The delay uses up scaled seconds, and the update ends here even on the call that
				// brings Wait to 0, so frames start advancing on the next call.
				if( Wait != 0 )
				{
					Wait -= elapsed_frame;

					if( Wait <= 0 )
					{
						Wait = 0;
					}

					return;
				}

				// Seconds become frame units: a delta of 1/60 s at rate 1 advances one frame.
				elapsed_frame *= 60.0f;
			}
			else
			{
				elapsed_frame = 0;
			}

			// 経過フレームに応じてフレーム更新
			m_cur_frame += elapsed_frame;

			// Without force_loop, a non-looping effect, or one with LoopEnd set, clamps at
			// m_end_frame and ends; AutoDelete then goes through Destroy, which the manager may
			// veto.
			if( ! force_loop && ( m_loop == false || LoopEnd == true ) )
			{
				if( m_cur_frame >= m_end_frame )
				{
					m_cur_frame = m_end_frame;

					if( m_plug_end_wait == false || IsActive() == false )
					{
						m_play_end = true;

						if( AutoDelete == true )
						{
							Destroy();
							return;
						}
					}
				}
			}
			// loop
			else if( m_cur_frame > m_loop_last_frame )
			{
				// Wraps into 0..m_loop_last_frame, then into the loop section that starts at
				// m_loop_top_frame. Example: last 100, top 20, current 105: 105 becomes 5, a range
				// of 80 leaves 5, and adding 20 gives 25. A range of 0 or less puts it at the top
				// frame.
				m_cur_frame -= m_loop_last_frame * (int)( m_cur_frame / m_loop_last_frame );

				if( m_loop_top_frame > 0 )
				{
					float loop_range = m_loop_last_frame - m_loop_top_frame;

					if( loop_range > 0 )
					{
						m_cur_frame -= loop_range * (int)( m_cur_frame / loop_range );
					}
					else
					{
						m_cur_frame = 0;
					}

					m_cur_frame += m_loop_top_frame;
				}

				// Plugs are told about every wrap.
				if( m_plugs != null )
				{
					for( int i = 0, e = m_plugs.size; i < e; i++ )
					{
						m_plugs[i].OnLooped();
					}
				}
			}

			// Update
			if( only_camera != null )
			{
				// Cameras are tried in this order: only_camera, cachedCamera, this effect's
				// Cameras, the manager's MasterCameras, and finally TargetCamera or Camera.main,
				// either of which a Camera on this object or an ancestor overrides.
				UpdatePlugs( only_camera, elapsed_frame );
				return;
			}

			if( cachedCamera != null )
			{
				UpdatePlugs( cachedCamera, elapsed_frame );
				return;
			}

			if( Cameras == null || Cameras.Length == 0 )
			{
				if( zenderiaFXManager.MasterCameras == null || zenderiaFXManager.MasterCameras.Length == 0 )
				{
					Camera cam = zenderiaFXManager.TargetCamera;

					if( cam == null )
					{
						cam = Camera.main;
					}

					// The nearest Camera component on this object or an ancestor takes priority
					// over TargetCamera and Camera.main.
					for( Transform trs = _transform; trs != null; trs = trs.parent )
					{
						Camera cam2 = trs.GetComponent<Camera>();

						if( cam2 != null )
						{
							cam = cam2;
							break;
						}
					}

					if( cam != null )
					{
						UpdatePlugs( cam, elapsed_frame );

						if( zenderiaPoolBase.enableAll == true )
						{
							cachedCamera = cam;
						}
					}
				}
				else
				{
					for( int i = 0, e = zenderiaFXManager.MasterCameras.Length; i < e; i++ )
					{
						Camera cam = zenderiaFXManager.MasterCameras[i];
						if( cam != null )
						{
							UpdatePlugs( cam, elapsed_frame );
							// Only the first non-null camera gets the step; later ones update with
							// 0, so time advances once per call.
							elapsed_frame = 0;
						}
					}
				}
			}
			else
			{
				for( int i = 0, e = Cameras.Length; i < e; i++ )
				{
					if( Cameras[i] != null )
					{
						UpdatePlugs( Cameras[i], elapsed_frame );
						elapsed_frame = 0;
					}
				}
			}
		}

		/// <summary>
		/// Static cull cache shared by all instances: the camera and the frame the planes were
		/// built for.
		/// </summary>
		private static Camera _cull_camera = null;
		private static int _cull_frame = 0;
		private static Plane[] _cull_planes = new Plane[6];

		private void OnDrawGizmos()
		{
			if( OnDrawGizmosDelegate != null )
			{
				OnDrawGizmosDelegate( this );
			}
		}

		private void OnEnable()
		{
			if( OnEnableDelegate != null )
			{
				OnEnableDelegate( this );
			}
		}

		private void OnDisable()
		{
			if( OnDisableDelegate != null )
			{
				OnDisableDelegate( this );
			}
		}

		public void OnEditorUpdate()
		{
			if( OnEditorUpdateDelegate != null )
			{
				OnEditorUpdateDelegate( this );
			}
		}

		/// <summary>
		/// Handed to ResourceLoadDelegate. textures has one slot per texture name when there are
		/// any, and fx is set to null once loading completes or the effect is destroyed.
		/// </summary>
		public class ResourceLoadWork
		{
			public zenderiaFX fx;
			public Texture[] textures;
			public System.Object user_data;
		}
	}
}
